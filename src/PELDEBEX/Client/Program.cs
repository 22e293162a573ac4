using System;
using System.Threading;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Main.BusinessPanel;
using PELDEBEX.Client.Framework.Phone.LineManager.EventArgs;
using PELDEBEX.Client.Phone.Manager;

namespace PELDEBEX.Client
{
    /// <summary>
    /// The part of the PELDEBEX shell that hosts the soft-phone module
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            log4net.Config.BasicConfigurator.Configure();

            new ctrlBusinessPanel();
            LineManager lineManager = new LineManager();

            // the shell's status bar
            ManualResetEvent lineLoaded = new ManualResetEvent(false);
            lineManager.AddSupportedEvent(EventKeys.Phone_LineManager_EventKeys_LineStatusChanged, (key, sender, e) =>
            {
                LineStatusArgs args = (LineStatusArgs)e;
                Console.WriteLine("Line status: enabled={0}, connected={1}, account={2}", args.IfEnabled, args.IfConnected, args.Account);
                lineLoaded.Set();
                return null;
            });

            Actions.PerformAction(ModuleKeys.Phone_LineManager_Modules_LineManager, ActionKeys.Phone_LineManager_SupportedKeys_Load, null, null);

            // the address book opens the dialer once the line has loaded
            lineLoaded.WaitOne();
            Actions.PerformAction(ModuleKeys.Phone_LineManager_Modules_LineManager, ActionKeys.Phone_LineManager_SupportedKeys_DialerLoad, null, new DialerLoadArgs(CommonDB.Entries));

            Console.WriteLine("Press Enter to exit.");
            Console.ReadLine();
            // unloads the line, closing the dialer
            lineManager.CloseModule();
        }
    }
}
