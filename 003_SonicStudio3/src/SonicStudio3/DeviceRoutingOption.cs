/*
 * Describes one target a route can point at: either a specific audio endpoint looked up by ID
 * through NAudio, or a default entry named from the localized AppRoutingDefaultLoc resource. All
 * state is fixed in the constructor. Equality, ordering and hashing use the lowercased endpoint
 * ID. Every default entry or failed lookup stores an empty ID, so all such options compare equal
 * to one another.
 */
using AudioDeviceManager;
using NAudio.CoreAudioApi;
using SonicStudio;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SonicStudio3
{
    public class DeviceRoutingOption : IEquatable<DeviceRoutingOption>, IComparable
    {
        private string _name = null;
        private string _mmDeviceID = null;
        private bool _state = false;
        private bool _isDefaultFromUser = false;
        private bool _isFallbackDefault = false;
        private MMDevice _mmDevice = null;

        public DeviceRoutingOption(string audioDeviceId, bool IsDefaultFromUser = false, bool IsFallbackDefault = false)
        {
            // A null ID is allowed only for default entries. A non-null ID with IsDefaultFromUser
            // set is still accepted, but it is never looked up.
            if (audioDeviceId == null && !(IsDefaultFromUser || IsFallbackDefault))
            {
                throw new System.ArgumentException("If audioDeviceId is null, then IsDefaultFromUser or IsFallbackDefault must be true");
            }

            _isDefaultFromUser = IsDefaultFromUser;
            _isFallbackDefault = IsFallbackDefault;

            // An ID the enumerator cannot resolve makes GetDevice throw; the catch then turns the
            // option into a default-named entry with State false.
            if (audioDeviceId != null && audioDeviceId != "" && !IsDefaultFromUser)
            {
                try
                {
                    MMDeviceEnumerator mmEnumerator = new MMDeviceEnumerator();
                    _mmDevice = mmEnumerator.GetDevice(audioDeviceId);
                    _name = _mmDevice.FriendlyName + " - " + AudioDevice.GetDescription(_mmDevice);
                    _mmDeviceID = _mmDevice.ID;
                    _state = true;
                }
                catch (System.Exception)
                {
                    _mmDevice = null;
                    _mmDeviceID = "";
                    _state = false;
                }
            }
            else
            {
                _mmDevice = null;
                _mmDeviceID = "";
                _state = false;
            }

            // A resolved device marked as fallback default keeps its MMDevice and ID but shows the
            // default name.
            if (_state == false || _isFallbackDefault == true)
            {
                _name = (String)Application.Current.FindResource("AppRoutingDefaultLoc");
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        public MMDevice MMDevice
        {
            get
            {
                return _mmDevice;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string MMDeviceID
        {
            get
            {
                return _mmDeviceID;
            }
        }

        public bool State
        {
            get
            {
                return _state;
            }
        }

        public bool IsDefaultFromUser
        {
            get
            {
                return _isDefaultFromUser;
            }
        }

        public bool IsFallbackDefault
        {
            get
            {
                return _isFallbackDefault;
            }
        }

        // IEquatable<DeviceRoutingOption>
        public bool Equals(DeviceRoutingOption other)
        {
            return other == null ? false : other.MMDeviceID.ToLower().Equals(this.MMDeviceID.ToLower());
        }

        // IComparable
        public int CompareTo(object obj)
        {
            DeviceRoutingOption other = obj as DeviceRoutingOption;
            // obj must be a DeviceRoutingOption; anything else leaves other null, and the call
            // throws.
            return this._mmDeviceID.ToLower().CompareTo(other._mmDeviceID.ToLower());
        }

        // Dictionary<,>
        public override int GetHashCode()
        {
            // Lowercasing here matches Equals, so IDs that differ only in case get the same hash.
            return _mmDeviceID.ToLower().GetHashCode();
        }
    }
}
