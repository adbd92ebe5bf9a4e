/*
 * Writes one device-routing profile into the profiles store, and clears all stored profiles.
 * CreateDataSystemEntry returns false without writing when the executable path does not exist or
 * no matching endpoint is found. A profile without a hardware id counts as found only for the type
 * and location pairs checked, and it then stores an empty endpoint id. Otherwise every endpoint of
 * any flow and state is scanned for one whose hardware id, type and geographic location all match,
 * and that endpoint's id is stored. The new entry gets a fresh GUID, the path, the endpoint id,
 * the name, an optional package path, the state, and bIsCreated set to true.
 */
using System;
using System.Linq;
using SonicStudio3.Tools;

namespace SonicStudio3
{
    class DeviceRoutingLoadSave
    {
        public static bool CreateDataSystemEntry(DeviceRoutingSetting profile)
        {
            if (!ExeDataHelper.Exists(profile.FullPath))
            {
                return false;

            }

            bool bFoundDevice = false;
            string szID = "";
            if (string.IsNullOrEmpty(profile.Hwid))
            {
                // Example: an empty Hwid with Type 10 and GeoLocation 7 is found without a scan,
                // while Type 10 with GeoLocation 3 falls through to the scan.
                if(profile.Type == 0 ||profile.Type == 10 )// Standard 0 or VirtualAudioDevice 10
                {
                    if (profile.GeoLocation == 0||profile.GeoLocation == 7 )// GL_NONE_ or GL_VIRTUAL_DEVICE
                    {
                        bFoundDevice = true;
                    }
                }
            }

            if(!bFoundDevice)
            {
                // The scan stops at the first endpoint that matches all three properties; an
                // endpoint whose property reads throw is skipped.
                using (var devEnumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator())
                foreach (var endpoint in devEnumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.All, NAudio.CoreAudioApi.DeviceState.All))
                {
                    try
                    {
                        if(AudioDeviceManager.AudioDevice.GetHardwareId(endpoint) == profile.Hwid)
                        {
                            if((int)(AudioDeviceManager.AudioDevice.GetAudioType(endpoint)) == profile.Type)
                            {
                                if ((int)(AudioDeviceManager.AudioDevice.GetGeoLocation(endpoint)) == profile.GeoLocation)
                                {
                                    bFoundDevice = true;
                                    szID = endpoint.ID;
                                    break;
                                }
                            }
                        }
                    }
                    catch(Exception)
                    {

                    }
                }
            }

            if (!bFoundDevice)
            {
                return false;
            }

            DataSystem.IStore profileStore;
            DataSystem.IItem tempstoreitem = null;
            // The profile store is created only after a device was found, so a false return leaves
            // the store untouched.
            DeviceRoutingDataSystem.GetProfilesStore().CreateItem("Profile", ref tempstoreitem);
            profileStore = (DataSystem.IStore) tempstoreitem;

            //create new uuid and set the profile
            DataSystem.IItem tempitem;
            profileStore.GetValueItem("ID", out tempitem);
            DataSystem.IValueGuid itemguid = (DataSystem.IValueGuid) tempitem;
            Guid newId = Guid.NewGuid();
            itemguid.Set(newId);

            DataSystem.IItem item;
            profileStore.GetValueItem("szExeFullPath", out item);
            ((DataSystem.IValueString) item).Set(profile.FullPath);

            profileStore.GetValueItem("szMMDeviceId", out item);
            ((DataSystem.IValueString) item).Set(szID);

            profileStore.GetValueItem("szExeName", out item);
            ((DataSystem.IValueString) item).Set(profile.Name);
            
            // szPckgPath is written only when a package path exists; otherwise it keeps the new
            // item's initial value.
            if (profile.PackagePath != null)
            {
                DataSystem.IItem tempitem1;
                profileStore.GetValueItem("szPckgPath", out tempitem1);
                ((DataSystem.IValueString) tempitem1).Set(profile.PackagePath);
            }

            profileStore.GetValueItem("bState", out item);
                ((DataSystem.IValueBool) item).Set(profile.State);

            profileStore.GetValueItem("bIsCreated", out item);
            ((DataSystem.IValueBool) item).Set(true);

            return true;
        }

        /// <summary>
        /// Deletes "Profile[0]" and fetches "Profile[0]" again until none is returned, relying on
        /// the next profile taking index 0. An exception in the loop ends it silently. An exception
        /// from GetProfilesStore is thrown before the try and propagates.
        /// </summary>
        public static void DeleteProfilesDataSystemStore()
        {
            DataSystem.IStore profilesRootStore = DeviceRoutingDataSystem.GetProfilesStore();
            try
            {
                DataSystem.IItem item;
                profilesRootStore.GetStoreItem("Profile[0]", out item);

                while (item != null)
                {
                    ((DataSystem.IStore) item).Delete();
                    profilesRootStore.GetStoreItem("Profile[0]", out item);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
