using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using NhBaseConfig;

namespace PellaRen
{
    /// <summary>
    /// Mirrors the Win32 COPYDATASTRUCT layout, so the field order and the sequential layout must
    /// stay as they are for marshalling to work.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        /// <summary>
        /// Pointer-sized value that carries the command code on both 32-bit and 64-bit processes.
        /// </summary>
        public IntPtr dwData;
        public int cbData;// cbData = Len
        /// <summary>
        /// Points at the payload of cbData bytes. It is only valid while the sending side is
        /// blocked in its send call.
        /// </summary>
        public IntPtr lpData;
    }

    /// <summary>
    /// Payload that carries only a sub-message code.
    /// </summary>
    public struct NhSMData
    {
        public ENhSMData SubMessage;

        public NhSMData(ENhSMData message)
        {
            SubMessage = message;
        }
    }

    /// <summary>
    /// Payload that pairs a sub-message code with a boolean flag.
    /// </summary>
    public struct NhSMBoolData
    {
        public ENhSMData SubMessage;
        public bool Data;

        public NhSMBoolData(ENhSMData message, bool data)
        {
            SubMessage = message;
            Data = data;
        }
    }

    /// <summary>
    /// Payload that pairs a sub-message code with a preset identifier.
    /// </summary>
    public struct NhSMPresetData
    {
        public ENhSMData SubMessage;
        public int PresetID;

        public NhSMPresetData(ENhSMData message, int data)
        {
            SubMessage = message;
            PresetID = data;
        }
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// When set, the window stays hidden and errors are written to the console instead of being
        /// thrown.
        /// </summary>
        public static bool noUI = false;
        public static bool noFX = false;
        /// <summary>
        /// Makes the config window close itself about one second after loading, unless launcher
        /// commands keep pushing the close back.
        /// </summary>
        public static bool delayedShutdown = false;

        public static String command = "";
        public static UInt32 message = 0;
        public static UInt32 launcherMessage = 0;

        public static System.Windows.Point location = new System.Windows.Point();
        public static int width = 0;
        public static int height = 0;
        public static float opacity = 0;

        /// <summary>
        /// Re-entrancy counter for CheckNhLauncherState. Only the call that raises it from 0 to 1
        /// does the work.
        /// </summary>
        public static int nhStateCount = 0;
        public static System.Threading.Timer nhStateTimer = null;

        public static ELanguage language;
        /// <summary>
        /// -1 means no preset has been chosen yet.
        /// </summary>
        public static int activePresetID = -1;
        public static int advancedActivePresetID = -1;

        /// <summary>
        /// Relative path, so it resolves against the process's current directory and not the
        /// executable's folder.
        /// </summary>
        public static String xmlParameters = "Parameters.xml";

        /// <summary>
        /// Writes to a temporary file first and then swaps it in, so a failed serialization leaves
        /// the previous settings file untouched.
        /// </summary>
        public static void SerializeToXML(Parameters p)
        {
            /* Serializer */
            XmlSerializer serializer = new XmlSerializer(typeof(Parameters));
            String tempPath = ".temp";
            /* save */
            using (StreamWriter w = File.CreateText(tempPath))
            {
                // An exception here escapes before the delete, so the existing settings file
                // survives. The partly written ".temp" file is left on disk.
                serializer.Serialize(w, p);
                w.Close();
            }
            // File.Move fails if the destination exists, so the old file has to be removed first.
            // A crash between the delete and the move leaves only ".temp" on disk.
            if (File.Exists(xmlParameters))
            {
                File.Delete(xmlParameters);
            }
            File.Move(tempPath, xmlParameters);
        }

        /// <summary>
        /// Returns null when reading fails in no-UI mode. In UI mode the exception propagates to
        /// the caller.
        /// </summary>
        public static Parameters DeserializeFromXML()
        {
            Parameters p = null;

            FileInfo f = new FileInfo(xmlParameters);

            /* Serializer */
            XmlSerializer serializer = new XmlSerializer(typeof(Parameters));
            try
            {
                using (StreamReader r = f.OpenText())
                {
                    p = (Parameters)serializer.Deserialize(r);
                    r.Close();
                }
            }
            catch (Exception e)
            {
                // With no UI there is nobody to show an error to, so the failure is only logged
                // and the caller receives null.
                if (noUI)
                {
                    Console.WriteLine("Deserialize Exception : " + e.Message);
                }
                else
                {
                    throw e;
                }
            }
            return p;
        }



        /// <summary>
        /// Timer callback that runs on a thread-pool thread. It ends the process once the main
        /// window is gone.
        /// </summary>
        public static void CheckNhLauncherState(Object o)
        {
            try
            {
                // The timer may fire again while an earlier check is still blocked on the
                // dispatcher. Overlapping calls see a count above 1 and skip the check.
                if (Interlocked.Increment(ref nhStateCount) == 1)
                {
                    if (noUI)
                    {
                        Window mainWindow = App.Current.MainWindow;
                        if (mainWindow == null)
                        {
                            // In no-UI mode the main window is read straight from the timer thread
                            // without marshalling to the UI thread.
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        Window mainWindow = App.Current.MainWindow;

                        bool ret = IsWindowAlive(mainWindow);

                        if (ret == false)
                        {
                            // The exit runs on the UI thread, so it waits behind any work already
                            // queued there.
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                Environment.Exit(0);
                            });
                        }
                    }

                    // The count is reset only on a normal finish. If an exception is thrown above,
                    // the count stays above zero and every later tick skips the check.
                    Interlocked.Exchange(ref nhStateCount, 0);
                }
            }
            catch (Exception ex)
            {
                App.LogToFile("CheckNhLauncherState : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false when there is no window, or when the main window looked up on the UI
        /// thread is null.
        /// </summary>
        private static bool IsWindowAlive(Window win)
        {
            bool ret = true;
            if (win == null)
            {
                ret = false;
            }
            else if (!win.Dispatcher.CheckAccess())
            {
                // The window type name is passed only to satisfy the delegate signature;
                // IsWindowAliveDispatch ignores it.
                object[] args = { win.GetType().Name };
                // Synchronous marshal to the UI thread. It blocks this timer thread until the
                // dispatcher runs the lookup.
                Window w = Application.Current.Dispatcher.Invoke((Func<String, Window>)IsWindowAliveDispatch, args) as Window;
                if (w == null)
                {
                    ret = false;
                }
                else
                {
                    // Only the result of the null test matters. The reassigned local is not used
                    // afterwards.
                    win = w;
                }
            }
            return ret;
        }

        /// <summary>
        /// Has to run on the UI thread, because Application.MainWindow is owned by the dispatcher.
        /// </summary>
        private static Window IsWindowAliveDispatch(String name)
        {
            return App.Current.MainWindow;
        }

        /// <summary>
        /// Idempotent: the timer is created once and then checks every 30 s, with the first check
        /// after 30 s.
        /// </summary>
        public static void LaunchNhLauncherCheck()
        {
            if (nhStateTimer == null)
            {
                TimerCallback c = new TimerCallback(CheckNhLauncherState);
                nhStateTimer = new System.Threading.Timer(c, null, 30000, 30000);
            }
        }

        #region Logging
        /// <summary>
        /// Does nothing unless logging is enabled in Config. The log is written next to the
        /// executable, not in the working directory.
        /// </summary>
        public static void LogToFile(String msg)
        {
            if (Config.Instance().EnableLog)
            {
                DateTime localDate = DateTime.Now;
                string exeLocation = AppDomain.CurrentDomain.BaseDirectory;
                // AppendAllText opens and closes the file on each call, so frequent logging adds
                // one file open per message.
                File.AppendAllText(exeLocation + "\\" + "PellaRen.log", localDate.ToString() + " : " + msg + Environment.NewLine);
            }
        }
        #endregion Logging
    }
}
