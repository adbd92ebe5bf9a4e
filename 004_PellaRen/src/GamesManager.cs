/*
 * Keeps the list of known game names, each with the preset it uses, and adds a name the first time
 * it is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows;

namespace PellaRen
{
    public class Game
    {
        public string Name;
        public int PresetID;
    }

    public class GamesManager
    {
        public List<Game> ListOfGame = new List<Game>(0);
        public Game ActiveGame;

        /// <summary>
        /// Returns the entry whose name matches exactly (case-sensitive) or appends a new one with
        /// PresetID -1. A name found, ignoring case, inside this executable's file name returns
        /// null and adds nothing: "pella" against "PellaRen.exe".
        /// </summary>
        public Game AddGame(string gameName)
        {
            string thisFileName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            if (thisFileName.ToLower().Contains(gameName.ToLower()))
            {
                return null;
            }

            Game returnGame = null;
            foreach (Game g in ListOfGame)
            {
                // The loop does not stop at a match, so if the list holds duplicate names, the
                // last one is returned.
                if (g.Name == gameName)
                {
                    returnGame = g;
                }
            }

            if (returnGame == null)
            {
                returnGame = new Game();
                returnGame.Name = gameName;
                returnGame.PresetID = -1; // Default game settigns is NOT to use sonic radar
                ListOfGame.Add(returnGame);
            }

            return returnGame;
        }
    }
}
