// Stand-in for the outside FtpLib library, which can't be had here. It holds only the members
// that UploaderForm uses and does real FTP through the framework's System.Net.FtpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace FtpLib
{
    /// <summary>
    /// An FTP failure; the message is the server's reply where there is one.
    /// </summary>
    public class FtpLibException : Exception
    {
        public FtpLibException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Every file below a folder, sub-folders included.
    /// </summary>
    public class DirectoryElements
    {
        public DirectoryElements(DirectoryInfo directory)
        {
            Files = new List<FileInfo>(directory.GetFiles("*", SearchOption.AllDirectories));
        }

        public List<FileInfo> Files { get; private set; }

        public int NrOfFiles
        {
            get { return Files.Count; }
        }
    }

    /// <summary>
    /// An FTP session: log-in, current remote folder and one upload at a time, sent chunk by chunk.
    /// A server written host:port uses that port.
    /// </summary>
    public class FTP
    {
        const int CHUNK_SIZE = 8192;

        string server;
        NetworkCredential credentials;
        // The current remote folder, relative to the log-in folder, with a trailing '/'.
        string directory;
        FtpWebRequest upload;
        Stream remoteStream;
        FileStream localStream;
        byte[] buffer = new byte[CHUNK_SIZE];

        public bool IsConnected { get; private set; }

        public bool PassiveMode { get; set; }

        public long FileSize { get; private set; }

        public long BytesTotal { get; private set; }

        /// <summary>
        /// Logs in once to check the server and the credentials.
        /// </summary>
        public void Connect(string server, string user, string password)
        {
            this.server = server;
            credentials = new NetworkCredential(user, password);
            directory = "";
            Send(WebRequestMethods.Ftp.PrintWorkingDirectory, "");
            IsConnected = true;
        }

        /// <summary>
        /// Moves below the current folder; a leading '/' starts again from the log-in folder.
        /// Fails when the folder does not exist.
        /// </summary>
        public void ChangeDir(string newDirectory)
        {
            string path = (newDirectory.StartsWith("/") ? "" : directory) + newDirectory.Trim('/') + "/";
            Send(WebRequestMethods.Ftp.ListDirectory, path);
            directory = path;
        }

        public void OpenUpload(string localPath, string remoteName)
        {
            CloseUpload(true);
            localStream = File.OpenRead(localPath);
            FileSize = localStream.Length;
            BytesTotal = 0;
            upload = Request(WebRequestMethods.Ftp.UploadFile, directory + Uri.EscapeDataString(remoteName));
            try
            {
                remoteStream = upload.GetRequestStream();
            }
            catch (WebException ex)
            {
                CloseUpload(true);
                throw Failure(ex);
            }
        }

        /// <summary>
        /// Sends the next chunk and returns its size, or 0 once the whole file is sent and the
        /// server has confirmed it.
        /// </summary>
        public int DoUpload()
        {
            int count = localStream.Read(buffer, 0, buffer.Length);
            if (count > 0)
            {
                remoteStream.Write(buffer, 0, count);
                BytesTotal += count;
                return count;
            }
            try
            {
                remoteStream.Close();
                upload.GetResponse().Close();
            }
            catch (WebException ex)
            {
                throw Failure(ex);
            }
            finally
            {
                CloseUpload(false);
            }
            return 0;
        }

        /// <summary>
        /// Ends the session; an unfinished upload is dropped.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
            CloseUpload(true);
        }

        void CloseUpload(bool abort)
        {
            if (upload != null && abort)
            {
                upload.Abort();
            }
            if (localStream != null)
            {
                localStream.Close();
            }
            upload = null;
            remoteStream = null;
            localStream = null;
        }

        void Send(string method, string path)
        {
            try
            {
                Request(method, path).GetResponse().Close();
            }
            catch (WebException ex)
            {
                throw Failure(ex);
            }
        }

        FtpWebRequest Request(string method, string path)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + server + "/" + path);
            request.Method = method;
            request.Credentials = credentials;
            request.UsePassive = PassiveMode;
            request.UseBinary = true;
            request.KeepAlive = false;
            return request;
        }

        static FtpLibException Failure(WebException ex)
        {
            FtpWebResponse response = ex.Response as FtpWebResponse;
            string message = response != null ? response.StatusDescription.Trim() : ex.Message;
            return new FtpLibException(message, ex);
        }
    }
}
