/*
 * Abstract component that unpacks source into target asynchronously, where true means success;
 * subclasses can raise OnInstallingGame.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace AutoUpdater
{
    public abstract class Installer : MonoBehaviour
    {
        public UnityEvent OnInstallingGame = new UnityEvent();

        public abstract Task<bool> Install(string source, string target);
    }
}
