/*
 * Installs a game by extracting a zip archive into a target folder, logging before and after and
 * raising the installing event first.
 */
using System.Threading.Tasks;
using System.IO;

namespace AutoUpdater
{
    public class ZipInstaller : Installer
    {
        public override async Task<bool> Install(string source, string target)
        {
            // A missing archive stops here, before the event fires or any extraction starts.
            if (!File.Exists(source))
            {
                Logger.Error(Messages.FileNotFound(source));
                return false;
            }

            OnInstallingGame?.Invoke();
            Logger.Info("Started unzipping the game");
            await Task.Run(() => Zipper.Unzip(source, target));
            Logger.Info("Game was unzipped");
            return true;
        }
    }
}
