/*
 * Fetches a remote version text and compares it with the running version. If the remote version is
 * newer and the user agrees in a dialog, it downloads the new build to a given path and checks its
 * MD5. DownloadNewVersion splits the text into three semicolon-separated fields (version, download
 * URL, checksum), compares versions with VersionIsNewer and hands the URL and checksum to
 * DownloadFile. Cancel sets a shared static flag that is checked between these steps. The download
 * path is also shared static state, and each call replaces it.
 */
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

namespace SelviTec
{
    public static class Downloader
    {
        /// <summary>
        /// This is the download destination; DownloadNewVersion overwrites it with its name
        /// argument before any download.
        /// </summary>
        public static string _name = "Selvetix's Ducker.exe";
        /// <summary>
        /// Cancel sets this flag, and it is reset at the start of each DownloadNewVersion call.
        /// </summary>
        private static bool _cancel = false;

        public static bool DownloadNewVersion(string currentVersion, string name, out string reason)
        {
            _name = name;
            _cancel = false;
            if (_cancel)
            {
                reason = "Cancelled";
                return false;
            }
            // After a web error this is an empty string, which splits into one field and so ends
            // at the version information error.
            string version = GetVersionInformationFromDropbox();

            // Stripping line breaks keeps a trailing newline out of the checksum field.
            version = version.Replace("\r", "").Replace("\n", "");

            string[] details = version.Split(';');

            if (_cancel)
            {
                reason = "Cancelled";
                return false;
            }

            // The expected text looks like 1.2.0;<url>;<md5>, giving the version, the download
            // address and the expected hash.
            if (details.Length == 3)
            {
                if (VersionIsNewer(details[0], currentVersion))
                {
                    CustomMessageBox messageBox = new CustomMessageBox("Update available!", "Would you like to update now?", CustomMessageBox.SelectionType.YesNo);
                    messageBox.ShowDialog();
                    if (messageBox.DialogResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        messageBox.Dispose();
                        if (_cancel)
                        {
                            reason = "Cancelled";
                            return false;
                        }
                        if (DownloadFile(details[1], details[2]))
                        {
                            reason = "";
                            return true;
                        }
                        else
                        {
                            reason = "Connection error.";
                            return false;
                        }
                    }
                    else
                    {
                        messageBox.Dispose();
                        reason = "Cancelled";
                        return false;
                    }
                }
                else if (VersionIsNewer(currentVersion, details[0]))
                {
                    reason = "Unpublished version.";
                    return false;
                }
                else
                {
                    reason = "Application up to date.";
                    return false;
                }
            }
            reason = "Version information error.";
            return false;
        }

        private static string GetVersionInformationFromDropbox()
        {
            string versionInformation = "";
            // This setting is process-wide, so every later connection in the process uses TLS 1.2,
            // not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (WebClient client = new WebClient())
            {
                try
                {
                    versionInformation = client.DownloadString(Properties.Settings.Default.VersionInformationUrl);
                }
                catch (WebException e)
                {
                    Logger.Log.AddEntry(e.Message);
                }
            }
            return versionInformation;
        }

        /// <summary>
        /// Downloads to _name, then compares the file's lowercase hex MD5 with the expected
        /// checksum by exact string comparison. An uppercase checksum in the version text therefore
        /// never matches.
        /// </summary>
        private static bool DownloadFile(string url, string checkSum)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFile(url, _name);
                }
                catch (WebException e)

                {
                    Logger.Log.AddEntry(e.Message);
                    return false;
                }

            }
            string md5 = CheckSum.GetMD5HashFromFile(_name);
            if (!md5.Equals(checkSum))
            {
                Logger.Log.AddEntry("Checksum Error: " + checkSum + " != " + md5);
                return false;
            }
            else
            {
                return true;
            }
        }
        private static bool DownloadFileDropbox(string url, string checkSum)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFile(url, _name);
                }
                catch (WebException e)
                {
                    Logger.Log.AddEntry(e.Message);
                    return false;
                }
            }

            string json = File.ReadAllText(_name);

            string pattern = @"<a class=""button button--primary button--medium"" href=""(\S*)>Download</a>";

            Match m;
            m = Regex.Match(json, pattern);

            string details = m.Groups[0].Value;

            return false;
        }

        /// <summary>
        /// Compares the dot-separated numeric parts from left to right and treats missing parts as
        /// 0. For example, 1.2 against 1.2.0 is equal and returns false, while 1.10 against 1.9
        /// returns true because 10 is greater than 9. A non-numeric part is logged and returns
        /// false.
        /// </summary>
        private static bool VersionIsNewer(string version, string otherVersion)
        {
            string[] foo = version.Split('.');
            string[] bar = otherVersion.Split('.');

            int df = System.Math.Max(foo.Length, bar.Length);

            for (int i = 0; i < df; i++)
            {
                int fooInt = 0;
                int barInt = 0;
                if (int.TryParse(i < foo.Length ? foo[i] : "0", out fooInt) && int.TryParse(i < bar.Length ? bar[i] : "0", out barInt))
                {
                    if (fooInt > barInt)
                    {
                        return true;
                    }
                    if (barInt > fooInt)
                    {
                        return false;
                    }
                    // Both match, check next number.
                }
                else
                {
                    Logger.Log.AddEntry("Version number string to int parse failed.");
                    return false;
                }
            }
            return false; // Everything passed, the versions must be the same.
        }

        /// <summary>
        /// This only sets the flag. A running download or open dialog carries on, and the flag
        /// takes effect at the next check.
        /// </summary>
        public static void Cancel()
        {
            _cancel = true;
        }
    }
}
