using RestSharp;
using System.Data.SqlTypes;

namespace Zenbevan.CloudAPI.Data
{
    public class userSignCheckResult
    {
        /// <summary>
        /// 临时:-1001临时v2.0｜-1002临时v1.0
        /// 正常:1正常
        /// 需要处理验证码:2
        /// 设置了二级密码，锁定目录:-2003/-2005
        /// 上传客户端版本过低:-1200/-2007/-2008
        /// 用户账号问题:21005/21006/21097/21098/21099
        /// 账号二次识别验证:-21001
        /// 根目录权限不足:-1092
        /// 未登录:-10000
        /// </summary>
        public int result { get; set; }
    }

    public class userSignResult
    {
        /// <summary>
        /// 返回码
        /// 正常:1正常
        /// 账号二次识别验证:-21001
        /// 当前天翼云盘已有新版音视频，影音应用(易听听)中云盘功能入口将于2019年5月28日全面下线。：10810
        /// 用户没有该接口操作权限，如果是已经登录的账号依然出现这个问题，请联系客服处理。:-5
        /// 当前账号异常，如有问题请联系客服处理：-2
        /// 登录异常:-1109
        /// 手势密码错误:-1108
        /// 需要去除验证:-1107
        /// 用户未登陆:-1100
        /// 临时种子:-1013
        /// 临时种子:-1012
        /// 临时种子:-1011
        /// 临时种子:-1010
        /// 被风控:-1004
        /// 账号异常账号已迁移至sso，请重新登录:-1002
        /// 常见问题被风控:-1000
        /// 一级密码错误:-999
        /// 服务冻结:-998
        /// 需要验证码:-5002
        /// 无密保答案:-3003
        /// 需要密保验证:-3002
        /// 需要区域验证:-2000
        /// 两级密码解锁失败:-1600/-3001
        /// 创建任务失败，代理返回结果:-1596/-1597/-1598
        /// 创建任务失败，创建失败:-1590
        /// 外网秒传需要手机:-1450
        /// 导入文件失败:-1400
        /// 两级密码错误:-911/-912
        /// 创建临时文件失败:-905
        /// 上传客户端版本过低:-900/-2007/-2008
        /// 未指定目录ID:-804
        /// 需要验证码操作:-213
        /// 待还原的文件列表超过上限:-212
        /// 还原时发生冲突文件被忽略:-211
        /// 还原目标文件夹已失效:-210
        /// 展示方式错误:-209
        /// 指定展示数量已超上限:-208
        /// 源文件夹不可作为目标文件夹:-207
        /// 障碍物数量超过限额:-206
        /// 非法的文件夹名:-205
        /// 存储空间不足:-203
        /// 免密支付错误:-201
        /// 传递参数超过限制:-129
        /// 小飞机支付验证:-127
        /// 文件夹已经存在:-122
        /// 缺失参数:-121
        /// 原目录被删除或不存在:-120
        /// 由于含有毒文件无法分享:-119
        /// 离线下载目录不存在:-118
        /// 你订阅的文件需要用如影账户登录收看:-117
        /// 节目下线时分享图标显示为不可用:-116
        /// 节目下线时分享为置灰:-115
        /// 节目下线时分享为红色:-114
        /// 无法使用此接口创建子文件夹:-112
        /// 切换分享吗访问时限制:-111
        /// 切换分享访问不限制:-110
        /// 退出失败:-108
        /// 登陆失败:-107
        /// 登录名为空:-106
        /// 密码错误:-105
        /// 登录名错误:-104
        /// 失败超出限制:-103
        /// 正在冻结中:-102
        /// 密码已经修改成功，账户已经冻结:-101
        /// 密码已经修改成功，更多密码错误后，账户会冻结:-100
        /// 账户被冻结，有两种，一种是mail冻结，要解决冻结首先要去更改mail密码 另种是临时账户没有获取这个session的权限，不需要修改信息解冻:-99
        /// 创建失败:-22
        /// 程序错误:-21
        /// 未知错误:-20
        /// msg	账号在当前列表为无效，服务端有在这个sid的session，要重新去登录，获取正确的session。	冻结操作错误，默认支持异步接口请求。现确认有业务需求，另外提供外部接口	余额不足	文件关系已损坏	f文件保存失败秒传时大小为0	使用普通文件的话，删除文件夹里面的东西也会被删除，所以要区分文件和文件夹	重命名名称不规范	导入文件失败	服务器异常，只返回400/500错误	订阅状态不正常	用户修改了密码	参数缺失	来源数据不支持	操作过于频繁	服务返回的非json数据	未知异常	验证码失败
        /// ssoLandingPage	"message": "账号异常账号已迁移至sso，请重新登录"	免密支付错误	一级密码错误	创建任务失败	发现毒，检测有毒存在的话不能引用	文件或文件夹大小不能超过10G.	敏感文件夹无法新建	由于含有毒文件无法分享	要解返回此状态	权限问	服务器暂时未响应，需要重试。
        /// code	2	140	-1001	301	512	409	256	18	2	-120015	102、103	201	430	418、420	-999		-2	-700	-500	601	531	-114	160007	-11015
        /// message	"list无效"	"冻结操作错误"	"余额不足"	"文件关系已损坏，正在手动修复"	"文件保存失败"	"存在相反的文件名"	"该位置已存在相同命名文件，请使用其他命名"	"文件夹功能被暂时限制"	"dat json解析错误"	"请验证后访问"	"重命名名称冲突"	"导入文件失败"	"千兆文件无法转存"	"精灵超时"	"当前分享无法访问"	"一级密码错误"	"移动文件空间不足"	"失败次数过多，请10分钟后再试"	"参数错误"	"需要验证码"	"文件或文件夹大小不能超过10G."	"账户存在异常，请联系客服"	"节目下线时分享图标显示为不可用"	"服务器维护"	"缺少文件大小字段"	"文件大小超过客户端限制"	"千兆文件无法编辑"
        /// </summary>
        public int result { get; set; }

        /// <summary>
        /// Tip text that goes with result.
        /// </summary>
        public string resultTip { get; set; } = "";
    }

    /// <summary>
    /// POST,def,/v2/createUploadFile.action
    /// </summary>
    public class createUploadFileRequest
    {
        /// <summary>
        /// All the string fields default to null, so a serializer that drops nulls leaves out any
        /// that are unset.
        /// </summary>
        public string parentFolderId { get; set; } = null;
        public string baseFileId { get; set; } = null;
        public string fileName { get; set; } = null;
        public long size { get; set; } = 0;
        /// <summary>
        /// Rapid upload depends on this file hash.
        /// </summary>
        public string md5 { get; set; } = null;
        /// <summary>
        /// UTC时间
        /// </summary>
        public string lastWrite { get; set; } = null;
        public string localPath { get; set; } = null;

    }
    public class createUploadFileResult
    {
        public long uploadFileId { get; set; }
        public string fileUploadUrl { get; set; } = null;

        public string fileCommitUrl { get; set; } = null;
        /// <summary>
        /// 是否秒传。0不是，1是
        /// </summary>
        public int fileDataExists { get; set; }

    }
    public class getUploadFileStatusResult
    {
        public long uploadFileId { get; set; }
        /// <summary>
        /// Shows how much data the server holds for this upload.
        /// </summary>
        public long size { get; set; } = 0;
        public string fileUploadUrl { get; set; } = null;
        public string fileCommitUrl { get; set; } = null;
        /// <summary>
        /// 是否秒传。0不是，1是
        /// </summary>
        public int fileDataExists { get; set; }
    }




}
