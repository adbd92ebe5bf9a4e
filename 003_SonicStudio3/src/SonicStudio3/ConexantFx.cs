/*
 * Switches the AEC state by running an external command-line tool in a hidden process on a
 * background worker, with one argument string per call. SetAECState chooses the argument and
 * raises PropertyChanged at once, without waiting for the process to finish.
 */
using System.Diagnostics;
using System.ComponentModel;

namespace SonicStudio3
{
    interface IAECFx : INotifyPropertyChanged
    {
        bool IsAECEnabled();
        void SetAECState(bool bActivate);
    }

    class ConexantFx : IAECFx, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ConexantFx()
        {
        }

        void launchCommand(string args)
        {
            // Each call gets its own BackgroundWorker, so several commands may run at once with no
            // set order between them.
            var workerCommand = new BackgroundWorker();
            workerCommand.DoWork += Worker_DoWork;
            workerCommand.RunWorkerAsync(args);
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.Arguments = (string)e.Argument;
            processInfo.FileName = "C:\\Program Files\\Conexant\\SAII\\SACmd32.exe";
            processInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processInfo.CreateNoWindow = true;
            using (var p = Process.Start(processInfo))
            {
                // Only the worker thread blocks here; launchCommand returns before the tool
                // finishes.
                p.WaitForExit();
            }
        }

        public bool IsAECEnabled()
        {
            return false;
        }

        public void SetAECState(bool bActivate)
        {
            if (bActivate)
            {
                launchCommand("VE 2");
            }
            else
            {
                launchCommand("VE 0");                
            }

            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("AECState"));
        }
    }
}
