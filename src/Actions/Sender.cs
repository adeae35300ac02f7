/*
 * Uploads a BGCfile's content to an FTP server as one request and logs the server's replies. It
 * throws when the final status is not one of two success codes.
 */
using System;
using System.IO;
using System.Net;
using log4net;
using BGC;

namespace Actions {

public class Sender {
    private ILog _logger;

    public Sender (ILog logger) {
        _logger = logger;
    }

    public void Upload (string server,
                        BGCfile file,
                        string destinationFilename,
                        string username,
                        string password) {
        string url = string.Format("ftp://{0}/{1}",server,destinationFilename);

        _logger.InfoFormat("FTP upload to {0}",url);

        FtpWebRequest request =
            (FtpWebRequest)WebRequest.Create(url);

        request.Method = WebRequestMethods.Ftp.UploadFile;
        request.Credentials = new NetworkCredential(username,password);
        request.KeepAlive = false;
        // UseBinary false selects ASCII transfer mode; the bytes already carry CRLF after each
        // line from ConvertToCodepage858.
        request.UseBinary = false;
        request.UsePassive = true;

        // A character above '~' other than the mapped accented letters makes this throw before any
        // connection is opened.
        byte[] bytefile =
            file.ConvertToCodepage858();

        request.ContentLength = bytefile.Length;

        using (Stream requestStream = request.GetRequestStream()) {
            requestStream.Write(bytefile,0,bytefile.Length);

            requestStream.Close();
        }

        using FtpWebResponse response = (FtpWebResponse)request.GetResponse();

        _logger.DebugFormat("FTP: {0}",RemoveCRLF(response.BannerMessage));
        _logger.DebugFormat("FTP: {0}",RemoveCRLF(response.WelcomeMessage));
        _logger.DebugFormat("FTP: {0}",RemoveCRLF(response.StatusDescription));
        _logger.DebugFormat("FTP: {0}",RemoveCRLF(response.ExitMessage));

        // ClosingData (226) and FileActionOK (250) count as success; any other status is logged as
        // fatal and raised as an exception, so the caller sees the failure.
        if (response.StatusCode == FtpStatusCode.ClosingData ||
            response.StatusCode == FtpStatusCode.FileActionOK) {

					_logger.InfoFormat("FTP: Transfer completed successfully. Status code: {0}", response.StatusCode);
				} else {
					_logger.FatalFormat("FTP: Transfer did not complete successfully: Status code: {0}", response.StatusCode);
					throw new Exception("FTP transfer failed");
				}
    }

    /// <summary>
    /// Strips CR and LF so multi-line server messages stay on one log line.
    /// </summary>
    private string RemoveCRLF(string str) {
        str = str.Replace("\r","");
        str = str.Replace("\n","");

        return str;
    }
}

}
