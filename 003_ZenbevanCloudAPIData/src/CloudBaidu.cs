/*
 * Data shapes for a second cloud drive's web API: QR-code login, quota, file and photo listings,
 * file metadata and search, lookup of upload and download servers, and background file tasks such
 * as folder sizing. Most responses carry errno and request_id beside their payload, though
 * request_id is a long in most classes and a string in CloudBaiduLocateDownloadResult. The login
 * classes follow the QR flow in order: image and sign, scan state, callback data, then token info.
 * Several classes have no members, so those parts of a response keep no data.
 */
#nullable disable
using System;
using System.Collections.Generic;

namespace Zenbevan.CloudAPI.Data
{
    //获取二维码图片，返回二维码地址和sign等信息
    //sign为后续检查登录状态的依据
    public class CloudBaiduGetQRImageURLResult
    {
        public string imgurl { get; set; }
        /// <summary>
        /// errno is an int code kept beside the image address and sign. Its values are not
        /// interpreted here.
        /// </summary>
        public int errno { get; set; }
        public string sign { get; set; }
    }

    //已扫描未登录，channel_v.v = "scaned"
    //未过期且未扫描，channel_v.v = null
    //已二维码过期，channel_v = 未知
    //已扫描已登录，channel_v.v = "success"
    public class CloudBaiduChannelV
    {
        /// <summary>
        /// v is the text that the scan states above are told apart by, and status is a separate
        /// int.
        /// </summary>
        public int status {  get; set; }
        public string v { get; set; }
    }
    public class CloudBaiduQRScanResult
    {
        public int errno { get; set; }
        /// <summary>
        /// channel_v holds text, not a CloudBaiduChannelV object, so reaching its v means parsing
        /// that text into CloudBaiduChannelV as a second step.
        /// </summary>
        public string channel_v { get; set; }
    }

    //登录回调函数的数据
    public class CloudBaiduErrorInfo
    {
        public string msg { get; set; }
        /// <summary>
        /// no is kept as text, not as a number.
        /// </summary>
        public string no { get; set; }
    }

    public class CloudBaiduCallbackData
    {
        public string callback { get; set; }
        public string gotourl { get; set; }
        public string mail { get; set; }
        public string userName { get; set; }
        public string displayname { get; set; }
    }
    public class CloudBaiduCallbackInfo
    {
        /// <summary>
        /// The callback carries either a data part or an errInfo part, and both use the shared
        /// CloudBaiduErrorInfo shape for errors.
        /// </summary>
        public CloudBaiduCallbackData? data { get; set; }
        public CloudBaiduErrorInfo? errInfo { get; set; }
    }
    /// <summary>
    /// This class has no members, so the token response keeps only its errInfo.
    /// </summary>
    public class CloudBaiduGetTokenData
    {
    }
    public class CloudBaiduGetTokenInfo
    {
        public CloudBaiduErrorInfo? errInfo { get; set; }
        public CloudBaiduGetTokenData? data { get; set; }
    }

    //获取配额信息
    public class CloudBaiduQuotaInfo
    {
        public int errno { get; set; }
        /// <summary>
        /// total and used are longs, so free space follows by subtraction; for example, total 100
        /// and used 40 leave 60.
        /// </summary>
        public long total { get; set; }
        public int is_show_window { get; set; }
        public long request_id { get; set; }
        /// <summary>
        /// expire is text and is not parsed into a date here.
        /// </summary>
        public string expire { get; set; }
        public long used { get; set; }
    }

    //文件列表
    public class CloudBaiduThumbsInfo
    {
    }
    public class CloudBaiduFileInfo
    {
        /// <summary>
        /// Unlike CloudBaiduUploadFileResult, which keeps times as longs, this class keeps its
        /// times as DateTime.
        /// </summary>
        public DateTime server_mtime { get; set; }
        public int category { get; set; }
        public long fs_id { get; set; }
        //下载链接
        public string dlink { get; set; }
        public string path_md5 { get; set; }
        public DateTime local_mtime { get; set; }
        public string file_key { get; set; }
        public string street { get; set; }
        public string day { get; set; }
        public DateTime local_ctime { get; set; }
        public string orientation { get; set; }
        public string province { get; set; }
        public string year { get; set; }
        public int errno { get; set; }
        public string country { get; set; }
        /// <summary>
        /// thumbs uses a class with no members, so no thumbnail data is kept.
        /// </summary>
        public CloudBaiduThumbsInfo thumbs { get; set; }
        public string resolution { get; set; }
        public DateTime server_ctime { get; set; }
        public string mediaType { get; set; }
        public string city { get; set; }
        public string district { get; set; }
        /// <summary>
        /// isdir is an int, not a bool.
        /// </summary>
        public int isdir { get; set; }
        public string md5 { get; set; }
        public string server_filename { get; set; }
        public string month { get; set; }
        public string path { get; set; }
    }

    //文件的dlink也是有效期限制，每一个session内需要重新从searchfile中获取文件的dlink
    //注意： 网盘相关PC端、Mac端、Android端和iOS端的各大API接口不对外，未经百度方面允许，依据百度服务器端的规则，严禁使用第三方应用调用这些API接口，今后将不定期检查各个应用调用非法API接口的情况，如果发现有调用情况，今后百度将永久关闭这些应用获取Access Token使用网盘PCS服务器API接口的权限。
    public class CloudBaiduFileDownloadInfo
    {
        public int errno { get; set; }
        /// <summary>
        /// info reuses CloudBaiduFileInfo, which is the class that carries dlink.
        /// </summary>
        public List<CloudBaiduFileInfo> info { get; set; }
        public long request_id { get; set; }
    }

    //文件列表
    public class CloudBaiduFileSimpleInfo
    {
    }
    public class CloudBaiduFileList
    {
        public int errno { get; set; }
        /// <summary>
        /// The list entries have no members, so this keeps only how many entries came back, plus
        /// errno and request_id.
        /// </summary>
        public List<CloudBaiduFileSimpleInfo> list { get; set; }
        public long request_id { get; set; }
    }

    //相册混合
    public class CloudBaiduPhotoTimeLineInfo
    {
        /// <summary>
        /// The date parts stay as strings, and only mtime is a DateTime.
        /// </summary>
        public string year { get; set; }
        public string month { get; set; }
        public string day { get; set; }
        public DateTime mtime { get; set; }
    }
    public class CloudBaiduPhotoTimeLineList
    {
        public int errno { get; set; }
        public long request_id { get; set; }
        public List<CloudBaiduPhotoTimeLineInfo> list { get; set; }
    }
    public class CloudBaiduPhotoSimpleInfo
    {
    }
    public class CloudBaiduPhotoRangeResult
    {
        public int errno { get; set; }
        public long request_id { get; set; }
        /// <summary>
        /// has_more is a bool here, but an int in CloudBaiduSearchResult.
        /// </summary>
        public bool has_more { get; set; }
        public List<CloudBaiduPhotoSimpleInfo> list { get; set; }
    }

    //文件上传
    //https://pan.baidu.com/union/doc/okumlx17r
    //预上传
    //https://pan.baidu.com/union/doc/al0rwqzzl
    //分片上传
    //https://pan.baidu.com/union/doc/3ksg0s9r7
    //创建文件
    //https://pan.baidu.com/union/doc/rksg0sa17

    //获取下载链接
    //https://pan.baidu.com/union/doc/pkuo3snyp
    //https://pan.baidu.com/union/doc/nksg0sbv3
    //请求头 User-Agent :"pan.baidu.com" 
    //下载时如何可以开启 https https://pan.baidu.com/union/doc/Fksg0sbcm

    public class CloudBaiduDownloadURL
    {
        public string url { get; set; }
    }

    public class CloudBaiduLocateDownloadResult
    {
        public string client_ip { get; set; }
        /// <summary>
        /// urls and server are both lists, so one lookup can return several download addresses.
        /// </summary>
        public List<CloudBaiduDownloadURL> urls { get; set; }
        public List<string> server { get; set; }
        public string path { get; set; }
        /// <summary>
        /// request_id is a string here, unlike the long used in the other responses.
        /// </summary>
        public string request_id { get; set; }
    }


    public class CloudBaiduUploadFileResult
    {
        public long size { get; set; }
        public int isdir { get; set; }
        public long request_id { get; set; }
        public string path { get; set; }
        public long fs_id { get; set; }
        public string md5 { get; set; }
        /// <summary>
        /// ctime and mtime are longs here rather than DateTime values.
        /// </summary>
        public long ctime { get; set; }
        public long mtime { get; set; }
    }

    public class CloudBaiduRapidUploadResponse
    {
        public int errno { get; set; }
        /// <summary>
        /// info carries the created file's record in the same shape as CloudBaiduUploadFileResult.
        /// </summary>
        public CloudBaiduUploadFileResult info { get; set; }
        public long request_id { get; set; }
    }

    public class CloudBaiduUploadServerURL
    {
        public string server { get; set; }
    }

    public class CloudBaiduLocateUploadResponse
    {
        public string client_ip { get; set; }
        /// <summary>
        /// expire is an int, and each entry of servers wraps a single server string.
        /// </summary>
        public int expire { get; set; }
        public List<CloudBaiduUploadServerURL> servers { get; set; }
        public int sl { get; set; }
        public long request_id { get; set; }
    }
    public class CloudBaiduPathItem
    {
        public string path { get; set; }
    }
    public class CloudBaiduPathList
    {
        /// <summary>
        /// Each entry wraps one path string, so a path list goes out as objects rather than bare
        /// strings.
        /// </summary>
        public List<CloudBaiduPathItem> list { get; set; }
    }


    //https://pan.baidu.com/union/doc/Cksg0s9ic

    //文件大小： https://pan.baidu.com/union/doc/zkumy4i65
    public class CloudBaiduFileMetaInfo
    {
        public long fs_id { get; set; }
        public long user_id { get; set; }
        public long app_id { get; set; }
        public string path { get; set; }
        public string server_filename { get; set; }
        public DateTime server_mtime { get; set; }
        public DateTime server_ctime { get; set; }
        public DateTime local_mtime { get; set; }
        public DateTime local_ctime { get; set; }
        public int isdir { get; set; }
        public int status { get; set; }
        public DateTime mtime { get; set; }
        public DateTime ctime { get; set; }
        public string md5 { get; set; }
        public long size { get; set; }
        /// <summary>
        /// block_list holds one string per block.
        /// </summary>
        public List<string> block_list { get; set; }
    }

    public class CloudBaiduFileMetaList
    {
        /// <summary>
        /// Unlike most responses here, this list carries no errno.
        /// </summary>
        public List<CloudBaiduFileMetaInfo> list { get; set; }
        public long request_id { get; set; }
    }

    public class CloudBaiduSearchResult
    {
        public int errno { get; set; }
        /// <summary>
        /// The search reuses the metadata shape of CloudBaiduFileMetaList, but adds errno and an
        /// int has_more.
        /// </summary>
        public List<CloudBaiduFileMetaInfo> list { get; set; }
        public long request_id { get; set; }
        public int has_more { get; set; }
    }

    //文件管理
    //https://pan.baidu.com/union/doc/lksg0sbel
    //删除文件
    //https://pan.baidu.com/union/doc/Mksg0sbfm
    //重命名文件
    //https://pan.baidu.com/union/doc/Rksg0sbjs
    public class CloudBaiduTaskPending
    {
        public int errno { get; set; }
        public long request_id { get; set; }
        /// <summary>
        /// taskid is kept as a string.
        /// </summary>
        public string taskid { get; set; }
    }
    //文件夹大小
    //https://pan.baidu.com/union/doc/Vksg0sbo8
    //https://pan.baidu.com/union/doc/2ksg0sbpn

    public class CloudBaiduDirSize
    {
        public long dirnum { get; set; }
        public long filenum { get; set; }
        public string path { get; set; }
        /// <summary>
        /// Each entry pairs a path with its folder count, file count and size.
        /// </summary>
        public long size { get; set; }
    }
    //参考：https://pan.baidu.com/union/doc/Eksg0sbl3 请求返回
    //"https://pan.baidu.com/rest/2.0/xpan/taskantiquery?method=querystate&access_token=xxx&taskid=701767498448876&field=size"
    public class CloudBaiduDirSizeResult
    {
        public int errno { get; set; }
        public List<CloudBaiduDirSize> list { get; set; }
        public long request_id { get; set; }
        /// <summary>
        /// status is text kept beside the list and an overall total.
        /// </summary>
        public string status { get; set; }
        public long total { get; set; }
    }
}
