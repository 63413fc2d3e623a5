/*
 * Lists a version folder on an FTP server and downloads single files from it to a local path. Open
 * builds an FtpWebRequest for a URI and method, adds credentials only when the user name is not
 * empty, and returns the response stream. GetFtpFileList lists the server in AppSettings
 * "FtpServer" plus the version number and a slash. DownloadFile copies one remote file into
 * localPath plus fileName.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace SystemClass
{
    public class GlobalConnection
    {
        static Stream Open(string uri, string method, string userName, string password)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            if (userName != "")
            {
                request.Credentials = new NetworkCredential(userName, password);
            }
            return request.GetResponse().GetResponseStream();
        }

        public static string[] GetFtpFileList(string versionNo, string userName, string password)
        {
            try
            {
                using (StreamReader reader = new StreamReader(Open(ConfigurationManager.AppSettings["FtpServer"] + versionNo + "/", WebRequestMethods.Ftp.ListDirectory, userName, password)))
                {
                    // The split is on both '\r' and '\n' as separate characters, with empty
                    // entries dropped, so "a.txt\r\nUpdate.Zip\r\n" gives ["a.txt", "Update.Zip"].
                    return reader.ReadToEnd().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (WebException)
            {
                // A WebException, such as a version folder that does not exist, gives null rather
                // than an empty array, so callers must check for null.
                return null;
            }
        }

        public static void DownloadFile(string fileName, string localPath, string userName, string password, string ftpPath)
        {
            // Paths are joined by plain concatenation, so ftpPath and localPath each need their
            // trailing separator.
            using (Stream stream = Open(ftpPath + fileName, WebRequestMethods.Ftp.DownloadFile, userName, password))
            using (FileStream file = File.Create(localPath + fileName))
            {
                stream.CopyTo(file);
            }
        }
    }
}
