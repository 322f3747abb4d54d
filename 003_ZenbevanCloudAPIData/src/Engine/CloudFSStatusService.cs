/*
 * Tracks which cloud files are open and reads their content in fixed-size blocks through the
 * provider's ranged reads, under a global byte-rate limit. A CloudFile registers itself with
 * Opened and Closed. Its CloudFileReader splits each read into blocks and starts their downloads,
 * plus read-ahead when a read continues the previous one and the buffers of all open files are
 * under the pool cap. Each block download takes a slot on the reader's semaphore, then a
 * reservation from Throttle, then streams its bytes. The bytes feed per-reader and global
 * counters, which GetInfo and GetStatus turn into rates since their previous call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// The cloud files open now and how their reads go (for the download status and the updater,
    /// which waits until no file is open).
    /// </summary>
    public static class CloudFSStatusService
    {
        /// <summary>
        /// Used as a set; the bool value is never read. Opened may run once per opener, and setting
        /// the same key again changes nothing.
        /// </summary>
        static readonly ConcurrentDictionary<CloudFile, bool> openFiles = new ConcurrentDictionary<CloudFile, bool>();
        /// <summary>
        /// Guards both the throttle's nextSlot and the sampling fields that GetStatus updates.
        /// </summary>
        static readonly object throttleLock = new object();
        /// <summary>
        /// The UTC time from which the next download reservation may start; each Throttle call
        /// pushes it forward by bytes / rate seconds.
        /// </summary>
        static DateTime nextSlot = DateTime.MinValue;
        static long downloaded, lastDownloaded;
        static DateTime lastSample = DateTime.Now;

        internal static void Opened(CloudFile file) => openFiles[file] = true;
        internal static void Closed(CloudFile file) => openFiles.TryRemove(file, out _);

        public static int GetOpenFileCount() => openFiles.Count;

        /// <summary>
        /// Open files with their buffers and running ranged reads, the download speed of all of them
        /// since the last call (bytes per second), memory and CPU use.
        /// </summary>
        public static async Task<CloudFSStatus> GetStatus()
        {
            var cpu = await SystemTools.GetCPUUsage();
            double bps;
            lock (throttleLock)
            {
                var now = DateTime.Now;
                var total = Interlocked.Read(ref downloaded);
                // Example: 5,000,000 new bytes over 2 s gives 2,500,000 bytes per second. The
                // 0.001 s floor avoids a division by zero when two calls land on the same tick.
                bps = (total - lastDownloaded) / Math.Max(0.001, (now - lastSample).TotalSeconds);
                lastDownloaded = total;
                lastSample = now;
            }
            return new CloudFSStatus
            {
                CPUUsage = cpu,
                TotalMemoryUsed = SystemTools.PhysicalMemoryUsed,
                HTTPFileSysInfo = new HTTPFileSystemInfo { Globalbps = bps, HTTPFileInfoList = openFiles.Keys.Select(x => x.GetDownloadInfo()).ToList() }
            };
        }

        /// <summary>
        /// Sums only completed block data of every open file; Read compares this against
        /// MaxBufferPoolSize to decide on read-ahead.
        /// </summary>
        internal static long BufferUsed => openFiles.Keys.Sum(x => x.BufferUsed);

        internal static void Downloaded(int bytes) => Interlocked.Add(ref downloaded, bytes);

        /// <summary>
        /// Waits until bytes more may be downloaded under MaxGlobalDownloadBytesPerSecond.
        /// </summary>
        internal static Task Throttle(long bytes)
        {
            long rate = Vars.MaxGlobalDownloadBytesPerSecond;
            // A rate of zero or less turns throttling off.
            if (rate <= 0)
                return Task.CompletedTask;
            TimeSpan wait;
            lock (throttleLock)
            {
                var now = DateTime.UtcNow;
                // Example at 1,000,000 B/s: nextSlot is now + 0.2 s and bytes is 500,000, so start
                // is now + 0.2 s, nextSlot becomes now + 0.7 s and the wait is 0.2 s. The slot is
                // booked before waiting, so concurrent callers queue in lock order.
                var start = nextSlot > now ? nextSlot : now;
                nextSlot = start + TimeSpan.FromSeconds((double)bytes / rate);
                wait = start - now;
            }
            return wait > TimeSpan.Zero ? Task.Delay(wait) : Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reads one open cloud file in blocks of ThreadReadLengthInKB through the provider's ranged
    /// reads, DownloadThreads at a time; sequential reads fetch the next blocks ahead while the read
    /// buffers of all open files stay under MaxBufferPoolSize.
    /// </summary>
    class CloudFileReader
    {
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        readonly CloudFile file;
        readonly long blockSize;
        readonly int threadCount;
        readonly double timeout;
        readonly SemaphoreSlim threads;
        /// <summary>
        /// Block index to download task, shared by concurrent reads under lock(blocks). A running
        /// task stays here until it completes.
        /// </summary>
        readonly Dictionary<long, Task<byte[]>> blocks = new Dictionary<long, Task<byte[]>>();
        readonly List<HTTPFileDownloadThreadInfo> running = new List<HTTPFileDownloadThreadInfo>();
        /// <summary>
        /// lastEnd is the end offset of the last successful read; a read starting there counts as
        /// sequential. It starts at 0, so a first read at offset 0 gets read-ahead.
        /// </summary>
        long lastEnd, downloaded, lastDownloaded;
        DateTime lastSample = DateTime.Now;
        int nextThreadId;

        public CloudFileReader(CloudFile file)
        {
            this.file = file;
            var p = file.CloudAPI.httpDownloadParameters;
            // ThreadReadLengthInKB is taken as at least 4, so blocks are at least 4096 bytes. A
            // timeout of zero or less becomes 30 s.
            blockSize = Math.Max(4, p.ThreadReadLengthInKB) * 1024;
            threadCount = (int)Math.Max(1, p.DownloadThreads);
            timeout = p.ReadTimeoutInSeconds > 0 ? p.ReadTimeoutInSeconds : 30;
            threads = new SemaphoreSlim(threadCount);
        }

        public long BufferUsed
        {
            get
            {
                lock (blocks)
                    return blocks.Values.Where(x => x.IsCompletedSuccessfully).Sum(x => (long)x.Result.Length);
            }
        }

        public async Task<int> Read(byte[] buffer, long offset, int count)
        {
            long length = file.Size;
            if (offset >= length || count <= 0)
                return 0;
            count = (int)Math.Min(count, length - offset);
            // Example with 65,536-byte blocks, offset 100,000, count 50,000 and length 1,000,000:
            // first = 1, last = 2, lastBlock = 15.
            long first = offset / blockSize, last = (offset + count - 1) / blockSize, lastBlock = (length - 1) / blockSize;
            long ahead = offset == lastEnd && CloudFSStatusService.BufferUsed < Vars.MaxBufferPoolSize * 1048576 ? threadCount : 0;
            var needed = new List<Task<byte[]>>();
            lock (blocks)
            {
                // Starts every missing block up to last + ahead, clipped to the file's last block.
                for (long b = first; b <= Math.Min(last + ahead, lastBlock); b++)
                    if (!blocks.ContainsKey(b))
                        blocks[b] = Download(b, length);
                for (long b = first; b <= last; b++)
                    needed.Add(blocks[b]);
                // Evicts completed blocks outside first - 1 .. last + ahead. Keeping first - 1
                // lets a read that steps back a little reuse that block.
                foreach (var b in blocks.Keys.Where(b => (b < first - 1 || b > last + ahead) && blocks[b].IsCompleted).ToList())
                    blocks.Remove(b);
            }
            try
            {
                int copied = 0;
                for (int i = 0; i < needed.Count && copied < count; i++)
                {
                    var data = await needed[i];
                    // Only the first block has a nonzero start. In the example, block 1 begins at
                    // 65,536, so copying starts at 34,464.
                    int from = (int)Math.Max(0, offset + copied - (first + i) * blockSize);
                    int n = Math.Min(data.Length - from, count - copied);
                    // A block that came back shorter than expected ends the copy early, and the
                    // read returns a short count.
                    if (n <= 0)
                        break;
                    Buffer.BlockCopy(data, from, buffer, copied, n);
                    copied += n;
                }
                lastEnd = offset + copied;
                return copied;
            }
            catch (Exception ex)
            {
                logger.Error($"Read {file.FullPathDisplayName} at {offset}: {ex.Message}");
                lock (blocks)
                    foreach (var b in blocks.Keys.Where(b => blocks[b].IsFaulted || blocks[b].IsCanceled).ToList())
                        blocks.Remove(b);
                return -1;
            }
        }

        async Task<byte[]> Download(long block, long length)
        {
            long start = block * blockSize;
            // The last block may be shorter, for example length - start.
            int len = (int)Math.Min(blockSize, length - start);
            var info = new HTTPFileDownloadThreadInfo
            {
                ThreadID = Interlocked.Increment(ref nextThreadId),
                StartPos = start,
                EndPos = start + len - 1,
                Status = DownloaderStatus.RequestingData,
                Workingstatus = WorkingStatus.GetRange
            };
            // The info is listed as running only once it holds a slot, so the running list never
            // exceeds threadCount entries.
            await threads.WaitAsync();
            lock (running)
                running.Add(info);
            try
            {
                // The throttle wait happens before the timeout source is created, so time spent
                // throttled doesn't count toward ReadTimeoutInSeconds.
                await CloudFSStatusService.Throttle(len);
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
                info.Workingstatus = WorkingStatus.GetStream;
                using var stream = await file.CloudAPI.OpenReadStream(file, start, len, cts.Token);
                info.Workingstatus = WorkingStatus.ReadAsync;
                var data = new byte[len];
                int total = 0, n;
                // Stops when the block is full or the stream ends early; in the second case the
                // shorter array is returned.
                while (total < len && (n = await stream.ReadAsync(data.AsMemory(total, len - total), cts.Token)) > 0)
                {
                    total += n;
                    info.CurrentReadPosition = start + total;
                    Interlocked.Add(ref downloaded, n);
                    CloudFSStatusService.Downloaded(n);
                }
                return total == len ? data : data[..total];
            }
            finally
            {
                lock (running)
                    running.Remove(info);
                threads.Release();
            }
        }

        public HTTPFileInfo GetInfo()
        {
            var now = DateTime.Now;
            var total = Interlocked.Read(ref downloaded);
            // Same rate calculation as GetStatus, but for this file only.
            var info = new HTTPFileInfo { TotalBufferUsed = BufferUsed, TotalDownloadBPS = (long)((total - lastDownloaded) / Math.Max(0.001, (now - lastSample).TotalSeconds)) };
            lastDownloaded = total;
            lastSample = now;
            lock (running)
                info.HTTPFileDownloadInfoList = running.ToList();
            return info;
        }
    }
}
