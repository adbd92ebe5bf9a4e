/*
 * Reads the data systems that ship beside the program and checks what the settings window would
 * list. That covers skin names, paths and the current skin, SkinInfo ordering, equality and
 * rename, game profiles in display order, the file version and the language code names. Open and
 * Children are the shared path: Open reaches one named store of a data system, and Children
 * gathers the paths of its direct items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using DataSystem;
using SonicRadar3;
using Xunit;

namespace Tests
{
    // SkinComboBox, Settings, RenameSkinPopUp and MainWindow are WPF controls that Mono can't load:
    // these tests take their lists the way those controls fill them, through SkinInfo,
    // ApplicationInfo and CObservableSortedSet on the data files that ship beside the program.
    public class SonicRadar3Tests
    {
        /// <summary>
        /// Collects each path it is handed and never asks to stop.
        /// </summary>
        class Lister : IItemEnumTargetCom
        {
            public readonly List<string> Paths = new List<string>();
            public void OnEnumeratedItem(string path, out bool pvbStop) { Paths.Add(path); pvbStop = false; }
        }

        /// <summary>
        /// Opens the named data system and returns the named store directly under its root.
        /// </summary>
        static IStore Open(string dataSystem, string store)
        {
            IStore root = null;
            IItem item;
            ((IDataSystemEnumerator)new DataSystemEnumeratorClass()).OpenDataSystem(dataSystem, ref root);
            root.GetStoreItem(store, out item);
            return (IStore)item;
        }

        static List<string> Children(IStore store)
        {
            var lister = new Lister();
            IItemEnumTargetCom target = lister;
            Guid kind = Guid.Empty;
            // kChildrenOnly lists only the store's direct items.
            store.EnumItems(ref target, EItemEnumDepth.kChildrenOnly, ref kind);
            return lister.Paths;
        }

        [Fact]
        public void SkinsAreListedWithTheirNamesAndTheCurrentIdNamesOne()
        {
            IStore skinsStore = Open("SonicMapperChannelsDataSystem", "Skins");
            var skins = new CObservableSortedSet<SkinInfo>();
            // CurrentSkinId is a value among the skin store's children, so it is dropped by suffix
            // before the rest become SkinInfo.
            foreach (string path in Children(skinsStore).Where(p => !p.EndsWith(".CurrentSkinId")))
                skins.Add(new SkinInfo(path));
            Assert.Equal(new[] { "Skin 1", "Skin 2", "Skin 3" }, skins.Select(s => s.Name));
            // StorePath is the path without the leading data system name, as these expected values
            // show.
            Assert.Equal(new[] { "Skins.Skin[0]", "Skins.Skin[1]", "Skins.Skin[2]" }, skins.Select(s => s.StorePath));

            IItem item;
            Guid current = Guid.Empty;
            skinsStore.GetValueItem("CurrentSkinId", out item);
            ((IValueGuid)item).Get(ref current);
            // The current skin id read from the store equals the GuidID of the first skin in
            // sorted order.
            Assert.Equal(skins.First().GuidID, current);
        }

        [Fact]
        public void SkinsSortInCreationOrderAndTheSetKeepsOnePerPath()
        {
            var first = new SkinInfo("SonicMapperChannelsDataSystem.Skins.Skin[1]");
            var again = new SkinInfo("SonicMapperChannelsDataSystem.Skins.Skin[1]");
            var other = new SkinInfo("SonicMapperChannelsDataSystem.Skins.Skin[2]");
            // SkinInfo objects on the same path are equal by CompareTo and == even though they are
            // separate objects. Skin[1] sorts before Skin[2], and comparing with a string throws
            // ArgumentException.
            Assert.Equal(0, first.CompareTo(again));
            Assert.True(first < other);
            Assert.True(first == again);
            Assert.False(first == other);
            Assert.Throws<ArgumentException>(() => first.CompareTo("Skin 2"));

            // The initializer adds three times, and again equals first, so only two items remain.
            var set = new CObservableSortedSet<SkinInfo> { other, first, again };
            Assert.Equal(new[] { first, other }, set.ToArray());
        }

        [Fact]
        public void RenameWritesTheStoreAndKeepsWhatItHolds()
        {
            var skin = new SkinInfo("SonicMapperChannelsDataSystem.Skins.Skin[2]");
            string old = skin.Name;
            try
            {
                skin.Name = "Renamed";
                Assert.Equal("Renamed", skin.Name);
                Assert.Equal("Renamed", new SkinInfo("SonicMapperChannelsDataSystem.Skins.Skin[2]").Name);
            }
            finally
            {
                // The rename is written to the shared data file that other tests read, so the old
                // name is restored in finally.
                skin.Name = old;
            }
        }

        [Fact]
        public void GamesListTheProfilesWithCertifiedGamesFirst()
        {
            var apps = new CObservableSortedSet<ApplicationInfo>();
            foreach (string path in Children(Open("SonicMapperDataSystem", "Profiles")))
                apps.Add(new ApplicationInfo(path));
            // Certified games sort first, and the first listed is Profile[1], so the store's
            // second profile comes ahead of its first.
            Assert.Equal(new[] { "PUBG: Battlegrounds", "Dota 2" }, apps.Select(a => a.Name));
            Assert.Equal("Profiles.Profile[1]", apps.First().StorePath);
        }

        // The General tab shows the suite's file version.
        [Fact]
        public void FileVersionIsTheSuites()
        {
            Assert.Equal("3.6.20.45572", System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(SkinInfo).Assembly.Location).FileVersion);
        }

        [Fact]
        public void LanguageCodesAreCultureNamesAndTheEnglishDictionaryShips()
        {
            foreach (LanguageManagerCOMLib.ENhLanguage language in Enum.GetValues(typeof(LanguageManagerCOMLib.ENhLanguage)))
            {
                string code = new LanguageManager.Language(language).CodeName;
                // Each language's CodeName must equal the name of the culture it parses to,
                // ignoring case.
                Assert.Equal(code, CultureInfo.GetCultureInfo(code).Name, StringComparer.OrdinalIgnoreCase);
            }

            var exe = typeof(SkinInfo).Assembly;
            string english = new LanguageManager.Language(LanguageManagerCOMLib.ENhLanguage.NH_ENG_LANG).CodeName;
            // Keys in the compiled WPF resources are lower case, so the expected BAML path is
            // lowered before the search.
            using (var reader = new System.Resources.ResourceReader(exe.GetManifestResourceStream("SonicRadar3.g.resources")))
                Assert.Contains(("Localization/Localization." + english + ".baml").ToLowerInvariant(),
                    reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key));
        }
    }
}
