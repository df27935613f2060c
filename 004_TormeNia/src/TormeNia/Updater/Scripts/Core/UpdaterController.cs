/*
 * Updates the launcher itself. IsNewVersionAvailable reads the remote version.txt and compares its
 * dotted numbers with the bundled local version. TryStartUpdateVersion runs UpdateVersion, which
 * downloads the zip, unpacks it into _tempFiles, deletes the zip, starts the unpacked executable
 * and quits. The next Start finishes the swap. A copy running from inside _tempFiles copies its
 * files over the original install. The original install, when run again, deletes _tempFiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace TormeNia.Updater.Scripts.Core
{
    public class UpdaterController : MonoSingleton<UpdaterController>
    {
        public TextAsset Launcher_LocalVersionText;
        public TMP_Text TextVersionLauncher;
        /// <summary>
        /// RemoteVersion is set only when IsNewVersionAvailable finds a newer remote version.
        /// UpdateVersion shows it in the status text.
        /// </summary>
        public string RemoteVersion;
        public TMP_Text txtStatus;
        public string LauncherStorageUrl = "https://storage.example/builds-prod/launcher/";

        public string CurrentProgramFolder;
        public string TempFolder;

        public event Action ClosePanel;
        public event Action OpenPanel;
        public event Action<float> ProgressUpdated;
        public event Action DownloadFinished;

        public void Start()
        {
            // On a Windows player, Application.dataPath is the data folder beside the executable,
            // so appending "/.." gives the executable's own folder.
            CurrentProgramFolder = Application.dataPath + "/..";
            TempFolder = CurrentProgramFolder + "/_tempFiles";

            var latestLog = Path.Combine(CurrentProgramFolder, "update_log_Start.txt");
            File.AppendAllText(latestLog, "TempFolder: " + TempFolder + Environment.NewLine);
            File.AppendAllText(latestLog, "mainFolder: " + CurrentProgramFolder + Environment.NewLine);

            TextVersionLauncher.text = "Current launcher version: " + Launcher_LocalVersionText.text;

            // Inside the editor, cleanup is skipped, so update files are never copied or deleted
            // around the project.
            if (Application.isEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                Debug.Log("Cannot update version from Unity Editor..");
                return;
            }

            //clean up old files
            DeleteOldFiles();
        }

        /// <summary>
        /// If an executable with the product name sits two levels up, this instance is running from
        /// an unpacked update. For example, a copy in Root/_tempFiles/Pkg sees Root's executable
        /// and copies its own tree over Root. The original install then finds its _tempFiles folder
        /// and removes it.
        /// </summary>
        private void DeleteOldFiles()
        {
            var latestLog = Path.Combine(CurrentProgramFolder, "update_log.txt");
            
            File.AppendAllText(latestLog, "some paths: " + CurrentProgramFolder + " AND " + CurrentProgramFolder + "/../" + Environment.NewLine);

            if (File.Exists(CurrentProgramFolder + "/../../" + Application.productName + ".exe"))
            {
                File.AppendAllText(latestLog, "attempting copy from: " + CurrentProgramFolder + " to " + CurrentProgramFolder + "/../" + Environment.NewLine);
                CopyDirectory(CurrentProgramFolder, CurrentProgramFolder + "/../../");
                File.AppendAllText(latestLog, "Copy successful." + Environment.NewLine);
            }
            //Delete temporary directories
            if (Directory.Exists(TempFolder))
            {
                // The delete is recursive, so it removes the unpacked update and any leftover zip
                // together.
                Directory.Delete(TempFolder, true);
                File.AppendAllText(latestLog, "Successfully deleted temporary folder: " + TempFolder + Environment.NewLine);
            }
        }
        /// <summary>
        /// The tree is mirrored by swapping the source prefix for the destination in each path.
        /// Directories are created first so every File.Copy has a target folder, and existing files
        /// are overwritten.
        /// </summary>
        private void CopyDirectory(string sourcePath, string destinationPath)
        {
            // Get all directories in the source folder and create them in the destination
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourcePath, destinationPath));
            }

            // Get all files in the source folder (and subdirectories), overwrite them in the destination if they exist
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(newPath, newPath.Replace(sourcePath, destinationPath), true);
            }
        }

        public async Task<bool> IsNewVersionAvailable()
        {
            // The TaskCompletionSource turns the HTTP callback into an awaitable task. The
            // callback sets the result once on both the success and failure branches.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            bool NewVersionAvailable = false;
            string localVersion = Launcher_LocalVersionText.text;
            // Initialize the request
            var uri = new Uri(LauncherStorageUrl + "version.txt");
            var request = new BestHTTP.HTTPRequest(uri, BestHTTP.HTTPMethods.Get, (req, resp) =>
            {
                if (resp != null && resp.IsSuccess)
                {
                    var remoteVersion = resp.DataAsText;

                    if (IsRemoteVersionNewer(localVersion, remoteVersion))
                    {
                        Debug.Log($"LAUNCHER: local version: {localVersion} Remote version: {remoteVersion}");

                        RemoteVersion = remoteVersion;
                        NewVersionAvailable = true;
                    }
                }
                else
                {
                    // On failure, or when the remote version is not newer, the result stays false.
                    Debug.LogError("Failed to get remote version: " + (resp != null ? resp.Message : "no response"));
                }

                tcs.SetResult(NewVersionAvailable);
            });

            // Send the request
            request.Send();

            return await tcs.Task;
        }

        /// <summary>
        /// Compares numeric parts from left to right, and the first differing part decides.
        /// TryParse turns an unparseable part into 0. If all shared parts match, the longer remote
        /// string wins. For example, local 1.9 and remote 1.10 give 10 &gt; 9, so the result is
        /// true. Local 1.2 and remote 1.2.1 tie on the shared parts and return true by length.
        /// </summary>
        private bool IsRemoteVersionNewer(string localVersion, string remoteVersion)
        {
            var localVersionParts = localVersion.Split('.');
            var remoteVersionParts = remoteVersion.Split('.');

            for (int i = 0; i < Math.Min(localVersionParts.Length, remoteVersionParts.Length); i++)
            {
                int.TryParse(localVersionParts[i], out int localPart);
                int.TryParse(remoteVersionParts[i], out int remotePart);

                if (remotePart > localPart)
                {
                    return true;
                }
                else if (remotePart < localPart)
                {
                    return false;
                }
            }

            return remoteVersionParts.Length > localVersionParts.Length;
        }

        

        /// <summary>
        /// In the editor this returns false without starting anything. Otherwise it returns true as
        /// soon as the coroutine starts, before the download completes.
        /// </summary>
        public bool TryStartUpdateVersion()
        {
            if (Application.isEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                Debug.Log("Cannot update version from Unity Editor..");
                return false;
            }

            StartCoroutine(UpdateVersion());

            return true;
        }

        public IEnumerator UpdateVersion()
        {
            txtStatus.text = "current launcher version: " + Launcher_LocalVersionText.text + " Updating to: " + RemoteVersion;

            using UnityWebRequest request = UnityWebRequest.Get(LauncherStorageUrl + "Deckplanner%20Launcher.zip");
            // The using declaration disposes the request when the coroutine ends, including on
            // yield break.
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(request.error);
                txtStatus.text = "Failed download..";
                yield return new WaitForSeconds(2f);
                ProjectManager.Instance.SetActiveLauncherUi();
                yield break;
            }
            
            if (!WriteZipToDisk(request.downloadHandler.data))
            {
                txtStatus.text = "Failed writing zip to disk..";
                yield return new WaitForSeconds(2f);
                ProjectManager.Instance.SetActiveLauncherUi();
                yield break;
            }
            
            // Progress is reported only at fixed milestones: 0.85 after the zip is written, 0.95
            // after unpacking, and 1 after the zip is deleted. Each yield return null lets a frame
            // render between steps.
            ProgressUpdated?.Invoke(0.85f);
            yield return null;

            UnpackZipFile();
            
            yield return null;
            
            if (!DeleteZipFile())
            {
                txtStatus.text = "Failed deleting zip file..";
                yield return new WaitForSeconds(2f);
                ProjectManager.Instance.SetActiveLauncherUi();
                yield break;
            }

            ProgressUpdated?.Invoke(1f);
            yield return null;

            txtStatus.text = "Restarting ...";
            RestartApplication();
        }

        private bool WriteZipToDisk(byte[] data)
        {
            try
            {
                Directory.CreateDirectory(TempFolder);
                // The zip is named after the product. UnpackZipFile and DeleteZipFile rebuild the
                // same path to find it.
                File.WriteAllBytes(TempFolder + "/" + Application.productName + ".zip", data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void UnpackZipFile()
        {
            txtStatus.text = "Unpacking zip file ...";
            // The archive is extracted straight into TempFolder. RestartApplication is where a
            // missing unpacked executable gets reported.
            lzip.decompress_File(TempFolder + "/" + Application.productName + ".zip", TempFolder, new int[0], null, null, null);
            ProgressUpdated?.Invoke(0.95f);

        }

        private bool DeleteZipFile()
        {
            txtStatus.text = "Deleting temp files ...";
            try
            {
                File.Delete(TempFolder + "/" + Application.productName + ".zip");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the unpacked executable and quits only if the start succeeds. On a missing file
        /// or a start exception, the reason goes to update_log_restart.txt and the status text, and
        /// this instance keeps running.
        /// </summary>
        public void RestartApplication()
        {
            var latestLog = Path.Combine(CurrentProgramFolder, "update_log_restart.txt");

            string fullPath = TempFolder + "/" + GetDynamicPath(TempFolder) + "/" + Application.productName + ".exe";
            File.AppendAllText(latestLog, "FullPath: " + fullPath + Environment.NewLine);
            if (!File.Exists(fullPath))
            {
                File.AppendAllText(latestLog, "File not found: " + fullPath + Environment.NewLine);
                txtStatus.text = "File not found: " + fullPath;
                return;
            }

            try
            {
                // The path is wrapped in quotes so folders with spaces still resolve as one path.
                System.Diagnostics.Process.Start("\"" + fullPath + "\"");
            }
            catch (Exception e)
            {
                File.AppendAllText(latestLog, "Failed to start: " + fullPath + ". Error: " + e.Message + Environment.NewLine);
                txtStatus.text = "Failed to start: " + fullPath + ". Error: " + e.Message;
                return;
            }


            Application.Quit();
        }

        /// <summary>
        /// Searches only the top level of TempFolder for directories whose names contain the fixed
        /// pattern. It returns the name of the first one holding the product executable, or null
        /// when none does.
        /// </summary>
        private string GetDynamicPath(string TempFolder)
        {
            string directoryPattern = "Deckplanner";
            string exeFileName = Application.productName + ".exe";

            var directories = Directory.EnumerateDirectories(TempFolder, $"*{directoryPattern}*", SearchOption.TopDirectoryOnly);

            foreach (var directory in directories)
            {
                if (File.Exists(Path.Combine(directory, exeFileName)))
                {
                    return new DirectoryInfo(directory).Name;
                }
            }

            return null;
        }
    }
}
