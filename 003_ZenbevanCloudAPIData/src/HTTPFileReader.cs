/*
 * Position records for reading a remote file in byte ranges: read events tagged with a thread,
 * range request tasks, and per-session progress that tracks the last start position and read time.
 */
#nullable disable
using System;

namespace Zenbevan.CloudAPI.Data
{
    //读取某位置的数据
    public class HTTPFileReadDataEvent
    {
        public long StartPos { get; set; } = 0;
        public long EndPos { get; set; }
        public int ThreadID { get; set; }
    }

    public class HTTPFileRequestTask
    {
        public long StartPos { get; set; }
        public long EndPos { get; set; }
    }
    public class HTTPFileReadSession
    {
        public long SessionID { get; set; }
        public long StartPos { get; set; }
        public long EndPos { get; set; }
        public long LastStartPos { get; set; }
        public DateTime LastReadTime { get; set; }
    }
}
