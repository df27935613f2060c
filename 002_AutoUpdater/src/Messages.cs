/*
 * Builds the message text for a missing file and for a failed launch, appending the given path or
 * reason.
 */
namespace AutoUpdater
{
    public static class Messages
    {
        public static string FileNotFound(string path)
        {
            return "File not found: " + path;
        }

        public static string LauncherFailed(string reason)
        {
            return "Launching the game failed. " + reason;
        }
    }
}
