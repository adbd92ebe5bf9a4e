// Stand-in for the SonicMapperProfileCOMDllLib COM library of the audio driver: the game scanning
// that keeps the game profiles of the "SonicMapperDataSystem" data system (store "Profiles", one
// "Profile" store per game with szFriendlyName, bIsCertified, szFullPathExeName). The games the
// data file lists are the supported games: AddSupportedGames adds back those whose exe exists and
// that have no profile; RemoveOrphanGames deletes the profiles whose exe no longer exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataSystem;

namespace SonicMapperProfileCOMDllLib
{
    public interface IGameScanningCOM
    {
        void AddSupportedGames();
        void RemoveOrphanGames();
    }

    public class GameScanningCOMClass : IGameScanningCOM
    {
        private class Game
        {
            public string Name;
            public bool IsCertified;
            public string ExePath;
        }

        private static readonly object _lock = new object();
        private static List<Game> _supportedGames;

        private static IStore OpenProfiles()
        {
            IStore root = null;
            ((IDataSystemEnumerator)new DataSystemEnumeratorClass()).OpenDataSystem("SonicMapperDataSystem", ref root);
            IItem item;
            root.GetStoreItem("Profiles", out item);
            return (IStore)item;
        }

        private class Lister : IItemEnumTargetCom
        {
            public readonly List<IStore> Profiles = new List<IStore>();
            private readonly IStore _root;

            public Lister(IStore root)
            {
                _root = root;
            }

            public void OnEnumeratedItem(string path, out bool pvbStop)
            {
                pvbStop = false;
                IItem item;
                _root.GetStoreItem(path.Substring(path.IndexOf(".Profiles.") + ".Profiles.".Length), out item);
                if (item != null)
                    Profiles.Add((IStore)item);
            }
        }

        private static List<IStore> ListProfiles(IStore profiles)
        {
            Lister lister = new Lister(profiles);
            IItemEnumTargetCom target = lister;
            Guid kind = Guid.Empty;
            profiles.EnumItems(ref target, EItemEnumDepth.kChildrenOnly, ref kind);
            return lister.Profiles;
        }

        private static string ReadString(IStore profile, string name)
        {
            IItem item;
            string value;
            profile.GetValueItem(name, out item);
            ((IValueString)item).Get(out value);
            return value;
        }

        private static Game ReadGame(IStore profile)
        {
            IItem item;
            Game game = new Game();
            game.Name = ReadString(profile, "szFriendlyName");
            game.ExePath = ReadString(profile, "szFullPathExeName");
            profile.GetValueItem("bIsCertified", out item);
            ((IValueBool)item).Get(out game.IsCertified);
            return game;
        }

        /// <summary>
        /// The supported games are the profiles as first read from the data file.
        /// </summary>
        private static List<Game> SupportedGames(IStore profiles)
        {
            if (_supportedGames == null)
                _supportedGames = ListProfiles(profiles).Select(ReadGame).ToList();
            return _supportedGames;
        }

        public void AddSupportedGames()
        {
            lock (_lock)
            {
                IStore profiles = OpenProfiles();
                List<Game> supported = SupportedGames(profiles);
                List<string> listed = ListProfiles(profiles).Select(p => ReadGame(p).ExePath.ToLower()).ToList();
                foreach (Game game in supported.Where(g => File.Exists(g.ExePath) && !listed.Contains(g.ExePath.ToLower())))
                {
                    IItem item = null;
                    IItem value;
                    profiles.CreateItem("Profile", ref item);
                    IStore profile = (IStore)item;
                    profile.GetValueItem("szFriendlyName", out value);
                    ((IValueString)value).Set(game.Name);
                    profile.GetValueItem("bIsCertified", out value);
                    ((IValueBool)value).Set(game.IsCertified);
                    profile.GetValueItem("szFullPathExeName", out value);
                    ((IValueString)value).Set(game.ExePath);
                }
            }
        }

        public void RemoveOrphanGames()
        {
            lock (_lock)
            {
                IStore profiles = OpenProfiles();
                SupportedGames(profiles);
                foreach (IStore profile in ListProfiles(profiles).Where(p => !File.Exists(ReadGame(p).ExePath)))
                    profile.Delete();
            }
        }
    }
}
