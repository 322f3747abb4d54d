/*
 * Holds summary properties of a cloud item: file and folder counts, total size, fave and share
 * flags, and an original path.
 */
namespace SharedRazorComponents.Data
{
    public class CloudProperties
    {
        public long TotalFileCount { get; set; }
        public long TotalFolderCount { get; set; }
        public long TotalSize { get; set; }
        public bool IsFaved { get; set; }
        public bool IsShared { get; set; }
        public string OriginalPath { get; set; }
    }
}
