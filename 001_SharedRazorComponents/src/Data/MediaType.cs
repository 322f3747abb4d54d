/*
 * Media kinds that SelectableItemBase.MediaType picks from an item's extension.
 */
using System;

namespace SharedRazorComponents.Data
{
    public enum MediaType : int
    {
        None = -1,

        Image = 0,

        VideoPlayable = 1,

        Video = 2,

        AudioPlayable = 3,

        Audio = 4,

        Other = Int32.MaxValue - 1,
        /// <summary>
        /// Marks the cached classification as not yet computed.
        /// </summary>
        Unknown = Int32.MaxValue
    }


}
