/*
 * Replaces the running executable with a newer downloaded build. UpdateNow downloads a .new file
 * next to path, renames the current file to .old and moves the .new file into place under the
 * fixed name. It then hands the .old file to Deleter and starts the new file through Starter.
 * Every exit raises UpdateFinished and sets the flag that Finished reports, and Cancel also
 * forwards to Downloader.
 */
using System;
using System.IO;

namespace SelviTec
{
    public static class Updater
    {
        public delegate void FinishedEventHandler();

        public static event FinishedEventHandler UpdateFinished;

        private static string tempName = "Selvetix's Ducker.exe.old";
        private static string _name = "Selvetix's Ducker.exe";
        private static bool _cancel = false;
        /// <summary>
        /// This is true whenever no update is running; UpdateNow sets it to false on entry.
        /// </summary>
        private static bool _finished = true;

        public static bool UpdateNow(string path, string currentVersion, out string reason)
        {
            _finished = false;
            _cancel = false;
            try
            {
                // Cancellation is only checked up to this point; once the download returns
                // successfully, the file swap goes ahead.
                if (!Downloader.DownloadNewVersion(currentVersion, Path.GetDirectoryName(path) + "\\" + _name + ".new", out reason) || _cancel)
                {
                    _finished = true;
                    UpdateFinished?.Invoke();
                    return false;
                }
                // Any leftover .old file from an earlier update is removed first, because
                // File.Move fails if the destination exists.
                if (File.Exists(Path.GetDirectoryName(path) + "\\" + tempName))
                {
                    File.Delete(Path.GetDirectoryName(path) + "\\" + tempName);
                }
                File.Move(path, Path.GetDirectoryName(path) + "\\" + tempName);
                if (File.Exists(Path.GetDirectoryName(path) + "\\" + _name))
                {
                    File.Delete(Path.GetDirectoryName(path) + "\\" + _name);
                }
                File.Move(Path.GetDirectoryName(path) + "\\" + _name + ".new", Path.GetDirectoryName(path) + "\\" + _name);
                Deleter.Delete(Path.GetDirectoryName(path) + "\\" + tempName);
                Starter.Start(Path.GetDirectoryName(path) + "\\" + _name);
            }
            catch (Exception e)
            {
                Logger.Log.AddEntry(e.Message);
                // If path is gone but the .old file exists, the current file was already renamed,
                // so it is moved back to path.
                if (!File.Exists(path) && File.Exists(Path.GetDirectoryName(path) + "\\" + tempName))
                {
                    File.Move(Path.GetDirectoryName(path) + "\\" + tempName, path);
                }
                reason = e.Message;
                _finished = true;
                UpdateFinished?.Invoke();
                return false;
            }

            _finished = true;
            UpdateFinished?.Invoke();
            return true;
        }

        public static void Cancel()
        {
            _cancel = true;
            Downloader.Cancel();
        }

        public static bool Finished()
        {
            return _finished;
        }
    }
}
