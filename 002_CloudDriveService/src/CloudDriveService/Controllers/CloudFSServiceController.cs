/*
 * Handles account-level authentication for the service and issues JWT bearer tokens. The status,
 * login, register and token actions allow anonymous access, while logout and password change
 * require authorization. Login, status, logout, register and password change go through
 * Vars.APIList. GetToken instead checks CloudDriveManager.cloudAPIList: it requires that list to
 * be logged in and the form credentials to match its stored ones before it signs a token with the
 * JWT settings from configuration.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using CloudDriveService.Data;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Text;
using System.Security.Claims;

namespace CloudDriveService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class CloudFSServiceController : ControllerBase
    {
        /// <summary>
        /// Configuration supplies JWT:Secret, JWT:ValidIssuer and JWT:ValidAudience for token
        /// creation.
        /// </summary>
        readonly IConfiguration _configuration;
        public CloudFSServiceController(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level Authorize, so the status can be read without a
        /// token.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("[action]")]
        public async Task<ActionResult<Zenbevan.CloudAPI.Data.CloudFSServiceStatus>> GetLoginStatus()
        {
            var result = new Zenbevan.CloudAPI.Data.CloudFSServiceStatus();
            result.IsLogin = Zenbevan.CloudAPI.Vars.APIList.IsLogin;
            result.UserName = Zenbevan.CloudAPI.Vars.APIList.UserName;
            result.ErrorMessage = Zenbevan.CloudAPI.Vars.APIList.LoginErrorMessage;
            return await Task.FromResult(Ok(result));
        }

        [AllowAnonymous]
        [HttpPost("[action]")]
        public async Task<ActionResult<Zenbevan.CloudAPI.Data.CloudFSServiceStatus>> Login([FromForm] string UserName, [FromForm] string Password)
        {
            var result = await Zenbevan.CloudAPI.Vars.APIList.Login(UserName, Password);
            // The result is returned with 200 whether or not login succeeded. IsLogin and the
            // ErrorMessage taken from result.errMsg.error distinguish the two outcomes.
            var status = new Zenbevan.CloudAPI.Data.CloudFSServiceStatus() { IsLogin = result.success, ErrorMessage = result.errMsg.error, UserName = UserName };
            return Ok(status);
        }



        [AllowAnonymous]
        [HttpPost("[action]")]
        public async Task<ActionResult<JWTToken>> GetToken([FromForm] string username, [FromForm] string password)
        {
            // Returns 503 while cloudAPIList is not logged in. No credential comparison happens in
            // that case.
            if (!CloudDriveManager.cloudAPIList.IsLogin)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable);
            }
            // A token is issued only when both username and password equal the values stored on
            // cloudAPIList. Any mismatch falls through to Forbid.
            if (username == CloudDriveManager.cloudAPIList.UserName && password == CloudDriveManager.cloudAPIList.Password)
            {
                // The Name claim is always "jwtuser", whoever logs in. Jti gets a new GUID for
                // each token, and the role is fixed to User.
                var claims = new List<Claim>
                {
                    new Claim(ClaimTypes.Name, "jwtuser"),

                };
                claims.Add(new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()));
                claims.Add(new Claim(ClaimTypes.Role, "User"));
                // The token is signed with HMAC-SHA256 over the UTF-8 bytes of the JWT:Secret
                // setting.
                var authSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_configuration["JWT:Secret"]));

                // The token expires three hours after issue, and the Expiration in the response is
                // the token's ValidTo.
                var token = new JwtSecurityToken(
                    issuer: _configuration["JWT:ValidIssuer"],
                    audience: _configuration["JWT:ValidAudience"],
                    expires: DateTime.Now.AddHours(3),
                    claims: claims,
                    signingCredentials: new SigningCredentials(authSigningKey, SecurityAlgorithms.HmacSha256)
                    );
                await Task.CompletedTask;
                return Ok(new JWTToken { Token = new JwtSecurityTokenHandler().WriteToken(token), Expiration = token.ValidTo });
            }
            return Forbid();
        }

        [HttpGet("[action]")]
        public async Task<ActionResult> Logout()
        {
            await Zenbevan.CloudAPI.Vars.APIList.Logout();
            return Ok();
        }

        [AllowAnonymous]
        [HttpPost("[action]")]
        public async Task<ActionResult> Register([FromForm]string Email, [FromForm]string Password, [FromForm] string Description)
        {
            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
            {
                throw new Exception("Invalid parameter");
            }
            // Email is passed as both the first and the third argument.
            int ret = await Zenbevan.CloudAPI.Vars.APIList.Register(Email, Password, Email, Description);
            // Return code 0 maps to 200, -1 maps to 400, and any other value maps to 502.
            if (ret == 0)
            {
                return Ok();
            }
            else if (ret == -1)
            {
                return BadRequest();
            }
            else
            {
                return StatusCode(StatusCodes.Status502BadGateway);
            }
        }

        [HttpPost("[action]")]
        public async Task<ActionResult<Zenbevan.CloudAPI.Data.CloudFSServiceChangePasswordResult>> ChangePassword([FromForm] string OldPassword, [FromForm] string NewPassword)
        {
            if (string.IsNullOrEmpty(OldPassword)|| string.IsNullOrEmpty(NewPassword))
            {
                throw new Exception("Invalid parameter");
            }
            // The change result from APIList is returned as the response body with status 200.
            var result = await Zenbevan.CloudAPI.Vars.APIList.ChangePassword(OldPassword, NewPassword);
            return Ok(result);

        }
    }
}
