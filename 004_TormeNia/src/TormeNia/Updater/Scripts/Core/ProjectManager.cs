using AutoUpdater;
using UnityEngine;

namespace TormeNia.Updater.Scripts.Core
{
    /// <summary>
    /// The launcher's start: it updates itself when a newer launcher exists, else opens the launcher panel.
    /// </summary>
    public class ProjectManager : MonoSingleton<ProjectManager>
    {
        public GameObject UpdaterPanel;
        public GameObject LauncherPanel;

        private async void Start()
        {
            if (await UpdaterController.Instance.IsNewVersionAvailable() && UpdaterController.Instance.TryStartUpdateVersion())
            {
                return;
            }

            SetActiveLauncherUi();
        }

        public void SetActiveLauncherUi()
        {
            UpdaterPanel.SetActive(false);
            LauncherPanel.SetActive(true);
            UIManager.Instance.Init();
        }
    }
}
