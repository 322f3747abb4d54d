// Stand-in for the update server that CloudFSUpdateClient asks (not reachable from here): it
// serves the versions published in a folder, laid out as
// {folder}/{appid}/{subappid}/{channel}/{version}/{files}. A version's description is its
// readme.txt; a file named "force" in it marks the update as forced.
namespace StandInServers
{
    public static class UpdateServer
    {
        private const string ForceMarker = "force";

        public static void Map(WebApplication app, string folder)
        {
            string VersionsDir(string appid, string subappid, string channel) => Path.Combine(folder, appid, subappid, channel);

            app.MapGet("/api/Versions/{appid}/{subappid}/{channel}", (string appid, string subappid, string channel) =>
            {
                var dir = VersionsDir(appid, subappid, channel);
                if (!Directory.Exists(dir))
                    return Results.Ok(Array.Empty<object>());
                return Results.Ok(Directory.GetDirectories(dir)
                    .Where(d => Version.TryParse(Path.GetFileName(d), out _))
                    .OrderByDescending(d => Version.Parse(Path.GetFileName(d)))
                    .Select(d => new { Version = Path.GetFileName(d), ActivateDate = Directory.GetCreationTimeUtc(d), Status = File.Exists(Path.Combine(d, ForceMarker)) }));
            });

            app.MapGet("/api/Versions/{appid}/{subappid}/{channel}/{version}", (string appid, string subappid, string channel, string version) =>
            {
                var dir = Path.Combine(VersionsDir(appid, subappid, channel), version);
                if (!Version.TryParse(version, out _) || !Directory.Exists(dir))
                    return Results.NotFound();
                var readme = Path.Combine(dir, "readme.txt");
                return Results.Ok(new
                {
                    Description = File.Exists(readme) ? File.ReadAllText(readme) : "",
                    Files = Directory.GetFiles(dir).Select(Path.GetFileName).Where(f => f != ForceMarker).ToList()
                });
            });

            IResult Download(string appid, string subappid, string channel, string version, string file)
            {
                var path = Path.Combine(VersionsDir(appid, subappid, channel), version, file);
                if (!Version.TryParse(version, out _) || !File.Exists(path))
                    return Results.NotFound();
                return Results.File(Path.GetFullPath(path), "application/octet-stream");
            }
            app.MapGet("/api/Versions/{appid}/{subappid}/{channel}/{version}/{file}", Download);
            app.MapGet("/updates/{appid}/{subappid}/{channel}/{version}/{file}", Download);
        }
    }
}
