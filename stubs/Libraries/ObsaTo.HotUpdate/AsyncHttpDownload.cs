// Stand-in for the in-house ObsaTo.HotUpdate downloaders: an HTTP GET into a file on a worker thread, polled by the caller.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace ObsaTo.HotUpdate
{
    public class AsyncHttpDownload
    {
        public enum EErrorStatus { NoneError, TimeOut, HttpError, TransferError }

        const int TimeOutMs = 30000;
        readonly string url, path;
        HttpWebRequest request;
        long lastProgress;
        volatile bool aborted;

        public volatile bool isFinish;
        public volatile EErrorStatus errorStatus;

        protected AsyncHttpDownload(string url, string path)
        {
            this.url = url;
            this.path = path;
        }

        public void Start()
        {
            isFinish = false;
            errorStatus = EErrorStatus.NoneError;
            Interlocked.Exchange(ref lastProgress, Stopwatch.GetTimestamp());
            new Thread(Run) { IsBackground = true }.Start();
        }

        // True when no data has arrived for the time-out period.
        public bool TimeOut() => !isFinish &&
            Stopwatch.GetElapsedTime(Interlocked.Read(ref lastProgress)).TotalMilliseconds > TimeOutMs;

        public void Abort()
        {
            aborted = true;
            request?.Abort();
        }

        void Run()
        {
            var status = EErrorStatus.NoneError;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = request.ReadWriteTimeout = TimeOutMs;
                using var response = (HttpWebResponse)request.GetResponse();
                using var input = response.GetResponseStream();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using var output = File.Create(path);
                var buffer = new byte[81920];
                for (int n; (n = input.Read(buffer, 0, buffer.Length)) > 0 && !aborted;)
                {
                    output.Write(buffer, 0, n);
                    Interlocked.Exchange(ref lastProgress, Stopwatch.GetTimestamp());
                }
            }
            catch (WebException e)
            {
                status = e.Status == WebExceptionStatus.Timeout ? EErrorStatus.TimeOut
                    : e.Response != null ? EErrorStatus.HttpError : EErrorStatus.TransferError;
            }
            catch (Exception)
            {
                status = EErrorStatus.TransferError;
            }
            if (status != EErrorStatus.NoneError || aborted)
                try { File.Delete(path); } catch (Exception) { }
            if (aborted) return;
            errorStatus = status;
            isFinish = true;
        }
    }

    public class FileDownload : AsyncHttpDownload
    {
        public FileDownload(string url)
            : base(url, FilePath.DownloadPath + DownloadConst.DOWNLOAD_DIR + url.Substring(url.LastIndexOf('/') + 1)) { }
    }
}
