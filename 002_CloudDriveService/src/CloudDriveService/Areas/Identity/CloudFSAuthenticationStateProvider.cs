using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using System.Collections.Concurrent;
using System.Security.Claims;

namespace CloudDriveService.Areas.Identity
{
    /// <summary>
    /// Signs a browser in to the web page once the account has logged in. The browser keeps a
    /// session key in its local storage, so the sign-in survives a page reload; the server keeps
    /// the live keys in memory, so removing them all signs every browser out.
    /// </summary>
    public class CloudFSAuthenticationStateProvider : AuthenticationStateProvider, IDisposable
    {
        private const string SessionKey = "cloudfs-session";
        private static readonly ConcurrentDictionary<string, string> sessions = new();
        private static event Action AllSignedOut;
        private static readonly AuthenticationState anonymous = new(new ClaimsPrincipal(new ClaimsIdentity()));
        private readonly ILocalStorageService localStorage;

        public CloudFSAuthenticationStateProvider(ILocalStorageService localStorage)
        {
            this.localStorage = localStorage;
            AllSignedOut += OnAllSignedOut;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            string key;
            try
            {
                key = await localStorage.GetItemAsync<string>(SessionKey);
            }
            catch (InvalidOperationException)
            {
                // No browser is attached yet, so nobody is signed in.
                return anonymous;
            }
            if (key == null || !sessions.TryGetValue(key, out var user) || !CloudDriveManager.IsLogin)
                return anonymous;
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user) }, "CloudFS")));
        }

        public async Task AddUserAuthentication(string user)
        {
            var key = Guid.NewGuid().ToString("N");
            sessions[key] = user;
            await localStorage.SetItemAsync(SessionKey, key);
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }

        public async Task RemoveUserAuthentication()
        {
            var key = await localStorage.GetItemAsync<string>(SessionKey);
            if (key != null)
                sessions.TryRemove(key, out _);
            await localStorage.RemoveItemAsync(SessionKey);
            NotifyAuthenticationStateChanged(Task.FromResult(anonymous));
        }

        /// <summary>
        /// Ends every browser's sign-in. With notifyOpenSessions the other open pages are told at
        /// once; otherwise they find out at their next check.
        /// </summary>
        public async Task RemoveAllUserAuthentication(bool notifyOpenSessions)
        {
            sessions.Clear();
            await localStorage.RemoveItemAsync(SessionKey);
            if (notifyOpenSessions)
                AllSignedOut?.Invoke();
            else
                NotifyAuthenticationStateChanged(Task.FromResult(anonymous));
        }

        private void OnAllSignedOut() => NotifyAuthenticationStateChanged(Task.FromResult(anonymous));

        public void Dispose() => AllSignedOut -= OnAllSignedOut;
    }
}
