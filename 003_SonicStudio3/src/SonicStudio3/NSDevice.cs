/*
 * Wraps a Nahimic device from the settings COM library as a bindable, sortable object. The
 * constructor copies the name, hardware ID, form factor, GUID and EQ preset flag once, and nothing
 * in this class refreshes them later. Equals matches devices by GUID. CompareTo orders them for
 * display using the name and the EQ flag, so lists of devices sort with the special entries first.
 */
using System;
using System.ComponentModel;
using NahimicSettingsControlExpertLib;
using System.Windows;

namespace SonicStudio3
{
    // Logical device
    public class NSDevice : INotifyPropertyChanged, IComparable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read from the device's ESET_BOOL_EQPresetEnabled setting in the constructor; CompareTo
        /// places devices with it true ahead of the others.
        /// </summary>
        public bool isEQ = false;

        public NSDevice(INSDevice insDevice)
        {
            var deviceName = "";
            insDevice.GetName(out deviceName);
            Name = deviceName;

            string deviceHardwareId;
            insDevice.GetHWID(out deviceHardwareId);
            HWID = deviceHardwareId;

            ENahimicFormFactorOverride formFactor;
            insDevice.GetFormFactor(out formFactor);
            ENSFormFactor = formFactor;

            Guid guid;
            insDevice.GetId(out guid);
            ID = guid;

            INSStore store;
            // The device's store is opened only to read the EQ preset flag.
            insDevice.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting(ENahimicSetting.ESET_BOOL_EQPresetEnabled, out setting);
            setting.GetBoolSetting(out isEQ);

        }

        public string Name
        {
            get;
            private set;
        }

        public string HWID
        {
            get;
            private set;
        }

        public ENahimicFormFactorOverride ENSFormFactor
        {
            get;
            private set;
        }

        public Guid ID //will be the COM device guid
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return Name;
        }

        public bool Equals(NSDevice device)
        {
            if (device == null)
                return false;

            // Compares GUIDs only, so two wrappers built from the same device are equal even if
            // their names differ.
            return this.ID == device.ID;
        }

        /// <summary>
        /// Sort order: a device named "None" comes first, then "Custom", then devices with EQ
        /// enabled, then the rest; devices on the same side of the EQ flag compare by name.
        /// </summary>
        public int CompareTo(object obj)
        {
            NSDevice otherDevice = obj as NSDevice;

            // These are exact, case-sensitive matches on the display name. For example, Custom
            // against Speakers returns -1, and Speakers against Custom returns 1.
            if (this.Name.CompareTo("None") == 0)
                return -1;
            else if (this.Name.CompareTo("Custom") == 0)
            {
                // Custom yields only to None.
                if (otherDevice.Name.CompareTo("None") == 0)
                    return 1;
                else
                    return -1;
            }
            else if (otherDevice.Name.CompareTo("None") == 0)
                return 1;
            else if (otherDevice.Name.CompareTo("Custom") == 0)
            {
                if (this.Name.CompareTo("None") == 0)
                    return -1;
                else
                    return 1;
            }
            else if (this.isEQ == true && otherDevice.isEQ == false)
                return -1;
            else if (otherDevice != null && otherDevice.isEQ == true && this.isEQ == false)
                return 1;
            else if (otherDevice == null)
                return -1;
            else
                return this.Name.CompareTo(otherDevice.Name);
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
