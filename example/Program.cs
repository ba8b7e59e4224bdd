using System;
using System.Windows.Forms;
using NorbeVel.PP_SDK;

namespace Example
{
    /// <summary>
    /// A pendant application: starts the SDK as the pendant host starts it ("/L<language> /H<host window>")
    /// and joins the poller and the message dispatcher to it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            int language;
            IntPtr host;
            PP_Interface.ParseCmdLine(args, out language, out host);
            Form form = new Form { Text = "Pendant application" };
            PP_Interface.LicenseChecked += (sender, licence) => Console.WriteLine("Licence state: " + licence.State);

            PP_Interface pp = PP_Interface.Exemplar(form, host);
            Input input = Input.Exemplar();
            input.PollingEvent += pp.Read;
            input.AlarmErrInfoReqEvent += pp.GetErrAlInfo;
            pp.ReceivedMsg += input.HandleDataFromPP;
            FileDialogPP.KeypadInputRequest += pp.SendKeypadActivation;
            input.SendingGeneralData += FileDialogPP.KeypadRet_Handler;

            Application.Run(form);
        }
    }
}
