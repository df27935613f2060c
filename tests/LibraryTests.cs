/*
 * Tests the updater library's parts: the authenticators' credential round trip, Zipper packing and
 * unpacking, ZipInstaller's result and event, and reading a storage blob listing from XML. Each
 * test works under its own temporary folder and lays out files with Storage.Put, imported
 * statically.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AutoUpdater;
using AutoUpdater.Authentication;
using Azure.StorageServices;
using Xunit;
using static Storage;

public class LibraryTests
{
    /// <summary>
    /// The trailing slash lets tests build paths by plain concatenation, so folder + "a.zip" lands
    /// inside the folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName + "/";

    [Fact]
    public async Task AuthenticatorsGiveAndCheckCredentials()
    {
        var example = new ExampleAuthenticator();
        // The example authenticator's own client credentials must pass its server check, while the
        // same username with another password must fail.
        var (username, password) = await example.OnClientAuthenticate();
        Assert.True(await example.OnServerAuthenticate(username, password));
        Assert.False(await example.OnServerAuthenticate(username, "wrong"));
        var token = new TokenAuthenticator { Token = "token" };
        // The token goes out as the username with an empty password, and a different username is
        // refused.
        Assert.Equal(("token", ""), await token.OnClientAuthenticate());
        Assert.False(await token.OnServerAuthenticate("other", ""));
    }

    [Fact]
    public void ZipperBringsAFolderBackWholeInPlaceOfTheTarget()
    {
        Put(folder, "source/sub/b.txt", "b");
        // A file left in the target beforehand shows whether Unzip replaces the target folder or
        // merges into it.
        var stale = Put(folder, "target/stale.txt");
        Assert.True(Zipper.Zip(folder + "source", folder + "a.zip"));
        Assert.True(Zipper.Unzip(folder + "a.zip", folder + "target"));
        Assert.Equal("b", File.ReadAllText(folder + "target/sub/b.txt"));
        Assert.False(File.Exists(stale));
        // Missing inputs must give false rather than throw.
        Assert.False(Zipper.Zip(folder + "missing", folder + "a.zip"));
        Assert.False(Zipper.Unzip(folder + "missing.zip", folder));
    }

    [Fact]
    public async Task ZipInstallerUnpacksAndSaysSo()
    {
        var installer = new ZipInstaller();
        int installing = 0;
        installer.OnInstallingGame.AddListener(() => installing++);
        // No zip exists yet, so the install fails and the event must not fire.
        Assert.False(await installer.Install(folder + "game.zip", folder));
        Assert.Equal(0, installing);

        Put(folder, "game/Deckplanner.exe");
        Zipper.Zip(folder + "game", folder + "game.zip");
        Assert.True(await installer.Install(folder + "game.zip", folder + "installed"));
        Assert.Equal(1, installing);
        Assert.True(File.Exists(folder + "installed/Deckplanner.exe"));
    }

    [Fact]
    public void BlobResultsReadsAStorageListing()
    {
        const string listing = "<EnumerationResults><Blobs><Blob><Name>game/version.txt</Name><Properties><Etag>1</Etag></Properties></Blob>"
            + "<Blob><Name>game/Deckplanner.zip</Name></Blob></Blobs></EnumerationResults>";
        // The second blob has no Properties element, yet both names come back in listing order.
        var results = (BlobResults)new XmlSerializer(typeof(BlobResults)).Deserialize(new StringReader(listing));
        Assert.Equal(new[] { "game/version.txt", "game/Deckplanner.zip" }, results.Blobs.Select(blob => blob.Name));
    }
}
