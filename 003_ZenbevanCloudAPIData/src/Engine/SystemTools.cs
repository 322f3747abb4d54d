using MetadataExtractor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// Space of a drive or cloud, in bytes.
    /// </summary>
    public class DiskSpaceInfo
    {
        public long total_size { get; set; }
        public long used_size { get; set; }
        public long free_size { get; set; }

        internal static DiskSpaceInfo OfDrive(string path)
        {
            var drive = new DriveInfo(Path.GetFullPath(path));
            return new DiskSpaceInfo { total_size = drive.TotalSize, free_size = drive.AvailableFreeSpace, used_size = drive.TotalSize - drive.TotalFreeSpace };
        }
    }

    /// <summary>
    /// A mounted view of the tree (the host's drive mounts implement it).
    /// </summary>
    public interface IFileSystem : IDisposable
    {
        MountInfo MountInfo { get; set; }
        Task<bool> Mount();
        bool UnMount();
    }

    public static class SystemTools
    {
        /// <summary>
        /// CPU use of this process over half a second, in percent of all cores.
        /// </summary>
        public static async Task<double> GetCPUUsage()
        {
            var process = Process.GetCurrentProcess();
            var start = process.TotalProcessorTime;
            var watch = Stopwatch.StartNew();
            await Task.Delay(500);
            process.Refresh();
            return (process.TotalProcessorTime - start).TotalMilliseconds / (watch.Elapsed.TotalMilliseconds * Environment.ProcessorCount) * 100;
        }

        public static long PhysicalMemoryUsed => Process.GetCurrentProcess().WorkingSet64;

        public static string OSInfo() => $"{RuntimeInformation.OSDescription} {RuntimeInformation.OSArchitecture}";

        public static string RuntimeVersion() => RuntimeInformation.FrameworkDescription;
    }

    public static class SystemCommands
    {
        /// <summary>
        /// Runs a program with its arguments and waits for it to exit; returns its exit code.
        /// </summary>
        public static async Task<int> ExecuteAsync(string command, string parameters)
        {
            using var process = Process.Start(new ProcessStartInfo(command, parameters ?? "") { UseShellExecute = false });
            await process.WaitForExitAsync();
            return process.ExitCode;
        }
    }

    public static class MetaDataTools
    {
        /// <summary>
        /// Every tag MetadataExtractor reads from the file that has a description, as
        /// "Name" → "Description" (e.g. "GPS Latitude" → "34° 16' 33.35\""); empty for a file it
        /// can't read. Where two directories share a tag name the later one wins.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetMetaData(FileTreeItem item)
        {
            var result = new Dictionary<string, string>();
            try
            {
                using var stream = item.OpenFileStream(-1, false);
                foreach (var directory in await Task.Run(() => ImageMetadataReader.ReadMetadata(stream)))
                    foreach (var tag in directory.Tags)
                        if (!string.IsNullOrEmpty(tag.Description))
                            result[tag.Name] = tag.Description;
            }
            catch (Exception ex) when (ex is ImageProcessingException || ex is IOException)
            {
            }
            return result;
        }
    }
}
