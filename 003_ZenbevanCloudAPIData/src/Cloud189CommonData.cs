/*
 * Shapes for the 189 cloud API. They cover the token triple and the error and result wrapper a
 * call can return. They also cover account capacity and folder and file listings, whose counts and
 * file and folder lists are each their own class, plus single and batched download URLs. Most
 * class names are lowercase and several match the JSON key they are read from.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using System.Net;


namespace Zenbevan.CloudAPI.Data
{
    /// <summary>
    /// Every member here is a string, expiresIn included, so the lifetime must be parsed to a
    /// number before it is used in timing.
    /// </summary>
    public class AccessToken
    {
        public string accessToken { get; set; } = "";
        /// <summary>
        /// 过期秒数1800s
        /// </summary>
        public string expiresIn { get; set; } = "";
        public string refreshToken { get; set; } = "";
    }

    /// <summary>
    /// Both code and message are strings with no default, so either one is null when the reply
    /// leaves it out.
    /// </summary>
    public class error
    {
        public string code { get; set; }
        public string message { get; set; }
    }
    /// <summary>
    /// Has the same layout as Cloud115ExecuteResult, but the error field is named ErrorMsg and
    /// typed error. It also starts as OK with a null error.
    /// </summary>
    public class Cloud189ExecuteResult
    {
        public object Data;

        public RestResponse response;
        public HttpStatusCode StatusCode = HttpStatusCode.OK;
        public error ErrorMsg = null;
    }

    /// <summary>
    /// capacity, available and maxFilesize are longs, so sizes past the int range still fit.
    /// </summary>
    public class user
    {
        public string loginName { get; set; }
        public long capacity { get; set; }
        public long available { get; set; }
        public long maxFilesize { get; set; }
        public long orderAmount { get; set; }
    }

    public class icon
    {
        public string smallUrl { get; set; }
        public string mediumUrl { get; set; }
        public string largeUrl { get; set; }
        public string max600 { get; set; }
    }

    public class folder
    {
        public long id { get; set; }
        public long parentId { get; set; }
        public string name { get; set; }
        public DateTime createDate { get; set; }
        public DateTime lastOpTime { get; set; }
        public long rev { get; set; }
    }

    /// <summary>
    /// The @ prefix lets the type be named file. Unlike folder, it adds size, md5, mediaType and
    /// icon.
    /// </summary>
    public class @file
    {
        public long id { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        public string md5 { get; set; }
        public DateTime createDate { get; set; }
        public DateTime lastOpTime { get; set; }
        public int mediaType { get; set; }
        public icon icon { get; set; }
        public long rev { get; set; }
    }

    /// <summary>
    /// Folders and files come in separate lists with no initializer, so either may be null when the
    /// reply omits it.
    /// </summary>
    public class fileList
    {
        public int count { get; set; }
        public List<folder> folders { get; set; }
        public List<@file> files { get; set; }
    }

    /// <summary>
    /// Wraps a fileList together with lastRev.
    /// </summary>
    public class listFiles
    {
        public long lastRev { get; set; }
        public fileList fileList { get; set; }
    }

    /// <summary>
    /// Has the same three members as fileList and is used for search replies.
    /// </summary>
    public class searchFileList
    {
        public int count { get; set; }
        public List<folder> folders { get; set; }
        public List<@file> files { get; set; }
    }

    public class Cloud189FolderInfo
    {
        public long id { get; set; }
        public string path { get; set; }
        public string name { get; set; }
        public DateTime createDate { get; set; }
        public DateTime lastOpTime { get; set; }
        public long rev { get; set; }
    }

    /// <summary>
    /// parentFolderid is a string, while folder.parentId is a long. Compare them only after
    /// converting one to the other's type.
    /// </summary>
    public class Cloud189FileInfo
    {
        public long id { get; set; }
        public string parentFolderid { get; set; }
        public string path { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        public string md5 { get; set; }
        public DateTime createDate { get; set; }
        public DateTime lastOpTime { get; set; }
        public int mediaType { get; set; }
        public long rev { get; set; }
        public icon icon { get; set; }
        public string fileDownloadUrl { get; set; }
    }

    /// <summary>
    /// A separate type with one Value member. It is not the string property of the same name on
    /// Cloud189FileInfo.
    /// </summary>
    public class fileDownloadUrl
    {
        public string Value { get; set; }
    }

    public class downloadUrl
    {
        public long fileId { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// Each downloadUrl pairs a fileId with its url, so a batch can be matched back to its files by
    /// id.
    /// </summary>
    public class DownloadUrlList
    {
        public List<downloadUrl> downloadUrlList { get; set; }
    }
}
