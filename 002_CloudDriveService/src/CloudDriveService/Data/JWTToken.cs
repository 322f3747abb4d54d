/*
 * Holds a JWT string together with the time it expires.
 */
namespace CloudDriveService.Data
{
    public class JWTToken
    {
        public string Token { get; set; }

        public DateTime Expiration { get; set; }
    }
}
