// The launcher's storage for the tests: an HTTP server on loopback that serves the files under its folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AutoUpdater;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Storage : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    public readonly string Url;

    public Storage()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var file = Folder + context.Request.Url.LocalPath;
                context.Response.StatusCode = File.Exists(file) ? 200 : 404;
                context.Response.Close(File.Exists(file) ? File.ReadAllBytes(file) : new byte[0], false);
            }
        });
    }

    // Writes a file, with its folders, and answers its path.
    public static string Put(string folder, string path, string text = "binary")
    {
        path = Path.Combine(folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    // Serves at path a zip, made by Zipper, of the one file named.
    public void Zip(string path, string file)
    {
        var source = Directory.CreateTempSubdirectory().FullName;
        Put(source, file);
        Zipper.Zip(source, Put(Folder, path));
    }

    public void Dispose() => listener.Close();
}
