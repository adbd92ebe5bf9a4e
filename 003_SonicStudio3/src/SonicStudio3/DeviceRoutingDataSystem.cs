/*
 * Lazily opens the named data system and its "Profiles" store once per process, then hands out the
 * cached objects. Both accessors lock one shared mutex, and GetProfilesStore goes through
 * GetMainStore. A failed open throws InvalidOperationException, so callers get either a store or
 * an exception. GlobalState reads and writes the boolean "bGlobalState" value of the profiles
 * store.
 */
using System;

namespace SonicStudio3
{
    class DeviceRoutingDataSystem
    {        
        private static DataSystem.DataSystemEnumerator _dataSystemEnum;
        private static DataSystem.IStore _dataSystem = null;
        private static DataSystem.IStore _storeItem;

        static object _mutex = new object();

        public static DataSystem.IStore GetMainStore()
        {
            lock(_mutex)
            {
                if (_dataSystemEnum == null)
                {
                    _dataSystemEnum = new DataSystem.DataSystemEnumeratorClass();

                }

                if (_dataSystem == null)
                {
                    // OpenDataSystem fills _dataSystem through the ref argument. If it stays null,
                    // the next check throws, and the following call tries to open it again.
                    _dataSystemEnum.OpenDataSystem("DeviceRoutingDataSystem", ref _dataSystem);
                }
                if (_dataSystem == null)
                {
                    throw new InvalidOperationException("invalid parameter ! ");
                }

                return _dataSystem;
            }


        }
        public static DataSystem.IStore GetProfilesStore()
        {
            lock (_mutex)
            {
                if (_storeItem == null)
                {                   
                    DataSystem.IItem tempItem = null;
                    // Calling GetMainStore while holding the lock works because C# locks are
                    // reentrant on the same thread.
                    GetMainStore().GetStoreItem("Profiles", out tempItem);
                    _storeItem = (DataSystem.IStore) tempItem;
                }
                if (_storeItem == null)
                {
                    throw new InvalidOperationException("invalid parameter ! ");
                }
                return _storeItem;
            }

        }
        /// <summary>
        /// Each get and set looks the item up again; the value itself is not cached.
        /// </summary>
        public static bool GlobalState
        {
            get
            {
                DataSystem.IItem item;
                GetProfilesStore().GetValueItem("bGlobalState", out item);
                DataSystem.IValueBool val = (DataSystem.IValueBool) item;
                bool bstate = false;
                val.Get(out bstate);
                return bstate;
            }
            set
            {
                DataSystem.IItem item;
                GetProfilesStore().GetValueItem("bGlobalState", out item);
                ((DataSystem.IValueBool) item).Set(value);
            }
        }
    }
}
