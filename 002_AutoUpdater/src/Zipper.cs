/*
 * Packs a folder into a zip file and unpacks a zip file into a folder with Ionic.Zip; each method
 * first clears the target path and returns false only when its source is missing.
 */
using System.IO;
using Ionic.Zip;
using UnityEngine;

namespace AutoUpdater
{
    public static class Zipper
    {
        public static bool Zip(string source, string target)
        {
            if (!Directory.Exists(source))
            {
                return false;
            }

            if (File.Exists(target))
            {
                File.Delete(target);
            }

            using (var zipFile = new ZipFile())
            {
                zipFile.AddDirectory(source);
                zipFile.Save(target);
            }

            return true;
        }

        public static bool Unzip(string source, string target)
        {
            if (!File.Exists(source))
            {
                Debug.LogError("Zipfile at " + source + " does not exist");
                return false;
            }

            if (Directory.Exists(target))
            {
                // The recursive delete makes extraction start from an empty folder, so files not
                // in the archive are removed.
                Directory.Delete(target, true);
            }

            using (var zipFile = new ZipFile(source))
            {
                zipFile.ExtractAll(target);
            }

            return true;
        }
    }
}
