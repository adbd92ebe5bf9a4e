using System.IO;
using SonicStudio3.Storage;

namespace SonicStudio3
{
    /// <summary>
    /// A snapshot of the settings saved to and restored from a file of the settings folder.
    /// </summary>
    public class LocalStorage
    {
        private readonly string _filePath = Path.Combine(App.AppDataFolderPath, "LocalSave.roga");

        public void Save()
        {
            RogA roga = RogASaver.Save();
            roga.Name = Path.GetFileName(_filePath);
            roga.Date = System.DateTime.UtcNow;
            using (FileStream stream = File.Create(_filePath))
            {
                RogA.Serialize(roga, stream);
            }
        }

        /// <summary>
        /// Does nothing when no local save exists.
        /// </summary>
        public void Restore()
        {
            if (!File.Exists(_filePath))
            {
                return;
            }
            RogA roga;
            using (FileStream stream = File.OpenRead(_filePath))
            {
                roga = RogA.Unserialize(stream, Path.GetFileName(_filePath));
            }
            RogALoader.Load(roga);
        }
    }
}
