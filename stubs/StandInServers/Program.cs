// The stand-in servers' app (see StandInServers.csproj): `dotnet run` serves every stood-in
// service on the Urls setting.
await StandInServers.StandIns.Build(args).RunAsync();

namespace StandInServers
{
    public static class StandIns
    {
        /// <summary>
        /// The app with every stood-in service mapped, not started; a test may build it with
        /// --urls http://127.0.0.1:0 and --DataFolder of its own.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Uploads come in one request of any size, as the clouds' servers take them.
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
            var app = builder.Build();
            var dataFolder = Path.GetFullPath(app.Configuration["DataFolder"] ?? "data");
            Directory.CreateDirectory(dataFolder);
            AccountService.Map(app, dataFolder);
            UpdateServer.Map(app, Path.Combine(dataFolder, "updates"));
            Cloud115Server.Map(app, Path.Combine(dataFolder, "cloud115"));
            AliyunDriveServer.Map(app, Path.Combine(dataFolder, "aliyundrive"));
            WocloudServer.Map(app, Path.Combine(dataFolder, "wocloud"));
            Cloud189Server.Map(app, Path.Combine(dataFolder, "cloud189"));
            return app;
        }
    }
}
