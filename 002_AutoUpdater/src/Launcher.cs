/*
 * Keeps a game install current and starts it. IsLatestVersion compares the text at VersionUrl with
 * the version.txt inside InstallFolder. UpdateGame downloads the archive beside that folder, has
 * Installer unpack it, then records the new version and deletes the archive. Progress and failure
 * are reported through C# events and UnityEvents, and subclasses decide how LaunchGame starts the
 * game.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace AutoUpdater
{
    /// <summary>
    /// Installs, updates and starts the game; a platform's launcher says how it is started.
    /// </summary>
    public abstract class Launcher : MonoBehaviour
    {
        /// <summary>
        /// One static client is shared by every launcher and every request rather than being
        /// created per call.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        public string InstallFolder = string.Empty;
        public bool QuitOnLaunchGame = true;
        public string VersionUrl = string.Empty;
        public string DownloadUrl = string.Empty;
        public Installer Installer;

        public event Action<string> OnProcess;
        public event Action OnUpdateComplete;
        public event Action<string> OnProcessEnd;

        public UnityEvent OnDownloadStarted = new UnityEvent();
        public UnityEvent OnDownloadComplete = new UnityEvent();
        public UnityEvent OnLauncherFailed = new UnityEvent();

        private string VersionFile => Path.Combine(InstallFolder, "version.txt");

        /// <summary>
        /// The version written into the install folder by the last update; empty when there is none.
        /// </summary>
        public string LocalVersion => File.Exists(VersionFile) ? File.ReadAllText(VersionFile).Trim() : string.Empty;

        public bool IsGameInstalled()
        {
            return !string.IsNullOrEmpty(LocalVersion);
        }

        public async Task<bool> IsLatestVersion()
        {
            try
            {
                // Both sides are trimmed, so a remote "2.0.1\n" equals a local "2.0.1"; any other
                // difference, older or newer, counts as not latest.
                return (await Http.GetStringAsync(VersionUrl)).Trim() == LocalVersion;
            }
            catch (Exception e)
            {
                Logger.Error("Could not read the game's remote version: " + e.Message);
                // When the remote version can't be read, an installed game counts as up to date
                // and a missing one does not.
                return IsGameInstalled();
            }
        }

        public async Task UpdateGame()
        {
            OnProcess?.Invoke("Updating Deckplanner ...");
            // The archive sits beside the install folder: ".../Deckplanner/" becomes
            // ".../Deckplanner.zip".
            string archive = InstallFolder.TrimEnd('/', '\\') + ".zip";
            try
            {
                OnDownloadStarted.Invoke();
                string version = (await Http.GetStringAsync(VersionUrl)).Trim();
                File.WriteAllBytes(archive, await Http.GetByteArrayAsync(DownloadUrl));
                OnDownloadComplete.Invoke();

                if (!await Installer.Install(archive, InstallFolder))
                {
                    throw new IOException("could not install " + archive);
                }

                // The version is written only after Install reports success, so a failed download
                // or install leaves LocalVersion and IsGameInstalled as they were.
                File.WriteAllText(VersionFile, version);
                File.Delete(archive);
            }
            catch (Exception e)
            {
                Logger.Error("Update failed: " + e.Message);
                OnProcessEnd?.Invoke("Update failed..");
                return;
            }

            OnUpdateComplete?.Invoke();
        }

        public abstract Task LaunchGame();
    }
}
