/*
 * Shapes of a file-listing response. QFileList wraps a code, a message and a FilesData page whose
 * infos hold one QQCosFileInfo per entry, along with directory and file counts, the has_more flag
 * and the context string returned with the page.
 */
using System.Collections.Generic;

namespace Zenbevan.CloudAPI.Data
{
    public class QQCosFileInfo
    {
        public string name { get; set; }
        public string biz_attr { get; set; }

        public int filesize { get; set; }

        public int filelen { get; set; }
        public string sha { get; set; }
        public string ctime { get; set; }
        public string mtime { get; set; }
        public string access_url { get; set; }
        public string source_url { get; set; }
        public string authority { get; set; }

    }

    public class FilesData
    {
        public string context { get; set; }
        public bool has_more { get; set; }
        public int dircount { get; set; }

        public int filecount { get; set; }
        public List<QQCosFileInfo> infos { get; set; }
    }


    public class QFileList
    {
        public int code { get; set; }
        public string message { get; set; }
        public FilesData data { get; set; }
    }
}
