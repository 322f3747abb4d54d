using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RestSharp;



namespace Zenbevan.CloudAPI.Data
{
    /// <summary>
    /// One entry of a directory listing. Size is in bytes.
    /// </summary>
    public class IpfsFileItem
    {
        /// <summary>
        /// Name of this file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// How the below Hash should be interpreted.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Size of this file in bytes
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// IPFS hash for the file contents.
        /// </summary>
        /// <remarks>
        /// Resolves to the ipfs path
        /// </remarks>
        public string Hash { get; set; }


    }

    /// <summary>
    /// Directory listing with one IpfsFileItem per entry.
    /// </summary>
    public class IpfsFileListResult
    {
        /// <summary>
        /// All file items in the directory
        /// </summary>
        public List<IpfsFileItem> Entries { get; set; }


    }
}
