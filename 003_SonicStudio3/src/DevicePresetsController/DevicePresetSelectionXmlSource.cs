/*
 * Keeps the preset chosen for each form factor of one device as XML. Reading prefers the device's
 * own file and falls back to a shared generic file, while saving always writes the device's own
 * file, so a device follows the generic choice until its first save. While a handler is attached,
 * both files are watched. The last write time recorded by Save lets the watcher ignore the change
 * caused by this source's own save.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DevicePresetsController
{
    public delegate void SelectionChangedEventHandler();

    public interface IDevicePresetSelectionSource
    {
        event SelectionChangedEventHandler SelectionChanged;

        DevicePresetSelection Read();

        void Save(DevicePresetSelection selection);
    }

    /// <summary>
    /// The selection of one device: its own file in the specific folder once saved, the generic
    /// file until then. A change of either file made from outside this source raises
    /// SelectionChanged on a thread-pool thread.
    /// </summary>
    public class DevicePresetSelectionXmlSource : IDevicePresetSelectionSource
    {
        private const string RootName = "DevicePresetSelection";

        private readonly string _genericSelectionFilePath;
        private readonly string _specificSelectionFilePath;
        private FileSystemWatcher[] _watchers;
        private DateTime _lastSaveTime;
        private SelectionChangedEventHandler _selectionChanged;

        public DevicePresetSelectionXmlSource(string genericSelectionFilePath, string specificSelectionFolderPath, string deviceId)
        {
            _genericSelectionFilePath = genericSelectionFilePath;
            // Characters that are not allowed in file names become underscores, so a device id
            // such as a\b:c names the file a_b_c.xml. A null id throws.
            string fileName = new string(deviceId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            _specificSelectionFilePath = Path.Combine(specificSelectionFolderPath, fileName + ".xml");
        }

        /// <summary>
        /// Both files are watched only while a handler is attached.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add
            {
                _selectionChanged += value;
                // Watchers are made with the first handler only; later adds reuse them.
                if (_watchers == null)
                {
                    // The device's own file may come later: its folder is made to be watched.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_specificSelectionFilePath)));
                    // The specific folder was just created, so only the generic file can be left
                    // without a watcher, when its folder is missing.
                    _watchers = new[] { _genericSelectionFilePath, _specificSelectionFilePath }
                        .Where(path => Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path))))
                        .Select(path => Watch(path))
                        .ToArray();
                }
            }
            remove
            {
                _selectionChanged -= value;
                if (_selectionChanged == null && _watchers != null)
                {
                    foreach (var watcher in _watchers)
                    {
                        watcher.Dispose();
                    }
                    _watchers = null;
                }
            }
        }

        /// <summary>
        /// Throws when neither file can be read.
        /// </summary>
        public DevicePresetSelection Read()
        {
            // The device's own file wins as soon as it exists. If that file is malformed,
            // XDocument.Load throws, and the generic file is not tried.
            string path = File.Exists(_specificSelectionFilePath) ? _specificSelectionFilePath : _genericSelectionFilePath;
            var selection = new DevicePresetSelection();
            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                FormFactor formFactor;
                // Element names that are not FormFactor names are skipped, but a value that is not
                // a Guid throws from Guid.Parse.
                if (Enum.TryParse(element.Name.LocalName, out formFactor))
                {
                    selection[formFactor] = Guid.Parse(element.Value);
                }
            }
            return selection;
        }

        public void Save(DevicePresetSelection selection)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_specificSelectionFilePath)));
            // Every FormFactor gets an element, and unset ones hold Guid.Empty through the
            // indexer, so a saved file always lists every form factor.
            new XDocument(new XElement(RootName,
                Enum.GetValues(typeof(FormFactor)).Cast<FormFactor>()
                    .Select(formFactor => new XElement(formFactor.ToString(), selection[formFactor]))))
                .Save(_specificSelectionFilePath);
            // Recorded after the write, so Watcher_Changed can tell this save's events from an
            // outside edit.
            _lastSaveTime = File.GetLastWriteTimeUtc(_specificSelectionFilePath);
        }

        private FileSystemWatcher Watch(string path)
        {
            var fullPath = Path.GetFullPath(path);
            // The filter is the exact file name, so only events for that file arrive.
            var watcher = new FileSystemWatcher(Path.GetDirectoryName(fullPath), Path.GetFileName(fullPath));
            watcher.Changed += Watcher_Changed;
            watcher.Created += Watcher_Changed;
            // Deletion is not watched; a deleted specific file is noticed only on the next Read.
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // A write of this source's own Save is not an outside change.
            if (e.FullPath == Path.GetFullPath(_specificSelectionFilePath)
                && File.GetLastWriteTimeUtc(e.FullPath) == _lastSaveTime)
            {
                return;
            }
            var handler = _selectionChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
