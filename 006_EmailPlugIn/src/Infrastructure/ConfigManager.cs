/*
 * Holds the plug-in's settings and moves them between memory and an XML file with XmlSerializer.
 * Load replaces Configuration with the file's contents and fills in a default subject; Save writes
 * the current Configuration into the install folder. Both report the result of Check, which
 * requires every string setting except the subject, and a port not above 65535.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EmailPlugIn.Infrastructure
{
    public class ConfigManager
    {
        public ConfigManager()
        {
            // Built before anything else, so Configuration is never null.
            Configuration = new EmailPlugIn.Models.ConfigurationModel();
            ResetToDefault();
           
        }

        /// <summary>
        /// Текущая конфигурация
        /// </summary>
        public EmailPlugIn.Models.ConfigurationModel Configuration { get; private set; }
        
        /// <summary>
        /// Сохраняет XML документ в файл
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        public bool Save(string fileName)
        {
            
            try
            {
                // Invalid settings are not written: false is returned and the file is left as it
                // was.
                if (Check())
                {
                    XmlWriterSettings settings = new XmlWriterSettings()
                    {
                        OmitXmlDeclaration = true,
                        Indent = true
                    };
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // An empty prefix and namespace pair stops the serializer adding xsi and xsd
                    // declarations to ROOT.
                    ns.Add("", "");

                    XmlSerializer serializer = new XmlSerializer(typeof(EmailPlugIn.Models.ConfigurationModel));

                    // fileName is joined to the install folder, unlike Load, which takes the path
                    // as given; FileMode.Create truncates an existing file.
                    using (FileStream fs = new FileStream(Path.Combine(DualConnector.Helpers.PathsHelper.GetInstallFolder(), fileName), FileMode.Create))
                    using (XmlWriter writer = XmlWriter.Create(fs, settings))
                    {
                        serializer.Serialize(writer, Configuration, ns);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Any write or serialization error is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// Загружает XML документ из файла
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        public bool Load(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(EmailPlugIn.Models.ConfigurationModel));

            // Unlike Save, errors opening or parsing the file are not caught and go to the caller.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // A successful load replaces the whole object, so references handed out earlier
                // through Configuration keep the old values.
                Configuration = (EmailPlugIn.Models.ConfigurationModel)serializer.Deserialize(fs);

                if (String.IsNullOrEmpty(Configuration.Subject))
                {
                    Configuration.Subject = "Log File";
                }

            }

            // The loaded values stay in place even when Check fails.
            return Check();
        }

        /// <summary>
        /// Устанавливает конфигурацию в значения по умолчанию
        /// </summary>
        public void ResetToDefault()
        {
        }

        public bool Check()
        {
            if (String.IsNullOrEmpty(Configuration.Email))
            {
                return false;
            }

            if (String.IsNullOrEmpty(Configuration.EmailSender))
            {
                return false;
            }

            if (String.IsNullOrEmpty(Configuration.SMTPServer))
            {
                return false;
            }

            if (Configuration.SMTPPort > 65535)
            {
                return false;
            }

            if (String.IsNullOrEmpty(Configuration.UserName))
            {
                return false;
            }

            if (String.IsNullOrEmpty(Configuration.UserPassword))
            {
                return false;
            }

            

            return true;
        }

    }
}
