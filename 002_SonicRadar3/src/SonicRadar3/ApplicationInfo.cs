/*
 * Reads one application's record from the "SonicMapperDataSystem" store and exposes its name,
 * certification flag and executable path as read-only values, all filled once by the constructor.
 * Two notions of identity coexist: Equals(object) and GetHashCode compare the lowercased full
 * executable path, while Equals(ApplicationInfo), the == operator and ordering compare the
 * lowercased store path. Ordering puts certified applications before uncertified ones, then sorts
 * by name.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.ComponentModel;
using DataSystem;

namespace SonicRadar3
{
    /// <summary>
    /// classe de stockage d'applicationinfos
    /// </summary>
    public class ApplicationInfo : IEquatable<ApplicationInfo>, INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// string ID d'application dans ce format relatif: "SystemProfile.ID_Profile.ID_Application.ID_ApplicationParam"
        /// </summary>
        private string _storePath;
        public string StorePath
        {
            get { return _storePath; }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
        }

        private string _ExeFullPath;
        public string ExeFullPath
        {
            get { return _ExeFullPath; }
        }

        private bool _bIsCertified;
        public bool IsCertified
        {
            get { return _bIsCertified; }
        }

        /// <summary>
        /// "système.exe" ou "unauthorized.exe" (pour auté) exe name, without path
        /// </summary>
        private string _ExeName;
        public string ExeName
        {
            get { return _ExeName; }
        }

        /// <summary>
        /// Constructor reading the application from the data system
        /// </summary>
        /// <param name="path">id storage service path</param>
        public ApplicationInfo(string path)
        {
            // "SonicMapperDataSystem.Profiles.Profile[0]"
            string storeDataSystemName = "SonicMapperDataSystem.";
            // Strips the "SonicMapperDataSystem." prefix by length only, without checking its text.
            // The example above becomes "Profiles.Profile[0]". A path shorter than the prefix throws
            // ArgumentOutOfRangeException.
            _storePath = path.Substring(storeDataSystemName.Length);

            // The store is opened by name, and the application node is then found by the stripped
            // relative path, so the path must resolve to a store node and not to a plain value.
            DataSystemEnumeratorClass Enumerator = new DataSystemEnumeratorClass();
            IStore pSonicMapperStore = null;
            ((IDataSystemEnumerator)Enumerator).OpenDataSystem("SonicMapperDataSystem", ref pSonicMapperStore);

            IItem pMapperNodeAppItem;
            pSonicMapperStore.GetStoreItem(_storePath, out pMapperNodeAppItem);
            IStore pMapperNodeAppStore = (IStore)pMapperNodeAppItem;

            IItem pFriendlyNameItem;
            // Each value is fetched by its key and then cast to the typed interface that matches
            // its kind: string for the name and path, bool for the certification flag.
            pMapperNodeAppStore.GetValueItem("szFriendlyName", out pFriendlyNameItem);
            ((IValueString)pFriendlyNameItem).Get(out _Name);


            IItem pIsCertifiedItem;
            pMapperNodeAppStore.GetValueItem("bIsCertified", out pIsCertifiedItem);
            ((IValueBool)pIsCertifiedItem).Get(out _bIsCertified);


            IItem pExeItem;
            pMapperNodeAppStore.GetValueItem("szFullPathExeName", out pExeItem);
            ((IValueString)pExeItem).Get(out _ExeFullPath);
            // Derived after the full path is read, so ExeName is only the file part. For example,
            // "C:\Apps\tool.exe" gives "tool.exe".
            _ExeName = Path.GetFileName(_ExeFullPath);
        }

        public override string ToString()
        {
            return _Name;
        }
        public bool Equals(ApplicationInfo appInf)
        {
            // The match ignores case. Because this overload takes an ApplicationInfo, C# picks it
            // over Equals(object) both from CompareTo and from the == operator.
            return (appInf != null) && appInf.StorePath.ToLower().Equals(this.StorePath.ToLower());
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            ApplicationInfo appInf = obj as ApplicationInfo;
            if (appInf == null)
                throw new ArgumentException("A ApplicationInfo object is required for comparison.", "obj");

            return this.CompareTo(appInf);
        }
        private int CompareTo(ApplicationInfo other)
        {
            if ((object)other == null)
                return 1;

            if (this.Equals(other))
                return 0;

            // Each uncertified side adds a 1000 offset. For example, a certified this against an
            // uncertified other gives 0 - 1000 + compare(names), which is negative, so the
            // certified one sorts first. When both sides have the same flag, the offsets cancel
            // and the result is just the name comparison.
            return
                (this.IsCertified ? 0 : 1000) - (other.IsCertified ? 0 : 1000) +
                string.Compare(this.Name, other.Name);
        }

        public static int Compare(ApplicationInfo left, ApplicationInfo right)
        {
            // The same reference, or two nulls, counts as equal. A null left side sorts before
            // everything. A null right side with a non-null left reaches CompareTo and gives 1.
            if ((object)left == (object)right)
                return 0;
            if ((object)left == null)
                return -1;

            return left.CompareTo(right);
        }
        #endregion

        public override bool Equals(object obj)
        {
            ApplicationInfo other = obj as ApplicationInfo;
            if ((object)other == null)
                return false;

            // Unequal hashes reject a match cheaply before the strings are compared. Both sides
            // are lowercased, so the hash stays consistent with this equality.
            if (this.GetHashCode() != other.GetHashCode())
                return false;

            return this.ExeFullPath.ToLower() == other.ExeFullPath.ToLower();
        }

        public override int GetHashCode()
        {
            return this.ExeFullPath.ToLower().GetHashCode();
        }
        /// <summary>
        /// Two nulls are equal, and a single null is unequal.
        /// </summary>
        public static bool operator ==(ApplicationInfo left, ApplicationInfo right)
        {
            if ((object)left == null)
                return (object)right == null;

            return left.Equals(right);
        }

        public static bool operator !=(ApplicationInfo left, ApplicationInfo right)
        {
            return !(left == right);
        }

        public static bool operator <(ApplicationInfo left, ApplicationInfo right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(ApplicationInfo left, ApplicationInfo right)
        {
            return Compare(left, right) > 0;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
