/*
 * Authenticates with a single token: the client sends Token in the username slot with an empty
 * password, and the server compares only the username against Token.
 */
using System.Threading.Tasks;

namespace AutoUpdater.Authentication
{
    public class TokenAuthenticator : AutoUpdaterAuthenticator
    {
        public string Token;

        public override async Task<(string, string)> OnClientAuthenticate()
        {
            return await Task.FromResult((Token, string.Empty));
        }

        public override async Task<bool> OnServerAuthenticate(string username, string password)
        {
            return await Task.FromResult(username == Token);
        }
    }
}
