/*
 * Abstract authentication component: the client side asynchronously yields a pair of strings, and
 * the server side answers whether a username and password pass.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace AutoUpdater.Authentication
{
    public abstract class AutoUpdaterAuthenticator : MonoBehaviour
    {
        public abstract Task<(string, string)> OnClientAuthenticate();

        public abstract Task<bool> OnServerAuthenticate(string username, string password);
    }
}
