/*
 * Wraps a token string that is set once at construction and read through Token.
 */
namespace LegacyRouterConfigurator.Login
{
    public class JwtToken
    {
        private readonly string token;

        public JwtToken(string token)
        {
            this.token = token;
        }

        public string Token => this.token;
    }
}
