/*
 * Drives the launcher window's UI. Awake subscribes to patch-note and launcher events and wires
 * the home-page, update and start buttons to their actions. Init then checks whether the game is
 * installed and current, and shows either the start button or the update button. The launcher's
 * progress events rewrite the status text and show or hide the spinner, and OnDisable removes
 * those launcher subscriptions. Each patch-note response rebuilds the list under patchNotesRoot
 * with the newest note first.
 */
using DG.Tweening;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AutoUpdater
{
    public class UIManager : MonoSingleton<UIManager>
    {
        /// <summary>
        /// windowsLauncher only starts the game from the start button. The launcher handles install
        /// state, version checks and updates, and raises the progress events handled below.
        /// </summary>
        public AutoUpdater.Launchers.WindowsLauncher windowsLauncher;
        public Launcher launcher;
        [Header("references")]
        public TMP_Text TextVersion;
        /// <summary>
        /// Info is copied into TextInfo at the end of Init.
        /// </summary>
        public string Info;
        public TMP_Text TextInfo;

        public TMP_Text TextHomePage;
        public Button ButtonHomePage;
        public string DpUrl = "homepage.example";

        public TMP_Text StatusText;
        /// <summary>
        /// Both spinners are rotated every frame in Update. Only SpinnerIcon is shown or hidden by
        /// the launcher event handlers.
        /// </summary>
        public Image SpinnerIcon;
        public Image SpinnerIconLauncher;
        public Button ButtonStart;
        public Button ButtonUpdate;
        [Header("Patch notes")]
        public PatchNoteUIPrefab PatchUi;
        public Transform patchNotesRoot;
        void Awake()
        {
            // subscribe to request patch notes.
            WebRequestManager.Instance.OnGotPatchNotes += DisplayPatchNotes;

            launcher.OnProcess += OnProcess;
            launcher.OnUpdateComplete += OnUpdateComplete;
            launcher.OnProcessEnd += OnProcessEnd;

            ButtonHomePage.onClick.AddListener(() => GoToHomePage());

            // The async lambdas start the update or launch without blocking the click callback.
            ButtonUpdate.onClick.AddListener(async () => await launcher.UpdateGame());

            ButtonStart.onClick.AddListener(async () => await windowsLauncher.LaunchGame());
        }

        /// <summary>
        /// Init is async void, so callers cannot await it. The buttons switch only after the
        /// version check inside it finishes.
        /// </summary>
        public async void Init()
        {
            if (!launcher.IsGameInstalled())
            {
                // When no game is present, this relabels the update button's second child to
                // "Install". The same button and the same UpdateGame call then serve both a first
                // install and an update.
                ButtonUpdate.transform.GetChild(1).GetComponent<TMP_Text>().text = "Install";
            }

            bool isUptodate = await CheckForUpdateAsync();

            // Exactly one of the two buttons stays visible: start when up to date, update
            // otherwise.
            ButtonStart.gameObject.SetActive(isUptodate);
            ButtonUpdate.gameObject.SetActive(!isUptodate);

            TextInfo.text = Info;
            StatusText.text = string.Empty;
        }

        private async Task<bool> CheckForUpdateAsync()
        {
            // Besides returning the launcher's comparison result, this refreshes the version
            // label. It shows "NONE" when LocalVersion is null or empty.
            bool isUptodate = await launcher.IsLatestVersion();

            string localVersion = "NONE";
            if (!string.IsNullOrEmpty(launcher.LocalVersion))
            {
                localVersion = launcher.LocalVersion;
            }
            TextVersion.text = "Current Deckplanner version: " + localVersion;

            return isUptodate;
        }

        private void DisplayPatchNotes(ResponseRoot responseRoot)
        {
            // The notes are sorted by their parsed Published timestamp, newest first, so the
            // latest patch appears at the top of the list.
            var orderedDescending = responseRoot.Data.OrderByDescending(note =>
            {
                // Assuming Published is a valid DateTime string
                return System.DateTime.Parse(note.Content.Published);
            }).ToList();

            // Old entries are cleared first, so a repeated response replaces the list instead of
            // appending to it.
            Utility.DestroyAllChildren(patchNotesRoot);

            foreach (Data newPatchNote in orderedDescending)
            {
                PatchNoteUIPrefab ui = Instantiate(PatchUi, patchNotesRoot);
                ui.TextHeader.text = newPatchNote.Content.Name + " - " + newPatchNote.Content.Title;

                // The timestamp is reformatted as year-month-day, and its time of day is dropped.
                ui.TextPublished.text = System.DateTime.Parse(newPatchNote.Content.Published).ToString("yyyy-MM-dd");

                ui.TextPatchNotes.text = string.Empty;
                // Blocks with null or empty text are skipped. Each kept block is followed by a
                // newline, so two text blocks become two lines.
                foreach (Block block in newPatchNote.Content.Blocks)
                {
                    if (!string.IsNullOrEmpty(block.Content.Text))
                    {
                        ui.TextPatchNotes.text += block.Content.Text + "\n";
                    }
                }

                // init runs only after all three texts are filled, so it sees the final content.
                ui.init();
            }
        }

        void Update()
        {
            // The icon turns 150 degrees per second about the z axis. Scaling by deltaTime keeps
            // the speed the same at any frame rate.
            SpinnerIcon.transform.Rotate(new Vector3(0, 0, 150 * Time.deltaTime));
            SpinnerIconLauncher.transform.Rotate(new Vector3(0, 0, 150 * Time.deltaTime));
        }

        private void GoToHomePage()
        {
            Application.OpenURL("https://www.homepage.example");
        }



        public void OnProcess(string message)
        {
            StatusText.text = message;
            SpinnerIcon.gameObject.SetActive(true);
        }
        public void OnProcessEnd(string message)
        {
            StatusText.text = message;
            SpinnerIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// The version label is refreshed without awaiting the call, and the start button replaces
        /// the update button immediately.
        /// </summary>
        public void OnUpdateComplete()
        {
            StatusText.text = "Up to date";
            CheckForUpdateAsync();
            ButtonUpdate.gameObject.SetActive(false);
            ButtonStart.gameObject.SetActive(true);
            SpinnerIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// These unsubscribe the same three handlers that Awake added to the launcher.
        /// </summary>
        void OnDisable()
        {
            launcher.OnProcess -= OnProcess;
            launcher.OnUpdateComplete -= OnUpdateComplete;
            launcher.OnProcessEnd -= OnProcessEnd;
        }

        /// <summary>
        /// This handler and the download handlers below only change the status text.
        /// OnDownloadStarted also shows the spinner.
        /// </summary>
        public void OnLauncherFailed()
        {
            StatusText.text = "Launch failed..";
        }

        public void OnDownloadStarted()
        {
            StatusText.text = "Download started";
            SpinnerIcon.gameObject.SetActive(true);
        }
        public void OnDownloadProgress(int progress)
        {
        }
        public void OnDownloadComplete()
        {
            StatusText.text = "Download Complete";
        }

        public void OnInstallingGame()
        {
            StatusText.text = "Updating ...";
        }
    }
}
