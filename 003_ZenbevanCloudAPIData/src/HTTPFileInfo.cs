/*
 * Plain data types that report the state of HTTP-backed files. HTTPFileInfo describes one file
 * with its download threads, read events and read sessions; HTTPFileSystemInfo gathers these with
 * an overall rate, and CloudFSStatus adds memory and CPU figures. They carry no logic, so units
 * and meaning are fixed by whatever code fills them.
 */
using System;
using System.Collections.Generic;

namespace Zenbevan.CloudAPI.Data
{
    /// <summary>
    /// One entry per download worker of a file, collected in HTTPFileInfo.HTTPFileDownloadInfoList.
    /// </summary>
    public class HTTPFileDownloadThreadInfo
    {
        public int ThreadID { get; set; }
        public double DownloadBPS { get; set; }
        public DownloaderStatus Status { get; set; }
        public WorkingStatus Workingstatus { get; set; }
        public ConnectionStatus ConnectionStatus { get; set; }
        public bool Retry { get; set; }
        public int Retrytimes { get; set; }
        public long StartPos { get; set; }
        public long EndPos { get; set; }
        public long ConnectionStartPos { get; set; }
        public long ConnectionEndPos { get; set; }
        public DateTime LastReadAsyncStartTime { get; set; }
        public long CurrentReadPosition { get; set; }
        public string ErrorMessage { get; set; }
        public List<HTTPFileRequestTask> RDEIn { get; set; }
        public List<long> SessionIDs { get; set; }
        public string Url { get; set; }
    }

    public class FileContext
    {
        public string ProcessName { get; set; }
        public string ProcessFilePath { get; set; }
        /// <summary>
        /// Defaults to -1 so a context that was never filled can be told apart from a real process
        /// id.
        /// </summary>
        public int Pid { get; set; } = -1;
    }


    public class HTTPFileInfo
    {
        public string FilePath { get; set; }
        public long FileLength { get; set; }
        public int UseCount { get; set; }
        public long TotalDownloadBPS { get; set; }
        public long TotalBufferUsed { get; set; }
        public bool IsPaused { get; set; }
        public Dictionary<int, DateTimeOffset> FileOpenContexts { get; set; }
        public List<HTTPFileDownloadThreadInfo> HTTPFileDownloadInfoList { get; set; }
        public List<HTTPFileReadDataEvent> ReadDataEvents { get; set; }
        public List<HTTPFileReadSession> ReadSessions { get; set; }
    }

    public class HTTPFileSystemInfo
    {
        public List<HTTPFileInfo> HTTPFileInfoList { get; set; }
        public double Globalbps { get; set; }
    }

    public class CloudFSStatus
    {
        public HTTPFileSystemInfo HTTPFileSysInfo { get; set; }
        public long TotalMemoryUsed { get; set; }
        public double CPUUsage { get; set; }
    }

}
