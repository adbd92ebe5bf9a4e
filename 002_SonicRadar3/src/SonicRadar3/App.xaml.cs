/*
 * Allows only one copy of the program per user session, reads an optional warning text from the
 * first command-line argument, and loads the UI language resources before it shows the main
 * window. When no argument is given, a worker thread ties the app's lifetime to "SS3Svc32"
 * processes in the same session, and shuts the app down once none is left. Application_Exit sets
 * isShuttingDown, which ends that thread's loop. The language manager is released when the
 * dispatcher starts shutting down.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;


namespace SonicRadar3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created only after the single-instance check passes, so it stays null when startup
        /// returns early.
        /// </summary>
        LanguageManager.Manager appLanguageManager = null;
        /// <summary>
        /// Written on the UI thread by Application_Exit and polled by the watcher thread started in
        /// WaitForLauncherExit.
        /// </summary>
        private bool isShuttingDown = false;

        public string TextWarning{ get; set;}

        private void App_Startup(object sender, StartupEventArgs e)
        {
            Process currentProcess = Process.GetCurrentProcess();

            // Filtering by session as well as name means a copy running in another user's session
            // does not count. The list always includes the current process, hence the test for
            // more than one.
            List<Process> runningInstances = Process.GetProcesses()
                        .Where(process => process.ProcessName == currentProcess.ProcessName)
                        .Where(process => process.SessionId == currentProcess.SessionId).ToList();

            if(runningInstances.Count() > 1)
            {
                // Shutdown returns to this handler, so the remaining startup steps and the main
                // window, shown at the end of this handler, are skipped here.
                App.Current.Shutdown();
                return;
            }

            TextWarning = null;
            // Only the first argument is used. Any non-null value also turns off the launcher
            // watch below.
            if(e.Args.Count() >= 1)
                TextWarning = e.Args[0];

            appLanguageManager = new LanguageManager.Manager(LanguageManager.Manager.LocalizationResourceType.LocalizationFileGenerated);
            appLanguageManager.InitializeUILanguage(Resources);
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            Win32Helpers.Shell.SetCurrentProcessExplicitAppUserModelID("ObroDor COMPUTER INC.SS3.SonicRadar3");

            // Without an argument, the app stays open only while an SS3Svc32 process exists in
            // this session.
            if (TextWarning ==  null)
                WaitForLauncherExit();

            new MainWindow().Show();
        }

        private void WaitForLauncherExit()
        {           
            // Polling runs off the UI thread so that waiting on the host process never blocks the
            // window.
            Thread thread = new Thread(() =>
            {
                        
                Process currentProcess = Process.GetCurrentProcess();

                int nbHostInstances = 0;
                // While a host process is found, the loop waits on the first one and then queries
                // again, so another host still keeps the app alive. When none is found, it posts a
                // shutdown and the loop ends.
                do
                {
                    var hostProcesses = Process.GetProcessesByName("SS3Svc32")
                        .Where(process => process.SessionId == currentProcess.SessionId);

                    nbHostInstances = hostProcesses.Count();

                    if (nbHostInstances >= 1)
                    {
                        bool hostExited = false;
                        while(!isShuttingDown && !hostExited)
                        {
                            // A 100 ms timeout lets isShuttingDown be checked about ten times a
                            // second rather than blocking until the host exits.
                            hostExited = hostProcesses.First().WaitForExit(100);
                        } 
                    }
                    else
                    {
                        // Launch shutdown on UI thread
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            App.Current.Shutdown();
                        }));
                    }

                } while(nbHostInstances >= 1 && !isShuttingDown);
            });
            thread.Start();
        }
         
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Lets the watcher thread leave its wait loop once the application exits.
            isShuttingDown = true;
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // Null when App_Startup shut down a duplicate instance before creating the manager.
            if(appLanguageManager != null)
                appLanguageManager.UninitializeUILanguage();

        }

    }
}
