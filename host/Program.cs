// Plays the Unity player's part for the launcher: loads its scene with the storage URL given (or the
// default), runs frames until Application.Quit or the end of input, and clicks the button a typed line names.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

Scene.Load(args.Length > 0 ? args[0] : Scene.DefaultStorage, Directory.GetCurrentDirectory());
var typed = new ConcurrentQueue<string>();
var ended = new ManualResetEventSlim();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;)
    {
        typed.Enqueue(line.Trim());
    }
    ended.Set();
}) { IsBackground = true }.Start();

Engine.Run(() =>
{
    while (typed.TryDequeue(out var name))
    {
        Scene.Click(name);
    }
    return ended.IsSet && typed.IsEmpty;
}, double.PositiveInfinity);
