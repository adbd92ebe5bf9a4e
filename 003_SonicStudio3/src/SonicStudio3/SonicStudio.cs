/*
 * Persists application settings in an XML file and keeps the observable list of per-application
 * device routing profiles. AppSettings stores each setting as a child element of the root whose
 * Value attribute holds the text form, reading and rewriting the file under one lock on every
 * access; the password is kept encrypted and Base64 encoded. DeviceRoutingProfileService
 * enumerates the profiles store at construction, filters entries through blacklists and
 * completeness checks, and can then follow store add and delete events and an application-added
 * notification. Those events reach the profile set through the WPF dispatcher, and every add or
 * remove recomputes the IsDuplicate flag of profiles sharing a display name.
 */
using DataSystem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;

namespace SonicStudio3
{


    public class AppSettings
    {
        private static string settingsFileName = "SonicStudio3.pref";

        /// <summary>
        /// Built once when the type is first used, from App.AppDataFolderPath at that moment.
        /// </summary>
        private static string settingsFilePath = $"{App.AppDataFolderPath}\\{settingsFileName}";
        static private Crypto _cryptor = null;

        private static object mutex = new object();
        /// <summary>
        /// Created on first use and reused for every later encrypt and decrypt.
        /// </summary>
        private static Crypto Cryptor
        {
            get {
                if (_cryptor == null)
                    _cryptor = new Crypto("CRYPTO_KEY_PLACEHOLDER", "CRYPTO_KEY_PLACEHOLDER");
                return _cryptor;
            }
        }

        public enum AppMode
        {
            Basic,
            Advanced
        }


        public static AppMode SonicStudioMode
        {
            // Read as an int because the default is cast to int, so T is int; Value="1" gives 1
            // and then AppMode.Advanced.
            get { return (AppMode)readXmlData("SonicStudioMode", (int)AppMode.Basic); }
            set { writeXmlData("SonicStudioMode", (int)value); }
        }

        public static bool DeviceRoutingState
        {
            get { return readXmlData("DeviceRoutingState", false); }
            set { writeXmlData("DeviceRoutingState", value); }
        }

        public static string AWS_UserID
        {
            get { return readXmlData<string>("AWS_UserID", null); }
            set { writeXmlData("AWS_UserID", value); }
        }

        public static string AWS_Password 
        { 
            get { string pwdCrypt = readXmlData<string>("AWS_Password", null);
                return Cryptor.DecryptBase64(pwdCrypt);
            }
            // A null password is stored as the encryption of an empty string.
            set { string pwdDecrypted = value ?? "";
                  string pwdCrypt = Cryptor.EncryptBase64(pwdDecrypted);
                  writeXmlData("AWS_Password", pwdCrypt); }
        }

        public static bool AWS_AutoSave
        {
            get { return readXmlData("AWS_AutoSave", true); }
            set { writeXmlData("AWS_AutoSave", value); }
        }

        public static int AWS_AutoSaveInterval
        {
            // With no stored value, the first entry of AutoSaveEngine.Intervals is the default.
            get { return readXmlData("AWS_AutoSaveInterval", AutoSaveEngine.Intervals[0]); }
            set { writeXmlData("AWS_AutoSaveInterval", value); }
        }

        public static bool AECState
        {
            // The stored key differs from the property name; renaming the key would orphan values
            // already saved under it.
            get { return readXmlData("AWS_AECState", false); }
            set { writeXmlData("AWS_AECState", value); }
        }

        public static bool ShowApoInjectionWarningWindow
        {
            get { return readXmlData("ShowApoInjectionWarningWindow", true); }
            set { writeXmlData("ShowApoInjectionWarningWindow", value); }
        }

        /// <summary>
        /// Opens the file on every call and walks its nodes in document order, taking the first
        /// node named like the setting. A missing or unreadable file leaves defaultValue, but a
        /// matching element whose Value can't be converted gives default(T) from Parse: Value="abc"
        /// for ShowApoInjectionWarningWindow yields false, not the default true.
        /// </summary>
        private static T readXmlData<T>(string name, T defaultValue)
        {
            T value = defaultValue;

            lock (mutex)
            {
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(settingsFilePath);
                    // With no resolver, external DTDs and entities in the file aren't fetched.
                    reader.XmlResolver = null;

                    while (reader.Read())
                    {
                        reader.MoveToElement();

                        if (reader.Name.Equals(name))
                        {
                            value = Parse<T>(reader.GetAttribute("Value"));
                            break;
                        }
                    }
                }
                catch (Exception e)
                {

                }
                finally
                {
                    reader?.Close();
                }
            }

            return value;
        }

        /// <summary>
        /// Loads the whole file, changes or adds one element and saves it all back under the lock
        /// so concurrent writers within the process don't overwrite each other. For example, value
        /// true for AWS_AutoSave becomes an AWS_AutoSave element with Value="True", which Parse
        /// reads back through the invariant culture.
        /// </summary>
        private static void writeXmlData<T>(string name, T value)
        {
            lock (mutex)
            {
                var xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;

                try {
                    xmldoc.Load(settingsFilePath);
                } catch {
                    // A file that can't be loaded is replaced by a new document with a Settings
                    // root, so its earlier contents are lost at the next save.
                    XmlElement docElement = xmldoc.CreateElement("Settings");
                    xmldoc.AppendChild(docElement);
                }

                XmlNode documentElement = xmldoc.DocumentElement;

                // The setting name is used as an XPath, matching a direct child element of the
                // root.
                XmlNode existingData = documentElement.SelectSingleNode(name);
                if (existingData != null)
                    existingData.Attributes["Value"].Value = Convert.ToString(value);
                else
                {
                    XmlElement control = xmldoc.CreateElement(name);
                    control.SetAttribute("Value", Convert.ToString(value));
                    documentElement.AppendChild(control);
                }

                try
                {
                    // A failed save is swallowed, so the change only lasts until the next read
                    // returns the old value.
                    xmldoc.Save(settingsFilePath);
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Converts through the type's TypeDescriptor converter with the invariant culture; any
        /// failure, including a null string, gives default(T) rather than the caller's default.
        /// </summary>
        public static T Parse<T>(string value)
        {
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value);
            }
            catch (Exception e)
            {

            }
            return default(T);
        }
    }

    public class DeviceRoutingProfileService : IStoreMonitorCom, IDisposable, NahimicSettingsWPFControls.INahimicSettingsObserver
    {
        /// <summary>
        /// Names are lowercased before the checks: executables must match exactly, extensions are
        /// compared against the last four characters, and the patterns below match anywhere in the
        /// name.
        /// </summary>
        public static readonly string[] _routingExeBlacklist = { "sonicstudio.exe", "sonicradar3.exe", "shellexperiencehost.exe" };
        public static readonly string[] _routingExtBlacklist = { ".tmp" };
        public static readonly string[] _routingImpossiblePatternlist = { "microsoft.microsoftedge" };

        /// <summary>
        /// Loads the existing profiles immediately; only when monitoring is requested does it
        /// subscribe to application notifications and store events, both undone by Dispose.
        /// </summary>
        public DeviceRoutingProfileService(bool shouldMonitor) {

            _profilesStore = DeviceRoutingDataSystem.GetProfilesStore();
            UpdateDeviceRoutingProfiles();
            if (shouldMonitor == true)
            {
                NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(this);
                _nsRegistered = true;
                RegisterMonitorDataSystem();
            }
        }

        /// <summary>
        /// Dispose and the finalizer run the same unregistration; disposedValue makes any later
        /// call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!this.disposedValue)
            {
                UnregisterMonitorDataSystem();
                if (_nsRegistered == true)
                {
                    NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(this);
                }
                disposedValue = true;
            }
        }

        ~DeviceRoutingProfileService() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        public void Dispose() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Accepts only store paths under the profiles collection. A profile is returned when it is
        /// created, available, has a display name and an icon, and isn't blacklisted; otherwise,
        /// with mustRetryIfFail, one more attempt follows after 200 ms with retry off, so there are
        /// at most two attempts.
        /// </summary>
        private DeviceRoutingProfile GetDeviceRoutingProfile(string szPath, bool mustRetryIfFail) {
            if (szPath.StartsWith("DeviceRoutingDataSystem.Profiles.Profile["))
            {
                DeviceRoutingProfile profile = new DeviceRoutingProfile(szPath);
                bool blackListed = false;
                //
                // blacklisted the SonicStudio3 process
                // blacklisted the SonicRadar3 process
                // blacklisted ShellExperienceHost.exe
                // blacklisted any DataSystem node ending with .tmp
                //
                try {
                    string name = profile.Name?.ToLower();

                    if (name != null)
                    {
                        // For example, setup.tmp ends in .tmp and is blacklisted. A name shorter
                        // than four characters makes Substring throw, and the catch below then
                        // leaves the profile unblacklisted and skips the pattern check.
                        if (_routingExeBlacklist.Contains(name) || _routingExtBlacklist.Contains(name.Substring(name.Length - 4)))
                        {
                            blackListed = true;
                        }

                        foreach (var pattern in _routingImpossiblePatternlist)
                        {
                            if (name.IndexOf(pattern) >= 0)
                            {
                                // Profiles matching a pattern are flagged but still kept in the
                                // list.
                                profile.IsRoutingImpossible = true;
                                break;
                            }
                        }
                    }

                } catch { /* swallow all exceptions */ }

                if (profile.IsCreated && profile.IsAvailable && profile.DisplayName != null && profile.Icon != null && !blackListed)
                {
                    return profile;
                }
                else if(mustRetryIfFail)
                {
                    Thread.Sleep(200);
                    return GetDeviceRoutingProfile(szPath, false);
                }
                else
                {
                    profile.Dispose();
                }
            }

            return null;
        }

        public void UpdateDeviceRoutingProfiles() {
            // Each item's failure is swallowed so one bad entry doesn't stop the enumeration of
            // the rest.
            IItemEnumTargetCom enumTarget = DeviceRoutingProfileEnumerator.CreateEnumerator((path) => {
                try {
                    DeviceRoutingProfile profile = GetDeviceRoutingProfile(path, false);
                    if (profile != null) {
                        AddProfile(profile);
                    }
                } catch { }
                return false;
            });

            // Guid.Empty with depth All enumerates the store from its root through every level.
            Guid rootId = Guid.Empty;
            _profilesStore.EnumItems(ref enumTarget, EItemEnumDepth.ItemEnumDepth_All, ref rootId);
        }

        private void RemoveDeviceRoutingProfile(string szPath) {
            DeviceRoutingProfile profile = _deviceRoutingProfiles.FirstOrDefault(deviceRoutingProfile => {
                // Store paths lack the DeviceRoutingDataSystem. prefix that the event paths carry,
                // so it is prepended before comparing.
                return "DeviceRoutingDataSystem." + deviceRoutingProfile.StorePath == szPath;
            });

            if (profile != null) {
                RemoveProfile(profile);
            }
        }

        private void AddDeviceRoutingProfile(string szPath) {
            DeviceRoutingProfile profile = GetDeviceRoutingProfile(szPath, true);
            if (profile == null) {
                return;
            }
            AddProfile(profile);
        }

        /// <summary>
        /// Profiles are disposed at once, but the set is emptied later on the dispatcher thread, so
        /// observers briefly still see disposed profiles.
        /// </summary>
        public void ClearDeviceRoutingProfiles() {
            foreach (var profile in _deviceRoutingProfiles) {
                profile.Dispose();
            }

            Application.Current.Dispatcher.BeginInvoke( (Action)(() => { _deviceRoutingProfiles.Clear(); }));
        }

        public Common.CObservableSortedSet<DeviceRoutingProfile> DeviceRoutingProfiles {
            get {
                return _deviceRoutingProfiles;
            }
        }

        public bool IsBlind {
            get { return _isBlind; }
            set { _isBlind = value; }
        }

        /// <summary>
        /// Finds the profile whose full or package path contains the application name, ignoring
        /// case. Unlike GetDeviceRoutingProfile, it skips the path prefix, IsCreated, display name
        /// and icon checks, and if several match, resultProfile ends as the last one accepted.
        /// </summary>
        private DeviceRoutingProfile GetDeviceRoutingProfileFromNS(string applicationName)
        {
            DeviceRoutingProfile resultProfile = null;
            IItemEnumTargetCom enumTarget = DeviceRoutingProfileEnumerator.CreateEnumerator((path) => {
                DeviceRoutingProfile profile = new DeviceRoutingProfile(path);
                bool isRequestedApplication = profile.FullPath?.ToLower().Contains(applicationName.ToLower()) == true ||
                                                profile.PackagePath?.ToLower().Contains(applicationName.ToLower()) == true;
                bool blackListed = false;

                //
                // blacklisted the SonicStudio3 process
                // blacklisted the SonicRadar3 process
                // blacklisted ShellExperienceHost.exe
                // blacklisted any DataSystem node ending with .tmp
                //
                try {
                    string name = profile.Name?.ToLower();

                    if (name != null)
                    {
                        if (_routingExeBlacklist.Contains(name) || _routingExtBlacklist.Contains(name.Substring(name.Length - 4)))
                        {
                            blackListed = true;
                        }

                        foreach (var pattern in _routingImpossiblePatternlist)
                        {
                            if (name.IndexOf(pattern) >= 0)
                            {
                                profile.IsRoutingImpossible = true;
                                break;
                            }
                        }
                    }

                } catch{ /* swallow all exceptions */ }

                if ( (isRequestedApplication == false) || (profile.IsAvailable == false) || blackListed == true)
                {
                    profile.Dispose();
                    profile = null;
                    return false;
                }
                else
                {
                    resultProfile = profile;
                    return true;
                }
            });

            Guid rootId = Guid.Empty;
            _profilesStore.EnumItems(ref enumTarget, EItemEnumDepth.ItemEnumDepth_All, ref rootId);
            return resultProfile;
        }

        #region DataSystemEvent
        /// <summary>
        /// _monitorObj records the registration so that unregistering without it does nothing.
        /// </summary>
        public void RegisterMonitorDataSystem() {

            if (_profilesStore != null) {
                IStoreMonitorCom monitor = this;
                this._profilesStore.RegisterMonitor(ref monitor);
                _monitorObj = this;
            }
        }

        public void UnregisterMonitorDataSystem() {
            if (_monitorObj != null) {
                IStore profilesStore = _profilesStore;
                IStoreMonitorCom monitor = _monitorObj;

                profilesStore.UnregisterMonitor(ref monitor);
                _monitorObj = null;
            }
        }

        public void OnValueChanged(string szPath) {
            // Intentionaly left blank as we don't need it, but we need the function to conform to the IStoreMonitorCom interface
        }

        public void OnItemDeleted(string szPath) {
            // Store events are marshaled to the dispatcher so the observable set changes on the UI
            // thread.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => {
                RemoveDeviceRoutingProfile(szPath);
                return;
            }));
        }

        public void OnItemAdded(string szPath) {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => {
                AddDeviceRoutingProfile(szPath);
                return;
            }));
        }

        #endregion

        #region Nahimic Settings events
        public void SettingChanged(NahimicSettingsControlLib.ENahimicSetting eSetting, Guid? appId, Guid? profileId) {
            // We don't need to handle these events
        }
        public void StreamListChanged() {
            // We don't need to handle these events
        }

        /// <summary>
        /// The name lookup and store search run on the calling thread; only the insertion is
        /// dispatched. Any failure, such as an unknown application id, is swallowed and nothing is
        /// added.
        /// </summary>
        public void ApplicationAdded(Guid appId) {
            try {
                NahimicSettingsControlLib.INSApplication pNSApplication;
                NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.OpenApplicationById(appId, out pNSApplication);
                string applicationName;
                pNSApplication.GetName(out applicationName);

                DeviceRoutingProfile profile = GetDeviceRoutingProfileFromNS(applicationName);
                if (profile == null) return;

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => {
                    AddProfile(profile);
                    return;
                }));

            } catch { }
        }

        #endregion

        private void AddProfile(DeviceRoutingProfile profile) {
            _deviceRoutingProfiles.Add(profile);
            UpdateDuplicateState(profile);
        }

        private void RemoveProfile(DeviceRoutingProfile profile) {
            _deviceRoutingProfiles.Remove(profile);
            UpdateDuplicateState(profile);
        }

        /// <summary>
        /// Recomputes the flag for every profile with the same display name. With two profiles
        /// named Game, both become duplicates; removing one sets the remaining one to false, while
        /// the removed one, no longer in the set, keeps its last value.
        /// </summary>
        private void UpdateDuplicateState(DeviceRoutingProfile profile) {
            List<DeviceRoutingProfile> sameProfiles = new List<DeviceRoutingProfile>();
            foreach (var activeProfile in _deviceRoutingProfiles) {
                if (activeProfile.DisplayName == profile.DisplayName) {
                    sameProfiles.Add(activeProfile);
                }
            }

            bool isDuplicate = sameProfiles.Count >= 2;

            foreach (var sameProfile in sameProfiles) {
                sameProfile.IsDuplicate = isDuplicate;
            }
        }

        private Common.CObservableSortedSet<DeviceRoutingProfile> _deviceRoutingProfiles = new Common.CObservableSortedSet<DeviceRoutingProfile>();

        private IStore _profilesStore;
        private IStoreMonitorCom _monitorObj;
        private bool _nsRegistered;
        private bool _isBlind;

        #region IDisposable Support
        // To detect redundant calls
        private bool disposedValue = false;
        #endregion
    }
}
