/*
 * Resolves the game executable under the install folder, checks that it exists, and opens it
 * through Unity's Application.OpenURL. A missing file is logged and reported through
 * OnLauncherFailed, and nothing is opened; otherwise the launcher can quit itself after a delay.
 */
using System.Threading.Tasks;
using System.IO;
using UnityEngine;

namespace AutoUpdater.Launchers
{
    /// <summary>
    /// This is a default launcher implementation for starting an application on a Windows platform.
    /// </summary>
    public class WindowsLauncher : Launcher
    {
        [Header("Windows Settings")]
        [Tooltip("The time to wait before closing the launcher application.")]
        public int QuitDelaySeconds = 3;

        [Tooltip("The launcher needs to know what to launch. This should be the relative path from the installation folder to the exectuable file of your game.")]
        public string ExecutableFileName = string.Empty;

        [SerializeField]
        private string fullPath = string.Empty;

        public override async Task LaunchGame()
        {
            // Path.Combine returns ExecutableFileName unchanged when it is already rooted;
            // GetFullPath then resolves segments such as "..", so the check and the launch use the
            // same absolute path.
            fullPath = Path.GetFullPath(Path.Combine(InstallFolder, ExecutableFileName));

            if (!File.Exists(fullPath))
            {
                Logger.Error(Messages.LauncherFailed(Messages.FileNotFound(fullPath)));
                OnLauncherFailed.Invoke();
                return;
            }

            Application.OpenURL(fullPath);

            if (QuitOnLaunchGame)
            {
                // Seconds become milliseconds here, so the default of 3 waits 3000 ms before
                // quitting.
                await Task.Delay(1000 * QuitDelaySeconds);
                Application.Quit();
            }
        }
    }
}
