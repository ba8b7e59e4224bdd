using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Message = Microsoft.WindowsCE.Forms.Message;
using NorbeVel.PP_SDK;
using PP_Controls;
using Xunit;
using Cmd = PP_Controls.Win32Defs.PP2UIFCommand;

namespace Tests
{
    [Collection("SDK")]
    public class PendantTests
    {
        private readonly Sdk sdk;

        public PendantTests(Sdk sdk)
        {
            this.sdk = sdk;
        }

        private byte[] LastReceived(Win32Defs.UIF2PPCommand command)
        {
            // Received keeps the sending order, so the last entry is what the call just before
            // sent; checking its command first makes a missing send fail here.
            Stubs.PendantHost.CopyData last = sdk.Host.Received.Last();
            Assert.Equal((uint)command, last.Command);
            return last.Payload;
        }

        private static byte[] Utf16(string text)
        {
            // Appends the terminating zero character, two bytes in UTF-16.
            return Encoding.Unicode.GetBytes(text + "\0");
        }

        [Fact]
        public void StartSendsCreateWithItsHandleAndTheLicenceIsRefused()
        {
            // The first message sent on start is CREATE, carrying the SDK window handle as eight
            // bytes.
            Stubs.PendantHost.CopyData create = sdk.Host.Received.First();
            Assert.Equal((uint)Win32Defs.UIF2PPCommand.CREATE, create.Command);
            Assert.Equal(sdk.Pp.Hwnd.ToInt64(), BitConverter.ToInt64(create.Payload, 0));
            Assert.Equal(sdk.Pp.Hwnd, sdk.Host.SdkWindow);
            // The licence check ran once during start and ended with state 0.
            Assert.Equal(0, Assert.Single(sdk.Licence).State);
            Assert.Same(sdk.Pp, PP_Interface.Exemplar());
            // Once made, Exemplar with a form and handle throws ArgumentException, with or without
            // the two addresses.
            Assert.Throws<ArgumentException>(() => PP_Interface.Exemplar(new Form(), sdk.Host.Hwnd, "127.0.0.1", "127.0.0.1"));
            Assert.Throws<ArgumentException>(() => PP_Interface.Exemplar(new Form(), sdk.Host.Hwnd));
        }

        [Fact]
        public void CommandsToThePendantArriveWithTheirPayloads()
        {
            sdk.Pp.SendControlCommand();
            // SendControlCommand sends 1 and the custom application variant 2, both as eight-byte
            // integers.
            Assert.Equal(1L, BitConverter.ToInt64(LastReceived(Win32Defs.UIF2PPCommand.CONTROL), 0));
            sdk.Pp.SendControlCommandCustApp();
            Assert.Equal(2L, BitConverter.ToInt64(LastReceived(Win32Defs.UIF2PPCommand.CONTROL), 0));
            sdk.Pp.SendCloseCommand();
            Assert.Empty(LastReceived(Win32Defs.UIF2PPCommand.CLOSE));
            sdk.Pp.SendAutoStatusConfig(0x01020304);
            // The 32-bit status configuration goes out little-endian: 0x01020304 becomes 4, 3, 2,
            // 1.
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, LastReceived(Win32Defs.UIF2PPCommand.AUTO_STATUS));
            sdk.Pp.SendStatusRequest();
            Assert.Empty(LastReceived(Win32Defs.UIF2PPCommand.STATUS_REQUEST));
            sdk.Pp.SendVersionRequest();
            Assert.Empty(LastReceived(Win32Defs.UIF2PPCommand.VERSION_REQUEST));
            sdk.Pp.SendControlRequest();
            Assert.Empty(LastReceived(Win32Defs.UIF2PPCommand.CONTROL_REQUEST));
            byte[] mask = { 0, 1, 0, 1, 1, 0, 0, 1 };
            sdk.Pp.SendKeyMask(mask);
            Assert.Equal(mask, LastReceived(Win32Defs.UIF2PPCommand.KEY_MASK));
            sdk.Pp.SendKeypadActivation(2, 64, "AB");
            byte[] keypad = LastReceived(Win32Defs.UIF2PPCommand.KEYPAD_CALL);
            // KEYPAD_CALL holds two int32 fields and a 256-byte text area; "AB" with its zero
            // fills 6 bytes of it.
            Assert.Equal(8 + 256, keypad.Length);
            Assert.Equal(2, BitConverter.ToInt32(keypad, 0));
            Assert.Equal(64, BitConverter.ToInt32(keypad, 4));
            Assert.Equal("AB\0", Encoding.Unicode.GetString(keypad, 8, 6));

            // Invalid arguments throw before anything is sent: the key mask needs eight bytes, and
            // 4 is refused as the keypad's first argument.
            int count = sdk.Host.Received.Count;
            Assert.Throws<ArgumentOutOfRangeException>(() => sdk.Pp.SendKeyMask(new byte[7]));
            Assert.Throws<ArgumentOutOfRangeException>(() => sdk.Pp.SendKeypadActivation(4, 64, ""));
            Assert.Equal(count, sdk.Host.Received.Count);
        }

        [Fact]
        public void CommandsFromThePendantReachTheApplications()
        {
            // STRING_TABLE_SEND payload: a count of 2 in the first two bytes, then entries of 258
            // bytes, each a ushort code followed by 256 bytes of UTF-16 text.
            byte[] table = new byte[2 + 2 * 258];
            table[0] = 2;
            BitConverter.GetBytes((ushort)7).CopyTo(table, 2);
            Utf16("Seven").CopyTo(table, 4);
            BitConverter.GetBytes((ushort)9).CopyTo(table, 2 + 258);
            Utf16("Nine").CopyTo(table, 4 + 258);
            List<MessageDataFromPP> received = new List<MessageDataFromPP>();
            PP_Interface.ReceivedMsgDelegate record = received.Add;
            sdk.Pp.ReceivedMsg += record;
            List<GeneralEventData> events = sdk.Collect(() =>
            {
                // KEY_CODE_SEND answers 1; its two bytes 0x34, 0x12 read as 0x1234.
                Assert.Equal((IntPtr)1, sdk.Host.Send(Cmd.KEY_CODE_SEND, new byte[] { 0x34, 0x12 }));
                sdk.Host.Send(Cmd.STRING_TABLE_SEND, table);
                // The first two bytes carry the number 5, followed by the text.
                sdk.Host.Send(Cmd.STRING_MESSAGE_SEND, new byte[] { 5, 0 }.Concat(Utf16("typed")).ToArray());
                // 0x00050003 carries 3 in its low half; the keypad event gets data 3.
                sdk.Host.Send(Cmd.KEYPAD_DATA_COPY, BitConverter.GetBytes(0x00050003));
                sdk.Host.Send(Cmd.HOLD_STRING_SEND, Utf16("held"));
            });
            sdk.Pp.ReceivedMsg -= record;

            // ReceivedMsg gets one message per command with that command's number, while the
            // applications get one event per table entry, so five commands give six events.
            Assert.Equal(new uint[] { 0x20001, 0x20003, 0x20000, 0x20005, 0x20006 }, received.Select(m => m.code));
            Assert.Equal(new[] { "Seven", "Nine" }, received[1].msg.Select(m => m.text));
            Assert.Equal(new uint[] { (uint)MsgCodes.COMMON_STATE_CMD, (uint)MsgCodes.MANICODE_TBL_CMD, (uint)MsgCodes.MANICODE_TBL_CMD,
                (uint)MsgCodes.ERR_MSG_SAO_CMD, (uint)MsgCodes.OPUP_STATE_SAO_CMD, (uint)MsgCodes.COMMON_MSG_CMD }, events.Select(e => e.code));
            Assert.Equal(new float[] { 0x1234 }, events[0].data);
            Assert.Equal(new float[] { 7 }, events[1].data);
            Assert.Equal("Seven", events[1].text);
            Assert.True(events[1].isText);
            Assert.Equal(new float[] { 9 }, events[2].data);
            Assert.Equal("Nine", events[2].text);
            Assert.Equal(new float[] { 5 }, events[3].data);
            Assert.Equal("typed", events[3].text);
            Assert.Equal(new float[] { 3 }, events[4].data);
            Assert.Equal("held", events[5].text);
            // The first table entry comes with medium priority, and the key, message, keypad and
            // held-text events with low priority.
            Assert.All(new[] { events[0], events[3], events[4], events[5] }, e => Assert.Equal(Priority.niedrig, e.priority));
            Assert.Equal(Priority.mittel, events[1].priority);
        }

        [Fact]
        public void StatusBufferFlagsGiveSecurityCycleAndPlayTexts()
        {
            // The buffer holds 32 two-byte fields; only the low byte of each field is set here.
            byte[] status = new byte[64];
            foreach (int flag in new[] { 3, 4, 9 })
                status[2 * flag] = 1;
            status[2 * 13] = (byte)SecurityModeCH2.EDIT;
            status[2 * 14] = (byte)CycModeCH2.AUTO;
            status[2 * 19] = (byte)LocALocBCodes.TEACH_PLAY_B;
            status[2 * 31] = 0x7f;
            // One STATUS_CMD event carries all 32 fields as numbers, followed by one text event
            // per mode with a text, in the order checked below.
            List<GeneralEventData> events = sdk.Collect(() => sdk.Host.Send(Cmd.NUMERIC_VALUE_BUFFER_COPY, status));

            Assert.Equal((uint)MsgCodes.STATUS_CMD, events[0].code);
            Assert.Equal(32, events[0].data.Length);
            Assert.Equal(0x7f, events[0].data[31]);
            Assert.Equal(new[] { "SecurityCh2Edit.", "CycCh2Auto.", "Ch2Teach." }, events.Skip(1).Select(e => e.text));
            Assert.All(events.Skip(1), e => Assert.Equal((uint)MsgCodes.GEN_ORIGIN_APPLICATION, e.code));

            // Clearing field 4 drops the cycle text though field 14 still says AUTO, and
            // AUTO_PLAY_A in field 19 gives the play text in place of the teach text.
            status[2 * 4] = 0;
            status[2 * 19] = (byte)LocALocBCodes.AUTO_PLAY_A;
            events = sdk.Collect(() => sdk.Host.Send(Cmd.NUMERIC_VALUE_BUFFER_COPY, status));
            Assert.Equal(new[] { "SecurityCh2Edit.", "Ch2Play." }, events.Skip(1).Select(e => e.text));
        }

        [Fact]
        public void UnknownCommandAndShortPayloadAreRefused()
        {
            List<GeneralEventData> events = sdk.Collect(() =>
            {
                // Each refused payload throws ArgumentException and nothing reaches the
                // applications: an unknown command, a one-byte key code, a status buffer two bytes
                // short of 64, and a table whose count of 2 needs 518 bytes but gets 260.
                Assert.Throws<ArgumentException>(() => sdk.Host.Send((Cmd)0x20010, new byte[4]));
                Assert.Throws<ArgumentException>(() => sdk.Host.Send(Cmd.KEY_CODE_SEND, new byte[1]));
                Assert.Throws<ArgumentException>(() => sdk.Host.Send(Cmd.NUMERIC_VALUE_BUFFER_COPY, new byte[62]));
                Assert.Throws<ArgumentException>(() => sdk.Host.Send(Cmd.STRING_TABLE_SEND, new byte[] { 2, 0, 1, 0 }.Concat(new byte[256]).ToArray()));
            });
            Assert.Empty(events);
        }

        [Fact]
        public void ApplicationDataIsPassedOnAndOtherCodesRefused()
        {
            GeneralEventData own = new GeneralEventData { code = (uint)MsgCodes.GEN_ORIGIN_APPLICATION, text = "mine" };
            // Data from an application is passed on only with the GEN_ORIGIN_APPLICATION code; a
            // STATUS_CMD code throws.
            List<GeneralEventData> events = sdk.Collect(() => sdk.Input.HandleDataFromApplication(own));
            Assert.Equal("mine", Assert.Single(events).text);
            Assert.Throws<ArgumentException>(() => sdk.Input.HandleDataFromApplication(new GeneralEventData { code = (uint)MsgCodes.STATUS_CMD }));
        }

        private void SendWindowMessage(int msg, int wParam)
        {
            // Each message goes to the window the SDK handed to the host and is sent from the main
            // form's thread through Invoke.
            Message m = Message.Create(sdk.Host.SdkWindow, msg, (IntPtr)wParam, IntPtr.Zero);
            sdk.MainForm.Invoke((Action)(() => MessageWindow.SendMessage(ref m)));
        }

        /// <summary>Asks the main form's thread until the condition holds.</summary>
        private bool Eventually(Func<bool> condition)
        {
            // Invoke runs each check on the form's thread, where Form.ActiveForm and Focused are
            // read.
            return Sdk.Eventually(() => (bool)sdk.MainForm.Invoke(condition));
        }

        [Fact]
        public void WindowMessagesActOnTheMainForm()
        {
            Form main = sdk.MainForm;
            Form other = new Form();
            // The main form is shown only in this test; the fixture leaves it unshown otherwise.
            Sdk.ShowOnOwnThread(main, f => Application.Run(f));
            main.Invoke((Action)(() => { other.Show(); other.Activate(); main.Enabled = false; }));
            Assert.True(Eventually(() => Form.ActiveForm == other));
            // WM_ACTIVATE with 0 must not bring the main form forward and with 1 it must;
            // Eventually gives false after about two and a half seconds when the condition never
            // holds.
            SendWindowMessage(Win32Defs.WM_ACTIVATE, 0);
            Assert.False(Eventually(() => Form.ActiveForm == main));
            SendWindowMessage(Win32Defs.WM_ACTIVATE, 1);
            Assert.True(Eventually(() => Form.ActiveForm == main));

            // WM_ENABLE sets Enabled from wParam, checked right after the synchronous send.
            SendWindowMessage(Win32Defs.WM_ENABLE, 0);
            Assert.False(main.Enabled);
            SendWindowMessage(Win32Defs.WM_ENABLE, 1);
            Assert.True(main.Enabled);

            // The main form is hidden and not active before WM_SHOWWINDOW and WM_SETFOCUS, so each
            // message has a visible effect to check.
            main.Invoke((Action)(() => { other.Activate(); main.Hide(); }));
            SendWindowMessage(Win32Defs.WM_SHOWWINDOW, 1);
            Assert.True(main.Visible);
            SendWindowMessage(Win32Defs.WM_SETFOCUS, 0);
            Assert.True(Eventually(() => main.Focused));

            main.Invoke((Action)other.Close);
            // The other form is closed first; after WM_CLOSE the main form must be disposed.
            SendWindowMessage(Win32Defs.WM_CLOSE, 0);
            Assert.True(main.IsDisposed);
        }

        [Fact]
        public void CommandLineSwitchesGiveLanguageAndHandle()
        {
            int lang;
            IntPtr handle;
            // /L gives the language and /H the handle, each parsed from the text after the
            // two-character switch.
            PP_Interface.ParseCmdLine(new[] { "/L3", "/H1234" }, out lang, out handle);
            Assert.Equal(3, lang);
            Assert.Equal((IntPtr)1234, handle);
            // After the argument "job" the /L7 switch is not taken and lang keeps int.MaxValue,
            // while /H5 before it still counts.
            PP_Interface.ParseCmdLine(new[] { "/H5", "job", "/L7" }, out lang, out handle);
            Assert.Equal(int.MaxValue, lang);
            Assert.Equal((IntPtr)5, handle);
            // A non-numeric /L value throws FormatException, and a null array
            // ArgumentNullException.
            Assert.Throws<FormatException>(() => PP_Interface.ParseCmdLine(new[] { "/Lde" }, out lang, out handle));
            Assert.Throws<ArgumentNullException>(() => PP_Interface.ParseCmdLine(null, out lang, out handle));
        }
    }
}
