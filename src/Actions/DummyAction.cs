/*
 * Implements a file action that matches unless the UseDummyAction setting is an empty string, and
 * whose processing only logs the file name with the CustomerId setting; SetLogger must be called
 * before ProcessFile.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using FileMover;
using log4net;

namespace Actions {

    public class DummyAction : IFileAction {
        private ILog _logger;

        public DummyAction() {
        }

        public bool MatchFileType(string filename, NameValueCollection settings) {
            // A missing key yields null, which differs from "" and so also matches; only an
            // explicit empty value opts out.
            return settings["UseDummyAction"] != "";
        }

        public void ProcessFile(string filename, List<string> additionalFileBag, NameValueCollection settings) {
            string CustomerID = settings["CustomerId"];

            _logger.Info(string.Format("{0}: Dummy action performed with login {1}.", Path.GetFileName(filename), CustomerID));
        }

        public string Name {
            get {
                return "Dummy action";
            }
        }

        public void SetLogger(ILog logger) {
            _logger = logger;
        }
    }
}
