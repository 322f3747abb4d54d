/*
 * Exposes authenticated HTTP endpoints that act on per-account cloud drive sessions held in the
 * shared static Vars.APIList. Most actions resolve a CloudAPI session by cloud name and user name
 * through FindCloudAPI, throw when none is found, then forward the call to that session and return
 * its result. Two pairs of actions read and write settings by reflection: one pair works on static
 * properties of Vars, the other on the matching session's httpDownloadParameters object. The
 * setters convert the JSON body value according to the target property's type. Upload progress is
 * read from the shared upload task list, optionally paged. QR code login creates a new session
 * instead of looking one up.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace CloudDriveService.Controllers
{
    /// <summary>
    /// Every action is routed as api/CloudAPI/{ActionName}, and the class-level Authorize applies
    /// to all of them because none of them opts out.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class CloudAPIController : ControllerBase
    {
        [HttpGet("[action]")]
        public async Task<ActionResult<bool>> Logout([FromQuery]string CloudName,[FromQuery]string UserName)
        {
            // Empty names are rejected before the lookup. Failures here and below are thrown as
            // exceptions rather than returned as an error status.
            if (string.IsNullOrEmpty(CloudName) || string.IsNullOrEmpty(UserName))
            {
                throw new Exception("Invalid parameter");
            }

            CloudAPI? api = await Vars.APIList.FindCloudAPI(CloudName, UserName);
            if (api == null)
            {
                throw new Exception("Can't find cloudapi");
            }
            await api.Logout();
            return Ok(true);
        }

        [HttpGet("[action]")]
        public async Task<ActionResult<SpaceInfo>> GetSpaceInfo([FromQuery]string CloudName,[FromQuery]string UserName)
        {
            var api = await Vars.APIList.FindCloudAPI(CloudName, UserName);
            if (api == null)
            {
                throw new Exception("Can't find cloudapi");
            }
            var spaceInfo = await api.GetSpaceInfo();
            // Maps the provider's total_size, free_size and used_size fields onto the service's
            // SpaceInfo response object.
            SpaceInfo result = new SpaceInfo();
            result.TotalSpace = spaceInfo.total_size;
            result.FreeSpace = spaceInfo.free_size;
            result.UsedSpace = spaceInfo.used_size;
            return Ok(result);

        }
        [HttpGet("[action]")]
        public async Task<ActionResult<PropertyData>> GetVars([FromQuery] string PropertyName)
        {
            // GetProperty is called without binding flags and GetValue with a null target, so only
            // a static property yields a value. An unknown name makes GetProperty return null, and
            // the chained GetValue call then throws.
            var val = typeof(Vars).GetProperty(PropertyName).GetValue(null);
            PropertyData data = new PropertyData() { PropertyName = PropertyName, Value = val };
            return await Task.FromResult(Ok(data));
        }

        [HttpPost("[action]")]
        public async Task<ActionResult> SetVars([FromBody]PropertyData propertyData)
        {
            // The body's Value is bound as object, which System.Text.Json deserializes to a
            // JsonElement. The cast relies on that.
            var elem = (System.Text.Json.JsonElement)(propertyData.Value);
            // Only public static properties with a public setter qualify, because the value is
            // later written with a null target.
            var pp = typeof(Vars).GetProperty(propertyData.PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (pp == null || pp.GetSetMethod() == null)
            {
                throw new Exception("Invalid parameter");
            }
            var ppType = pp.PropertyType;
            object? value = null;
            // Only long, bool, double and DateTime properties can be written. Each uses the
            // matching JsonElement getter, which throws when the JSON kind does not fit; for
            // example, the string "5" sent for a long property throws in GetInt64.
            if(ppType == typeof(long))
            {
                value = elem.GetInt64();
            }else if(ppType == typeof(bool))
            {
                value = elem.GetBoolean();
            }else if(ppType == typeof(double))
            {
                value = elem.GetDouble();
            }else if(ppType == typeof(System.DateTime))
            {
                value = elem.GetDateTime();
            }
            else
            {
                throw new Exception("Invalid parameter");
            }
            // Writes the static property, so the new value is visible process-wide and not only to
            // this request.
            pp.SetValue(null,value);
            return await Task.FromResult(Ok());
        }

        [HttpGet("[action]")]
        public async Task<ActionResult<PropertyData>> GetCloudDownloadVars([FromQuery]string CloudName, [FromQuery]string UserName, [FromQuery]string PropertyName)
        {
            var cloudAPI = await Vars.APIList.FindCloudAPI(CloudName, UserName);
            if (cloudAPI == null)
            {
                throw new Exception("Invalid CloudAPI");
            }
            // Reads the named property from this session's httpDownloadParameters object, so the
            // value is per session, unlike the static values read by GetVars.
            var val = typeof(HTTPDownloadParameters).GetProperty(PropertyName).GetValue(cloudAPI.httpDownloadParameters);
            PropertyData data = new PropertyData() { PropertyName = PropertyName, Value = val };
            return Ok(data);
        }

        [HttpPost("[action]")]
        public async Task<ActionResult> SetCloudDownloadVars([FromQuery]string CloudName, [FromQuery]string UserName, [FromBody]PropertyData Property)
        {
            // The cast comes before the session lookup, so a value that is not a JsonElement fails
            // even when the session does not exist.
            var elem = (System.Text.Json.JsonElement)(Property.Value);
            var cloudAPI = await Vars.APIList.FindCloudAPI(CloudName, UserName);
            if (cloudAPI == null)
            {
                throw new Exception("Invalid CloudAPI");
            }
            // Instance binding flags are used here because the target is the session's parameter
            // object, not a static type.
            var pp = typeof(HTTPDownloadParameters).GetProperty(Property.PropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (pp == null || pp.GetSetMethod() == null)
            {
                throw new Exception("Invalid parameter");
            }
            var ppType = pp.PropertyType;
            object? value = null;
            // Same conversion rules as SetVars: only long, bool, double and DateTime properties
            // can be written, and any other type is rejected.
            if (ppType == typeof(long))
            {
                value = elem.GetInt64();
            }
            else if (ppType == typeof(bool))
            {
                value = elem.GetBoolean();
            }
            else if (ppType == typeof(double))
            {
                value = elem.GetDouble();
            }
            else if (ppType == typeof(System.DateTime))
            {
                value = elem.GetDateTime();
            }
            else
            {
                throw new Exception("Invalid parameter");
            }
            pp.SetValue(cloudAPI.httpDownloadParameters, value);
            return Ok();
        }

        [HttpGet("[action]")]
        public async Task<ActionResult<UploadTaskResult>> GetUploadTasks([FromQuery]string PageNum, [FromQuery] string PageSize)
        {
            if(Vars.APIList == null || Vars.APIList.UploadTaskList == null)
            {
                throw new Exception("Server not ready");
            }
            List<TransferTask>? tasks = null;
            // Paging is used only when both PageNum and PageSize are non-empty. Otherwise every
            // entry returned by GetTasks("") is taken, and int.Parse is never reached.
            if (string.IsNullOrEmpty(PageNum) || string.IsNullOrEmpty(PageSize))
            {
                tasks = Vars.APIList.UploadTaskList.GetTasks("").Select(x => x.Value).ToList();
            }
            else
            {
                var pn = int.Parse(PageNum);
                var ps = int.Parse(PageSize);
                // The paged overload returns a tuple whose third item holds the page entries. Each
                // entry's Value is the TransferTask.
                tasks = Vars.APIList.UploadTaskList.GetTasks(pn, ps).Item3.Select(x => x.Value).ToList();
            }
            
            if (tasks == null)
            {
                throw new Exception("Internal error");
            }
            UploadTaskResult result = new UploadTaskResult();
            // TotalCount is the Count of the whole upload list, not the number of tasks returned
            // for this page.
            result.TotalCount = Vars.APIList.UploadTaskList.Count;
            result.UploadTasks = new List<UploadTaskInfo>();
            foreach (var task in tasks)
            {
                // Flattens each task into the response DTO: the source path, the size, the bytes
                // transferred so far, the status and the error text.
                var tk = new UploadTaskInfo()
                {
                    FullPathDisplayName = task.sourceFile.FullPathDisplayName,
                    Size = task.sourceFile.Size,
                    UploadedBytes = task.TransferedBytes,
                    Status = task.Status,
                    ErrorMessage = task.ErrorMessage
                };
                result.UploadTasks.Add(tk);
            }
            return await Task.FromResult(Ok(result));
        }


        [HttpGet("[action]")]
        public async Task<ActionResult<CloudAPIInfo>> LoginCloudWithQRCode([FromQuery]string CloudName)
        {
            string err = "Login failed";
            if (string.IsNullOrEmpty(CloudName))
            {
                throw new Exception("Invalid CloudName");
            }

            CloudAPIWithQRScan? api;
            // "Cloud115" is the only accepted name. Any other value throws before a session is
            // created.
            if (CloudName == "Cloud115")
            {
                // A fresh session is created through APIList instead of being looked up, which is
                // why this action takes no UserName.
                api = await Vars.APIList.CreateCloudAPI<Cloud115>();
            }
            else
            {
                throw new Exception("Not supported");
            }
            // The QR code display object receives the session itself and is attached before Login
            // is awaited.
            api.QRCodeshower = new QRCodeShowerWS(api);
            var result = await api.Login();
            var info = CloudAPI.GetCloudAPIInfo(api);
            // A failed login still returns 200 with the session info. Only ErrorMessage, set to
            // the fixed "Login failed" text, signals the failure.
            if (!result)
            {
                info.ErrorMessage = err;
            }
            return Ok(info);
        }

        [HttpGet("[action]")]
        public async Task<ActionResult<CloudAPIInfo>> LoginCloudOAuth2([FromQuery]string CloudName)
        {
            if (string.IsNullOrEmpty(CloudName))
            {
                throw new Exception("Invalid CloudName");
            }

            // Every cloud name that passes the empty check ends here with an exception.
            throw new Exception("Not supported");
        }

        [HttpGet("[action]")]
        public async Task<ActionResult<OfflineFileListResult>> GetOfflineFileList([FromQuery]string CloudName, [FromQuery] string UserName, [FromQuery] int PageNum)
        {
            if (string.IsNullOrEmpty(CloudName) || string.IsNullOrEmpty(UserName))
            {
                throw new Exception("Invalid parameter");
            }

            CloudAPI? api = await Vars.APIList.FindCloudAPI(CloudName, UserName);
            if (api == null)
            {
                throw new Exception("Can't find CloudAPI");
            }
            var result = await api.GetOfflineFileList(PageNum);
            return Ok(result);
        }
        [HttpPost("[action]")]
        public async Task<ActionResult> ClearOfflineFiles([FromQuery] string CloudName, [FromQuery] string UserName, [FromBody] List<string> ids)
        {
            if (string.IsNullOrEmpty(CloudName) || string.IsNullOrEmpty(UserName))
            {
                throw new Exception("Invalid parameter");
            }

            CloudAPI? api = await Vars.APIList.FindCloudAPI(CloudName, UserName);
            if (api == null)
            {
                throw new Exception("Can't find CloudAPI");
            }
            // The ids from the request body are handed to the session unchanged.
            await api.ClearOfflineFiles(ids);
            return Ok();
        }

        [HttpPost("[action]")]
        public async Task<ActionResult<OfflineFileAddResult>> AddOfflineFiles([FromQuery] string CloudName, [FromQuery] string UserName, [FromQuery] string DestinationFolder, [FromBody] List<string> urls)
        {
            if (string.IsNullOrEmpty(CloudName) || string.IsNullOrEmpty(UserName))
            {
                throw new Exception("Invalid parameter");
            }

            CloudAPI? api = await Vars.APIList.FindCloudAPI(CloudName, UserName);
            CloudDirectory? dest = null;
            if (api == null)
            {
                throw new Exception("Can't find CloudAPI");
            }
            // An empty DestinationFolder leaves dest null. A given path is found or created from
            // the root and is used only when the resulting item is a CloudDirectory; otherwise
            // dest also stays null.
            if(!string.IsNullOrEmpty(DestinationFolder))
            {
                var item = await api.RootDirectory.FindOrCreateFullPathFolder(DestinationFolder);
                if(item.GetType().IsAssignableTo(typeof(CloudDirectory)))
                {
                    dest = (CloudDirectory)item;
                }
            }
            var result = await api.AddOfflineFiles(urls, dest);
            return Ok(result);
        }
    }
}
