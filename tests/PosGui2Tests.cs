/*
 * Checks parts of DC.PosGui2 without any UI by deserializing the shipped XML config and comparing
 * its fields. It feeds bad and good caret-separated dialog strings to MessageData.Parse and checks
 * the returned code and parsed fields. It also runs a print box with no text on a worker thread
 * and checks the result it records.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DC.PosGui2;
using DC.PosGui2.Models;
using Xunit;

namespace DC.Tests
{
    /// <summary>
    /// DC.PosGui2 parts that run without WPF types (its Core holds a WPF dialog, so it cannot load
    /// under Mono): the config model, the request parsing and the print preview.
    /// </summary>
    public class PosGui2Tests
    {
        [Fact]
        public void ShippedConfigGivesTheListenAddressAndReadTimeout()
        {
            PosGUIModel config;
            // The config is read from the test output folder, so DC.PosGui2.xml has to be copied
            // there next to the test assembly.
            using (var file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DC.PosGui2.xml")))
                config = (PosGUIModel)new XmlSerializer(typeof(PosGUIModel)).Deserialize(file);
            // Comparing one tuple shows all five fields in a single failure message.
            Assert.Equal(("127.0.0.1:5500", 1251, 500, false, true), (config.Listen, config.CodePage, config.ReadTimeoutms, config.Closeable, config.AutoSize));
        }

        [Theory]
        [InlineData("", 1)]
        [InlineData("12", 1)]
        [InlineData("abc", 2)]
        [InlineData("x^1^c^m", 3)]
        [InlineData("1^2", 4)]
        [InlineData("1^y^c^m", 5)]
        [InlineData("1^2^caption", 6)]
        public void BadDialogDataGivesItsParseError(string data, int error)
        {
            // Each row expects its own nonzero code, and a return of zero would mean the string
            // was accepted.
            Assert.Equal(error, new MessageData(MessageData.EType.Message).Parse(data));
        }

        [Fact]
        public void ListRequestParsesHeaderAndItems()
        {
            var data = new MessageData(MessageData.EType.List);
            // Header fields are split on '^', and ';' in both the message and the second argument
            // is expected to become '\n', as the next assertion shows.
            Assert.Equal(0, data.Parse("2^5^Выбор^Строка;вторая", "a;b;c"));
            Assert.Equal((2, 5, "Выбор", "Строка\nвторая", "a\nb\nc"), (data.Level, data.Control, data.Caption, data.Message, data.Queries));
            // A Message-type request given a second argument is expected to return 101 rather than
            // 0.
            Assert.Equal(101, new MessageData(MessageData.EType.Message).Parse("1^1^c^m", "a"));
        }

        [Fact]
        public void PrintWithoutTextIsAnError()
        {
            var print = new RoutePrintBox();
            // Process runs on a pool thread and must finish within 5 seconds, so a hang fails the
            // test instead of stalling the run.
            Assert.True(System.Threading.Tasks.Task.Run(() => print.Process(null)).Wait(5000));
            Assert.Equal(DC.PosGui2.Enums.DialogResults.Error, print.DlgResult);
        }
    }
}
