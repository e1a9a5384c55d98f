using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace DualConnector.Helpers
{
    internal class ZipHelper
    {
        /// <summary>
        /// Note the argument order: the source folder comes first and the archive path second, the
        /// reverse of CompressFile.
        /// </summary>
        internal static void CreateFromDirectory(string fullName, string zipFullName)
        {
            CompressFile(zipFullName, fullName);
        }

        /// <summary>
        /// Only files directly in folderName are archived; subfolders are not included. An existing
        /// archive at outPathName is overwritten.
        /// </summary>
        private static void CompressFile(string outPathName, string folderName)
        {
            bool result = true;
            using (var outputStream = new FileStream(outPathName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                try
                {
                    // DefaultCodePage is static, so this setting stays in force for every later
                    // SharpZipLib operation in the process.
                    ZipConstants.DefaultCodePage = 1251; //Русский язык, без данного кода в архиве все имена файлов будут содержать набор иероглифов вместо нормального языка

                    using (var zipStream = new ZipOutputStream(outputStream))
                    {
                        // Compression level on SharpZipLib's 0–9 scale.
                        zipStream.SetLevel(4);

                        var buffer = new byte[65536];
                        try
                        {
                            var files = Directory.GetFiles(folderName);
                            foreach (var filename in files)
                            {
                                // начало zip-архивации
                                try
                                {
                                    using (var fileStream = File.Open(filename, FileMode.Open, FileAccess.Read))
                                    {
                                        // информация по файлу
                                        var entry = new ZipEntry(Path.GetFileName(filename)) { DateTime = DateTime.Now, Size = new FileInfo(filename).Length };
                                        // запись в архив
                                        zipStream.PutNextEntry(entry);

                                        int sourceBytes;
                                        // Using a fixed size buffer here makes no noticeable difference for output
                                        // but keeps a lid on memory usage.
                                        do
                                        {
                                            // result turns false once any entry is written. The
                                            // outer finally deletes the archive only while it
                                            // stays true, e.g. for an empty folder or an error.
                                            result = false;
                                            sourceBytes = fileStream.Read(buffer, 0, buffer.Length);
                                            zipStream.Write(buffer, 0, sourceBytes);
                                        } while (sourceBytes > 0);
                                        // конец zip-архивации
                                    }
                                }
                                //Apm грузит файл во время создания архива, после загрузки файл удаляется
                                //Способ обойти эту ошибку - создать во временной папке аналогичный файл
                                catch (IOException)
                                {
                                    //Сохраняем файл во врменный каталог и после его добавляем в запись
                                    var tempFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(filename));
                                    // Overwrites any temp file of the same name; the entry keeps
                                    // the original file name and length.
                                    File.Copy(filename, tempFile, true);
                                    using (var fileStream = File.OpenRead(tempFile))
                                    {
                                        // информация по файлу
                                        var entry = new ZipEntry(Path.GetFileName(filename))
                                        {
                                            DateTime = DateTime.Now,
                                            Size = new FileInfo(filename).Length
                                        };
                                        // запись в архив
                                        zipStream.PutNextEntry(entry);

                                        int sourceBytes;
                                        // Using a fixed size buffer here makes no noticeable difference for output
                                        // but keeps a lid on memory usage.
                                        do
                                        {
                                            result = false;
                                            sourceBytes = fileStream.Read(buffer, 0, buffer.Length);
                                            zipStream.Write(buffer, 0, sourceBytes);
                                        } while (sourceBytes > 0);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Finish writes the zip directory. It runs even when the fallback copy
                            // throws; the exception then goes on to the caller and the archive is
                            // deleted.
                            zipStream.Finish();
                            zipStream.Close();
                        }
                    }
                }
                catch (Exception)
                {
                    result = true;
                    throw;
                }
                finally
                {
                    if (result)
                        File.Delete(outPathName);
                }
            }
        }
    }
}
