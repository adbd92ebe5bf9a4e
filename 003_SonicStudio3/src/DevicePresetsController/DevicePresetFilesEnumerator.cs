/*
 * Lists the preset files of one folder and, while anyone listens, watches that folder for preset
 * files that are created, changed or renamed. Each report carries a new file source for the path,
 * which the listener reads as it needs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DevicePresetsController
{
    public delegate void DevicePresetSourceChangedEventHandler(IDevicePresetSource changedDevicePresetSource);

    /// <summary>
    /// The presets of a folder, one "*.xml" file each. A created or changed file is raised as
    /// DevicePresetSourceChanged on a thread-pool thread.
    /// </summary>
    public class DevicePresetFilesEnumerator
    {
        private const string Filter = "*.xml";

        private readonly string _folderPath;
        private FileSystemWatcher _watcher;
        private DevicePresetSourceChangedEventHandler _devicePresetSourceChanged;

        public DevicePresetFilesEnumerator(string folderPath)
        {
            _folderPath = folderPath;
        }

        /// <summary>
        /// The folder is watched only while a handler is attached.
        /// </summary>
        public event DevicePresetSourceChangedEventHandler DevicePresetSourceChanged
        {
            add
            {
                _devicePresetSourceChanged += value;
                // The folder must exist when a handler is added. If it does not, no watcher is
                // made, and a later add checks again.
                if (_watcher == null && Directory.Exists(_folderPath))
                {
                    _watcher = new FileSystemWatcher(_folderPath, Filter);
                    _watcher.Changed += Watcher_Changed;
                    _watcher.Created += Watcher_Changed;
                    // A rename is reported under its new path, so a file renamed to an .xml name
                    // counts. Deletions are not reported.
                    _watcher.Renamed += Watcher_Changed;
                    _watcher.EnableRaisingEvents = true;
                }
            }
            remove
            {
                _devicePresetSourceChanged -= value;
                // Removing the last handler disposes the watcher; the next add creates a new one.
                if (_devicePresetSourceChanged == null && _watcher != null)
                {
                    _watcher.Dispose();
                    _watcher = null;
                }
            }
        }

        public IEnumerable<IDevicePresetSource> GetDevicePresetSources()
        {
            if (!Directory.Exists(_folderPath))
            {
                return Enumerable.Empty<IDevicePresetSource>();
            }
            // The files are sorted by path for a stable order. The list is built now, so later
            // changes to the folder don't alter it.
            return Directory.GetFiles(_folderPath, Filter)
                .OrderBy(path => path)
                .Select(path => (IDevicePresetSource)new DevicePresetFileSource(path))
                .ToList();
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Copied to a local first, so a handler removed on another thread between the check
            // and the call can't leave a null to invoke.
            var handler = _devicePresetSourceChanged;
            if (handler != null)
            {
                handler(new DevicePresetFileSource(e.FullPath));
            }
        }
    }
}
