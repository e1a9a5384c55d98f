using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RALNEZO.PosGui;
using Xunit;

namespace DC.Tests
{
    /// <summary>PosGui as Program.Main starts it: TrayForm on its own UI thread, Core listening on PosGui.xml's address.</summary>
    public class PosGuiFixture : IDisposable
    {
        public TrayForm Form;

        public PosGuiFixture()
        {
            // ready is set only after Form is assigned, so the constructor never returns while
            // Form is still null for the tests or Dispose.
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Form = new TrayForm();
                ready.Set();
                // Application.Run keeps a message loop on this thread until the form closes, and
                // the tests' Invoke calls depend on that loop.
                Application.Run(Form);
            });
            // Windows Forms needs an STA thread, and IsBackground lets the test process exit even
            // if the form is never closed.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            ready.Wait();
        }

        /// <summary>
        /// Close has to run on the thread that owns the form, so it goes through Invoke, and
        /// closing the main form ends Application.Run and the UI thread.
        /// </summary>
        public void Dispose() => Form.Invoke((MethodInvoker)Form.Close);
    }

    public class PosGuiTests : IClassFixture<PosGuiFixture>
    {
        /// <summary>
        /// The requests and replies carry Cyrillic text, so they are encoded and decoded with code
        /// page 1251 on both sides.
        /// </summary>
        private static readonly Encoding Cp = Encoding.GetEncoding(1251);

        /// <summary>
        /// The body ignores the fixture; asking for it makes xUnit create the fixture before the
        /// first test runs.
        /// </summary>
        public PosGuiTests(PosGuiFixture fixture) { }

        internal static string Send(string request)
        {
            using (var client = new TcpClient("127.0.0.1", 5500))
            {
                var bytes = Cp.GetBytes(request);
                client.GetStream().Write(bytes, 0, bytes.Length);
                var answer = new MemoryStream();
                // CopyTo returns only at end of stream, so Send blocks until the server closes its
                // side, and it returns "" if the server closes without writing.
                client.GetStream().CopyTo(answer);
                return Cp.GetString(answer.ToArray());
            }
        }

        /// <summary>Sends the request, waits for the dialog to show, acts on it as the cashier would and returns the reply.</summary>
        private static string Answer(string request, Action<DialogMessageBox> cashier)
        {
            // Send runs on a pool thread because it blocks until the dialog has been answered.
            var reply = Task.Run(() => Send(request));
            DialogMessageBox dlg = null;
            // Polls up to 200 times at 50 ms each, which is about 10 seconds, for a visible
            // dialog.
            for (var i = 0; i < 200 && dlg == null; i++)
            {
                Thread.Sleep(50);
                dlg = Application.OpenForms.OfType<DialogMessageBox>().FirstOrDefault(f => f.Visible);
            }
            Assert.NotNull(dlg);
            // Waits another 200 ms after the dialog becomes visible before the cashier acts.
            Thread.Sleep(200);
            // The cashier action runs on the dialog's own thread, because its controls may only be
            // touched there.
            dlg.Invoke((MethodInvoker)(() => cashier(dlg)));
            Assert.True(reply.Wait(10000));
            return reply.Result;
        }

        /// <summary>
        /// Single fails the test unless exactly one visible button has this exact text, including
        /// the '&amp;' mnemonic.
        /// </summary>
        private static void Click(DialogMessageBox dlg, string text) =>
            dlg.Controls.OfType<Button>().Single(b => b.Visible && b.Text == text).PerformClick();

        [Fact]
        public void InfoShowsAndAnswersZero()
        {
            // Uses Send instead of Answer, because this info request is expected to reply 0
            // without any cashier action.
            Assert.Equal("<response><type>0</type><data>0</data></response>",
                Send("<request><type>0</type><data>1^0^Инфо^Текст</data><timeout>5</timeout></request>"));
        }

        [Theory]
        [InlineData(10, "&Да", 2)]
        [InlineData(10, "&Нет", 8)]
        [InlineData(5, "О&тмена", 4)]
        [InlineData(1, "&ОК", 1)]
        public void MessageAnswersTheButtonsCodeAndUid(int control, string button, int code)
        {
            // The reply is expected to echo uid 42 between type and data, and each row pairs a
            // control value and a button caption with the code it should return.
            Assert.Equal($"<response><type>1</type><uid>42</uid><data>{code}</data></response>",
                Answer($"<request><type>1</type><data>2^{control}^Вопрос^Да?</data><timeout>20</timeout><uid>42</uid></request>",
                    d => Click(d, button)));
        }

        [Fact]
        public void ListAnswersOkAndTheChosenItemsBit()
        {
            // Selecting index 2 of a;b;c is expected to give adata 4, which is 1 << 2.
            Assert.Equal("<response><type>2</type><data>1</data><adata>4</adata></response>",
                Answer("<request><type>2</type><data>1^5^Выбор^Список</data><adata>a;b;c</adata><timeout>20</timeout></request>",
                    d =>
                    {
                        d.Controls.OfType<ListBox>().Single().SelectedIndex = 2;
                        Click(d, "&ОК");
                    }));
        }

        [Fact]
        public void ListWithNoItemsStillAnswers()
        {
            Assert.Equal("<response><type>2</type><data>1</data><adata>0</adata></response>",
                Answer("<request><type>2</type><data>1^5^Выбор^Пусто</data><timeout>20</timeout></request>",
                    d => Click(d, "&ОК")));
            // A follow-up request checks that the listener still answers after a list that had no
            // items.
            Assert.Equal("<response><type>0</type><data>0</data></response>",
                Send("<request><type>0</type><data>1^0^a^b</data><timeout>1</timeout></request>"));
        }

        [Fact]
        public void EditTimesOutWithCode16()
        {
            // With a 1-second timeout and no cashier action, the reply is expected to carry 16.
            Assert.Equal("<response><type>3</type><data>16</data></response>",
                Send("<request><type>3</type><data>2^5^Ввод^Код</data><adata>000</adata><timeout>1</timeout></request>"));
        }

        [Fact]
        public void EditStoppedOrClosedEndsOnce()
        {
            const string edit = "<request><type>3</type><data>2^5^Ввод^Код</data><adata>000</adata><timeout>20</timeout></request>";
            // a stopped dialog answers Close, which sends no reply
            Assert.Equal("", Answer(edit, d => d.Stop()));
            // ends records each value raised by OnFinish, so the joined "None" shows exactly one
            // finish, with None, after Close.
            var ends = new System.Collections.Generic.List<DialogMessageBox.Results>();
            Answer(edit, d => { d.OnFinish += ends.Add; d.Close(); });
            Assert.Equal("None", string.Join(",", ends));
        }

        [Fact]
        public void CloseAnswersZero()
        {
            // A type 7 request with no data element is expected to answer 0.
            Assert.Equal("<response><type>7</type><data>0</data></response>",
                Send("<request><type>7</type><timeout>1</timeout></request>"));
        }

        [Fact]
        public void PrintShowsThePreviewAndAnswersOk()
        {
            // The reply is compared before the preview is looked for, so the print answer does not
            // wait for the preview to close.
            Assert.Equal("<response><type>4</type><data>1</data></response>",
                Send("<request><type>4</type><data>ЧЕК №1 ОПЛАТА 100.00</data><timeout>5</timeout></request>"));
            FormPrint preview = null;
            // The Sleep sits in the loop's increment, so this polls up to 100 times, about 5
            // seconds.
            for (var i = 0; i < 100 && preview == null; i++, Thread.Sleep(50))
                preview = Application.OpenForms.OfType<FormPrint>().FirstOrDefault(f => f.Visible);
            Assert.NotNull(preview);
            // TextPrint is read on the UI thread, and Invoke returns it as an object, which is
            // cast back to string.
            Assert.Equal("ЧЕК №1 ОПЛАТА 100.00", (string)preview.Invoke((Func<string>)(() => preview.TextPrint)));
            preview.Invoke((MethodInvoker)preview.Close);
        }

        /// <summary>
        /// A missing data element expects data 1, and a missing type leaves type out of the reply.
        /// Type x expects 1, while type 9 and level z expect 0. Unterminated XML gets an empty
        /// reply.
        /// </summary>
        [Theory]
        [InlineData("<request><type>1</type></request>", "<response><type>1</type><data>1</data></response>")]
        [InlineData("<request><data>1^1^a^b</data></request>", "<response><data>1</data></response>")]
        [InlineData("<request><type>x</type><data>1^1^a^b</data></request>", "<response><type>x</type><data>1</data></response>")]
        [InlineData("<request><type>9</type><data>1^1^a^b</data></request>", "<response><type>9</type><data>0</data></response>")]
        [InlineData("<request><type>1</type><data>z^1^a^b</data></request>", "<response><type>1</type><data>0</data></response>")]
        [InlineData("<request><type>1", "")]
        public void BadRequestsGetTheirErrorReply(string request, string reply)
        {
            Assert.Equal(reply, Send(request));
        }
    }

    public class PosGuiParametersTests
    {
        [Fact]
        public void MissingConfigIsAConfigError()
        {
            // The file name in the temp folder is expected not to exist.
            Assert.Equal(Errors.Err.ConfigFile, new Parameters().Parse(Path.Combine(Path.GetTempPath(), "absent-posgui.xml")));
        }

        [Fact]
        public void ConfigWithoutListenKeepsTheLoopbackDefault()
        {
            var file = Path.GetTempFileName();
            // The listen address has no port, the timeout is not numeric and the width is 300, so
            // port 5500 on loopback and a 500 ms timeout are expected to stay while the width is
            // read.
            File.WriteAllText(file, "<root><listen>127.0.0.1</listen><readtimeoutms>x</readtimeoutms><width>300</width></root>");
            var p = new Parameters();
            Assert.Equal(Errors.Err.Ok, p.Parse(file));
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5500), p.ListenAddress);
            Assert.Equal(500, p.ReadTimeoutms);
            Assert.Equal(300, p.Width);
        }
    }
}
