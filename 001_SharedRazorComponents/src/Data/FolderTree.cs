/*
 * Builds a lazily loaded tree of folders over SelectableItemBase items. Each node wraps one item.
 * Its Children stay null until LoadChildren fetches the sub-entries through GetSubFiles, or until
 * LoadChildrenFromList takes a list already at hand; both keep only directories. FindFolderTree
 * walks a '/'-separated path down from a node, and FindInChildren loads each level on its first
 * visit, so a single lookup can cost several awaited fetches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SharedRazorComponents.Data
{
    public class FolderTree
    {
        public FolderTree(SelectableItemBase item, bool expanded = false)
        {
            Item = item;
            IsExpanded = expanded;
        }
        public bool IsExpanded { get; set; }
        public SelectableItemBase Item { get; set; }

        public List<FolderTree> Children { get; set; }

        public async Task<List<FolderTree>> LoadChildren()
        {
            var findItem = await Item.GetSubFiles(CancellationToken.None, false);
            // Children is replaced before the null check, so a null result still leaves an empty,
            // non-null list, and FindInChildren will not try to load it again.
            Children = new List<FolderTree>();
            if (findItem == null)
            {
                return Children;
            }
            foreach (var item in findItem)
            {
                if (item.IsDirectory)
                {
                    Children.Add(new FolderTree(item, false));
                }
            }
            // Only this loader sorts. The children are ordered by name using NaturalSortComparer.
            Children = Children.OrderBy(c => c.Item.Name, new NaturalSortComparer<string>(true)).ToList();
            return Children;
        }

        /// <summary>
        /// Unlike LoadChildren, this loader does no fetch and no sorting, so the children keep the
        /// order of items.
        /// </summary>
        public List<FolderTree> LoadChildrenFromList(List<SelectableItemBase> items)
        {
            Children = new List<FolderTree>();
            if (items == null)
            {
                return Children;
            }
            foreach (var item in items)
            {
                if (item.IsDirectory)
                {
                    Children.Add(new FolderTree(item, false));
                }
            }
            return Children;
        }

        private async Task<FolderTree> FindInChildren(string name)
        {
            if (Children == null)
            {
                await LoadChildren();
            }
            // The match is exact, case-sensitive string equality, and only the first child with
            // that name is returned.
            return Children.FirstOrDefault(c => c.Item.Name == name);
        }

        /// <summary>
        /// Walks the '/'-separated path from this node and loads children as needed. It returns
        /// null if a part is missing, and returns this node at once if it already holds item.
        /// </summary>
        public async Task<FolderTree> FindFolderTree(SelectableItemBase item, string path)
        {
            if (Item == item)
            {
                return this;
            }
            // RemoveEmptyEntries turns "/a//b/" into "a" and "b". A path with no names, such as
            // "/", returns this node itself.
            var names = path.Split('/', System.StringSplitOptions.RemoveEmptyEntries);
            var current = this;
            foreach (var name in names)
            {
                current = await current.FindInChildren(name);
                if (current == null)
                {
                    return current;
                }
            }
            return current;
        }
    }
}
