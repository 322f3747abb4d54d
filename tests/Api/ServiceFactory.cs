using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace Tests.Api
{
    /// <summary>
    /// The whole service (002's Program) hosted in the test, on the working directory it is given,
    /// with the account service and the cloud servers at standInUrl (stand-ins the test starts).
    /// Its engine replaces Vars.APIList, so tests using it run in the "Engine" collection.
    /// </summary>
    public class ServiceFactory : WebApplicationFactory<CloudDriveService.Program>
    {
        readonly string workingDirectory, standInUrl;

        public ServiceFactory(string workingDirectory, string standInUrl)
        {
            this.workingDirectory = workingDirectory;
            this.standInUrl = standInUrl.TrimEnd('/');
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("WorkingDirectory", workingDirectory);
            builder.UseSetting("CloudFSService:URL", standInUrl);
            builder.UseSetting("Update:BaseURL", standInUrl + "/api/Versions/");
            builder.UseSetting("CloudServers:Cloud115", standInUrl);
        }

        /// <summary>
        /// A client of the REST API with a bearer token: registers the account, logs the service in
        /// with it and asks api/CloudFSService/GetToken.
        /// </summary>
        public async Task<HttpClient> LoggedInClient(string user, string password)
        {
            var client = CreateClient();
            FormUrlEncodedContent Form(string name, string pass) => new(new Dictionary<string, string> { [name] = user, [pass] = password });
            (await client.PostAsync("api/CloudFSService/Register", Form("Email", "Password"))).EnsureSuccessStatusCode();
            (await client.PostAsync("api/CloudFSService/Login", Form("UserName", "Password"))).EnsureSuccessStatusCode();
            var token = JsonConvert.DeserializeObject<CloudDriveService.Data.JWTToken>(await (await client.PostAsync("api/CloudFSService/GetToken", Form("username", "password"))).Content.ReadAsStringAsync());
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Token);
            return client;
        }
    }
}
