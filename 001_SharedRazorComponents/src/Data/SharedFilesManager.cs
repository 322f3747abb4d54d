/*
 * Models a share as a code with the original paths it covers and its recipients, and declares
 * store operations that find and delete shares by that code.
 */
using System.Collections.Generic;

namespace SharedRazorComponents.Data
{
    public class SharedInfo
    {
        public string Code { get; set; }

        public List<string> OriginalPaths { get; set; }


        public List<string> SharedTo { get; set; }
    }

    public abstract class ShareInfoManagerBase
    {
        public abstract List<SharedInfo> GetAllShares();

        public abstract void AddShare(SharedInfo share);

        public abstract SharedInfo FindByCode(string code);

        public abstract void DeleteShare(string code);

        public abstract void UpdateShare(SharedInfo s);
    }
}
