using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NorbeVel.PP_SDK;
using Xunit;

namespace Tests
{
    /// <summary>
    /// These tests share one Sdk with the controller tests and run one at a time.
    /// </summary>
    [Collection("SDK")]
    public class DialogTests
    {
        private readonly Sdk sdk;

        public DialogTests(Sdk sdk)
        {
            this.sdk = sdk;
        }

        /// <summary>
        /// The one UI thread of the dialogs: MessageBoxPP keeps one form, which must stay on the
        /// thread that opened it first, as in an application.
        /// </summary>
        private static readonly Control ui = StartUi();

        private static Control StartUi()
        {
            Control control = new Control();
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                // The handle must exist before the first BeginInvoke on this control, which throws
                // without one.
                control.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            // Windows Forms dialogs expect a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return control;
        }

        /// <summary>Starts a dialog on the UI thread; the task ends when it is closed.</summary>
        private static Task<T> OnUi<T>(Func<T> show)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            // BeginInvoke keeps the test thread free while ShowDialog blocks the UI thread until
            // the dialog closes. If show throws, the task never ends and Closed fails after 5 s.
            ui.BeginInvoke((Action)(() => done.SetResult(show())));
            return done.Task;
        }

        private static T Closed<T>(Task<T> dialog)
        {
            Assert.True(dialog.Wait(5000), "dialog still open");
            return dialog.Result;
        }

        /// <summary>Waits for the form to be open with the focus on its active control.</summary>
        private static F Open<F>() where F : Form
        {
            // Polling 200 times at 25 ms gives the form up to 5 s. Key presses go to
            // ActiveControl, so a press sent before the focus settles would be lost.
            for (int i = 0; i < 200; i++)
            {
                F form = Application.OpenForms.OfType<F>().FirstOrDefault(f => f.Visible);
                // The focus is read on the UI thread, which owns the form.
                if (form != null && (bool)form.Invoke((Func<bool>)(() => form.ActiveControl != null && form.ActiveControl.Focused)))
                    return form;
                Thread.Sleep(25);
            }
            throw new TimeoutException(typeof(F).Name + " did not open");
        }

        /// <summary>
        /// OnKeyPress is protected, so reflection calls it directly instead of posting a window
        /// message.
        /// </summary>
        private static readonly MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>A key press on the control that has the focus, as the window system delivers it.</summary>
        private static void Press(Form form, char key)
        {
            // BeginInvoke, because a key can open a modal box that blocks the UI thread until the
            // test answers it.
            form.BeginInvoke((Action)(() => onKeyPress.Invoke(form.ActiveControl, new object[] { new KeyPressEventArgs(key) })));
        }

        private static void Click(Form form, string button)
        {
            // The button is found by its control name, such as "btn2".
            form.BeginInvoke((Action)(() => ((Button)form.Controls[button]).PerformClick()));
        }

        /// <summary>Shows the message box, acts on it and returns its result.</summary>
        private static DialogResult Answer(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, Action<Form> act)
        {
            Task<DialogResult> result = OnUi(() => MessageBoxPP.Show("Text", "Caption", buttons, MessageBoxIcon.None, defaultButton));
            act(Open<MessageBoxPP>());
            return Closed(result);
        }

        /// <summary>
        /// The columns are: the button clicked with Button1 as default and its result; the default
        /// button that Enter picks and its result; and the result of Escape. None means Escape does
        /// nothing and Enter must close the box.
        /// </summary>
        [Theory]
        [InlineData(MessageBoxButtons.OK, "btn2", DialogResult.OK, MessageBoxDefaultButton.Button1, DialogResult.OK, DialogResult.OK)]
        [InlineData(MessageBoxButtons.OKCancel, "btn12", DialogResult.OK, MessageBoxDefaultButton.Button2, DialogResult.Cancel, DialogResult.Cancel)]
        [InlineData(MessageBoxButtons.RetryCancel, "btn23", DialogResult.Cancel, MessageBoxDefaultButton.Button1, DialogResult.Retry, DialogResult.Cancel)]
        [InlineData(MessageBoxButtons.YesNo, "btn12", DialogResult.Yes, MessageBoxDefaultButton.Button2, DialogResult.No, DialogResult.None)]
        [InlineData(MessageBoxButtons.YesNoCancel, "btn1", DialogResult.Yes, MessageBoxDefaultButton.Button2, DialogResult.No, DialogResult.Cancel)]
        [InlineData(MessageBoxButtons.AbortRetryIgnore, "btn3", DialogResult.Ignore, MessageBoxDefaultButton.Button3, DialogResult.Ignore, DialogResult.Abort)]
        public void MessageBoxAnswersClickEnterAndEscape(MessageBoxButtons buttons, string button, DialogResult clicked,
            MessageBoxDefaultButton defaultButton, DialogResult entered, DialogResult escaped)
        {
            Assert.Equal(clicked, Answer(buttons, MessageBoxDefaultButton.Button1, box => Click(box, button)));
            Assert.Equal(entered, Answer(buttons, defaultButton, box => Press(box, '\r')));
            // For example, with OKCancel and Button2 as default, Enter gives Cancel.
            Assert.Equal(escaped == DialogResult.None ? entered : escaped, Answer(buttons, defaultButton, box =>
            {
                Press(box, (char)27);
                if (escaped == DialogResult.None)
                {
                    // This gives Escape time to close the box, if it were going to.
                    Thread.Sleep(300);
                    Assert.True(box.Visible);
                    Press(box, '\r');
                }
            }));
        }

        [Fact]
        public void MessageBoxIconsLoadFromTheEmbeddedResources()
        {
            foreach (MessageBoxIcon icon in new[] { MessageBoxIcon.Exclamation, MessageBoxIcon.Error, MessageBoxIcon.Information })
            {
                Task<DialogResult> result = OnUi(() => MessageBoxPP.Show("Text", "Caption", MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1));
                Form box = Open<MessageBoxPP>();
                PictureBox picture = (PictureBox)box.Controls["picIcon"];
                Assert.True(picture.Visible);
                Assert.Equal(32, picture.Image.Width);
                // With an icon shown, the text goes to lblWithIcon.
                Assert.Equal("Text", box.Controls["lblWithIcon"].Text);
                Press(box, '\r');
                Assert.Equal(DialogResult.OK, Closed(result));
            }
        }

        /// <summary>A folder as on the pendant: SUB with D.JBI in it, A.TXT, B.JBI and C.JBI.</summary>
        private static string JobFolder()
        {
            string top = Sdk.PendantFolder();
            Directory.CreateDirectory(top + "\\SUB");
            // A.TXT shows only under the all-files filter.
            foreach (string file in new[] { "\\A.TXT", "\\B.JBI", "\\C.JBI", "\\SUB\\D.JBI" })
                File.WriteAllText(top + file, "");
            SaveFileDialogPP.TopDir = top;
            return top;
        }

        private static SaveFileDialogPP Dialog(string folder, out Task<DialogResult> result)
        {
            // The dialog is created on the UI thread, so its controls belong to the thread that
            // shows it.
            SaveFileDialogPP dialog = (SaveFileDialogPP)ui.Invoke((Func<SaveFileDialogPP>)(() => new SaveFileDialogPP(null)));
            dialog.InitialDirectory = folder;
            dialog.Filter = "Jobs (*.JBI)|*.JBI|All files (*.*)|*.*";
            result = OnUi(dialog.ShowDialog);
            Open<SaveFileDialogPP>();
            return dialog;
        }

        private static string[] Listed(Form dialog)
        {
            ListView list = (ListView)dialog.Controls["listDirContent"];
            return (string[])dialog.Invoke((Func<string[]>)(() => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
        }

        /// <summary>Selects an item of the list as a tap does, then presses OK.</summary>
        private static void Choose(Form dialog, string item)
        {
            ListView list = (ListView)dialog.Controls["listDirContent"];
            dialog.Invoke((Action)(() =>
            {
                ListViewItem chosen = list.Items.Cast<ListViewItem>().First(i => i.Text == item);
                chosen.Focused = true;
                chosen.Selected = true;
            }));
            Click(dialog, "btnOK");
        }

        [Fact]
        public void SaveDialogListsFoldersAndFilteredFilesAndMovesBetweenThem()
        {
            string top = JobFolder();
            Task<DialogResult> result;
            SaveFileDialogPP dialog = Dialog(top, out result);
            // Folders come first, with a leading backslash, and A.TXT is filtered out.
            Assert.Equal(new[] { "\\SUB", "B.JBI", "C.JBI" }, Listed(dialog));

            Choose(dialog, "\\SUB");
            // The list is refilled after OK returns, so wait for the new count before comparing.
            Sdk.Eventually(() => Listed(dialog).Length == 2);
            Assert.Equal(new[] { "...", "D.JBI" }, Listed(dialog));
            Assert.Equal(top + "\\SUB", dialog.InitialDirectory);
            Choose(dialog, "...");
            Sdk.Eventually(() => Listed(dialog).Length == 3);
            Assert.Equal(top, dialog.InitialDirectory);

            // FilterIndex counts from 0 here, so 1 picks the all-files filter.
            dialog.Invoke((Action)(() => dialog.FilterIndex = 1));
            Assert.Equal(new[] { "\\SUB", "A.TXT", "B.JBI", "C.JBI" }, Listed(dialog));
            Assert.Equal("Jobs (*.JBI)|*.JBI|All files (*.*)|*.*", dialog.Filter);
            dialog.Invoke((Action)(() => dialog.RecentFiles = new[] { "X.JBI", "Y.JBI" }));
            Assert.Equal(new[] { "X.JBI", "Y.JBI" }, dialog.RecentFiles);
            dialog.InitialDirectory = Path.GetTempPath();
            Assert.Equal(top, dialog.InitialDirectory);
            // A filter with an odd number of parts is refused. Recording on the UI thread hands
            // the test the exception itself.
            Assert.IsType<ArgumentException>(dialog.Invoke((Func<Exception>)(() => Record.Exception(() => dialog.Filter = "Jobs|*.JBI|All"))));

            Press(dialog, (char)27);
            Assert.Equal(DialogResult.Cancel, Closed(result));
        }

        [Fact]
        public void SaveDialogTakesATypedNewName()
        {
            string top = JobFolder();
            Task<DialogResult> result;
            SaveFileDialogPP dialog = Dialog(top, out result);
            Control name = dialog.Controls["comboFileName"];
            // Enter takes the typed name only while the name box has the focus. FileName is the
            // folder, a backslash and the name.
            dialog.Invoke((Action)(() => name.Focus()));
            Sdk.Eventually(() => (bool)dialog.Invoke((Func<bool>)(() => name.Focused)));
            dialog.Invoke((Action)(() => name.Text = "NEW.JBI"));
            Press(dialog, '\r');
            Assert.Equal(DialogResult.OK, Closed(result));
            Assert.Equal(top + "\\NEW.JBI", dialog.FileName);

            // A tap on OK takes the focus from the name box first.
            dialog = Dialog(top, out result);
            name = dialog.Controls["comboFileName"];
            Control ok = dialog.Controls["btnOK"];
            dialog.Invoke((Action)(() => name.Text = "OTHER.JBI"));
            dialog.Invoke((Action)(() => ok.Focus()));
            Sdk.Eventually(() => (bool)dialog.Invoke((Func<bool>)(() => ok.Focused)));
            Click(dialog, "btnOK");
            Assert.Equal(DialogResult.OK, Closed(result));
            Assert.Equal(top + "\\OTHER.JBI", dialog.FileName);
        }

        [Fact]
        public void SaveDialogAsksBeforeOverwriting()
        {
            string top = JobFolder();
            Task<DialogResult> result;
            SaveFileDialogPP dialog = Dialog(top, out result);
            Choose(dialog, "C.JBI");
            // btn2 declines the overwrite and keeps the dialog open, while btn1 accepts it.
            Click(Open<MessageBoxPP>(), "btn2");
            // This gives a dialog that wrongly closed time to finish.
            Thread.Sleep(500);
            Assert.False(result.IsCompleted);
            Choose(dialog, "C.JBI");
            Click(Open<MessageBoxPP>(), "btn1");
            Assert.Equal(DialogResult.OK, Closed(result));
            Assert.Equal(top + "\\C.JBI", dialog.FileName);
        }

        [Fact]
        public void SpaceInTheFileNameOpensThePendantKeypad()
        {
            string top = JobFolder();
            // This is set before the keypad opens, because the host answers KEYPAD_CALL with it at
            // once.
            sdk.Host.TypedText = "KEYED.JBI";
            Task<DialogResult> result;
            SaveFileDialogPP dialog = Dialog(top, out result);
            Control name = dialog.Controls["comboFileName"];
            dialog.Invoke((Action)(() => name.Focus()));
            Sdk.Eventually(() => (bool)dialog.Invoke((Func<bool>)(() => name.Focused)));
            // A space in the name box sends KEYPAD_CALL, and the host's answer replaces the name.
            Press(dialog, ' ');
            Sdk.Eventually(() => (string)dialog.Invoke((Func<string>)(() => name.Text)) == "KEYED.JBI");
            byte[] call = sdk.Host.Received.Last(r => r.Command == (uint)PP_Controls.Win32Defs.UIF2PPCommand.KEYPAD_CALL).Payload;
            Assert.Equal(2, BitConverter.ToInt32(call, 0));
            Assert.Equal(64, BitConverter.ToInt32(call, 4));
            Press(dialog, '\r');
            Assert.Equal(DialogResult.OK, Closed(result));
            Assert.Equal(top + "\\KEYED.JBI", dialog.FileName);

            // A disposed dialog no longer waits for the keypad's answers.
            ui.Invoke((Action)dialog.Dispose);
            // ReceivedKeypadRet is static, so a dialog left in its invocation list would stay
            // reachable and still get answers.
            Delegate waiting = (Delegate)typeof(FileDialogPP).GetField("ReceivedKeypadRet", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.DoesNotContain(dialog, (waiting == null ? new Delegate[0] : waiting.GetInvocationList()).Select(d => d.Target));
        }
    }
}
