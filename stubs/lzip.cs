// Stand-in for the lzip plug-in (native zip library): really extracts the archive, with System.IO.Compression.
using System.IO.Compression;

public static class lzip
{
    public static void decompress_File(string zipArchive, string outPath, int[] progress, byte[] fileBuffer, int[] processed, string password)
    {
        ZipFile.ExtractToDirectory(zipArchive, outPath, true);
    }
}
