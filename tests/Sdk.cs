using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LicServer;
using NorbeVel.PP_SDK;
using Stubs;
using Xunit;

namespace Tests
{
    [CollectionDefinition("SDK")]
    public class SdkCollection : ICollectionFixture<Sdk>
    {
    }

    /// <summary>
    /// The SDK joined as the example joins it, with the controller and pendant host stand-ins.
    /// PP_Interface and Input are singletons, so they are made once, here. The main form is shown
    /// only by the test of the window messages: under Mono a form left running on another UI
    /// thread keeps the focus from the dialogs.
    /// </summary>
    public class Sdk
    {
        public RobotController Controller = new RobotController();
        public readonly PendantHost Host = new PendantHost();
        public readonly Form MainForm = new Form();
        public readonly List<LicenseCheckEventArgs> Licence = new List<LicenseCheckEventArgs>();
        public readonly Input Input = Input.Exemplar();
        public PP_Interface Pp;

        public Sdk()
        {
            PP_Interface.LicenseChecked += (sender, args) => Licence.Add(args);
            foreach (PollType type in new[] { PollType.B, PollType.I, PollType.D, PollType.R })
                PP_Interface.noOfVar[(int)type] = 100;
            // The refused licence calls Application.Exit on this thread, so it does nothing else.
            Thread start = new Thread(() => Pp = PP_Interface.Exemplar(MainForm, Host.Hwnd, "127.0.0.1", "127.0.0.1"));
            start.Start();
            start.Join();
            Input.PollingEvent += Pp.Read;
            Input.AlarmErrInfoReqEvent += Pp.GetErrAlInfo;
            Pp.ReceivedMsg += Input.HandleDataFromPP;
            FileDialogPP.KeypadInputRequest += Pp.SendKeypadActivation;
            Input.SendingGeneralData += FileDialogPP.KeypadRet_Handler;
        }

        /// <summary>
        /// Shows the form on a UI thread of its own (show is Application.Run or ShowDialog) and
        /// waits until it is up.
        /// </summary>
        public static Thread ShowOnOwnThread<F>(F form, Action<F> show) where F : Form
        {
            ManualResetEvent shown = new ManualResetEvent(false);
            form.Shown += (sender, e) => shown.Set();
            Thread ui = new Thread(() => show(form)) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(10000), "form not shown");
            return ui;
        }

        /// <summary>A new folder, named as on the pendant: upper case, backslashes, no trailing one.</summary>
        public static string PendantFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "PP" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper());
            Directory.CreateDirectory(dir);
            return dir.Replace('/', '\\');
        }

        /// <summary>Asks again for up to two and a half seconds: the window system answers later.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(25);
            }
            return false;
        }

        /// <summary>Collects what Input passes on to the applications while it runs.</summary>
        public List<GeneralEventData> Collect(Action action)
        {
            List<GeneralEventData> events = new List<GeneralEventData>();
            Input.GeneralDelegate collect = (sender, data) => events.Add(new GeneralEventData
            {
                code = data.code, data = data.data, isText = data.isText, text = data.text, priority = data.priority
            });
            Input.SendingGeneralData += collect;
            try
            {
                action();
            }
            finally
            {
                Input.SendingGeneralData -= collect;
            }
            return events;
        }
    }
}
