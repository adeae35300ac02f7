using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using log4net;

namespace FileMover {

    public class QueueEntry {
        public string Filename { get; set; }
        public NameValueCollection Settings { get; set; }
        public string BasePath { get; set; }
    }

    /// <summary>
    /// Files waiting to be processed; the watchers add from their threads, Processor takes from its
    /// own.
    /// </summary>
    public class Queue {
        private ILog _logger;
        private List<QueueEntry> entries = new List<QueueEntry>();

        public Queue(ILog logger) {
            _logger = logger;
        }

        public void Add(string filename, NameValueCollection settings, string basePath) {
            lock (entries) {
                if (entries.Exists(entry => entry.Filename == filename)) {
                    return;
                }
                entries.Add(new QueueEntry { Filename = filename, Settings = settings, BasePath = basePath });
            }
            _logger.InfoFormat("{0}: Queued", Path.GetFileName(filename));
        }

        /// <summary>
        /// Takes the oldest entry whose file has not been written to for one second, or null; an
        /// entry whose file is gone is dropped.
        /// </summary>
        public QueueEntry Ripoff() {
            lock (entries) {
                foreach (QueueEntry entry in entries.ToArray()) {
                    if (!File.Exists(entry.Filename)) {
                        entries.Remove(entry);
                        _logger.InfoFormat("{0}: No longer there, dropped from the queue", Path.GetFileName(entry.Filename));
                    } else if (DateTime.UtcNow - File.GetLastWriteTimeUtc(entry.Filename) >= TimeSpan.FromSeconds(1)) {
                        entries.Remove(entry);
                        return entry;
                    }
                }
            }
            return null;
        }
    }
}
