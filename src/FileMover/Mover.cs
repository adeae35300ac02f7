using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using log4net;

namespace FileMover {

    public class ActionBag : List<IFileAction> {
        public void AddAction(IFileAction action) {
            Add(action);
        }
    }

    /// <summary>
    /// Applies the matching actions to a file and, when all went well, moves it and the files the
    /// actions handed back into Archive under its folder.
    /// </summary>
    public class Mover {
        private ILog _logger;
        public ActionBag ActionBag { get; private set; }

        public Mover(ILog logger) {
            _logger = logger;
            ActionBag = new ActionBag();
        }

        public bool ApplyActionsAndArchive(string filename, NameValueCollection settings, string basePath) {
            List<string> additionalFileBag = new List<string>();
            try {
                foreach (IFileAction action in ActionBag) {
                    action.SetLogger(_logger);
                    if (action.MatchFileType(filename, settings)) {
                        _logger.InfoFormat("{0}: Applying action \"{1}\"", Path.GetFileName(filename), action.Name);
                        action.ProcessFile(filename, additionalFileBag, settings);
                    }
                }

                string archivePath = Path.Combine(basePath, "Archive");
                Directory.CreateDirectory(archivePath);
                additionalFileBag.Insert(0, filename);
                foreach (string file in additionalFileBag) {
                    File.Move(file, Path.Combine(archivePath, Path.GetFileName(file)), true);
                }
                _logger.InfoFormat("{0}: Moved to \"{1}\"", Path.GetFileName(filename), archivePath);
                return true;
            } catch (Exception e) {
                // The files stay where they are; Processor mails the log of this file.
                _logger.Error(string.Format("{0}: Processing failed", Path.GetFileName(filename)), e);
                return false;
            }
        }
    }
}
