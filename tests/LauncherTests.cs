/*
 * Drives the launcher end to end. Each test fills a storage folder with launcher and game
 * versions, a game archive and three patch notes, loads the host's scene against it in a fresh
 * temporary folder, and runs frames until a condition holds. Console output is captured, so
 * printed texts, opened URLs and errors can be asserted.
 */
using System;
using System.IO;
using System.Linq;
using AutoUpdater;
using TMPro;
using TormeNia.Updater.Scripts.Core;
using TormeNia.Updater.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Storage;

// The launcher's jobs, through the host's scene, on a storage served from loopback.
public class LauncherTests : IDisposable
{
    private readonly Storage storage = new Storage();
    /// <summary>
    /// The trailing slash lets paths be built with plain string concatenation, as in folder +
    /// "Deckplanner/...".
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName + "/";
    private readonly StringWriter screen = new StringWriter();

    public LauncherTests()
    {
        // The stubs print text changes, shown or hidden objects and OpenURL calls to the console,
        // so screen records everything the launcher displays.
        Console.SetOut(screen);
        Put(storage.Folder, "launcher/version.txt", "1.0.0");
        // The trailing newline checks that versions are trimmed: a local "2.0.1" must count as
        // equal to it.
        Put(storage.Folder, "game/version.txt", "2.0.1\n");
        storage.Zip("game/Deckplanner.zip", "Deckplanner.exe");
        // The notes are listed out of order (2.0.0, 2.0.1, 1.9.0), so the newest-first order on
        // screen must come from the launcher.
        var notes = new[] { ("2.0.0", "2026-10-01"), ("2.0.1", "2026-11-20"), ("1.9.0", "2026-08-05") }
            .Select(n => $"{{'Content':{{'Name':'{n.Item1}','Title':'Notes','Published':'{n.Item2}','Blocks':[{{'Content':{{'Text':'Fixes'}}}},{{'Content':{{'Text':'More'}}}}]}}}}");
        // Single quotes keep the JSON readable inside C# and are swapped for double quotes before
        // writing.
        Put(storage.Folder, "patchnotes.json", ("{'Data':[" + string.Join(",", notes) + "]}").Replace('\'', '"'));
    }

    private static UIManager Ui => UIManager.Instance;

    /// <summary>
    /// Fails the test unless done holds within ten seconds of frames; Run answers done() even when
    /// it stops early on Application.Quit.
    /// </summary>
    private static void Until(Func<bool> done) => Assert.True(Engine.Run(done, 10));

    // Starts the launcher in the folder and runs it until its window is ready.
    private void Start(string player)
    {
        Scene.Load(storage.Url, player);
        // The window counts as ready once TextInfo has received its first text.
        Until(() => Ui.TextInfo.text != null);
    }

    [Fact]
    public void LauncherWindowInstallsTheGame()
    {
        Start(folder);
        // Child 1 of the button is its label, which reads Install while no game is installed.
        Assert.Equal("Install", Ui.ButtonUpdate.transform.GetChild(1).GetComponent<TMP_Text>().text);
        Assert.Equal("Current Deckplanner version: NONE", Ui.TextVersion.text);
        Assert.False(Ui.ButtonStart.gameObject.activeSelf);
        Scene.Click("HomePage");
        Assert.Contains("OpenURL https://www.homepage.example", screen.ToString());

        Scene.Click("Update");
        Until(() => Ui.TextVersion.text.EndsWith("2.0.1"));
        Assert.Equal("Up to date", Ui.StatusText.text);
        Assert.True(Ui.ButtonStart.gameObject.activeSelf);
        Assert.True(File.Exists(folder + "Deckplanner/Deckplanner.exe"));
        // The archive is downloaded beside the install folder and must be deleted after a
        // successful install.
        Assert.False(File.Exists(folder + "Deckplanner.zip"));
    }

    [Fact]
    public void FailedDownloadEndsTheProcessWithoutUpdateComplete()
    {
        // With the archive gone, the download fails after the version was read, so the update must
        // end with the failure status and without Start being shown.
        File.Delete(storage.Folder + "/game/Deckplanner.zip");
        Start(folder);
        Scene.Click("Update");
        Until(() => Ui.StatusText.text == "Update failed..");
        Assert.False(Ui.ButtonStart.gameObject.activeSelf);
    }

    [Fact]
    public void StartLaunchesTheGameAndQuitsOnlyWhenItIsThere()
    {
        Put(folder, "Deckplanner/version.txt", "2.0.1");
        Start(folder);
        // A one-second quit delay keeps the waits below short.
        Ui.windowsLauncher.QuitDelaySeconds = 1;
        Scene.Click("Start");
        Assert.Equal("Launch failed..", Ui.StatusText.text);
        // With no executable, the launch fails and the launcher must not quit within 1.5 seconds.
        Assert.False(Engine.Run(() => Engine.quitting, 1.5));

        var game = Put(folder, "Deckplanner/Deckplanner.exe");
        Scene.Click("Start");
        Assert.Contains("OpenURL " + game, screen.ToString());
        // The game opens at once, but quitting waits for QuitDelaySeconds, so the flag is still
        // false here.
        Assert.False(Engine.quitting);
        Until(() => Engine.quitting);
    }

    [Fact]
    public void PatchNotesAreShownNewestFirst()
    {
        Start(folder);
        Until(() => Ui.patchNotesRoot.childCount == 3);
        var shown = Enumerable.Range(0, 3).Select(i => Ui.patchNotesRoot.GetChild(i).GetComponent<PatchNoteUIPrefab>()).ToList();
        Assert.Equal(new[] { "2.0.1 - Notes", "2.0.0 - Notes", "1.9.0 - Notes" }, shown.Select(note => note.TextHeader.text));
        Assert.All(shown, note => Assert.True(note.gameObject.activeSelf && note.TextPatchNotes.text == "Fixes\nMore\n"));
        Assert.False(Ui.PatchUi.gameObject.activeSelf);
    }

    [Fact]
    public void IsNewVersionAvailableAnswersWhetherANewerLauncherExists()
    {
        Start(folder);
        Assert.True(Newer("1.0.0", "1.1.0"));
        Assert.False(Newer("1.1.0", "1.0.9"));
        // A pre-release suffix on the same numbers doesn't count as newer, while 1.10 beats 1.9
        // and 1.0.1 beats 1.0, so the parts are compared as numbers and an extra part counts.
        Assert.False(Newer("1.0.0", "1.0.0-beta"));
        Assert.True(Newer("1.9", "1.10"));
        Assert.True(Newer("1.0", "1.0.1"));
    }

    private bool Newer(string local, string remote)
    {
        Put(storage.Folder, "launcher/version.txt", remote);
        UpdaterController.Instance.Launcher_LocalVersionText = new TextAsset(local);
        // The answer's continuations are posted to the stub's main-thread context, so frames must
        // run before the Task can complete.
        var answer = UpdaterController.Instance.IsNewVersionAvailable();
        Until(() => answer.IsCompleted);
        return answer.Result;
    }

    [Fact]
    public void SelfUpdateUnpacksStartsAndCopiesTheNewLauncher()
    {
        Put(storage.Folder, "launcher/version.txt", "1.1.0");
        Start(folder);
        // The remote launcher version is newer but no launcher archive exists yet, so the
        // self-update download fails.
        Assert.Equal("Failed download..", UpdaterController.Instance.txtStatus.text);

        storage.Zip("launcher/Deckplanner Launcher.zip", "Deckplanner Launcher/Deckplanner Launcher.exe");
        // Loading again with the archive present unpacks it under _tempFiles, starts the new
        // executable (recorded in update_log_restart.txt) and deletes the archive, while the
        // launcher panel stays hidden.
        Scene.Load(storage.Url, folder);
        Until(() => File.Exists(folder + "update_log_restart.txt"));
        Assert.Contains("_tempFiles/Deckplanner Launcher/Deckplanner Launcher.exe", File.ReadAllText(folder + "update_log_restart.txt"));
        Assert.False(File.Exists(folder + "_tempFiles/Deckplanner Launcher.zip"));
        Assert.False(ProjectManager.Instance.LauncherPanel.activeSelf);

        var old = Put(folder, "Deckplanner Launcher.exe", "old");
        Put(storage.Folder, "launcher/version.txt", "1.0.0");
        // Running from the unpacked copy must overwrite the old executable in folder with the one
        // from the archive, whose content the test expects to be "binary".
        Start(folder + "_tempFiles/Deckplanner Launcher");
        Assert.Equal("binary", File.ReadAllText(old));
        Start(folder);
        // A later start from the main folder removes the temporary folder.
        Assert.False(Directory.Exists(folder + "_tempFiles"));
    }

    [Fact]
    public void BuildVersionIsShownAndTheUpdaterPanelKeptInFront()
    {
        Scene.Load(storage.Url, folder);
        var panel = ProjectManager.Instance.UpdaterPanel.transform;
        // The popup is added after the panel and so becomes the last sibling, until
        // KeepWindowInFront moves the panel back to the end during the frames below.
        new GameObject("Popup").transform.SetParent(panel.parent);
        Engine.Run(() => false, 0.1);
        Assert.Same(panel, panel.parent.GetChild(panel.parent.childCount - 1));
        // The text is "v." plus Application.version, which comes from the version.txt beside the
        // test binary.
        Assert.Equal("v.1.0.0", UnityEngine.Object.FindObjectOfType<ShowBuildVersionToUi>().GetComponent<Text>().text);
    }

    public void Dispose() => storage.Dispose();
}
