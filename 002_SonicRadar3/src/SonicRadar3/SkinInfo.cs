/*
 * Describes one skin in the data system, loading its display name and guid from the skin's own
 * store when it is constructed. Setting Name writes the new name to that store and reads it back.
 * Equals(object) and GetHashCode use GuidID. The typed Equals, and therefore ==, != and CompareTo,
 * compare StorePath case-insensitively. Ordering otherwise follows creation order through a static
 * counter.
 */
using System;
using System.ComponentModel;
using DataSystem;

namespace SonicRadar3
{
    public class SkinInfo : IEquatable<SkinInfo>, INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// _name ends up holding whatever the store returns after the write, not necessarily the
        /// value assigned.
        /// </summary>
        public string Name
        {
            get{ return _name;}
            set
            {
                Rename( value );
                OnPropertyChanged("Name");
            }
        }
        public string StorePath
        {
            get{ return _storePath;}
        }
        public int iId
        {
            get { return _iId; }
        }
        public Guid GuidID
        {
            get { return _guidID; }
        }

        private string _name;
        private string _backgroundPath;
        private string _storePath;
        private int _iId;
        private Guid _guidID;
        /// <summary>
        /// Shared by all instances and incremented on each construction, which gives each SkinInfo
        /// its creation rank.
        /// </summary>
        private static int _iIdCounter = 0;

        
        public bool Equals(SkinInfo skinInfo)
        {
            
            // Unlike Equals(object), this overload compares store paths, ignoring case.
            return skinInfo != null && skinInfo.StorePath.ToLower().Equals(StorePath.ToLower());
        }

       public  SkinInfo( string path)
        {
            // The id is taken before any store read, so a construction that throws still uses up a
            // counter value.
            _iId = _iIdCounter ++;

            string storeDataSystemName = "SonicMapperChannelsDataSystem.";
            // Expects the full path to start with the prefix.
            // "SonicMapperChannelsDataSystem.Skins.X" becomes "Skins.X", and a shorter path makes
            // Substring throw.
            _storePath = path.Substring(storeDataSystemName.Length);

            IDataSystemEnumerator dataSystemEnumerator = new DataSystemEnumeratorClass();
            DataSystem.IStore store = null;

            dataSystemEnumerator.OpenDataSystem("SonicMapperChannelsDataSystem", ref store);

            DataSystem.IItem pItem;
            DataSystem.IItem pValue;
            string name;
            Guid guidId = new Guid();

            store.GetStoreItem(_storePath, out pItem);
            DataSystem.IStore pSkinStore = (DataSystem.IStore)pItem;


            pSkinStore.GetValueItem("szSkinName", out pValue);

            ((IValueString)pValue).Get(out name);
                
            _name = name;

            pSkinStore.GetValueItem("ID", out pValue);
            ((DataSystem.IValueGuid)pValue).Get(ref guidId);
            _guidID = guidId;
            
        }

       private void Rename(string name)
       {
               // Reset the name with the value read from the Store 

                DataSystemEnumeratorClass dataSystemEnumerator = new DataSystemEnumeratorClass();
                DataSystem.IStore store = null;
                ((IDataSystemEnumerator)dataSystemEnumerator).OpenDataSystem("SonicMapperChannelsDataSystem", ref store);

                DataSystem.IItem pItem;
                store.GetStoreItem(_storePath, out pItem);

                DataSystem.IItem pValue;
                ((DataSystem.IStore)(pItem)).GetValueItem("szSkinName", out pValue);
                IValueString valueString = (IValueString)pValue;
                valueString.Set(name);
                // Cleared so that _name reflects only the value read back from the store.
                _name = null;
                valueString.Get(out _name);
       }

        public int CompareTo(object obj)
        {
           
            if (obj == null)
                return 1;

            SkinInfo skinInfo = obj as SkinInfo;
            if(skinInfo!= null)
            {
                // This resolves to Equals(SkinInfo), so only a matching store path returns 0.
                if(Equals(skinInfo))
                    return 0; //C'est le même objet

            } else
            {
                throw new ArgumentException("Object is not a SkinInfo");
            }

            // Earlier-created skins sort first. Example: ids 3 and 5 compare as −1.
            if(_iId > skinInfo.iId)
                return 1;

            return -1;
            
        }

        public override bool Equals(object obj)
        {
            SkinInfo skin = obj as SkinInfo;
            if (skin == null)
                return false;


            if (skin.GuidID == null)
                return false;

            // The hash is GuidID's hash, so objects that are equal here also share a hash.
            if (GetHashCode() != skin.GetHashCode())
            {
                return false;
            }

            return GuidID == skin.GuidID;
        }
        
        public override int GetHashCode()
        {
            return GuidID.GetHashCode();
        }
   
        public static int Compare(SkinInfo left, SkinInfo right)
        {
            // Same reference or both null gives 0, and a null left gives −1. A null right with a
            // non-null left reaches CompareTo, which returns 1.
            if ((object)left == (object)right)
                return 0;

            if ((object)left == null)
                return -1;
            
            return left.CompareTo(right);
        }

        public static bool operator ==(SkinInfo left, SkinInfo right)
        {
            if((object)left == null)
                return (object)right == null;

            // right is typed SkinInfo, so this calls Equals(SkinInfo) and compares StorePath, not
            // GuidID.
            return left.Equals(right);
        }

        public static bool operator !=(SkinInfo left, SkinInfo right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Both ordering operators follow Compare, so they reflect creation order for skins with
        /// different paths.
        /// </summary>
        public static bool operator <(SkinInfo  left, SkinInfo  right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(SkinInfo left, SkinInfo right)
        {
            return Compare(left, right) > 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
