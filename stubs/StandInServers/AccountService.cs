// Stands in for the account (sign-in) service behind the service account of the engine
// (Zenbevan.CloudAPI.CloudAPIList: Login, Register, ChangePassword). Users are kept in
// DataFolder/accounts.json with PBKDF2-hashed passwords; bearer tokens live in memory.
// Answers use the shapes of 003's CloudFSServiceOauthResult, CloudFSServiceErrorMessage,
// CloudFSServiceChangePasswordResult and CloudFSServiceUserInfo.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace StandInServers
{
    public static class AccountService
    {
        const int ExpiresIn = 86400;
        static readonly JsonSerializerOptions AsWritten = new JsonSerializerOptions();

        class User
        {
            public string UserName { get; set; }
            public string EMail { get; set; }
            public string Description { get; set; }
            public string Role { get; set; } = "User";
            public string Salt { get; set; }
            public string Hash { get; set; }
            public DateTime RegisterDateTime { get; set; }
            public DateTime LastLoginDateTime { get; set; }
        }

        record Credentials(string UserName, string Password, string EMail, string Description);
        record PasswordChange(string OldPassword, string NewPassword);

        internal static string HashOf(string password, byte[] salt) =>
            Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 100000, HashAlgorithmName.SHA256, 32));

        static void SetPassword(User user, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            user.Salt = Convert.ToBase64String(salt);
            user.Hash = HashOf(password, salt);
        }

        static bool Verify(User user, string password) =>
            CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(user.Hash), Convert.FromBase64String(HashOf(password, Convert.FromBase64String(user.Salt))));

        static IResult Error(int status, string error, string description) =>
            Results.Json(new { error, error_description = description }, AsWritten, statusCode: status);

        /// <summary>
        /// POST /account/register, POST /account/token, POST /account/changepassword (bearer),
        /// GET /account/userinfo (bearer).
        /// </summary>
        public static void Map(WebApplication app, string dataFolder)
        {
            var file = Path.Combine(dataFolder, "accounts.json");
            var users = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, User>>(File.ReadAllText(file)) : new Dictionary<string, User>();
            var tokens = new ConcurrentDictionary<string, (string user, DateTime expires)>();

            void Save()
            {
                lock (users)
                    File.WriteAllText(file, JsonSerializer.Serialize(users));
            }

            User Authorized(HttpRequest request)
            {
                var header = request.Headers.Authorization.ToString();
                if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7), out var t) || t.expires < DateTime.UtcNow)
                    return null;
                lock (users)
                    return users.GetValueOrDefault(t.user);
            }

            app.MapPost("/account/register", (Credentials c) =>
            {
                if (string.IsNullOrWhiteSpace(c?.UserName) || string.IsNullOrEmpty(c.Password))
                    return Error(400, "invalid_request", "User name and password are required");
                lock (users)
                {
                    if (users.ContainsKey(c.UserName))
                        return Error(409, "user_exists", "The user exists");
                    var user = new User { UserName = c.UserName, EMail = c.EMail, Description = c.Description, RegisterDateTime = DateTime.Now };
                    SetPassword(user, c.Password);
                    users[c.UserName] = user;
                }
                Save();
                return Results.Json(new { }, AsWritten);
            });

            app.MapPost("/account/token", (Credentials c) =>
            {
                User user;
                lock (users)
                    user = users.GetValueOrDefault(c?.UserName ?? "");
                if (user == null || !Verify(user, c.Password))
                    return Error(401, "invalid_grant", "Wrong user name or password");
                user.LastLoginDateTime = DateTime.Now;
                Save();
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                tokens[token] = (user.UserName, DateTime.UtcNow.AddSeconds(ExpiresIn));
                return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = ExpiresIn }, AsWritten);
            });

            app.MapPost("/account/changepassword", (HttpRequest request, PasswordChange p) =>
            {
                var user = Authorized(request);
                if (user == null)
                    return Error(401, "invalid_token", "Not logged in");
                if (!Verify(user, p?.OldPassword))
                    return Results.Json(new { sucess = false, errMsg = "Wrong password" }, AsWritten);
                if (string.IsNullOrEmpty(p.NewPassword))
                    return Results.Json(new { sucess = false, errMsg = "The new password is empty" }, AsWritten);
                lock (users)
                    SetPassword(user, p.NewPassword);
                Save();
                return Results.Json(new { sucess = true, errMsg = "" }, AsWritten);
            });

            app.MapGet("/account/userinfo", (HttpRequest request) =>
            {
                var user = Authorized(request);
                if (user == null)
                    return Error(401, "invalid_token", "Not logged in");
                return Results.Json(new { user.UserName, user.Role, user.EMail, Data = user.Description, user.RegisterDateTime, user.LastLoginDateTime }, AsWritten);
            });
        }
    }
}
