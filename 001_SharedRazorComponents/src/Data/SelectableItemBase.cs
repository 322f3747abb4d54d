/*
 * Defines the abstract base for every entry in the file views. Subclasses supply the name, path,
 * URLs, capability flags and async file operations, and this base derives the rest. Extension and
 * MediaType are computed once and cached, and IsImage, IsVideo, IsAudio, IsPlayable, HasMetaData,
 * IconName and IconImageSource all build on that cached type. Selection goes through IsSelected or
 * SetIsSelected, which call the subclass hook OnIsSelectedChanged. GPS coordinates are parsed from
 * the MetaData dictionary, and equality, hashing and the == operator rest on FullPathName alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SharedRazorComponents.Data
{
    /// <summary>
    /// Sort key and direction; SortID holds the key, such as "name".
    /// </summary>
    public struct SortOptions
    {
        public string SortID { get; set; }
        public  bool IsAscending { get; set; }
    }
    
    public abstract class SelectableItemBase
    {
        private const string IDPrefix = "ID_";

        /// <summary>
        /// Built by prefixing Name, e.g. Name "a.jpg" gives "ID_a.jpg"; virtual so a subclass can
        /// build it another way.
        /// </summary>
        public virtual string ID
        {
            get
            {
                return IDPrefix + this.Name;
            }
        }
        /// <summary>
        /// Extension, and through it MediaType, the icon properties and the media flags, are all
        /// derived from this value.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Equals, GetHashCode and both operators compare only this value, and SelectableSharedInfo
        /// matches share paths against it.
        /// </summary>
        public abstract string FullPathName { get; }

        public abstract long Size { get; }

        public abstract DateTime CreateTime { get; }
        public abstract DateTime WriteTime { get; }

        public abstract DateTime AccessTime { get; }

        public abstract bool HasCloudProperties { get; }
        public abstract CloudProperties DetailProperties { get; }
        public abstract CloudAPI CloudAPI { get; }

        public abstract object UserData { get; }

        public abstract bool CanSearch { get; }
        public abstract bool CanMount { get; }
        public abstract bool CanUnmount { get;}
        public abstract bool CanOfflineDownload { get; }
        public abstract bool CanPermanentlyDelete { get; }
        /// <summary>
        /// IconName and IconImageSource test this before the media type, so a directory gets the
        /// folder icon whatever extension its name has.
        /// </summary>
        public abstract bool IsDirectory { get; }

        public abstract bool CanDirectAccessThumbnailURL { get; }
        public abstract bool IsCloudRoot { get; }
        public abstract bool IsRoot { get; }
        public abstract bool IsCloudDirectory { get; }
        public abstract bool IsCloudItem { get; }
        public abstract bool IsSearchResult { get; }
        public abstract bool IsLocalFolder { get; }

        /// <summary>
        /// Called by the IsSelected setter on every assignment, and by SetIsSelected only when
        /// updateState is true.
        /// </summary>
        public abstract void OnIsSelectedChanged();

        public abstract string ShareCode { get; }
        public abstract string ThumbnailURL { get; }
        public abstract string PreviewURL { get; }
        /// <summary>
        /// The player link properties below put a scheme in front of this value as it stands,
        /// without encoding it.
        /// </summary>
        public abstract string DownloadFileURL { get; }
        public abstract string PreviewFileURL { get; }
        /// <summary>
        /// The playlist link properties below are built on this value the same way.
        /// </summary>
        public abstract string PlayListURL { get; }

        public abstract string MpvplayURL { get; }
        /// <summary>
        /// A per-instance field, so each item starts sorted by "name" ascending and changing one
        /// item's options leaves the others alone.
        /// </summary>
        public SortOptions SortOption = new SortOptions() { SortID = "name", IsAscending = true };
        public abstract Task<List<SelectableItemBase>> GetSubFiles(System.Threading.CancellationToken token, bool forceRefresh = false);

        public abstract Task<List<SelectableItemBase>> GetSearchResult(System.Threading.CancellationToken token, string searchfor, bool forceRefresh = false);
        public abstract Task<CloudProperties> GetCloudProperties(System.Threading.CancellationToken token);

        public abstract Task<SpaceInfo> GetSpaceInfo(System.Threading.CancellationToken token);
        public abstract Task Rename(string newName);

        /// <summary>
        /// dictionary key must contains Latitude and Longitude
        /// </summary>
        public Dictionary<string, string> MetaData = null;

        /// <summary>
        /// Starts empty, so an item carries no extra class text until one is assigned.
        /// </summary>
        public string DropClass { get; set; } = "";

        /// <summary>
        /// Both dimensions start at -1, which no real width or height takes, so a reader can tell
        /// that the size has not been filled in yet.
        /// </summary>
        public RectDimensions PreviewDimension = new RectDimensions { Width = -1, Height = -1 };
        public RectDimensions FullDimension = new RectDimensions { Width = -1, Height = -1 };

        public abstract Task<string> GetOriginalPath(System.Threading.CancellationToken token);

        public abstract Task<SelectableItemBase> FindFileByPath(string path);
        public abstract Task<SelectableItemBase> CreateFolder(string name);
        /// <summary>
        /// Cache for MediaType; once a lookup has run, Other or any matched kind is kept, so the
        /// lists are searched at most once per instance.
        /// </summary>
        private MediaType _mediaType = MediaType.Unknown;
        /// <summary>
        /// Checks the lists in a fixed order, image, playable video, video, playable audio, audio,
        /// so an extension found in several lists takes the first match, and no match gives Other.
        /// For example, a Name of "Clip.MP4" gives Extension ".mp4", and if that is in
        /// VideoPlayableExtensions but not ImageExtensions, the type is VideoPlayable. Because the
        /// result is cached, a later change of Name is not picked up.
        /// </summary>
        public MediaType MediaType
        {
            get
            {
                if (this._mediaType == MediaType.Unknown)
                {

                    if (MimeTypeMap.ImageExtensions.Contains(this.Extension))
                    {
                        this._mediaType = MediaType.Image;
                    }
                    else if (MimeTypeMap.VideoPlayableExtensions.Contains(this.Extension))
                    {
                        this._mediaType = MediaType.VideoPlayable;
                    }
                    else if (MimeTypeMap.VideoExtensions.Contains(this.Extension))
                    {
                        this._mediaType = MediaType.Video;
                    }
                    else if (MimeTypeMap.AudioPlayableExtensions.Contains(this.Extension))
                    {
                        this._mediaType = MediaType.AudioPlayable;
                    }
                    else if (MimeTypeMap.AudioExtensions.Contains(this.Extension))
                    {
                        this._mediaType = MediaType.Audio;
                    }
                    else
                    {
                        this._mediaType = MediaType.Other;
                    }
                }
                return this._mediaType;
            }
        }

        public bool IsImage
        {
            get
            {
                return this.MediaType == MediaType.Image;
            }
        }
        /// <summary>
        /// Counts both the playable and the non-playable variant; IsAudio below does the same for
        /// audio.
        /// </summary>
        public bool IsVideo
        {
            get
            {

                return this.MediaType == MediaType.Video || this.MediaType == MediaType.VideoPlayable;
            }
        }
        public bool IsAudio
        {
            get
            {
                return this.MediaType == MediaType.Audio || this.MediaType == MediaType.AudioPlayable;
            }
        }
        /// <summary>
        /// Tests MimeTypeMap.MediaExtensions directly rather than MediaType, so its answer rests on
        /// that list alone and need not agree with IsImage, IsVideo or IsAudio.
        /// </summary>
        public bool IsMedia
        {
            get
            {
                return MimeTypeMap.MediaExtensions.Contains(this.Extension);
            }
        }
        /// <summary>
        /// Images count as playable here, together with the playable video and audio kinds; plain
        /// Video and Audio do not.
        /// </summary>
        public bool IsPlayable
        {
            get
            {
                return this.MediaType==MediaType.Image|| this.MediaType==MediaType.VideoPlayable || this.MediaType== MediaType.AudioPlayable;
            }
        }

        /// <summary>
        /// Looked up on each read, from the cached Extension.
        /// </summary>
        public string MimeType => MimeTypeMap.GetMimeType(this.Extension);

        /// <summary>
        /// Null means not computed yet; the empty string that a name without a dot produces is
        /// cached like any other value.
        /// </summary>
        private string ext = null;
        /// <summary>
        /// Lower-cased so the list lookups and the ".pdf" test in the icon properties match
        /// regardless of case. Path.GetExtension keeps only the part from the last dot, so
        /// "a.tar.gz" gives ".gz". Name must not be null here, since ToLower is called on the
        /// result.
        /// </summary>
        public string Extension
        {
            get
            {
                if (ext == null)
                {
                    ext = Path.GetExtension(this.Name).ToLower();
                }
                return ext;
            }
        }

        public abstract Task<SelectableItemBase> UploadFileStream(string fileName, Stream fileStream);



        public abstract Task MountFileToCurrent();

        public abstract Task UnmountArchive();

        public bool EditMode { get; set; }

        public abstract Task Delete();
        public abstract Task DeleteChildren(IEnumerable<SelectableItemBase> children, bool recycle);

        public abstract Task MoveTo(SelectableItemBase dest, System.Threading.CancellationToken token);

        public abstract Task MoveToMe(IEnumerable<SelectableItemBase> items, System.Threading.CancellationToken token);
        public abstract Task AddOfflineFilesToMe(IEnumerable<string> urls);
        public abstract Task AddOfflineFilesToMe(string urlString);

        /// <summary>
        /// The setter calls OnIsSelectedChanged on every assignment, even when the value stays the
        /// same.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnIsSelectedChanged();
            }
        }

        /// <summary>
        /// Writes the same backing flag as IsSelected, but with updateState false the subclass hook
        /// is not called.
        /// </summary>
        public void SetIsSelected(bool v, bool updateState)
        {
            isSelected = v;
            if (updateState)
            {
                OnIsSelectedChanged();
            }
        }
        public virtual bool ReadOnly
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// True when ShareCode is neither null nor empty.
        /// </summary>
        public virtual bool IsShared
        {
            get
            {
                return !String.IsNullOrEmpty(this.ShareCode);
            }
        }

        public abstract Task<Dictionary<string, string>> GetMetaData();

        /// <summary>
        /// True for every image, whether or not MetaData has been filled; it says nothing about GPS
        /// data.
        /// </summary>
        public bool HasMetaData
        {
            get
            {
                return this.MediaType== MediaType.Image;
            }
        }
        /// <summary>
        /// Needs MetaData set and the "GPS Latitude" key, but GetGPSCoordinates also reads "GPS
        /// Longitude" and both Ref keys, so true here does not mean parsing will succeed.
        /// </summary>
        public bool HasGPSInfo
        {
            get
            {
                return MetaData != null && MetaData.ContainsKey("GPS Latitude");
            }
        }

        private bool isSelected = false;


        /// <summary>
        /// Turns degree-minute-second strings from MetaData into signed decimal degrees. Any
        /// failure, such as a null MetaData, a missing key or a part that does not parse, is caught
        /// and gives Longitude 0 and Latitude 0, which is also a real position. double.Parse
        /// follows the current culture's number format.
        /// </summary>
        public GPSCoordinates GetGPSCoordinates()
        {
            // Extract the GPS coordinates from the metadata
            try
            {

                // Each lookup throws if its key is absent, and the catch below turns that into the
                // 0, 0 result.
                string latitudeString = MetaData["GPS Latitude"];
                string longitudeString = MetaData["GPS Longitude"];
                string longitudeRef = MetaData["GPS Longitude Ref"];
                string latitudeRef = MetaData["GPS Latitude Ref"];

                // Convert the longitude string to decimal values
                // The GPS longitude is in the format "108° 57' 20.88400\""
                string[] longitudeComponents = longitudeString.Split(' ');
                // Indexing parts 0 to 2 throws if the split gave fewer than three; trimming the
                // unit mark leaves a bare number for double.Parse.
                double longitudeDegrees = double.Parse(longitudeComponents[0].TrimEnd('°'));
                double longitudeMinutes = double.Parse(longitudeComponents[1].TrimEnd('\''));
                double longitudeSeconds = double.Parse(longitudeComponents[2].TrimEnd('\"'));

                // Worked example with the format above: 108 + 57/60 + 20.884/3600 = 108 + 0.95 +
                // 0.0058 ≈ 108.9558.
                double longitude = longitudeDegrees + (longitudeMinutes / 60) + (longitudeSeconds / 3600);
                if (longitudeRef != "E") // Correct the sign if the longitude is West
                    longitude = -longitude;

                // Convert the latitude string to decimal values
                // The GPS latitude is in the format "34° 16' 33.35400\""
                string[] latitudeComponents = latitudeString.Split(' ');
                double latitudeDegrees = double.Parse(latitudeComponents[0].TrimEnd('°'));
                double latitudeMinutes = double.Parse(latitudeComponents[1].TrimEnd('\''));
                double latitudeSeconds = double.Parse(latitudeComponents[2].TrimEnd('\"'));

                // Likewise 34 + 16/60 + 33.354/3600 = 34 + 0.2667 + 0.0093 ≈ 34.2759, made
                // negative unless the Ref is exactly "N".
                double latitude = latitudeDegrees + (latitudeMinutes / 60) + (latitudeSeconds / 3600);
                if (latitudeRef != "N") // Correct the sign if the latitude is South
                    latitude = -latitude;

                // Now you have the longitude and latitude as decimal values
                GPSCoordinates gps = new GPSCoordinates();
                gps.Longitude = longitude;
                gps.Latitude = latitude;
                return gps;
            }
            catch
            {

            }
            // Reached only when the try block threw; a default GPSCoordinates has both values at
            // 0.
            return new GPSCoordinates();
        }

        /// <summary>
        /// A folder returns before the media type is read. Otherwise the media type picks the icon,
        /// and for other kinds the extension lists are tried in order, falling back to "file". For
        /// example, a non-media name whose extension is in ExcelExtensions gives "fa-file-excel",
        /// and one that matches no list gives "fa-file".
        /// </summary>
        public string IconName
        {
            get
            {
                if (this.IsDirectory)
                {
                    return "fa-folder";
                }
                    string prefix = "fa-";
                    string name = "file";
                    switch (this.MediaType)
                    {
                        case MediaType.Image:
                            name = "file-image";
                            break;
                        case MediaType.Video:
                            name = "file-video";
                            break;
                        case MediaType.VideoPlayable:
                            name = "play-circle";
                            break;
                        case MediaType.Audio:
                        case MediaType.AudioPlayable:
                            name = "file-audio";
                            break;
                        default:
                            if (this.Extension == ".pdf")
                            {
                                name = "file-pdf";
                            }
                            else if (MimeTypeMap.WordExtensions.Contains(Extension))
                            {
                                name = "file-word";
                            }
                            else if (MimeTypeMap.ExcelExtensions.Contains(Extension))
                            {
                                name = "file-excel";
                            }
                            else if (MimeTypeMap.PowerpointExtensions.Contains(Extension))
                            {
                                name = "file-powerpoint";
                            }
                            else if (MimeTypeMap.ArchiveExtensions.Contains(Extension))
                            {
                                name = "file-archive";
                            }
                            else if (MimeTypeMap.DiscImageExtensions.Contains(Extension))
                            {
                                // Disc images share the archive icon.
                                name = "file-archive";
                            }
                            else if (MimeTypeMap.SubtitleExtensions.Contains(Extension))
                            {
                                name = "closed-captioning";
                            }

                            break;
                    }
                    return prefix + name;

            }
        }



        /// <summary>
        /// Makes the same choice of name as IconName, so the two switches change together, but
        /// returns an image path: an Image gives "/img/file-image-regular.png", while a folder gets
        /// the fixed "/img/folder-regular.png" instead of following that pattern.
        /// </summary>
        public string IconImageSource
        {
            get
            {
                if (this.IsDirectory)
                {
                    return "/img/folder-regular.png";
                }
                string prefix = "/img/";
                string name = "file";
                switch (this.MediaType)
                {
                    case MediaType.Image:
                        name = "file-image";
                        break;
                    case MediaType.Video:
                        name = "file-video";
                        break;
                    case MediaType.VideoPlayable:
                        name = "play-circle";
                        break;
                    case MediaType.Audio:
                    case MediaType.AudioPlayable:
                        name = "file-audio";
                        break;
                    default:
                        if (this.Extension == ".pdf")
                        {
                            name = "file-pdf";
                        }
                        else if (MimeTypeMap.WordExtensions.Contains(Extension))
                        {
                            name = "file-word";
                        }
                        else if (MimeTypeMap.ExcelExtensions.Contains(Extension))
                        {
                            name = "file-excel";
                        }
                        else if (MimeTypeMap.PowerpointExtensions.Contains(Extension))
                        {
                            name = "file-powerpoint";
                        }
                        else if (MimeTypeMap.ArchiveExtensions.Contains(Extension))
                        {
                            name = "file-archive";
                        }
                        else if (MimeTypeMap.DiscImageExtensions.Contains(Extension))
                        {
                            name = "file-archive";
                        }
                        else if (MimeTypeMap.SubtitleExtensions.Contains(Extension))
                        {
                            name = "closed-captioning";
                        }
                        break;
                }
                return prefix + name + "-regular.png";
            }
        }

        /// <summary>
        /// True when a PreviewURL exists, and for any image even without one.
        /// </summary>
        public bool HasPreview
        {
            get
            {
                return !String.IsNullOrEmpty(this.PreviewURL) || this.MediaType == MediaType.Image;
            }
        }

        public virtual string PotplayerURL
        {
            get
            {
                return "potplayer://" + this.DownloadFileURL;
            }
        }
        public virtual string IinaURL
        {
            get
            {
                return "iina://weblink?url=" + this.DownloadFileURL;
            }
        }

        public virtual string VlcURL
        {
            get
            {
                return "vlc://" + this.DownloadFileURL;
            }
        }

        /// <summary>
        /// Has no "://": the result is "nplayer-" joined straight to the download URL, so a URL
        /// beginning "https" yields "nplayer-https".
        /// </summary>
        public virtual string NplayerURL
        {
            get
            {
                return "nplayer-" + this.DownloadFileURL;
            }
        }

        public virtual string NplayerMacURL
        {
            get
            {
                return "nplayer-mac://weblink?url=" + this.DownloadFileURL;
            }
        }

        /// <summary>
        /// The playlist variants use the same scheme prefixes, over PlayListURL instead of
        /// DownloadFileURL.
        /// </summary>
        public virtual string PotplayerPlayListURL
        {
            get
            {
                return "potplayer://" + this.PlayListURL;
            }
        }
        public virtual string VlcPlayListURL
        {
            get
            {
                return "vlc://" + this.PlayListURL;
            }
        }

        public virtual string NplayerPlayListURL
        {
            get
            {
                return "nplayer-" + this.PlayListURL;
            }
        }

        public virtual string IinaPlayListURL
        {
            get
            {
                return "iina://weblink?url=" + this.PlayListURL;
            }
        }

        /// <summary>
        /// Only the playlist form of the mpvplay link is built here; the single-file MpvplayURL is
        /// left to subclasses.
        /// </summary>
        public virtual string MpvplayListURL
        {
            get
            {
                return "mpvplay://" + this.PlayListURL;
            }
        }

        /// <summary>
        /// Two items are equal when their FullPathName is the same, and so are their hash codes.
        /// An object that is not a SelectableItemBase makes the cast null and throws.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if(obj==null)
                return false;
            return this.FullPathName == (obj as SelectableItemBase).FullPathName;
        }

        /// <summary>
        /// A null FullPathName hashes to 0, and equal paths give equal hashes, so hashed
        /// collections agree with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.FullPathName?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// The null checks use object.Equals rather than ==, because == on these operands would
        /// call this operator again and never return. Two nulls are equal and one null is not;
        /// otherwise the paths are compared as ordinal, case-sensitive strings.
        /// </summary>
        public static bool operator ==(SelectableItemBase f1, SelectableItemBase f2)
        {
            if (object.Equals(f1, null) && object.Equals(f2, null))
                return true; //Both null
            else if (object.Equals(f1, null) && !object.Equals(f2, null))
            {
                return false;
            }
            else if (object.Equals(f2, null) && !object.Equals(f1, null))
            {
                return false;
            }
            return f1.FullPathName == f2.FullPathName;
        }

        public static bool operator !=(SelectableItemBase f1, SelectableItemBase f2)
        {
            return !(f1 == f2);
        }
    }
}
