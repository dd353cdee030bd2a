/*
 * Downloads one file from a fixed FTP server into a local folder. DownloadFile first uses
 * IsInsideFolder to check that the target path stays inside that folder. It then builds the remote
 * address from the server root, the folder and the file name, gets a request set up by
 * CreateFtpWebRequest, and copies the response to disk in fixed-size chunks.
 */
using System;
using System.Net;
using System.IO;

namespace PelnoVex.Updater
{
    public static class FtpHelper
    {
        private const string FTP_ADRESS = "ftp://files.example/";
        private const string USER_NAME = "<ftp-user>";
        private const string PWD = "<ftp-password>";

        public static void DownloadFile(string fileName, string ftpFolder, string localFolder)
        {
            const int BUFFER_SIZE = 2048;
            int bytesRead = 0;
            byte[] buffer = new byte[BUFFER_SIZE];

            if (!Directory.Exists(localFolder))
                Directory.CreateDirectory(localFolder);

            string localFile = Path.Combine(localFolder, fileName);
            // Rejects names such as "..\x.dll" that resolve outside localFolder, and does so
            // before any network request is made.
            if (!IsInsideFolder(localFile, localFolder))
                throw new ArgumentException("File name points outside the download folder: " + fileName, nameof(fileName));

            Uri uri = new Uri(FTP_ADRESS);
            // Relative URI resolution means ftpFolder needs a trailing slash: root plus "builds/"
            // plus "a.dll" gives .../builds/a.dll, while "builds" would give .../a.dll.
            uri = new Uri(uri, ftpFolder);
            uri = new Uri(uri, fileName);

            FtpWebRequest request = CreateFtpWebRequest(uri.ToString());
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            using (Stream reader = response.GetResponseStream())
            using (FileStream fileStream = new FileStream(localFile, FileMode.Create))
            {
                while (true)
                {
                    bytesRead = reader.Read(buffer, 0, buffer.Length);

                    // Read returns 0 only at the end of the stream, so this is where the copy
                    // ends.
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    fileStream.Write(buffer, 0, bytesRead);
                }
            }
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            // The added separator stops matches on sibling names that share a prefix: C:\app\temp
            // becomes C:\app\temp\, so C:\app\temp2\x is rejected.
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static FtpWebRequest CreateFtpWebRequest(string ftpDirectoryPath)
        {
            FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(ftpDirectoryPath));

            ftpRequest.Proxy = null;
            ftpRequest.UsePassive = true;
            ftpRequest.UseBinary = true;
            ftpRequest.KeepAlive = false;

            ftpRequest.Credentials = new NetworkCredential(USER_NAME, PWD);

            return ftpRequest;
        }
    }
}
