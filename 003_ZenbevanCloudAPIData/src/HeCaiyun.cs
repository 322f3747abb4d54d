using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Zenbevan.CloudAPI.Data
{
    /// <summary>
    /// expires_in is long here, while the table below lists it as int seconds.
    /// </summary>
    public class HeCaiyunAccessToken
    {
        public long expires_in { get; set; }

        /// <summary>
        /// Key   类型     注释
        /// token_type    char	所授权的 token 的类型，比如“Bearer	”
        /// scope 	char 	Token 访问权限范围，包括 read，write
        /// expires_in 	int 	Token 失效时间，单位为秒
        /// access_token 	char 	用来进行资源访问的 Token
        /// refresh_token 	char 	如果应用申请了离线访问权限的话，此值为用来刷新 Token 的 Token 值，每次获得一个新 Token 之后，都会产生一个新的 refreshtoken
        /// </summary>
        public string token_type { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
    }




    public class getDiskInfo
    {
        public string MSISDN { get; set; }
    }


    /// <summary>
    /// Both sizes are long so large disks do not overflow.
    /// </summary>
    public class diskInfo
    {
        public long freeDiskSize { get; set; } //网盘剩余容量
                                               //返回结果
        public long diskSize { get; set; }  //网盘全部容量
    }


    /// <summary>
    /// Listing request. Per the notes below, one request returns at most 200 entries: startNumber 1
    /// with endNumber 500 still yields only 200.
    /// </summary>
    public class getDisk
    {
        public string MSISDN { get; set; }   //号码
        public string catalogID { get; set; }   //''表示磁盘根目录，查询指定目录下子目录用
        public string entryShareCatalogID { get; set; }   //入口分享目录ID，除组织的入口分享目录外，其他忽略
        public int filterType { get; set; }    //过滤类型，可取值。其他保留
        public int catalogSortType { get; set; } //目录排序类型，可取值。非组织共享入口查询请使用字段catalogType
        public int contentType { get; set; }  //返回内容项类型，其他类型保留
        public int contentSortType { get; set; }  //内容排序类型，其他类型保留
        public int sortDirection { get; set; }  //排序方向，保留扩充
        public int startNumber { get; set; }  //查询起始号，其他保留
        public int endNumber { get; set; }  //查询结束号，其他保留
        public string channelList { get; set; }  //''为保留扩充
        public int catalogType { get; set; }  //取值范围 0自建目录,2、3、4、6系统内置业务目录) 其中3、4、6目录为多盘跨系统部业务同步目录或者在文件搜索互传业务中获取个人所有组织列表。
        public string path { get; set; }  //默认空 , 0:从根目录查找,如果指定的path不存在，则直接返回错误码9401, 查询返回所有根目录(如果catalogID为空并且查询的目录类型catalogType为3、4、6,不管请求指定path是多少,都认为path的值为空, 从根目录查询返回所有根目录)
    }

    //                    MSISDN   号码
    //catalogID 表示父目录
    //entryShareCatalogID 入口分享目录ID，除组织的入口分享目录外，其他忽略
    //filterType 过滤类型，可取值：
    //DIR_CONTENT_FILTER_RULE_DEFAULT = 0,默认	
    //                       DIR_CONTENT_FILTER_RULE_BIT_RMV =1,	返回的文件和目录项添加rmvFlag字段，用于标记在指定时间之后删除的内容或目录项(此字段短时间内不一定实时生效，大概延迟1天左右） catalogSortType 目录排序类型，可取值：
    //	CATALOG_SORT_TYPE_NONE = 0x00,　系统默认
    //	CATALOG_SORT_TYPE_NAME = 0x01,　按照目录名字
    //                      CATALOG_SORT_TYPE_CREATE = 0x02,　按照时间
    //CATALOG_SORT_TYPE_UPDATE = 0x03　按照修改时间

    //contentType 返回内容项类型，可取值：
    //                  CONTENT_TYPE_NONE=0,  默认
    //                          CONTENT_TYPE_ALL=1,　所有
    //                           CONTENT_TYPE_PLAY=2,　视频
    //                              CONTENT_TYPE_PICUTURE=3,　图片
    //                               CONTENT_TYPE_TXT=4,　文档
    //                               CONTENT_TYPE_RECYCLE=32,　回收站
    //                              CONTENT_TYPE_SHARE=64　共享

    //contentSortType 内容排序类型，可取值：
    //CATALOG_SORT_TYPE_NONE = 0x00,　系统默认
    //	CATALOG_SORT_TYPE_NAME = 0x01,　按照目录名字
    //                      CATALOG_SORT_TYPE_CREATE = 0x02,　按照时间
    //                      CATALOG_SORT_TYPE_UPDATE = 0x03　按照修改时间
    //	CATALOG_SORT_TYPE_DIM = 0x04,　按照维度
    //	CATALOG_SORT_TYPE_DOWNLOADTIME = 0x05　按照下载次数
    //sortDirection 排序方向，1-顺序，-1-倒序
    //startNumber   起始条数
    //endNumber     终止条数  拉取操作一次不能超过200条，如果超过200条则按200条返回
    //channelList 空
    //catalogType 取值范围 0:自建目录
    //                               2：:系统内置业务目录（分享、照片、视频、音乐、文档、信息定制）
    //                               3：多盘跨系统同步业务目录
    //                               4：备份业务,搜索互传（入口为组织入口，不区group_share返回组织列表● ）
    //                               6：文件搜索互传个人空间
    public class catalogInfo
    {
        public string catalogID { get; set; }   //目录ID
        public string catalogName { get; set; }   //目录名称
        public int catalogType { get; set; }   //目录类型
        public string createTime { get; set; }    //创建时间
        public string updateTime { get; set; }    //更新时间
        public int catalogLevel { get; set; }  //目录级别
        public string owner { get; set; }  //所属账号
                                           //目录类型：
                                           //CATALOG_TYPE_USER_DEFINE 0x00   自建目录	
                                           //   CATALOG_TYPE_CLOUD_ALBUM 0x02  相册	
                                           //   CATALOG_TYPE_CLOUD_PHOTO 0x03  照片	
                                           //   CATALOG_TYPE_CLOUD_MUSIC 0x04  音乐	
                                           //   CATALOG_TYPE_CLOUD_DOC 0x06   文档	
                                           //CATALOG_TYPE_CLOUD_MSG  	短信 
                                           //CATALOG_TYPE_CLOUD_INFO 资料信息的. 
                                           //CATALOG_TYPE_MMS_DIY 或 9   短信贺卡制作SS和无线贺卡目录名相同为DIYPHOTO（保留扩充）	

    }

    public class contentInfo
    {
        public string contentID { get; set; }  //内容项ID
        public string contentName { get; set; }   //内容项名称
        public string contentSuffix { get; set; }  //类型后缀
        public long contentSize { get; set; } //文件大小
        public string updateTime { get; set; }  //更新时间
        public string uploadTime { get; set; }  //上传时间
        public string owner { get; set; } //所属账号
    }

    /// <summary>
    /// Folders and files come back in separate lists.
    /// </summary>
    public class getDiskResult
    {
        public string parentCatalogID { get; set; }  //当前目录ID
        public int nodeCount { get; set; }   //当前目录所属的节点数
        public List<catalogInfo> catalogList { get; set; }   //结果内容
        public List<contentInfo> contentList { get; set; }   //文件列表
    }

    //创建新建目录请求
    public class createCatalogExtReq
    {
        public string parentCatalogID { get; set; }

        public string newCatalogName { get; set; }
        public string ownerMSISDN { get; set; }
        public int catalogType { get; set; }
    }
    //创建新建目录请求消息
    public class createCatalogExt
    {
        public createCatalogExtReq createCatalogExtReq { get; set; }
    }

    public class updateCatalogInfo
    {
        public string MSISDN { get; set; }  //号码
        public string catalogID { get; set; }  //网盘目录ID
        public string catalogName { get; set; }  //网盘目录名称
        public int catalogType { get; set; } //目录类型 	CATALOG_TYPE_USER_DEFINE=0 自建目录 
                                             //CATALOG_TYPE_CLOUD_ALBUM=2 相册 
                                             //CATALOG_TYPE_CLOUD_PHOTO=3 照片
                                             //CATALOG_TYPE_CLOUD_MUSIC=4 音乐
                                             //CATALOG_TYPE_CLOUD_DOC=5 文档
                                             //① CATALOG_TYPE_CLOUD_MSG=0x5(正代表短信，新架构下短信打包迁移需兼容处理)
                                             //② CATALOG_TYPE_CLOUD_INFO=0x6（正代表短信贺卡目录，新架构下短信贺卡存储需兼容处理）
                                             //CATALOG_TYPE_MMS_PCGIFT (注意同MMS_REAL,MMS_DIY是两套贺卡数据，用于PC上传贺卡的空间服务配额统计，不影响客户端pcgift_fee)
                                             //CATALOG_TYPE_MMS_REAL
                                             //CATALOG_TYPE_MMS_DIY
                                             //CATALOG_TYPE_SYSTEM_DIM=8 系统幻灯片	

    }

    //编辑多媒体文件属性请求数据
    public class updateContentInfo
    {
        private string _contentName;
        public string MSISDN { get; set; }  //号码
        public string contentID { get; set; }  //内容项ID
        /// <summary>
        /// Each read builds a new CDATA section, so the name serializes as CDATA and markup
        /// characters pass through unescaped. The setter keeps only the text and throws on a null
        /// section.
        /// </summary>
        public XmlCDataSection contentName
        {
            get { return new XmlDocument().CreateCDataSection(_contentName); }
            set { _contentName = value.Value; }
        }
        public string Desc { get; set; }
        public List<string> tagList { get; set; }  //文件标签
        public string path { get; set; }  //文件的路径
    }









    //暂时解决xml格式的数据 对象传输的问题
    [Serializable]
    public class GListIDString
    {
        /// <summary>
        /// XML list wrapper: a length attribute plus one ID element per entry. The constructor
        /// creates the list so length never meets a null list.
        /// </summary>
        public GListIDString()
        {
            ids = new List<string>();
        }

        /// <summary>
        /// XmlSerializer only writes properties with a public getter and setter. The setter ignores
        /// its value, so length always equals ids.Count: three IDs give length="3", and an incoming
        /// attribute is discarded.
        /// </summary>
        [XmlAttribute]
        public int length
        {
            get { return ids.Count; }
            set { value = ids.Count; }
        }
        [XmlElement("ID")]
        public List<string> ids { get; set; }

    }

    public class moveContentCatalog
    {
        public string MSISDN { get; set; }
        public GListIDString contentInfoList { get; set; }
        public GListIDString catalogInfoList { get; set; }
        public string newCatalogID { get; set; }
    }

    public class delCatalogContent
    {
        /// <summary>
        /// All three lists are created, so unused ones serialize as empty with length 0 instead of
        /// being left out.
        /// </summary>
        public delCatalogContent()
        {
            catalogIDs = new GListIDString();
            contentIDs = new GListIDString();
            contentURLs = new GListIDString();
        }
        //  操作发起者账号
        public string ownerMSISDN { get; set; }
        //  目录 ID 批量列表
        public GListIDString catalogIDs { get; set; }
        //  文件 ID 批量列表
        public GListIDString contentIDs { get; set; }
        //  文件含路径的文件名URL ，请路径需encode
        public GListIDString contentURLs { get; set; }
        //  0：删除发起者自身的，1:删除原始文件+所有备份 / 2:删除组织网盘的 / 3:删除个人网盘的 / 4:发起者是管理员删除原始文件+所有备份
        public int oprReason { get; set; }
    }

    public class downloadRequest
    {
        /// <summary>
        /// 	“pim”：备份类应用下行需要传pim；#空间文件功能类
        //“sms”：备份类应用下行需要传sms；空间文件功能类
        //“mms”：备份类应用下行需要传mms；空间文件功能类
        //“contactInfo”：备份类应用下行需要传contactInfo；#空间文件功能类
        //“contactFile”：备份类应用下行需要传contactFile；空间文件功能类
        //“anothercloud”：跨云盘同步
        //“file”, “picture”,“music”, “video”,“book”,”app”； #空间文件功能类
        /// </summary>
        public string appName { get; set; }
        public string MSISDN { get; set; }   //用户登录系统的账号
        public string contentID { get; set; }   //下载内容的ID
        public string OwnerNSISDN { get; set; }   //文件拥有者的ID
        public string entryShareCatalogID { get; set; }   //组织共享空间的入口ID
    }


    /// <summary>
    /// The root element is named result, and resultCode is read from its attribute.
    /// </summary>
    [XmlRoot("result")]
    public class downloadRequestResult
    {
        [XmlAttribute("resultCode")]
        public string resultCode { get; set; }
        public string String { get; set; }
    }

    public class uploadContentInfo
    {
        public string contentName { get; set; }     //内容项名称
        public long contentSize { get; set; }    //内容项的大小
        public string contentDesc { get; set; }     //内容描述字段
                                                    //MD5校验(contentSize大于10M时必填) MD5编码时不使用盐值
        public string digest { get; set; }
    }

    /// <summary>
    /// Same wrapper pattern as GListIDString, with each item written as an uploadContentInfo
    /// element.
    /// </summary>
    public class GListUploadContentInfo
    {
        public GListUploadContentInfo()
        {
            ids = new List<uploadContentInfo>();
        }

        [XmlAttribute]
        public int length
        {
            get { return ids.Count; }
            set { value = ids.Count; }
        }
        [XmlElement("uploadContentInfo")]
        public List<uploadContentInfo> ids { get; set; }
    }






    //pc文件上传 POST /dkmgr-front/V5.0/REST/uploadFileV5 	
    public class pcUploadFileRequest
    {
        public string newCatalogName { get; set; } = "";
        public string ownerMSISDN { get; set; }    //手机号码
        public int fileCount { get; set; }  //上传文件数（最大50个）
        public long totalSize { get; set; }   //所有文件大小和
        public GListUploadContentInfo uploadContentList { get; set; }



        public string parentCatalogID { get; set; }  //目录ID(如果目录不存在自动创建目录)

    }

    public class newContent
    {
        public string contentID { get; set; }   //新建文件的Id		
        public string contentName { get; set; } //新建文件的名称		
        public string isNeedUpload { get; set; }    //预留字段,当前默认是1资料		
    }

    //上传返回值
    public class uploadResult
    {
        public string uploadTaskID { get; set; }    //本次上传任务的ID
        public string redirectionUrl { get; set; }  //如果目标上传服务器跟注册保存的上传服务器不一致时需要重定向
        public List<newContent> newContentIDList { get; set; }
        public List<string> catalogIDList { get; set; }  //新建的目录Id列表
    }


    //同步上传任务状态查询 POST /dkmgr-front/V5.0/REST/SyncUploadTask/syncUploadTaskInfo 	
    public class liteTaskInfo
    {
        public string taskID { get; set; }  //任务ID
        public string contentID { get; set; }  //内容项ID
    }

    /// <summary>
    /// Same wrapper pattern, with each item written as a liteTaskInfo element.
    /// </summary>
    public class GListLiteTaskInfo
    {
        public GListLiteTaskInfo()
        {
            ids = new List<liteTaskInfo>();
        }

        [XmlAttribute]
        public int length
        {
            get { return ids.Count; }
            set { value = ids.Count; }
        }
        [XmlElement("liteTaskInfo")]
        public List<liteTaskInfo> ids { get; set; }

    }

    //account	云盘账号	true	String
    public class syncUploadTaskInfo
    {
        public string account { get; set; }

        public GListLiteTaskInfo taskList { get; set; }
    }


    /// <summary>
    /// The root element is named result, as in downloadRequestResult.
    /// </summary>
    [XmlRoot("result")]
    public class syncUploadTaskInfoResult
    {
        [XmlAttribute("resultCode")]
        public string resultCode { get; set; }
        public List<uploadTaskInfo> array { get; set; }
    }

    public class fileUploadInfo
    {
        public string fName { get; set; }  //文件名称
        public long pgs { get; set; }  //上传进度
        public string contentID { get; set; }  //上传内容项ID
        /// <summary>
        /// 1 means the file was deleted before it was uploaded.
        /// </summary>
        public int rmvFlag { get; set; } //删除标记，如果为1 则文件在上传前删除
    }

    public class uploadTaskInfo
    {
        public string taskID { get; set; }  //任务ID
        /// <summary>
        /// Must be URL-encoded before use.
        /// </summary>
        public string uploadURL { get; set; }  //上传URL（需要根据该URL重定向上传文件信息）需要urlencode
        public List<fileUploadInfo> fileUploadInfos { get; set; }  //文件上传信息
    }


    public class delUploadTask
    {
        public string account { get; set; }  //云盘账号
        public string uploadTaskID { get; set; }//上传任务ID
    }
}
