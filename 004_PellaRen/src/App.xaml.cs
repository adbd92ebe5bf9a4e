/*
 * Starts the application, keeps its settings and log in a per-user folder, and either runs a
 * one-shot command from the launch arguments or carries on with normal startup. App_Startup
 * rebuilds the settings and log paths under local application data. It copies a default settings
 * file from beside the executable when the user has none, then passes the arguments to HandleArgs.
 * Most commands load the settings with DeserializeFromXML, change one field and write them back
 * with SerializeToXML. They then either shut down at once or set noUI and delayedShutdown and
 * return. A thirty-second timer started by LaunchNhLauncherCheck exits the process once the main
 * window is gone.
 */
namespace PellaRen
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
        /// <summary>
        /// Holds a bare file name until App_Startup prefixes it with the per-user folder.
        /// DeserializeFromXML and SerializeToXML both read this field, so they use a full path only
        /// after startup has run.
        /// </summary>
        static string serializeXMLFileName = "appParameters.avx";
        /// <summary>
        /// Same bare name, later prefixed with the executable's directory; that copy only seeds the
        /// per-user file when the per-user file does not exist yet.
        /// </summary>
        static string defaultSerializeXMLFileName = "appParameters.avx";
        /// <summary>
        /// Appended to by LogToFile; until App_Startup prefixes it, the bare name resolves against
        /// the process's current directory.
        /// </summary>
        static string logFileName = "appfile.log";
        public static bool noUI = false;                                // Flag to indicate if UI will be hide or not
        public static bool delayedShutdown = false;                     // Flag to indicate if shutdown will be delayed
        /// <summary>
        /// Set by HandleArgs to the first argument in lower case; it stays empty when the
        /// application starts with no arguments.
        /// </summary>
        public static string command = "";                              // Launch command
        public static bool noFX = false;
        public static uint message = 0;
        public static uint launcherMessage = 0;

        public static System.Windows.Point location = new System.Windows.Point();
        public static int width = 0;
        public static int height = 0;
        public static float opacity = 0;

        /// <summary>
        /// Re-entry guard for CheckNhLauncherState: only the callback that raises it from 0 to 1
        /// runs the check, and that callback sets it back to 0 when done.
        /// </summary>
        public static int nhStateCount = 0;
        /// <summary>
        /// Created once by LaunchNhLauncherCheck; the static reference keeps the timer alive for
        /// the life of the process.
        /// </summary>
        public static System.Threading.Timer nhStateTimer = null;

        public static NhBaseConfig.ELanguage language;
        public static int activePresetID = -1;
        public static int advancedActivePresetID = -1;

        public static string xmlParameters = "Parameters.xml";

		/// On application startup
		private void App_Startup(object sender, System.Windows.StartupEventArgs e)
		{
			// Any exception in the steps below is logged and shuts the application down, whether
			// it comes from folder creation, the copy, argument handling or resource loading.
			try
			{
                // Settings and log both live in a fixed sub-folder of the per-user local
                // application data folder.
                string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                folderPath += "\\SR11.2.4";
                
                serializeXMLFileName = folderPath + "/" + serializeXMLFileName;
                logFileName = folderPath + "/" + logFileName;

                // The folder has to exist before the copy below and before LogToFile appends to a
                // file inside it.
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }

                // The executable's own directory is where the default settings file is looked for.
                string executingFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string currentPath = System.IO.Path.GetDirectoryName(executingFile);

                defaultSerializeXMLFileName = currentPath + "/" + defaultSerializeXMLFileName;
                // Copies only when the user has no settings and a default exists, so an existing
                // user file is never overwritten. When neither file exists, DeserializeFromXML
                // later builds fresh defaults instead.
                if (!System.IO.File.Exists(serializeXMLFileName) && System.IO.File.Exists(defaultSerializeXMLFileName))
                {
                    System.IO.File.Copy(defaultSerializeXMLFileName, serializeXMLFileName);
                }

                // HandleArgs runs before the resources load. A Shutdown call inside it does not
                // return early from this handler, so the steps below still run.
                if ((e != null) && (e.Args != null) && (e.Args.Length > 0))
                {
                    HandleArgs(e.Args);
                }

                string strCompanyName = "SR1";
                // The prefix plus "BaseConfig" is the location passed to LoadResources for both
                // dictionaries; the theme dictionary is loaded first.
                string strBaseConfigNamespace = strCompanyName + "BaseConfig";
                NhBaseConfig.NhBaseConfig.LoadResources(strBaseConfigNamespace, "ROGTheme.xaml");
                NhBaseConfig.NhBaseConfig.LoadResources(strBaseConfigNamespace, "BaseUIResources.xaml");

				// The language is read from the launcher and selects the matching string
				// dictionary.
				NhBaseConfig.ELanguage CurrentLanguage = NhBaseConfig.NhLauncher.GetCurrentLanguage();
				NhBaseConfig.NhBaseConfig.SetLanguageResourceDictionary(CurrentLanguage);

                // Avoid more than one process to run the application
                if (noUI == false)
				{
					// Processes with the same name are counted on this machine; more than one
					// means another instance is running, so this one logs and shuts down. Runs
					// that set noUI through /hide or a settings command skip the check and can run
					// beside an open instance.
					System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
					System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName, currentProcess.MachineName);
					if (processes.Length > 1)
					{
                        LogToFile("Error: More than one process in this machine!");
						this.Shutdown();
					}
				} // if(!noUI)
			} // try
			catch (System.Exception exc)
			{
                LogToFile("Error Exception: " + exc.Message);
				this.Shutdown();
			}
		} // App_Startup

        /// <summary>
        /// App_Startup calls this only with at least one argument, and args[0] is read without a
        /// check. The command is lowercased, but the values after it are compared or parsed as
        /// given: "/SMState TRUE" turns the setting off, because only the exact string "true" turns
        /// it on.
        /// </summary>
        public void HandleArgs(string[] args)
        {
            command = args[0].ToLower();
            // Pushes every stored setting to the launcher in one pass, then shuts down without
            // writing the file back, so the smoothness applied to the presets below stays in
            // memory only.
            if (command == "/loadparameters")
            {           
                Parameters p = DeserializeFromXML();
                Preset ap = null;
                
                // DeserializeFromXML never returns null, so p is used here without a check.
                NhBaseConfig.NhLauncher.SetOpacity(p.Opacity);
                NhBaseConfig.NhLauncher.SetPosition(p.Position);
                NhBaseConfig.NhLauncher.SetSize(p.Size);
                // Gives every preset the stored smoothness and then activates it on the preset
                // whose ID is ActivePresetID.
                p.ActiveSmoothness(p.Smoothness);

                NhBaseConfig.NhLauncher.SetHideKey(p.HideKey);
                NhBaseConfig.NhLauncher.SetOpacityMinusKey(p.OpacityMinusKey);
                NhBaseConfig.NhLauncher.SetOpacityPlusKey(p.OpacityPlusKey);
                NhBaseConfig.NhLauncher.SetSwitchOverlayPosKey(p.SwitchOverlayPosKey);
                NhBaseConfig.NhLauncher.SetAdjustOverlaySizeKey(p.AdjustOverlaySizeKey);
                NhBaseConfig.NhLauncher.SetSwitchEnhancerKey(p.SwitchEnhancerKey);
                NhBaseConfig.NhLauncher.SetActivateAudiodFilteringKey(p.ActivateAudiodFilteringKey);

                // The model is sent as its numeric enum value; with kModel_None, bar opacity and
                // colour are not sent at all.
                NhBaseConfig.NhLauncher.SetBarModel((uint)p.BarModel);
                if (p.BarModel != EModel.kModel_None)
                {
                    NhBaseConfig.NhLauncher.SetBarOpacity(p.BarOpacity);

                    // Use the color of the active enhancer
                    ap = p.PresetManager.GetPresetFromID(p.ActivePresetID);
                    // The first enabled enhancer, checked in order 1 to 4, supplies the colour:
                    // with enhancers 2 and 3 both on, enhancer 2's colour is sent. With none on,
                    // no enhancer colour is sent.
                    if (ap != null)
                    {
                        if (ap.Enhancer1 != null && ap.Enhancer1.State)
                        {
                            NhBaseConfig.NhLauncher.SetBarColor(ap.Enhancer1BarRGBColor);
                        }
                        else if (ap.Enhancer2 != null && ap.Enhancer2.State)
                        {
                            NhBaseConfig.NhLauncher.SetBarColor(ap.Enhancer2BarRGBColor);
                        }
                        else if (ap.Enhancer3 != null && ap.Enhancer3.State)
                        {
                            NhBaseConfig.NhLauncher.SetBarColor(ap.Enhancer3BarRGBColor);
                        }
                        else if (ap.Enhancer4 != null && ap.Enhancer4.State)
                        {
                            NhBaseConfig.NhLauncher.SetBarColor(ap.Enhancer4BarRGBColor);
                        }
                    } // if (ap != null)
                    // A monochrome bar takes the colour chosen in the Advanced window.
                    if (!p.UseEnhancerColor)
                    {
                        // This runs after the enhancer choice, so when UseEnhancerColor is false
                        // it replaces any enhancer colour just sent.
                        NhBaseConfig.NhLauncher.SetBarColor(p.BarRGBColor);
                    }
                } // if (p.BarModel != EModel.kModel_None)

                // Looks up the preset again when the bar branch was skipped. It is null only for
                // the None model.
                if ((ap == null) && (p != null) && (p.PresetManager != null))
                {
                    ap = p.PresetManager.GetPresetFromID(p.ActivePresetID);
                }
                if ((ap != null) && (p != null))
                {
                    // Runs for every bar model, using the preset found by either lookup.
                    ap.UpdateAll(p.UseEnhancerColor);
                }

                // Requests shutdown at once, ending the one-shot run.
                Shutdown();
                return;
            }
            else if (command == "/hide")
            {
                // Only sets the flag and returns. Startup then continues, and App_Startup skips
                // its single-instance check.
                noUI = true;
                return;
            }
            else if (command == "/show")
            {
                // Clears the flag and returns, so startup continues with the single-instance check
                // in place.
                noUI = false;
                return; 
            }
            else if (command == "/smstate")
            {
                // Writes the on/off value into the settings store. Any value other than the exact
                // string "true" turns it off. With no value the command only logs, but it still
                // sets noUI and delayedShutdown.
                if (args.Length > 1)
                {
                    string cmd = args[1];
                    NahimicSettingsControlLib.INSStore NahimicStore;
                    // OpenStore fills the store through its out parameter, and OpenSetting then
                    // picks the enable setting from that store.
                    NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.OpenStore(out NahimicStore);

                    NahimicSettingsControlLib.INSSetting NahimicSetting;
                    NahimicStore.OpenSetting(NahimicSettingsControlLib.ENahimicSetting.kNMEnableSonicRadar, out NahimicSetting);

                    if (cmd == "true")
                    {
                        NahimicSetting.SetBoolSetting(true);
                    }
                    else
                    {
                        NahimicSetting.SetBoolSetting(false);
                    }
                }
                else
                {
                    LogToFile("/SMState argument in launch of PellaRen.exe But no State");
                    System.Console.WriteLine("/SMState argument in launch of PellaRen.exe But no State");
                }
                noUI = true;
                delayedShutdown = true;
                return;
            }
            else if (command == "/smprocessingstate")
            {
                // Same flow as /smstate, but for the processing setting.
                if (args.Length > 1)
                {
                    string cmd = args[1];
                    NahimicSettingsControlLib.INSStore NahimicStore;
                    NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.OpenStore(out NahimicStore);

                    NahimicSettingsControlLib.INSSetting NahimicSetting;
                    // The only difference from /smstate is the setting ID opened here.
                    NahimicStore.OpenSetting(NahimicSettingsControlLib.ENahimicSetting.kNMEnableSonicRadarProcessing, out NahimicSetting);

                    if (cmd == "true")
                    {
                        NahimicSetting.SetBoolSetting(true);
                    }
                    else
                    {
                        NahimicSetting.SetBoolSetting(false);
                    }
                }
                else
                {
                    LogToFile("/SMProcessingState argument in launch of PellaRen.exe But no State");
                    System.Console.WriteLine("/SMProcessingState argument in launch of PellaRen.exe But no State");
                }
                noUI = true;
                delayedShutdown = true;
                return;
            }
            else if (command == "/gd")
            {
                // Records the game name. When game detection is on and the game's PresetID
                // resolves to a preset, that preset becomes active and is applied. AddGame returns
                // null for a name contained in this executable's file name, and then nothing
                // changes apart from the save.
                if (args.Length > 1)
                {
                    string gn = args[1];
                    Parameters p = DeserializeFromXML();
                    // Only GamesManager can really be null here, because DeserializeFromXML checks
                    // PresetManager and its four presets but not GamesManager.
                    if (p != null && p.GamesManager != null && p.PresetManager != null)
                    {
                        var g = p.GamesManager.AddGame(gn);
                        if (g != null && p.GameDetectionActivated)
                        {
                            var preset = p.PresetManager.GetPresetFromID(g.PresetID);
                            if (preset != null)
                            {
                                p.ActivePresetID = g.PresetID;
                                preset.UpdateAll(p.UseEnhancerColor);
                            }
                        }
                    }
                    // The settings are written back in every case, including when the game was
                    // only appended to the list.
                    SerializeToXML(p);
                }
                else
                {
                    LogToFile("/GD argument in launch of PellaRen.exe But no game Name");
                    System.Console.WriteLine("/GD argument in launch of PellaRen.exe but no game Name");
                }
                // Shuts down at once, with no UI.
                Shutdown();
                return;
            }
            else if (command == "/position")
            {
                // Needs two values, x then y; with only one, the command just logs.
                if (args.Length > 2)
                {
                    string xp = args[1];
                    string yp = args[2];
                    try
                    {
                        // The en-US culture fixes '.' as the decimal separator whatever the system
                        // culture is: "/position 0.5 0.7" stores Point(0.5, 0.7).
                        var ci = new System.Globalization.CultureInfo("en-US");
                        float x = float.Parse(xp, System.Globalization.NumberStyles.Any, ci);
                        float y = float.Parse(yp, System.Globalization.NumberStyles.Any, ci);
                        var op = new System.Windows.Point(x, y);
                        Parameters p = DeserializeFromXML();
                        if (p != null)
                        {
                            p.Position = op;
                        }
                        // The file is rewritten only after both values parse, because a parse
                        // failure jumps to the catch before loading or saving.
                        SerializeToXML(p);
                    }
                    catch (System.Exception exc)
                    {
                        LogToFile("/position invalide argument in launch of PellaRen.exe: " + exc.Message);
                        System.Console.WriteLine("/position invalide argument in launch of PellaRen.exe: " + exc.Message);
                    }
                }
                else
                {
                    LogToFile("/position argument in launch of PellaRen.exe But not enough position parameters");
                    System.Console.WriteLine("/position argument in launch of PellaRen.exe but not enough position parameters");
                }
                // noUI and delayedShutdown are set whether or not parsing succeeded.
                noUI = true;
                delayedShutdown = true;
                return;
            }
            else if (command == "/opacity")
            {
                // Same pattern with one double: "/opacity 0.6" stores Opacity = 0.6.
                if (args.Length > 1)
                {
                    string xo = args[1];
                    try
                    {
                        var ci = new System.Globalization.CultureInfo("en-US");
                        double x = double.Parse(xo, System.Globalization.NumberStyles.Any, ci);
                        Parameters p = DeserializeFromXML();
                        if (p != null)
                        {
                            p.Opacity = x;
                        }
                        SerializeToXML(p);
                    }
                    catch (System.Exception exc)
                    {
                        LogToFile("/opacity invalide argument in launch of PellaRen.exe: " + exc.Message);
                        System.Console.WriteLine("/opacity invalide argument in launch of PellaRen.exe: " + exc.Message);
                    }
                }
                else
                {
                    LogToFile("/opacity argument in launch of PellaRen.exe But not enough opacity parameters");
                    System.Console.WriteLine("/opacity argument in launch of PellaRen.exe but not enough opacity parameters");
                }
                noUI = true;
                delayedShutdown = true;
                return;
            }
            else if (command == "/size")
            {
                // Same pattern with one float stored in Size: "/size 0.2" stores 0.2f.
                if (args.Length > 1)
                {
                    string xs = args[1];
                    try
                    {
                        var ci = new System.Globalization.CultureInfo("en-US");
                        float x = float.Parse(xs, System.Globalization.NumberStyles.Any, ci);
                        Parameters p = DeserializeFromXML();
                        if (p != null)
                        {
                            p.Size = x;
                        }
                        SerializeToXML(p);
                    }
                    catch (System.Exception exc)
                    {
                        LogToFile("/size invalide argument in launch of PellaRen.exe: " + exc.Message);
                        System.Console.WriteLine("/size invalide argument in launch of PellaRen.exe: " + exc.Message);
                    }
                }
                else
                {
                    LogToFile("/size argument in launch of PellaRen.exe But not enough size parameters");
                    System.Console.WriteLine("/size argument in launch of PellaRen.exe but not enough size parameters");
                }
                noUI = true;
                delayedShutdown = true;
                return;
            }
            else if (command == "/nextenhancer")
            {
                // Moves the active preset on to its next enhancer and saves. DeserializeFromXML
                // always returns a PresetManager, so this block runs every time.
                Parameters p = DeserializeFromXML();
                if (p != null && p.PresetManager != null)
                {
                    Preset ap = p.PresetManager.GetPresetFromID(p.ActivePresetID);
                    if (ap != null)
                    {
                        ap.ActiveNextEnhancer(p.UseEnhancerColor);
                    }
                    noUI = true;
                    delayedShutdown = true;
                    SerializeToXML(p);
                    return;
                }
            }
            else if (command == "/toggleenhancerstate")
            {
                // Flips the saved filtering flag and the preset's enhancer state together, but
                // only when the active preset is found; the file is saved in either case.
                Parameters p = DeserializeFromXML();
                if (p != null && p.PresetManager != null)
                {
                    Preset ap = p.PresetManager.GetPresetFromID(p.ActivePresetID);
                    if (ap != null)
                    {
                        // Same as the launcher's ToggleAudioFiltering command.
                        p.EnableAudioFiltering = !p.EnableAudioFiltering;
                        ap.ToggleAudioEnhancerState();
                    }
                }
                SerializeToXML(p);
                noUI = true;
                delayedShutdown = true;
                return;
            }
            else
            {
                // Unknown commands log, write to the console and request shutdown.
                LogToFile("Invalid arguments in launch of PellaRen.exe");
                System.Console.WriteLine("Invalid arguments in launch of PellaRen.exe");
                Shutdown();
            }
        } // HandleArgs

        /// <summary>
        /// Overwrites the settings file with the whole Parameters object; opening the StreamWriter
        /// truncates any existing file. Any error is only logged, so callers get no signal that the
        /// save failed.
        /// </summary>
        public static void SerializeToXML(Parameters appParameters)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer Ser = new System.Xml.Serialization.XmlSerializer(typeof(Parameters));
                System.IO.TextWriter tr = new System.IO.StreamWriter(serializeXMLFileName);
                Ser.Serialize(tr, appParameters);
                tr.Close();
            }
            catch (System.Exception exc)
            {
                LogToFile(exc.Message);
            }
        } // SerializeToXML

        /// <summary>
        /// Always returns a usable object. A loaded object counts only if PresetManager and all
        /// four presets are present; a missing file stops the retries at once; after repeated
        /// failures a fresh Parameters with new managers and Preset1 active is returned.
        /// </summary>
        public static Parameters DeserializeFromXML()
        {
            Parameters p = null;
            bool success = false;

            if (p == null)
            {
                // Up to 10 attempts, with a 50 ms sleep after each failure: at most 10 × 50 = 500
                // ms of waiting before falling back to defaults.
                for (int i = 0; (i < 10) && !success; ++i)
                {
                    try
                    {
                        System.Xml.Serialization.XmlSerializer Ser = new System.Xml.Serialization.XmlSerializer(typeof(Parameters));
                        using (System.IO.TextReader tr = new System.IO.StreamReader(serializeXMLFileName))
                        {
                            p = (Parameters)Ser.Deserialize(tr);
                        }
                        // This check turns a partly filled file into a failed attempt, so callers
                        // get either all four presets or defaults.
                        if ((p == null) || (p.PresetManager == null) || (p.PresetManager.Preset1 == null) || (p.PresetManager.Preset2 == null) || (p.PresetManager.Preset3 == null) || (p.PresetManager.Preset4 == null))
                        {
                            throw new System.Exception("invalide appParameters in DeserializeFromXML, take default value!");
                        }
                        success = true;
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        success = true; // Generate a new set of parameters after that
                    }
                    catch (System.Exception exc)
                    {
                        LogToFile(exc.Message);
                        // Clearing p keeps a rejected object from being returned if every later
                        // attempt also fails.
                        p = null;
                    }
                    
                    if (!success)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }

            if (p == null)
            {
                LogToFile("Generate new set of parameters");
                // Defaults come from the Parameters field initializers, plus new managers and
                // Preset1's ID as the active preset. Nothing is written to disk here; the file
                // appears on the next SerializeToXML.
                p = new Parameters();
                p.PresetManager = new PresetManager();
                p.ActivePresetID = p.PresetManager.Preset1.ID;
                p.GamesManager = new GamesManager();
                
            }
            return p;
        } // DeserializeFromXML

        public static void LogToFile(string textToLog)
        {
            // AppendText creates the file when it is missing and adds one line of the form "<local
            // time> : <text>", with the time in the current culture's default format.
            using (System.IO.StreamWriter sw = System.IO.File.AppendText(logFileName))
            {
                string log = System.String.Format("{0} : {1}", System.DateTime.Now, textToLog);
                sw.WriteLine(log);
            }
        }

        
        /// <summary>
        /// Logs any exception that reaches the UI dispatcher and marks it handled, so WPF does not
        /// end the application over it.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogToFile(e.Exception.Message);
            e.Handled = true;
        }

        /// <summary>
        /// Timer callback run on a thread-pool thread. The call that raises the counter to 1 does
        /// the check; an overlapping call sees 2 or more and does nothing. The counter goes back to
        /// 0 only when the check finishes.
        /// </summary>
        public static void CheckNhLauncherState(object state)
        {
            try
            {
                if (System.Threading.Interlocked.Increment(ref nhStateCount) == 1)
                {
                    // Without a UI, having no main window ends the process straight away.
                    if (noUI)
                    {
                        System.Windows.Window mainWindow = App.Current.MainWindow;
                        if (mainWindow == null)
                        {
                            System.Environment.Exit(0);
                        }
                    }
                    else
                    {
                        System.Windows.Window mainWindow = App.Current.MainWindow;

                        // With a UI, IsWindowAlive decides, and the exit is sent through the
                        // dispatcher so it runs on the UI thread.
                        bool ret = IsWindowAlive(mainWindow);

                        if (ret == false)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke((System.Action)delegate
                            {
                                System.Environment.Exit(0);
                            });
                        }
                    }

                    System.Threading.Interlocked.Exchange(ref nhStateCount, 0);
                }
            }
            catch (System.Exception ex)
            {
                App.LogToFile("CheckNhLauncherState : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false for a null window. When called away from the window's thread, it asks the
        /// UI thread for the current MainWindow and returns false if that is null. On the window's
        /// own thread, a non-null window gives true.
        /// </summary>
        private static bool IsWindowAlive(System.Windows.Window win)
        {
            bool ret = true;
            if (win == null)
            {
                ret = false;
            }
            else if (!win.Dispatcher.CheckAccess())
            {
                object[] args = { win.GetType().Name };
                // Dispatcher.Invoke blocks the timer thread until the UI thread has read
                // MainWindow.
                System.Windows.Window w = System.Windows.Application.Current.Dispatcher.Invoke((System.Func<string, System.Windows.Window>)IsWindowAliveDispatch, args) as System.Windows.Window;
                if (w == null)
                {
                    ret = false;
                }
                else
                {
                    win = w;
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke and returns the application's current
        /// main window.
        /// </summary>
        private static System.Windows.Window IsWindowAliveDispatch(string name)
        {
            return App.Current.MainWindow;
        }

        /// <summary>
        /// Starts the check only once, so later calls do nothing while the timer exists. The first
        /// check runs 30 000 ms after this call and then every 30 000 ms.
        /// </summary>
        public static void LaunchNhLauncherCheck()
        {
            if (nhStateTimer == null)
            {
                System.Threading.TimerCallback c = new System.Threading.TimerCallback(CheckNhLauncherState);
                nhStateTimer = new System.Threading.Timer(c, null, 30000, 30000);
            }
        }
    }
}
