/*
 * Supplies the metadata part of the file properties page: it loads the current item's metadata
 * once, reports whether it exists, and returns a filtered copy of it for display. It also sends
 * the item's GPS coordinates to a map element through BrowserService. Reads of
 * CurrentItem.MetaData in the availability and copy methods are serialized on a shared lock
 * object.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedRazorComponents.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
namespace SharedRazorComponents.Pages
{
    public partial class FileProperties
    {
        /// <summary>
        /// Only tags in this list are returned by GetMetaData, matched by exact key.
        /// </summary>
        readonly string[] ShowTags = new string[] { "Image Width", "Image Height", "Make", "Model", "Software", "Artist", "Copyright", "Date/Time Original", "Exposure Time", "F-Number", "Exposure Program"
            , "ISO Speed Ratings", "Exposure Bias Value", "Max Aperture Value", "Metering Mode", "White Balance", "Flash", "Focal Length", "Exposure Mode", "White Balance Mode", "ISO", "White Balance",  "AF Type", "Lens Type", "Lens", "Shooting Mode",
            "GPS Latitude Ref", "GPS Latitude", "GPS Longitude Ref", "GPS Longitude", "GPS Map Datum" };

        object locker = new object();
        string originalPath = "";
        public bool MetaDataAvailable()
        {
            // Holds the same lock as GetMetaData, so the two checks see the same state.
            lock (locker)
            {
                return CurrentItem.MetaData != null;
            }
        }

        public Dictionary<string, string> GetMetaData()
        {
            lock (locker)
            {
                if (CurrentItem.MetaData == null)
                    return null;

                // Copies into a new dictionary under the lock so rendering iterates a snapshot,
                // and keeps only the ShowTags tags that have values.
                return new Dictionary<string, string>(from x in CurrentItem.MetaData where !string.IsNullOrEmpty(x.Value) && ShowTags.Contains(x.Key) select x);
            }
        }



        private SpaceInfo spaceInfo;

        private const string baiduMapElementId = "baidumap";

        /// <summary>
        /// Returns at once if metadata is already loaded, so repeat calls do not fetch it again.
        /// </summary>
        public async Task ReadMetaData()
        {
            if (CurrentItem.MetaData != null)
                return;

            await CurrentItem.GetMetaData();
            // Re-renders only when at least one entry arrived; a null or empty result leaves the
            // view unchanged.
            if (CurrentItem.MetaData?.Count > 0)
            {
                await InvokeAsync(() =>
                {
                    StateHasChanged();
                });
            }
        }


        public async Task LoadBaiduMap()
        {
            var coord = CurrentItem.GetGPSCoordinates();
            // Longitude is passed before latitude, and the map goes into the element whose id is
            // baiduMapElementId.
            await browserService.ShowOnBaiduMap(baiduMapElementId, coord.Longitude, coord.Latitude);
        }
    }
}
