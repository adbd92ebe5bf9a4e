using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using DataSystem;
using SonicRadar3;
using Xunit;

namespace Tests
{
    public class SonicRadar3Tests
    {
        class Lister : IItemEnumTargetCom
        {
            public readonly List<string> Paths = new List<string>();
            public void OnEnumeratedItem(string path, out bool pvbStop) { Paths.Add(path); pvbStop = false; }
        }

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
            store.EnumItems(ref target, EItemEnumDepth.kChildrenOnly, ref kind);
            return lister.Paths;
        }

        // SR-8: the skins of the data file, as SkinComboBox lists them, and the current one.
        static CObservableSortedSet<SkinInfo> SkinList()
        {
            var list = new CObservableSortedSet<SkinInfo>();
            foreach (string path in Children(Open("SonicMapperChannelsDataSystem", "Skins")))
                if (path != "SonicMapperChannelsDataSystem.Skins.CurrentSkinId")
                    list.Add(new SkinInfo(path));
            return list;
        }

        [Fact]
        public void SkinsAreListedInStoreOrderAndTheCurrentOneIsFound()
        {
            var skins = SkinList();
            Assert.Equal(new[] { "Skin 1", "Skin 2", "Skin 3" }, skins.Select(s => s.Name));
            Assert.Equal(new[] { "Skins.Skin[0]", "Skins.Skin[1]", "Skins.Skin[2]" }, skins.Select(s => s.StorePath));

            IItem item;
            Guid current = Guid.Empty;
            Open("SonicMapperChannelsDataSystem", "Skins").GetValueItem("CurrentSkinId", out item);
            ((IValueGuid)item).Get(ref current);
            Assert.Equal("Skin 1", skins.Single(s => s.GuidID == current).Name);
        }

        [Fact]
        public void SkinEqualityGoesByPathForTheSetAndByGuidOtherwise()
        {
            var first = new SkinInfo("SonicMapperChannelsDataSystem.Skins.Skin[1]");
            var again = new SkinInfo("SonicMapperChannelsDataSystem.Skins.Skin[1]");
            var other = new SkinInfo("SonicMapperChannelsDataSystem.Skins.Skin[2]");
            Assert.True(first.Equals(again));
            Assert.Equal(0, first.CompareTo(again));
            Assert.True(first < other);
            Assert.True(other > first);
            Assert.False(first == other);
            Assert.Throws<ArgumentException>(() => first.CompareTo("Skin 2"));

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
                skin.Name = old;
            }
        }

        [Fact]
        public void GamesListTheProfilesWithCertifiedGamesFirst()
        {
            var apps = new CObservableSortedSet<ApplicationInfo>();
            foreach (string path in Children(Open("SonicMapperDataSystem", "Profiles")))
                apps.Add(new ApplicationInfo(path));
            Assert.Equal(new[] { "Counter-Strike: Global Offensive", "PUBG: Battlegrounds", "Dota 2" }, apps.Select(a => a.Name));
            Assert.Equal("Profiles.Profile[0]", apps.First().StorePath);
        }

        [Fact]
        public void TheEnglishDictionaryShipsUnderTheNameTheManagerLoads()
        {
            var exe = typeof(SkinInfo).Assembly;
            string code = new LanguageManager.Language(LanguageManagerCOMLib.ENhLanguage.NH_ENG_LANG).CodeName;
            using (var reader = new System.Resources.ResourceReader(exe.GetManifestResourceStream("SonicRadar3.g.resources")))
                Assert.Contains(("Localization/Localization." + code + ".baml").ToLowerInvariant(),
                    reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key));
        }
    }
}
