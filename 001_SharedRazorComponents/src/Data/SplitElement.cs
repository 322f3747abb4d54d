/*
 * Holds options for a split-pane layout (gutter alignment and width, pane sizes and minimum sizes)
 * and, for one pane, its name, element reference and size limits.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace SharedRazorComponents.Data
{
    public class SplitOptions
    {
        public string gutterAlign { get; set; } = "center";
        /// <summary>
        /// The gutter defaults to 6 and is centred.
        /// </summary>
        public int gutterSize { get; set; } = 6;

        public List<int> sizes { get; set; }

        public List<int> minSize { get; set; }
    }
    public class SplitElement
    {
        public string name { get; set; }
        public ElementReference element { get; set; }
        public int size { get; set; }
        public int minsize { get; set; }
    }

}
