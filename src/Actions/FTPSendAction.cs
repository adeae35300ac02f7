/*
 * Detects whether a file is a recognized BGC file, signs it with a seal key, and uploads the
 * signed content over FTP under a name built from its file type, test mode and customer id.
 * MatchFileType and ProcessFile each parse the file anew through BGCfile, and both log on their
 * main path, so SetLogger must be called first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using FileMover;
using BGC;
using log4net;

namespace Actions {

    public class FTPSendAction : IFileAction {
        private ILog _logger;

        public FTPSendAction() {
        }

        public bool MatchFileType (string filename, NameValueCollection settings) {
            BGCfile bgcfile = new BGCfile (filename);
            string fileType = bgcfile.FileType;

            // "?" is what BGCfile reports when the first line matches none of its known headers.
            if (fileType == "?") {
                return false;
            }
            _logger.Info(string.Format("{0}: Detected filetype: {1}", Path.GetFileName(filename), fileType));
            return true;
        }

        /// <summary>
        /// Example: filetype "LB", testmode false, servicebyranr 123 gives "BFEP.ILBLB.K0123", and
        /// testmode true gives "BFEP.ILBZZ.K0123"; the optional suffix uses the current culture's
        /// short date format.
        /// </summary>
        private string MakeFilename(string filetype, bool testmode, int servicebyranr, bool timestamp = false) {
            string result = "BFEP.I" + filetype;
            if (testmode) {
                result += "ZZ";
            }
            else {
                result += filetype;
            }
            result += ".K0" + servicebyranr.ToString();
            if (timestamp) {
                result += ".T" + DateTime.Today.ToShortDateString() + ".bgc";
            }
            return result;
        }

        public void ProcessFile(string filename, List<string> additionalFileBag, NameValueCollection settings) {
            string login = settings["FtpLogin"];
            string password = settings["FtpPassw"];
            // int.Parse and bool.Parse throw if these settings are missing or malformed, before
            // anything is written.
            int    customerId = int.Parse(settings["CustomerId"]);
            bool   testMode = bool.Parse(settings["TestMode"]);
            string sealKey;
            // Test mode uses a key fixed in the code instead of the SealKey setting.
            if (testMode) {
                sealKey="1234567890ABCDEF1234567890ABCDEF";
            } else {
                sealKey = settings["SealKey"];
            }
            string bgcServer = settings["BGCServer"];
            string signedFilename = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + "_signed.bgc");

            BGCfile bgcfile = new BGCfile(filename);
            // WriteSignedFile also adds the seal records to this object's lines, so the later
            // Upload sends the signed content rather than the file as read.
            bgcfile.WriteSignedFile(signedFilename, sealKey);
            additionalFileBag.Add(signedFilename);
            _logger.Info(string.Format("{0}: Signed file written to \"{1}\"", Path.GetFileName(filename), Path.GetFileName(signedFilename)));

            string destinationFilename = MakeFilename(bgcfile.FileType,testMode,customerId);

            Sender sender = new Sender(_logger);

            sender.Upload(bgcServer, bgcfile, destinationFilename, login, password);
        }

        public string Name {
            get {
                return "Send FTP";
            }
        }

        public void SetLogger(ILog logger) {
            _logger = logger;
        }
    }
}
