/*
 * Checks a versions service for releases newer than the running version and downloads their files
 * into a local folder. GetUpdate asks for the version list through RestExecuteAsync and picks the
 * highest version. It then fetches that version's file list, downloads each file by trying the
 * DownloadServers in turn, and finally calls the overridable UpdatesAvailable hook.
 * WatchForUpdates runs one check and starts a one-shot timer, and Timer_Elapsed repeats the check
 * and restarts that timer, so checks from one timer never overlap. myVersion moves forward after
 * each successful update, while clientVersion stays the value reported in every request; the
 * RestClient is created lazily and shared by all request methods.
 */
using NLog;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;

namespace Zenbevan.CloudAPI.Data
{
    public class CloudFSUpdateInfo
    {
        /// <summary>
        /// Set when at least one listed version is above myVersion.
        /// </summary>
        public bool HasUpdate;
        /// <summary>
        /// True when any listed version above myVersion has Status set; older entries' Status is
        /// ignored.
        /// </summary>
        public bool ForceUpdate;
        /// <summary>
        /// Starts true and is set false when a request, the JSON parse or a download fails; the
        /// watcher uses it to choose the normal interval or the 5-second retry.
        /// </summary>
        public bool UpdateSuccess = true;
        /// <summary>
        /// The value of myVersion when the check started.
        /// </summary>
        public Version CurrentVersion;
        public Version NewVersion;
        public string Description;
        /// <summary>
        /// Full local paths under DownloadPath of the downloaded files, without readme.txt.
        /// </summary>
        public List<string> UpdateFiles;
        /// <summary>
        /// Either the HTTP status name or the deserialization exception message from
        /// RestExecuteAsync.
        /// </summary>
        public string ErrorMessage;
    }
    /// <summary>
    /// Body of the per-version request; Files are bare names, joined both to DownloadPath and to
    /// each server URL.
    /// </summary>
    public class FileListResult
    {
        public string Description { get; set; }
        public List<string> Files { get; set; }
    }
    public class CloudFSUpdateClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Mirrors tried in array order for each file; the first one that succeeds ends the search.
        /// </summary>
        public static string[] DownloadServers = new string[] { "http://d2.updates.example", "http://d3.updates.example" };
        /// <summary>
        /// Read only when the shared client is first created, so changing it later does not
        /// redirect an instance that already made a request.
        /// </summary>
        public static string BaseURL = "http://api.updates.example:9902/api/Versions/";
        /// <summary>
        /// Sent as the x-apikey header on every request built by GetRestRequest.
        /// </summary>
        private static string ApiKey = "YOUR_API_KEY";
        public string AppID;
        public string SubAPPID;
        public UpdateChannel UpdateChannel;
        public string clientString;
        public Version clientVersion;
        /// <summary>
        /// Version that update checks compare against; it starts equal to clientVersion and
        /// advances to each successfully handled NewVersion.
        /// </summary>
        public Version myVersion;
        public string DownloadPath;
        private RestClient client;
        /// <summary>
        /// Interval in milliseconds used after a successful check; updateinterval holds the
        /// interval for the next run, which drops to 5000 after a failure.
        /// </summary>
        double normalUpdateInterval;
        double updateinterval;
        private System.Timers.Timer timer;
        /// <summary>
        /// interval is in milliseconds, as it goes straight into System.Timers.Timer.
        /// </summary>
        public CloudFSUpdateClient( string appid,string subappid, UpdateChannel channel,string clientstr, Version clientver,string downloadPath,double interval)
        {
            AppID = appid;
            SubAPPID = subappid;
            UpdateChannel = channel;
            clientString = clientstr;
            clientVersion = clientver;
            myVersion =   clientver;
            DownloadPath = downloadPath;
            normalUpdateInterval = interval;
            updateinterval = interval;
        }
        /// <summary>
        /// Runs the first check at once, then creates the timer whose handler keeps rescheduling
        /// itself; an exception from GetUpdate is logged and handled like a failed check.
        /// </summary>
        public async Task WatchForUpdates()
        {
            CloudFSUpdateInfo info;
            try
            {
                info = await GetUpdate().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.Error("check update error " + ex.Message);
                info = new CloudFSUpdateInfo() { UpdateSuccess = false };
            }
            if (info.UpdateSuccess)
            {
                updateinterval = normalUpdateInterval;
                if (info.HasUpdate)
                {
                    myVersion = info.NewVersion;
                }
            }
            else
            {
                // After a failure the next attempt comes in 5000 ms, that is 5 seconds, instead of
                // the normal interval.
                updateinterval = 5 * 1000;
            }
            timer = new System.Timers.Timer(updateinterval);
            // One-shot timer: Timer_Elapsed starts it again only after its own check finishes, so
            // a slow check cannot overlap the next one.
            timer.AutoReset = false;
            timer.Elapsed +=Timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// Repeats the WatchForUpdates logic but reuses the existing timer, only changing its
        /// interval before restarting it.
        /// </summary>
        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CloudFSUpdateInfo info;
            try
            {
                info = await GetUpdate().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.Error("check update error " + ex.Message);
                info = new CloudFSUpdateInfo() { UpdateSuccess = false };
            }
            if (info.UpdateSuccess)
            {
                updateinterval = normalUpdateInterval;
                if (info.HasUpdate)
                {
                    myVersion = info.NewVersion;
                }
            }
            else
            {
                updateinterval = 5 * 1000;
            }
            timer.Interval = updateinterval;
            timer.Start();
        }

        /// <summary>
        /// Called by GetUpdate once a newer release has been handled without a failed download; the
        /// base version does nothing, so subclasses hook in here.
        /// </summary>
        public virtual Task UpdatesAvailable(CloudFSUpdateInfo info)
        {
            return Task.CompletedTask;
        }
        /// <summary>
        /// Makes two requests, the version list and then the file list of the newest version, and
        /// downloads every file; the first failure returns early with UpdateSuccess false and
        /// without calling UpdatesAvailable.
        /// </summary>
        public async Task<CloudFSUpdateInfo> GetUpdate()
        {
            var result = new CloudFSUpdateInfo();

            result.UpdateFiles = new List<string>();
            result.CurrentVersion = myVersion;
            if (client == null)
            {
                client = new RestClient(BaseURL);
            }
            var request = GetRestRequest();
            request.Resource = $"{AppID}/{SubAPPID}/{UpdateChannel}";
            logger.Info($"Checking update {AppID}/{SubAPPID}/{UpdateChannel}");
            var relv = await RestExecuteAsync<List<VersionItem>>(request).ConfigureAwait(false);
            // This also catches StatusCode 0, which RestExecuteAsync sets when the body cannot be
            // deserialized.
            if (relv.StatusCode != HttpStatusCode.OK)
            {
                result.UpdateSuccess = false;
                result.ErrorMessage = relv.ErrMsg;
                logger.Error("check update error " + relv.ErrMsg);
                return result;
            }
            result.UpdateSuccess = true;
            List<VersionItem> ci = (List<VersionItem>)relv.Data;

            // Starts at 0.0 so any listed version replaces it. A malformed version string makes
            // new Version throw, which the callers catch as a failed check.
            Version newversion = new Version();
            foreach (var item in ci)
            {
                var v = new Version(item.Version);
                if (v > newversion)
                {
                    newversion = v;
                }
                // Example: with myVersion 1.2.0 and a list of 1.1.0, 1.3.0 (Status false) and
                // 1.2.5 (Status true), the result is newversion 1.3.0, HasUpdate true and
                // ForceUpdate true.
                if (v > myVersion)
                {
                    result.HasUpdate = true;
                    result.ForceUpdate = (item.Status || result.ForceUpdate);

                    if (v > newversion)
                    {
                        newversion = v;
                    }
                }
            }

            if (result.HasUpdate)
            {
                logger.Info($"Newversion {newversion.ToString()} > CurrentVersion {myVersion.ToString()}, download update");

                result.NewVersion = newversion;
                // Reuses the same request object, so the API key header and client query
                // parameters carry over to the file-list call.
                request.Resource = $"{AppID}/{SubAPPID}/{UpdateChannel}/{newversion.ToString()}";

                relv = await RestExecuteAsync<FileListResult>(request).ConfigureAwait(false);
                if (relv.StatusCode != HttpStatusCode.OK)
                {
                    result.UpdateSuccess = false;
                    result.ErrorMessage = relv.ErrMsg;
                    logger.Error("check update error " + relv.ErrMsg);
                    return result;
                }

                FileListResult fl = (FileListResult)relv.Data;
                result.Description = fl.Description;
                foreach (var file in fl.Files)
                {
                    // readme.txt is matched case-insensitively and is neither downloaded nor added
                    // to UpdateFiles.
                    if (file.ToLower() != "readme.txt")
                    {
                        bool relt = false;
                        relt=await DownloadFile(newversion, file).ConfigureAwait(false);

                        // After each download, any file in DownloadPath whose name is not in this
                        // version's list is deleted, and errors from File.Delete are ignored; the
                        // folder is left with only this release's files.
                        foreach (var f in Directory.GetFiles(this.DownloadPath))
                        {
                            if (!fl.Files.Contains(Path.GetFileName(f)))
                            {
                                try
                                {
                                    File.Delete(f);
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (relt)
                        {
                            result.UpdateSuccess = true;
                            result.UpdateFiles.Add(Path.Combine(DownloadPath, file));
                        }
                        else
                        {
                            // myVersion is not advanced on this path, so the next check tries
                            // again; files already on disk are kept, and DownloadFile treats them
                            // as done.
                            result.UpdateSuccess = false;
                            return result;
                        }
                    }
                }
            }
            
            else
            {
                logger.Info("Newversion " + newversion.ToString() + " <= CurrentVersion " + myVersion.ToString());
            }

            // Reached with HasUpdate only when every non-readme file downloaded, or when the list
            // held nothing else.
            if (result.HasUpdate)
            {
                await UpdatesAvailable(result).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Downloads dirurl + "/" + file into DownloadPath, overwriting any existing file. Any
        /// exception, including a non-success status, yields false; the folder must already exist.
        /// </summary>
        public async Task<bool> DownloadFile(string dirurl, string file)
        {
            try
            {
                string fullpath = Path.Combine(this.DownloadPath, file);
                using (HttpClient httpClient = new HttpClient())
                {
                    HttpResponseMessage message = await httpClient.GetAsync(dirurl + "/" + file);
                    message.EnsureSuccessStatusCode();

                    using (var fs = new FileStream(fullpath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await message.Content.CopyToAsync(fs);
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds each URL as server/AppID/SubAPPID/channel/version/file, tries the servers in
        /// order and returns true at the first success, or false once all have failed.
        /// </summary>
        public async Task<bool> DownloadFile(Version version, string file)
        {
            string fullpath = Path.Combine(DownloadPath, file);

            foreach (var server in DownloadServers)
            {
                try
                {
                    if (!Directory.Exists(DownloadPath))
                    {
                        Directory.CreateDirectory(DownloadPath);
                    }
                    // An existing file counts as downloaded without checking its contents, so a
                    // check that failed partway resumes with the files still missing.
                    if (File.Exists(fullpath))
                    {
                        logger.Info("Update file " + fullpath + " exists, ignore it.");
                        return true;
                    }
                    using (HttpClient httpClient = new HttpClient())
                    {
                        var url = $"{server}/{AppID}/{SubAPPID}/{UpdateChannel}/{version.ToString()}/{file}";
                        HttpResponseMessage message;
                        message = await httpClient.GetAsync(url);
                        message.EnsureSuccessStatusCode();

                        using (var fs = new FileStream(fullpath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await message.Content.CopyToAsync(fs);
                        }
                        logger.Info("Update " + url + " downloaded to " + fullpath);
                        return true;

                    }
                }

                catch (Exception e)
                {
                    logger.Error("Download  update file error " + e.Message);
                    try
                    {
                        // Removes the partial file so the existence test above does not accept it
                        // on the next server or the next check; if deletion throws, the loop still
                        // moves to the next server.
                        File.Delete(fullpath);
                        continue;
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the version list and, when it is not empty, passes the first entry as received
        /// to GetVersionInfo; no sorting is done. It returns null when the response has no data.
        /// </summary>
        public async Task<List<VersionItem>> GetVersionList()
        {
            if (client == null)
            {
                client = new RestClient(BaseURL);
            }
            var request = GetRestRequest();
            request.Resource = $"{AppID}/{SubAPPID}/{UpdateChannel}";

            var response = await client.ExecuteAsync<List<VersionItem>>(request);
            var result = response.Data;
            if (result == null || result.Count == 0)
            {
                return result;
            }
            var lastver = new Version(result[0].Version);
            await GetVersionInfo(lastver);

            return result;
        }

        /// <summary>
        /// Fetches the version's file list and downloads the first file whose extension is .exe,
        /// compared case-insensitively; it does nothing when there is no data or no such file.
        /// </summary>
        public async Task GetVersionInfo(Version version)
        {
            if (client == null)
            {
                client = new RestClient(BaseURL);
            }
            var request = GetRestRequest();
            request.Resource = $"{AppID}/{SubAPPID}/{ UpdateChannel}/{version.ToString()}";
            var response = await client.ExecuteAsync<FileListResult>(request);

            var info = response.Data;
            if (info == null)
            {
                return;
            }
            string exefilename = "";
            foreach (var file in info.Files)
            {
                if (Path.GetExtension(file).ToLower() == ".exe")
                {
                    exefilename = file;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(exefilename))
            {
                await DownloadFile(version, exefilename, DownloadPath);
            }
        }


        /// <summary>
        /// Gets the bytes from the API under BaseURL rather than the mirrors, creates path if it is
        /// missing and overwrites path/file.
        /// </summary>
        public async Task DownloadFile(Version version, string file, string path)
        {
            if (client == null)
            {
                client = new RestClient(BaseURL);
            }
            var request = GetRestRequest();
            request.Resource = $"{AppID}/{SubAPPID}/{UpdateChannel}/{version.ToString()}/{file}";
            var response = await client.DownloadDataAsync(request);
            Directory.CreateDirectory(path);
            File.WriteAllBytes(Path.Combine(path, file), response);

        }
        /// <summary>
        /// 设置通用头参数.
        /// </summary>
        /// <returns></returns>
        private RestRequest GetRestRequest()
        {
           
            var request = new RestRequest("", Method.Get);


            request.AddHeader("x-apikey", ApiKey);
            // Query values are encoded; clientVersion is the constructor value, not myVersion, so
            // the server is told the installed client version.
            request.AddQueryParameter("client", clientString, true);
            request.AddQueryParameter("clientVersion", clientVersion.ToString(), true);
            return request;




        }

        /// <summary>
        /// 异步执行请求并反序列化结果.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request"></param>
        /// <returns></returns>
        private async Task<CloudFSUpdateExecuteResult> RestExecuteAsync<T>(RestRequest request)
        {

            // HTTP failures leave Data null and put the status name in ErrMsg. A JSON failure
            // resets StatusCode to 0 so callers' OK test fails. Data comes back untyped and
            // callers cast it to T.
            var relv = new CloudFSUpdateExecuteResult();

            relv.StatusCode = 0;
            relv.ErrMsg = "";
            var response = await client.ExecuteAsync(request);
            relv.StatusCode = response.StatusCode;
            if (response.StatusCode != HttpStatusCode.OK)
            {
                relv.ErrMsg = response.StatusCode.ToString();
                return relv;
            }



            try
            {
                relv.Data = JsonConvert.DeserializeObject<T>(response.Content.ToString());
            }
            catch (Exception ex)
            {
                relv.StatusCode = 0;
                relv.ErrMsg = ex.Message;
            }
            return relv;
        }
    }



}
