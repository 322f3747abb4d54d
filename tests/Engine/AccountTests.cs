/*
 * Runs List's account calls against a StandIns server started in-process for each test on a free
 * port of 127.0.0.1. InitializeAsync starts the server and stores its address in AccountUrl before
 * the base class initializes, and DisposeAsync stops it before the base cleans up. The tests check
 * registration codes, login errors, password changes and what survives Restart, and stop the
 * server to cause network failures.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;
using Xunit;

namespace Tests.Engine
{
    /// <summary>
    /// The service account against the account stand-in, started in-process on 127.0.0.1.
    /// </summary>
    public class AccountTests : EngineTest
    {
        WebApplication server;

        public override async Task InitializeAsync()
        {
            server = StandIns.Build(new[] { "--urls", "http://127.0.0.1:0", "--DataFolder", Path.Combine(Dir, "standin") });
            await server.StartAsync();
            AccountUrl = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            await base.InitializeAsync();
        }

        public override async Task DisposeAsync()
        {
            await server.DisposeAsync();
            await base.DisposeAsync();
        }

        [Fact]
        public async Task RegisterLoginChangePasswordAndComeBackAfterARestart()
        {
            // Register answers 0 on success; the failure codes follow in RefusalsAreReported.
            Assert.Equal(0, await List.Register("ann@example.org", "pw1", "ann@example.org", "tester"));
            var login = await List.Login("ann@example.org", "pw1");
            Assert.True(login.success);
            Assert.Equal("", login.errMsg.error_description);
            Assert.True(List.IsLogin);
            Assert.Equal("ann@example.org", List.UserName);

            // The login, including the password, outlives Restart.
            await Restart();
            Assert.True(List.IsLogin);
            Assert.Equal("pw1", List.Password);

            var wrong = await List.ChangePassword("nope", "pw2");
            Assert.False(wrong.sucess);
            Assert.NotEmpty(wrong.errMsg);
            var changed = await List.ChangePassword("pw1", "pw2");
            Assert.True(changed.sucess);
            Assert.Equal("", changed.errMsg);
            Assert.Equal("pw2", List.Password);
            // The old password no longer logs in, and the failed attempt leaves the current login
            // in place.
            Assert.False((await List.Login("ann@example.org", "pw1")).success);
            Assert.True(List.IsLogin);
            Assert.True((await List.Login("ann@example.org", "pw2")).success);

            await List.Logout();
            Assert.False(List.IsLogin);
            // The logout is kept too: after Restart nobody is logged in and UserName is empty.
            await Restart();
            Assert.False(List.IsLogin);
            Assert.Equal("", List.UserName);
        }

        [Fact]
        public async Task RefusalsAreReported()
        {
            Assert.Equal(0, await List.Register("bob", "pw", "bob", ""));
            // -1 for a name already taken, -2 for an empty password.
            Assert.Equal(-1, await List.Register("bob", "other", "bob", ""));
            Assert.Equal(-2, await List.Register("carl", "", "carl", ""));

            var login = await List.Login("bob", "bad");
            Assert.False(login.success);
            Assert.Equal("invalid_grant", login.errMsg.error);
            // The failure text is also kept in LoginErrorMessage.
            Assert.Equal(login.errMsg.error_description, List.LoginErrorMessage);
            Assert.False(List.IsLogin);
            Assert.False((await List.ChangePassword("pw", "x")).sucess);

            // With the server stopped, Register answers -3 and Login reports network_error.
            await server.StopAsync();
            Assert.Equal(-3, await List.Register("dan", "pw", "dan", ""));
            Assert.Equal("network_error", (await List.Login("bob", "pw")).errMsg.error);
        }

        [Fact]
        public async Task RestRegisterAnswersBadGatewayWhenTheAccountServiceFails()
        {
            await server.StopAsync();
            // The service is hosted with the stopped server's address, so its Register call to the
            // account service fails and the REST endpoint answers 502.
            await using var service = new Api.ServiceFactory(Path.Combine(Dir, "service"), AccountUrl);
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["Email"] = "dan", ["Password"] = "pw" });
            Assert.Equal(System.Net.HttpStatusCode.BadGateway, (await service.CreateClient().PostAsync("api/CloudFSService/Register", form)).StatusCode);
        }
    }
}
