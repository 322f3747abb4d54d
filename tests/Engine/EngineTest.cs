using Xunit;
using Zenbevan.CloudAPI;

namespace Tests.Engine
{
    /// <summary>
    /// The engine's state is static (Vars), so its tests run one at a time, each in a new working
    /// directory with a started engine and a disk folder "disk" added as local folder "Local".
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    [Collection("Engine")]
    public abstract class EngineTest : IAsyncLifetime
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "enginetest-" + Guid.NewGuid().ToString("N"));
        protected string Disk => Path.Combine(Dir, "disk");
        protected string AccountUrl = "http://127.0.0.1:9";
        protected CloudAPIList List;
        protected FileTreeItem Root => List.Root;

        public virtual async Task InitializeAsync()
        {
            Directory.CreateDirectory(Disk);
            List = await CloudAPIList.Start(Path.Combine(Dir, "work"), AccountUrl);
            Assert.True(await List.AddLocalFolder(Disk, "Local"));
        }

        /// <summary>
        /// Starts the engine again on the same working directory, as after a restart.
        /// </summary>
        protected async Task Restart()
        {
            List = await CloudAPIList.Start(Path.Combine(Dir, "work"), AccountUrl);
        }

        protected async Task<FileTreeItem> WriteFile(string folderPath, string name, byte[] content)
        {
            var folder = await Root.FindFileByPath(folderPath);
            var file = await folder.CreateFile(name, true, -1);
            Assert.Equal(content.Length, file.WriteFile(content, 0, content.Length, -1));
            file.FlushFile();
            file.CloseFile();
            return file;
        }

        /// <summary>
        /// Waits up to 10 s for a condition that background work (an upload) makes true.
        /// </summary>
        protected static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++)
                await Task.Delay(20);
            Assert.True(condition());
        }

        protected static async Task<byte[]> ReadAll(FileTreeItem file)
        {
            using var stream = file.OpenFileStream(-1, false);
            using var copy = new MemoryStream();
            await stream.CopyToAsync(copy);
            return copy.ToArray();
        }

        public virtual Task DisposeAsync()
        {
            Directory.Delete(Dir, true);
            return Task.CompletedTask;
        }
    }
}
