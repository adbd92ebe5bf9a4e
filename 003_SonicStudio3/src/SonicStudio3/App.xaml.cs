using System;
using System.IO;
using System.Windows;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Settings file, preset selections and local saves live here. The folder is made before
        /// the first AppSettings use, which reads this path in its static initializer.
        /// </summary>
        public static readonly string AppDataFolderPath = Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SonicStudio3")).FullName;

        /// <summary>
        /// The device presets shipped beside the program; DevicePresetsCombobox switches to a
        /// ./DevicePresets/ folder of the working directory when there is one.
        /// </summary>
        public static string DevicePresetsFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DevicePresets");

        public static readonly string GenericSelectionFilePath = Path.Combine(AppDataFolderPath, "DevicePresetSelection.xml");

        public static readonly string SpecificSelectionFolderPath = Path.Combine(AppDataFolderPath, "DevicePresetSelections");

        /// <summary>
        /// Tab that MainPage opens on: ShowAudio picks Sonic Studio, ShowRec the record studio.
        /// </summary>
        public static bool ShowAudio = false;
        public static bool ShowRec = false;

        LanguageManager.Manager appLanguageManager = null;

        public CloudStorage CloudStorage { get; private set; }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            appLanguageManager = new LanguageManager.Manager(LanguageManager.Manager.LocalizationResourceType.LocalizationFileGenerated);
            appLanguageManager.InitializeUILanguage(Resources);
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            Win32Helpers.Shell.SetCurrentProcessExplicitAppUserModelID("ObroDor COMPUTER INC.SS3.SonicStudio3");

            // After the paths (the auto save engine reads its interval from the settings file) and
            // before any page that reads it.
            CloudStorage = new CloudStorage();

            MainWindow = new Window() { Title = "Sonic Studio 3", Content = new MainPage() };
            MainWindow.Show();
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            if (appLanguageManager != null)
                appLanguageManager.UninitializeUILanguage();
        }
    }
}
