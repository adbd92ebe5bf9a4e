using System;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls.ProfileControls
{
    /// <summary>
    /// A profile of the settings store as a list shows it. A custom profile is one whose store can
    /// be modified.
    /// </summary>
    public class NSProfile
    {
        public string Name { get; private set; }

        public Guid ID { get; private set; }

        public bool IsCustom { get; private set; }

        public NSProfile(INSProfile profile)
        {
            string name;
            profile.GetName(out name);
            Name = name;

            Guid id = Guid.Empty;
            profile.GetId(ref id);
            ID = id;

            INSStore store = null;
            profile.OpenStore(ref store);
            bool canBeModified = false;
            store.CanBeModified(ref canBeModified);
            IsCustom = canBeModified;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
