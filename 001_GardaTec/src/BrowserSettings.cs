/*
 * Holds the browser's user preferences and persists them as key=value lines in settings.cfg,
 * inside a per-user local application data folder. Load starts from the field defaults and
 * overwrites only the keys it recognises, so a missing or partial file still yields usable
 * settings. Save writes every field back in a fixed order. GetConfigDirectory is also used by the
 * bookmark store to place its own file. GetEffectiveDownloadFolder chooses where downloads go,
 * using fallbacks. Read and write errors in Load and Save are swallowed, not reported.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace GardaTec
{
    public class BrowserSettings
    {
        public string Theme = "light";

        public string SearchEngine = "Silent Stealth";

        public string WorkspaceProfile = "Personal";

        /// <summary>
        /// The three boolean fields are stored as the exact text True or False.
        /// </summary>
        public bool DntEnabled = true;

        public bool SecGpcEnabled = true;

        public bool AdblockEnabled = true;

        public string HomeUrl = "about:home";

        /// <summary>
        /// Empty means no folder has been chosen, and GetEffectiveDownloadFolder then falls back.
        /// </summary>
        public string DownloadFolder = "";

        /// <summary>
        /// Every path lookup runs this check, and creates the folder if needed. Exceptions from
        /// creating it are not caught here.
        /// </summary>
        public static string GetConfigDirectory()
        {
            string localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string configDir = Path.Combine(localAppData, "GardaTec");
            if (!Directory.Exists(configDir))
            {
                Directory.CreateDirectory(configDir);
            }
            return configDir;
        }

        public static string GetSettingsPath()
        {
            return Path.Combine(GetConfigDirectory(), "settings.cfg");
        }

        /// <summary>
        /// Tries the saved folder if it exists now, else Downloads under the user profile, else the
        /// config folder. For example, a saved folder that has been deleted, on a machine with no
        /// Downloads folder, gives the config folder.
        /// </summary>
        public string GetEffectiveDownloadFolder()
        {
            if (!string.IsNullOrEmpty(DownloadFolder) && Directory.Exists(DownloadFolder))
            {
                return DownloadFolder;
            }
            string defaultDownloads = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads");
            if (!Directory.Exists(defaultDownloads))
            {
                return GetConfigDirectory();
            }
            return defaultDownloads;
        }

        public static BrowserSettings Load()
        {
            BrowserSettings settings = new BrowserSettings();
            try
            {
                string path = GetSettingsPath();
                if (File.Exists(path))
                {
                    string[] lines = File.ReadAllLines(path);
                    foreach (string line in lines)
                    {
                        if (!string.IsNullOrEmpty(line) && line.Contains("="))
                        {
                            // The split is at the first '=', so 'HomeUrl=a=b' gives the value
                            // 'a=b'. Keys are case-sensitive, and unknown keys are ignored.
                            int idx = line.IndexOf('=');
                            string key = line.Substring(0, idx).Trim();
                            string val = line.Substring(idx + 1).Trim();

                            // A boolean is true only for the exact text 'True'; 'true' reads as
                            // false, not as the default. An empty HomeUrl keeps 'about:home',
                            // while an empty DownloadFolder is kept as read.
                            if (key == "Theme") settings.Theme = val;
                            else if (key == "SearchEngine") settings.SearchEngine = val;
                            else if (key == "WorkspaceProfile") settings.WorkspaceProfile = val;
                            else if (key == "DntEnabled") settings.DntEnabled = (val == "True");
                            else if (key == "SecGpcEnabled") settings.SecGpcEnabled = (val == "True");
                            else if (key == "AdblockEnabled") settings.AdblockEnabled = (val == "True");
                            else if (key == "HomeUrl" && !string.IsNullOrEmpty(val)) settings.HomeUrl = val;
                            else if (key == "DownloadFolder") settings.DownloadFolder = val;
                        }
                    }
                }
            }
            catch { }
            // If reading fails partway, any keys applied before the failure keep their loaded
            // values and the others keep their defaults.
            return settings;
        }

        /// <summary>
        /// Writes all eight fields and replaces the file. A failure is silently dropped, unlike
        /// BookmarkStore.Save, which returns false.
        /// </summary>
        public void Save()
        {
            try
            {
                string path = GetSettingsPath();
                List<string> lines = new List<string>();
                lines.Add("Theme=" + this.Theme);
                lines.Add("SearchEngine=" + this.SearchEngine);
                lines.Add("WorkspaceProfile=" + this.WorkspaceProfile);
                lines.Add("DntEnabled=" + (this.DntEnabled ? "True" : "False"));
                lines.Add("SecGpcEnabled=" + (this.SecGpcEnabled ? "True" : "False"));
                lines.Add("AdblockEnabled=" + (this.AdblockEnabled ? "True" : "False"));
                lines.Add("HomeUrl=" + this.HomeUrl);
                lines.Add("DownloadFolder=" + this.DownloadFolder);
                File.WriteAllLines(path, lines.ToArray());
            }
            catch { }
        }
    }
}
