// The launcher's scene, as the Unity editor holds it: its objects, components, inspector values and
// event wiring, and the player settings. Program.cs runs it; the tests load it too.
using System;
using System.IO;
using System.Linq;
using AutoUpdater;
using AutoUpdater.Launchers;
using TMPro;
using TormeNia.Updater.Scripts.Core;
using TormeNia.Updater.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Used when the host gets no URL argument; every URL below is built by appending a relative
    /// path to this prefix, so any storage given must end with a slash.
    /// </summary>
    public const string DefaultStorage = "https://storage.example/builds-prod/";

    // Loads the scene; the player runs in folder, where the game installs too.
    public static void Load(string storage, string folder)
    {
        // Clears objects, coroutines and posted work from any earlier load, so one process can
        // load the scene several times, as the tests do.
        Engine.NewScene();
        // The launcher's own version is read from the version.txt beside the running binary, and
        // that one text feeds both Application.version and the updater's local version.
        var version = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "version.txt")));
        Application.productName = "Deckplanner Launcher";
        Application.version = version.text;
        // The player counts as running from folder, so its data path is, for example,
        // folder/Deckplanner Launcher_Data.
        Application.dataPath = Path.Combine(folder, Application.productName + "_Data");

        var game = new GameObject("Game");
        var installer = game.AddComponent<ZipInstaller>();
        var launcher = game.AddComponent<WindowsLauncher>();
        // The game installs to folder/Deckplanner, which makes its update archive
        // folder/Deckplanner.zip.
        launcher.InstallFolder = Path.Combine(folder, "Deckplanner");
        launcher.ExecutableFileName = "Deckplanner.exe";
        // With the default storage, these URLs become ".../builds-prod/game/version.txt" and
        // ".../builds-prod/game/Deckplanner.zip".
        launcher.VersionUrl = storage + "game/version.txt";
        launcher.DownloadUrl = storage + "game/Deckplanner.zip";
        launcher.Installer = installer;

        var managers = new GameObject("Managers");
        managers.AddComponent<WebRequestManager>().PatchNotesUrl = storage + "patchnotes.json";
        var updater = managers.AddComponent<UpdaterController>();
        // Files for the launcher's self-update are looked up under storage/launcher/, kept apart
        // from the game's files.
        updater.LauncherStorageUrl = storage + "launcher/";
        updater.Launcher_LocalVersionText = version;
        var project = managers.AddComponent<ProjectManager>();
        var ui = managers.AddComponent<UIManager>();

        var canvas = new GameObject("Canvas").transform;
        Add<Text>("BuildVersion", canvas).gameObject.AddComponent<ShowBuildVersionToUi>();
        var launcherPanel = Add<Image>("LauncherPanel", canvas).transform;
        // The launcher panel starts hidden and is shown by ProjectManager.SetActiveLauncherUi once
        // no self-update is started; the updater panel starts visible.
        launcherPanel.gameObject.SetActive(false);
        var updaterPanel = Add<Image>("UpdaterPanel", canvas).transform;
        updaterPanel.gameObject.AddComponent<KeepWindowInFront>();
        updater.TextVersionLauncher = Add<TMP_Text>("LauncherVersion", updaterPanel);
        updater.txtStatus = Add<TMP_Text>("UpdaterStatus", updaterPanel);
        project.UpdaterPanel = updaterPanel.gameObject;
        project.LauncherPanel = launcherPanel.gameObject;

        ui.windowsLauncher = launcher;
        // The same WindowsLauncher fills both fields, so either reference reaches the one
        // component.
        ui.launcher = launcher;
        ui.TextVersion = Add<TMP_Text>("Version", launcherPanel);
        ui.Info = "Welcome to Deckplanner";
        ui.TextInfo = Add<TMP_Text>("Info", launcherPanel);
        ui.ButtonHomePage = Add<Button>("HomePage", launcherPanel);
        ui.StatusText = Add<TMP_Text>("Status", launcherPanel);
        ui.SpinnerIcon = Add<Image>("Spinner", launcherPanel);
        ui.SpinnerIcon.gameObject.SetActive(false);
        ui.SpinnerIconLauncher = Add<Image>("LauncherSpinner", updaterPanel);
        ui.ButtonStart = Add<Button>("Start", launcherPanel);
        // The Start button stays hidden, and so cannot be clicked through Scene.Click, until the
        // UI shows it.
        ui.ButtonStart.gameObject.SetActive(false);
        ui.ButtonUpdate = Add<Button>("Update", launcherPanel);
        // The icon is added before the label, so the label is the button's child 1, which the
        // tests read to see Install or Update.
        Add<Image>("UpdateIcon", ui.ButtonUpdate.transform);
        Add<TMP_Text>("UpdateLabel", ui.ButtonUpdate.transform).text = "Update";
        ui.patchNotesRoot = Add<Image>("PatchNotes", launcherPanel).transform;
        // PatchUi is the hidden template for patch notes; the tests expect the filled copies under
        // patchNotesRoot while this template stays inactive.
        ui.PatchUi = Add<PatchNoteUIPrefab>("PatchNote", launcherPanel);
        ui.PatchUi.gameObject.SetActive(false);
        ui.PatchUi.TextHeader = Add<TMP_Text>("Header", ui.PatchUi.transform);
        ui.PatchUi.TextPublished = Add<TMP_Text>("Published", ui.PatchUi.transform);
        ui.PatchUi.TextPatchNotes = Add<TMP_Text>("Notes", ui.PatchUi.transform);

        // The UI learns of download start and end, launch failure and installing only through
        // these listeners; an Invoke with no listener added does nothing.
        launcher.OnDownloadStarted.AddListener(ui.OnDownloadStarted);
        launcher.OnDownloadComplete.AddListener(ui.OnDownloadComplete);
        launcher.OnLauncherFailed.AddListener(ui.OnLauncherFailed);
        installer.OnInstallingGame.AddListener(ui.OnInstallingGame);
    }

    // Clicks the launcher's button of that name (Update, Start, HomePage) when it is on screen.
    public static void Click(string name)
    {
        // Instance is looked up on each click, so it is the UIManager of the scene loaded most
        // recently.
        var ui = UIManager.Instance;
        var buttons = new[] { ui.ButtonUpdate, ui.ButtonStart, ui.ButtonHomePage };
        // Only a button whose object has exactly that name and is active in the hierarchy is
        // clicked; an unknown name or a hidden button, such as Start before the game is installed,
        // does nothing.
        buttons.FirstOrDefault(b => b.gameObject.name == name && b.gameObject.activeInHierarchy)?.onClick.Invoke();
    }

    /// <summary>
    /// Makes a named object under parent and returns the one component added to it besides its
    /// Transform.
    /// </summary>
    private static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        return gameObject.AddComponent<T>();
    }
}
