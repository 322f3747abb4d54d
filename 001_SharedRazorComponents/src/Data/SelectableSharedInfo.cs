/*
 * Ties one share to a group of items for a single toggle. Reading IsSelected tells whether the
 * share covers any of the items; writing it puts their paths into or takes them out of the share's
 * OriginalPaths, then passes the share to the AddShare page to update.
 */
using System;
using System.Collections.Generic;
using Blazored.Modal;
using SharedRazorComponents.Shared.TreeView;
using System.Linq;

namespace SharedRazorComponents.Data
{
    public class SelectableSharedInfo
    {
        Pages.AddShare addShareComponent;
        public SelectableSharedInfo(Pages.AddShare el, SharedInfo s, List<SelectableItemBase> items)
        {
            this.addShareComponent = el;
            this.ShareInfo = s;
            this.Items = items;
        }

        public List<SelectableItemBase> Items { get; set; }

        public SharedInfo ShareInfo { get; set; }

        /// <summary>
        /// Counts the items whose FullPathName is in OriginalPaths, and both non-zero branches
        /// return true, so one match is enough: 1 of 3 items shared gives true, while an empty
        /// Items list gives false.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                int count = 0;
                foreach (var n in this.Items)
                {
                    if (this.ShareInfo.OriginalPaths.Contains(n.FullPathName))
                    {
                        count++;
                    }
                }

                bool result = false;
                if (count == 0)
                {
                    result = false;
                }
                else if (count < this.Items.Count)
                {
                    result = true;
                }
                else
                {
                    result = true;
                }
                return result;
            }
            // Adds each missing path or removes each present one, so no duplicate is added; the
            // UpdateShare task is discarded, so the setter returns before the update finishes and
            // never sees its errors.
            set
            {
                foreach (var n in this.Items)
                {
                    string path = n.FullPathName;
                    if (value)
                    {
                        //add
                        if (!this.ShareInfo.OriginalPaths.Contains(path))
                        {
                            this.ShareInfo.OriginalPaths.Add(path);
                        }
                    }
                    else
                    {
                        if (this.ShareInfo.OriginalPaths.Contains(path))
                        {
                            this.ShareInfo.OriginalPaths.Remove(path);
                        }
                    }
                }

                //update UI
                _ = addShareComponent.UpdateShare(this.ShareInfo);
            }
        }
    }
}
