using NLog;
using CloudDriveService.Areas.Identity;
using CloudDriveService.ServerData;
using CloudDriveService.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.IdentityModel.Tokens;
using SharedRazorComponents;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace CloudDriveService
{
    public class Program
    {
        public static string Version { get; } = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location).ProductVersion;
        public static bool IsWindows { get; } = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        /// <summary>
        /// File system name of a mounted cloud drive; local volumes of this format are mounts of
        /// this program and are not offered as local folders.
        /// </summary>
        public static string DriveFormat { get; } = "CloudFS";
        public static string CurrentDirectory { get; } = AppContext.BaseDirectory;
        /// <summary>
        /// The update watcher created at start; the status page checks and applies updates through
        /// it.
        /// </summary>
        public static UpdateClient UpdateClient { get; private set; }
        public static IHostApplicationLifetime Lifetime { get; private set; }

        public static async Task Main(string[] args)
        {
            var app = await Build(args);
            await app.RunAsync();
        }

        /// <summary>
        /// Brings the engine up from configuration and builds the web host: the Blazor pages, the
        /// REST controllers and the gRPC service, behind JWT bearer tokens.
        /// </summary>
        public static async Task<WebApplication> Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var config = builder.Configuration;
            GlobalVars.httpPort = config.GetValue("Port", GlobalVars.httpPort);
            var address = IPAddress.Parse(config["ListenAddress"] ?? "127.0.0.1");
            // The web page and REST on Port; gRPC needs HTTP/2, which without TLS takes a port of its own.
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(address, GlobalVars.httpPort, listen => listen.Protocols = HttpProtocols.Http1AndHttp2);
                options.Listen(address, config.GetValue("GrpcPort", GlobalVars.httpPort + 1), listen => listen.Protocols = HttpProtocols.Http2);
            });
            builder.WebHost.UseStaticWebAssets();

            builder.Services.AddRazorPages();
            builder.Services.AddServerSideBlazor();
            builder.Services.AddServiceExtensions();
            builder.Services.AddLocalization();
            // The engine's result classes (e.g. CloudFSServiceChangePasswordResult) carry public fields.
            builder.Services.AddControllers().AddJsonOptions(options => options.JsonSerializerOptions.IncludeFields = true);
            builder.Services.AddGrpc();
            builder.Services.AddScoped<AuthenticationStateProvider, CloudFSAuthenticationStateProvider>();
            builder.Services.AddScoped<CloudDriveSystem>();
            builder.Services.AddScoped<LocalFileManager>();
            builder.Services.AddScoped<MountData>();
            builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidIssuer = config["JWT:ValidIssuer"],
                    ValidAudience = config["JWT:ValidAudience"],
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["JWT:Secret"]))
                });
            builder.Services.AddAuthorization();

            NLog.LogManager.Setup().LoadConfiguration(c => c.ForLogger().FilterMinLevel(NLog.LogLevel.Info).WriteToConsole());
            var workingDirectory = Path.Combine(builder.Environment.ContentRootPath, config["WorkingDirectory"] ?? "data");
            Vars.EmbedHTTPServerPort = GlobalVars.httpPort;
            foreach (var server in config.GetSection("CloudServers").GetChildren())
                Vars.CloudServerURLs[server.Key] = server.Value;
            await CloudAPIList.Start(workingDirectory, config["CloudFSService:URL"]);
            CloudDriveManager.Start();
            CloudFSUpdateClient.BaseURL = config["Update:BaseURL"];
            CloudFSUpdateClient.DownloadServers = config.GetSection("Update:DownloadServers").Get<string[]>();
            UpdateClient = new UpdateClient(config["Update:SubAppID"], CloudDriveManager.systemSettings.UpdateChannel, config["Update:Client"], config);

            var app = builder.Build();
            Lifetime = app.Lifetime;
            // An exception thrown by a controller reaches the caller as a 500 with its message.
            app.UseExceptionHandler(error => error.Run(async context =>
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                await context.Response.WriteAsync(context.Features.Get<IExceptionHandlerFeature>()?.Error.Message ?? "");
            }));
            app.UseStaticFiles();
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllers();
            app.MapGrpcService<CloudDriveFileService>();
            app.MapBlazorHub();
            app.MapFallbackToPage("/_Host");
            return app;
        }
    }
}
