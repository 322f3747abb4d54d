/*
 * Keeps the share list in a JSON file that is read whole and written whole on each change. A
 * static lock keeps reads and edits made through any instance in this process from interleaving.
 */
using Newtonsoft.Json;
using SharedRazorComponents.Data;
using Zenbevan.CloudAPI;

namespace CloudDriveService.ServerData
{
    /// <summary>
    /// The shares, kept in shares.json in the working directory. A share is found by its code;
    /// adding a share whose code exists replaces it.
    /// </summary>
    public class ShareInfoManager : ShareInfoManagerBase
    {
        private static readonly object fileLock = new();

        private static string SharesFile => Path.Combine(Vars.WorkingDirectory, "shares.json");

        private static List<SharedInfo> Load()
        {
            // A missing file, or one whose JSON is null, reads as an empty list.
            return File.Exists(SharesFile) ? JsonConvert.DeserializeObject<List<SharedInfo>>(File.ReadAllText(SharesFile)) ?? new() : new();
        }

        private static void Change(Action<List<SharedInfo>> change)
        {
            lock (fileLock)
            {
                var shares = Load();
                // Reading, changing and writing all happen inside one lock, so two concurrent
                // edits can't both start from the same old list and drop each other's change.
                change(shares);
                File.WriteAllText(SharesFile, JsonConvert.SerializeObject(shares, Formatting.Indented));
            }
        }

        public override List<SharedInfo> GetAllShares()
        {
            lock (fileLock)
                return Load();
        }

        /// <summary>
        /// A null or empty code finds nothing, without reading the file.
        /// </summary>
        public override SharedInfo FindByCode(string code) => string.IsNullOrEmpty(code) ? null : GetAllShares().FirstOrDefault(x => x.Code == code);

        public override void AddShare(SharedInfo share) => Change(shares =>
        {
            // Removing the old entry first keeps codes unique, which lets UpdateShare reuse this;
            // a replaced share moves to the end of the list.
            shares.RemoveAll(x => x.Code == share.Code);
            shares.Add(share);
        });

        public override void UpdateShare(SharedInfo s) => AddShare(s);

        public override void DeleteShare(string code) => Change(shares => shares.RemoveAll(x => x.Code == code));
    }
}
