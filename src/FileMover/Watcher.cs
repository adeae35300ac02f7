using System.Collections.Specialized;
using System.IO;
using log4net;

namespace FileMover {

    /// <summary>
    /// Queues the files of one folder, those there at start and those created later, with that
    /// folder's settings.
    /// </summary>
    public class Watcher {
        private Queue _queue;
        private NameValueCollection _settings;
        private FileSystemWatcher _watcher;

        public Watcher(Queue queue, ILog logger, NameValueCollection settings) {
            _queue = queue;
            _settings = settings;
        }

        public void Watch(string path, string filter) {
            _watcher = new FileSystemWatcher(path, filter);
            _watcher.Created += (sender, e) => Enqueue(e.FullPath, path);
            _watcher.EnableRaisingEvents = true;
            foreach (string filename in Directory.GetFiles(path, filter)) {
                Enqueue(filename, path);
            }
        }

        private void Enqueue(string filename, string path) {
            // Folders, such as Archive, are not queued.
            if (File.Exists(filename)) {
                _queue.Add(filename, _settings, path);
            }
        }
    }
}
