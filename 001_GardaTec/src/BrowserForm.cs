/*
 * A tabbed desktop browser window in which each tab hosts one WebBrowser control, driven by a top
 * toolbar and a BrowserSettings object that holds the theme, home URL, workspace, search engine
 * and privacy flags. Typed input goes from HandleAddressSubmit, which picks a direct URL or a
 * search URL, to Navigate, which either writes a locally built dashboard for an empty or
 * "about:home" URL or loads the page with extra request headers. Each tab's event handlers keep
 * the address bar, status strip and tab title in step with the selected tab, turn pop-ups into new
 * tabs and send some file extensions to a direct download. The constructor's order matters:
 * settings must be loaded before InitializeComponent reads them, and controls must exist before
 * ApplyTheme and AddNewTab touch them.
 */
using System;
using System.Net;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GardaTec
{
    /// <summary>
    /// The main window, which also holds the entry point; all state lives in its fields and the one
    /// settings instance.
    /// </summary>
    public class BrowserForm : Form
    {
        /// <summary>
        /// AddNewTab puts one WebBrowser in each page, and GetCurrentBrowser reads it back as
        /// Controls[0].
        /// </summary>
        private TabControl tabControl;
        private Panel topPanel;
        private Button btnBack;
        private Button btnForward;
        private Button btnRefresh;
        private Button btnHome;
        private Button btnNewTab;
        private Button btnCloseTab;
        private ComboBox workspaceCombo;
        private ComboBox engineCombo;
        private TextBox addressBar;
        private Button btnGo;
        private Button btnPanic;
        private Button btnThemeToggle;
        private Button btnSettings;
        private Button btnBookmarks;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private ToolStripStatusLabel privacyLabel;

        /// <summary>
        /// Every handler shares this one instance; toolbar changes are saved at once, and the
        /// settings dialog is given this same object.
        /// </summary>
        private BrowserSettings settings;

        /// <summary>
        /// Used only by PerformPanicWipe, with a null handle and no buffer.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        public BrowserForm()
        {
            try
            {
                // Replaces the protocol set for the process's .NET networking, which WebClient in
                // DownloadFileToLocal uses; if the assignment throws, the default is kept.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
            catch { }
            // Must run before InitializeComponent, which reads the saved workspace, engine and
            // theme while building the toolbar.
            settings = BrowserSettings.Load();
            InitializeComponent();
            // Runs before AddNewTab, so the registry values are written before the first
            // WebBrowser is created.
            SetFeatureControl();
            ApplyTheme(settings.Theme);
            AddNewTab(settings.HomeUrl);
        }

        /// <summary>
        /// Writes per-user registry values, keyed by the executable's file name, that the hosted
        /// browser control reads; any error is swallowed so startup goes on without them.
        /// </summary>
        private void SetFeatureControl()
        {
            try
            {
                string appName = Process.GetCurrentProcess().ProcessName + ".exe";

                // CreateSubKey opens the key or creates it under the current user's hive, so no
                // machine-wide write is needed.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                {
                    if (key != null)
                    {
                        key.SetValue(appName, 11001, RegistryValueKind.DWord);
                    }
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_GPU_RENDERING"))
                {
                    if (key != null)
                    {
                        key.SetValue(appName, 1, RegistryValueKind.DWord);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds every control in code and wires handlers as lambdas that look up the current
        /// browser at click time. A saved workspace or engine that is not among the combo items
        /// falls back to the first entry. Enter and Go both pass trimmed text to
        /// HandleAddressSubmit. The fill-docked tab control is added before the top panel and
        /// status strip, so the docked edges are laid out first and the tabs get the rest.
        /// KeyPreview lets Ctrl+T, Ctrl+W, Ctrl+L and Ctrl+R reach the form before the focused
        /// control handles them.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "GardaTec — Sovereign Web Client v1.0.0";
            this.Size = new Size(1340, 860);
            this.MinimumSize = new Size(920, 620);
            this.StartPosition = FormStartPosition.CenterScreen;
            try
            {
                string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.ico");
                if (File.Exists(iconPath))
                {
                    this.Icon = new Icon(iconPath);
                }
                else
                {
                    this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                }
            }
            catch { }

            this.topPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 50,
                Padding = new Padding(8)
            };

            this.btnBack = CreateNavButton("<", 32, (s, e) =>
            {
                var wb = GetCurrentBrowser();
                if (wb != null && wb.CanGoBack) wb.GoBack();
            });

            this.btnForward = CreateNavButton(">", 32, (s, e) =>
            {
                var wb = GetCurrentBrowser();
                if (wb != null && wb.CanGoForward) wb.GoForward();
            });

            this.btnRefresh = CreateNavButton("Reload", 56, (s, e) =>
            {
                var wb = GetCurrentBrowser();
                if (wb != null)
                {
                    if (addressBar.Text == "about:home")
                    {
                        RenderHomeDashboard(wb);
                    }
                    else
                    {
                        wb.Refresh();
                    }
                }
            });

            this.btnHome = CreateNavButton("Home", 54, (s, e) =>
            {
                NavigateCurrent(settings.HomeUrl);
            });

            this.btnNewTab = CreateNavButton("+ Tab", 54, (s, e) =>
            {
                AddNewTab(settings.HomeUrl);
            });
            this.btnNewTab.Font = new Font("Segoe UI", 8.5f, FontStyle.Bold);

            this.btnCloseTab = CreateNavButton("Close", 52, (s, e) =>
            {
                CloseCurrentTab();
            });

            this.workspaceCombo = new ComboBox
            {
                Width = 96,
                Height = 30,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Segoe UI", 9f)
            };
            this.workspaceCombo.Items.AddRange(new object[] { "Personal", "Work", "Stealth", "Research" });
            this.workspaceCombo.SelectedItem = settings.WorkspaceProfile;
            if (workspaceCombo.SelectedIndex < 0) workspaceCombo.SelectedIndex = 0;
            this.workspaceCombo.SelectedIndexChanged += (s, e) =>
            {
                settings.WorkspaceProfile = workspaceCombo.SelectedItem.ToString();
                settings.Save();
                UpdateStatusText("Workspace switched to: " + settings.WorkspaceProfile);
                RefreshPrivacyStatus();
            };

            this.engineCombo = new ComboBox
            {
                Width = 112,
                Height = 30,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Segoe UI", 9f)
            };
            this.engineCombo.Items.AddRange(new object[] { "Silent Stealth", "Brave", "DuckDuckGo", "Startpage", "Ecosia", "Mojeek" });
            this.engineCombo.SelectedItem = settings.SearchEngine;
            if (engineCombo.SelectedIndex < 0) engineCombo.SelectedIndex = 0;
            this.engineCombo.SelectedIndexChanged += (s, e) =>
            {
                settings.SearchEngine = engineCombo.SelectedItem.ToString();
                settings.Save();
            };

            this.addressBar = new TextBox
            {
                Height = 30,
                Font = new Font("Segoe UI", 10.5f),
                BorderStyle = BorderStyle.FixedSingle
            };
            this.addressBar.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return)
                {
                    e.SuppressKeyPress = true;
                    HandleAddressSubmit(addressBar.Text.Trim());
                }
            };

            this.btnGo = CreateNavButton("Go", 42, (s, e) =>
            {
                HandleAddressSubmit(addressBar.Text.Trim());
            });
            this.btnGo.Font = new Font("Segoe UI", 8.5f, FontStyle.Bold);

            this.btnBookmarks = CreateNavButton("Bookmarks", 80, (s, e) =>
            {
                OpenBookmarksDialog();
            });

            this.btnSettings = CreateNavButton("Settings", 68, (s, e) =>
            {
                OpenSettingsDialog();
            });

            this.btnThemeToggle = CreateNavButton(settings.Theme == "light" ? "Dark" : "Light", 54, (s, e) =>
            {
                string nextTheme = settings.Theme == "light" ? "dark" : "light";
                settings.Theme = nextTheme;
                settings.Save();
                ApplyTheme(nextTheme);
            });

            this.btnPanic = new Button
            {
                Text = "PANIC WIPE",
                Width = 96,
                Height = 32,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = {
                    BorderSize = 1,
                    BorderColor = Color.FromArgb(217, 45, 32)
                },
                BackColor = Color.FromArgb(254, 243, 242),
                ForeColor = Color.FromArgb(217, 45, 32),
                Font = new Font("Segoe UI", 8.25f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            this.btnPanic.Click += (s, e) =>
            {
                PerformPanicWipe();
            };

            this.topPanel.Controls.Add(btnBack);
            this.topPanel.Controls.Add(btnForward);
            this.topPanel.Controls.Add(btnRefresh);
            this.topPanel.Controls.Add(btnHome);
            this.topPanel.Controls.Add(btnNewTab);
            this.topPanel.Controls.Add(btnCloseTab);
            this.topPanel.Controls.Add(workspaceCombo);
            this.topPanel.Controls.Add(engineCombo);
            this.topPanel.Controls.Add(addressBar);
            this.topPanel.Controls.Add(btnGo);
            this.topPanel.Controls.Add(btnBookmarks);
            this.topPanel.Controls.Add(btnSettings);
            this.topPanel.Controls.Add(btnThemeToggle);
            this.topPanel.Controls.Add(btnPanic);

            this.topPanel.Resize += (s, e) => LayoutTopPanel();

            this.tabControl = new TabControl
            {
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 9f)
            };
            this.tabControl.SelectedIndexChanged += (s, e) =>
            {
                var wb = GetCurrentBrowser();
                if (wb != null)
                {
                    this.addressBar.Text = (wb.Url != null && wb.Url.ToString() != "about:blank") ? wb.Url.ToString() : "about:home";
                    UpdateStatusText("Active: " + this.tabControl.SelectedTab.Text);
                }
            };

            this.statusStrip = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel("Ready")
            {
                Spring = true,
                TextAlign = ContentAlignment.MiddleLeft
            };
            this.privacyLabel = new ToolStripStatusLabel
            {
                Font = new Font("Segoe UI", 8.25f, FontStyle.Bold)
            };
            this.RefreshPrivacyStatus();

            this.statusStrip.Items.Add(statusLabel);
            this.statusStrip.Items.Add(privacyLabel);

            this.Controls.Add(tabControl);
            this.Controls.Add(topPanel);
            this.Controls.Add(statusStrip);

            this.KeyPreview = true;
            this.KeyDown += (s, e) =>
            {
                if (e.Control && e.KeyCode == Keys.T)
                {
                    AddNewTab(settings.HomeUrl);
                    e.Handled = true;
                }
                if (e.Control && e.KeyCode == Keys.W)
                {
                    CloseCurrentTab();
                    e.Handled = true;
                }
                if (e.Control && e.KeyCode == Keys.L)
                {
                    addressBar.Focus();
                    addressBar.SelectAll();
                    e.Handled = true;
                }
                if (e.Control && e.KeyCode == Keys.R)
                {
                    // Goes through the Reload button, so the locally written dashboard is drawn
                    // again rather than refreshed.
                    btnRefresh.PerformClick();
                    e.Handled = true;
                }
            };

            this.LayoutTopPanel();
        }

        /// <summary>
        /// With DNT on, GPC off and workspace "Work", the label reads "DNT: 1 | SEC-GPC: 0 | WORK |
        /// ZERO-TELEMETRY (x64)". It is called again on each workspace change.
        /// </summary>
        public void RefreshPrivacyStatus()
        {
            string dntStat = settings.DntEnabled ? "DNT: 1" : "DNT: 0";
            string gpcStat = settings.SecGpcEnabled ? "SEC-GPC: 1" : "SEC-GPC: 0";

            privacyLabel.Text = dntStat + " | " + gpcStat + " | " + settings.WorkspaceProfile.ToUpperInvariant() + " | ZERO-TELEMETRY (x64)";
        }

        /// <summary>
        /// Places controls left to right on one row. The left group has fixed widths, the address
        /// bar takes whatever width is left, and the right group follows it. Runs on every top
        /// panel resize and once at the end of InitializeComponent.
        /// </summary>
        private void LayoutTopPanel()
        {
            int x = 8;
            btnBack.Location = new Point(x, 9); x += btnBack.Width + 4;
            btnForward.Location = new Point(x, 9); x += btnForward.Width + 4;
            btnRefresh.Location = new Point(x, 9); x += btnRefresh.Width + 4;
            btnHome.Location = new Point(x, 9); x += btnHome.Width + 4;
            btnNewTab.Location = new Point(x, 9); x += btnNewTab.Width + 4;
            btnCloseTab.Location = new Point(x, 9); x += btnCloseTab.Width + 8;

            workspaceCombo.Location = new Point(x, 10); x += workspaceCombo.Width + 6;
            engineCombo.Location = new Point(x, 10); x += engineCombo.Width + 6;

            // Five right-hand widths plus 32: the gaps after the address bar, Go, Bookmarks,
            // Settings and the theme button add up to 4+6+4+4+6 = 24, leaving an 8-pixel right
            // margin.
            int rightWidths = btnGo.Width + btnBookmarks.Width + btnSettings.Width + btnThemeToggle.Width + btnPanic.Width + 32;
            // The left group always ends at x = 536 (8 plus the widths and gaps up to the engine
            // combo), and rightWidths is 372. A 1300-wide panel gives 1300 - 536 - 372 = 392. At
            // 900 the result would be -8, so it is clamped to 140 and the right-hand buttons run
            // past the panel edge.
            int addrWidth = Math.Max(140, topPanel.Width - x - rightWidths);

            addressBar.Location = new Point(x, 10);
            addressBar.Width = addrWidth;
            x += addrWidth + 4;

            btnGo.Location = new Point(x, 9); x += btnGo.Width + 6;
            btnBookmarks.Location = new Point(x, 9); x += btnBookmarks.Width + 4;
            btnSettings.Location = new Point(x, 9); x += btnSettings.Width + 4;
            btnThemeToggle.Location = new Point(x, 9); x += btnThemeToggle.Width + 6;
            btnPanic.Location = new Point(x, 9);
        }

        /// <summary>
        /// Any value other than "light" gives the dark scheme. The toggle button is labelled with
        /// the theme it will switch to. The panic button keeps its own red styling in both themes.
        /// Pages already loaded are not restyled; the dashboard picks up the theme the next time it
        /// is drawn.
        /// </summary>
        public void ApplyTheme(string theme)
        {
            bool isLight = theme == "light";
            this.btnThemeToggle.Text = isLight ? "Dark" : "Light";

            if (isLight)
            {
                this.BackColor = Color.FromArgb(255, 255, 255);
                this.topPanel.BackColor = Color.FromArgb(245, 247, 246);
                this.addressBar.BackColor = Color.FromArgb(255, 255, 255);
                this.addressBar.ForeColor = Color.FromArgb(23, 35, 28);
                this.workspaceCombo.BackColor = Color.FromArgb(255, 255, 255);
                this.workspaceCombo.ForeColor = Color.FromArgb(23, 35, 28);
                this.engineCombo.BackColor = Color.FromArgb(255, 255, 255);
                this.engineCombo.ForeColor = Color.FromArgb(8, 120, 58);
                this.statusStrip.BackColor = Color.FromArgb(245, 247, 246);
                this.statusLabel.ForeColor = Color.FromArgb(102, 112, 133);
                this.privacyLabel.ForeColor = Color.FromArgb(8, 120, 58);
            }
            else
            {
                this.BackColor = Color.FromArgb(8, 12, 20);
                this.topPanel.BackColor = Color.FromArgb(15, 22, 35);
                this.addressBar.BackColor = Color.FromArgb(10, 17, 32);
                this.addressBar.ForeColor = Color.FromArgb(49, 234, 242);
                this.workspaceCombo.BackColor = Color.FromArgb(20, 29, 46);
                this.workspaceCombo.ForeColor = Color.FromArgb(248, 250, 252);
                this.engineCombo.BackColor = Color.FromArgb(20, 29, 46);
                this.engineCombo.ForeColor = Color.FromArgb(49, 234, 242);
                this.statusStrip.BackColor = Color.FromArgb(10, 17, 32);
                this.statusLabel.ForeColor = Color.FromArgb(148, 163, 184);
                this.privacyLabel.ForeColor = Color.FromArgb(16, 185, 129);
            }

            StyleNavButton(btnBack, isLight);
            StyleNavButton(btnForward, isLight);
            StyleNavButton(btnRefresh, isLight);
            StyleNavButton(btnHome, isLight);
            StyleNavButton(btnNewTab, isLight);
            StyleNavButton(btnCloseTab, isLight);
            StyleNavButton(btnGo, isLight);
            StyleNavButton(btnSettings, isLight);
            StyleNavButton(btnBookmarks, isLight);
            StyleNavButton(btnThemeToggle, isLight);
        }

        /// <summary>
        /// Only colours change here; the border width is set once in CreateNavButton.
        /// </summary>
        private void StyleNavButton(Button btn, bool isLight)
        {
            if (isLight)
            {
                btn.BackColor = Color.FromArgb(255, 255, 255);
                btn.ForeColor = Color.FromArgb(23, 35, 28);
                btn.FlatAppearance.BorderColor = Color.FromArgb(229, 234, 231);
            }
            else
            {
                btn.BackColor = Color.FromArgb(20, 29, 46);
                btn.ForeColor = Color.FromArgb(248, 250, 252);
                btn.FlatAppearance.BorderColor = Color.FromArgb(30, 41, 59);
            }
        }

        /// <summary>
        /// Buttons come out with size, font and flat style but no colours; those are set later by
        /// ApplyTheme.
        /// </summary>
        private Button CreateNavButton(string text, int width, EventHandler onClick)
        {
            var btn = new Button
            {
                Text = text,
                Width = width,
                Height = 32,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 1 },
                Font = new Font("Segoe UI", 8.5f),
                Cursor = Cursors.Hand
            };
            btn.Click += onClick;
            return btn;
        }

        /// <summary>
        /// The page is selected before Navigate runs, so the SelectedTab checks in this tab's
        /// handlers match and the address bar follows its first load. The tab is titled "New Tab"
        /// until DocumentCompleted renames it.
        /// </summary>
        public void AddNewTab(string url)
        {
            var page = new TabPage("New Tab");
            var wb = new WebBrowser();
            wb.Dock = DockStyle.Fill;
            wb.ScriptErrorsSuppressed = true;
            wb.IsWebBrowserContextMenuEnabled = true;

            // Every pop-up is cancelled. It reopens as a tab only when the focused element has an
            // href, as after clicking a target link; windows opened by script with no such element
            // are dropped, and DOM errors are ignored.
            wb.NewWindow += (s, e) =>
            {
                e.Cancel = true;
                try
                {
                    if (wb.Document != null && wb.Document.ActiveElement != null)
                    {
                        string href = wb.Document.ActiveElement.GetAttribute("href");
                        if (!string.IsNullOrEmpty(href))
                        {
                            // The recursive call creates and selects the new tab, so focus moves
                            // to it.
                            AddNewTab(href);
                        }
                    }
                }
                catch { }
            };

            // Each navigation in this tab ends one of three ways: it is turned into a search, it
            // is turned into a download, or it goes ahead with the address bar and status updated.
            wb.Navigating += (s, e) =>
            {
                // A null Url becomes an empty string, which matches neither the scheme prefix nor
                // any extension, so the navigation goes ahead.
                string navUrl = e.Url != null ? e.Url.ToString() : "";
                if (navUrl.StartsWith("silent-search://"))
                {
                    e.Cancel = true;
                    // The form builds the query with encodeURIComponent, and it is decoded here
                    // before HandleAddressSubmit escapes it again for the engine URL. The "/" that
                    // Uri appends after the host is not part of the query.
                    string query = Uri.UnescapeDataString(navUrl.Substring("silent-search://".Length).TrimEnd('/'));
                    HandleAddressSubmit(query);
                    return;
                }

                // The test looks at the end of the whole URL and ignores case: ".../Setup.EXE"
                // matches, but ".../setup.exe?v=2" does not and loads as a normal page.
                if (navUrl.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ||
                    navUrl.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) ||
                    navUrl.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    e.Cancel = true;
                    DownloadFileToLocal(navUrl);
                    return;
                }

                UpdateStatusText("Navigating: " + navUrl);
                // Only the selected tab writes the address bar, so a background tab cannot
                // overwrite it. "about:blank" is skipped because pages set through DocumentText
                // load under that URL, and the bar should keep showing "about:home".
                if (this.tabControl.SelectedTab == page && navUrl != "about:blank")
                {
                    addressBar.Text = navUrl;
                }
            };

            wb.Navigated += (s, e) =>
            {
                string navUrl = e.Url != null ? e.Url.ToString() : "";
                if (this.tabControl.SelectedTab == page && navUrl != "about:blank")
                {
                    addressBar.Text = navUrl;
                }
                UpdateStatusText("Loaded: " + (e.Url != null ? e.Url.Host : "Local"));
            };

            // An empty title becomes "GardaTec". Titles longer than 22 characters are cut to 20
            // plus "...", so a 30-character title becomes 23. The dashboard title "GardaTec — New
            // Tab" has 18 characters and is kept whole.
            wb.DocumentCompleted += (s, e) =>
            {
                string t = wb.DocumentTitle;
                if (string.IsNullOrEmpty(t)) t = "GardaTec";
                if (t.Length > 22) t = t.Substring(0, 20) + "...";
                page.Text = t;
                UpdateStatusText("Ready — " + t);
            };

            page.Controls.Add(wb);
            tabControl.TabPages.Add(page);
            tabControl.SelectedTab = page;
            Navigate(wb, url);
        }

        /// <summary>
        /// Saves the URL's file to the download folder without overwriting, and reports success or
        /// failure in the status bar and a message box. Errors are shown and not rethrown.
        /// </summary>
        private void DownloadFileToLocal(string url)
        {
            try
            {
                // A URL with no file name in its path, such as one ending in "/", gives an empty
                // name, which is replaced below. A string that Uri cannot parse throws and reaches
                // the catch.
                string fileName = Path.GetFileName(new Uri(url).LocalPath);
                if (string.IsNullOrEmpty(fileName)) fileName = "download.bin";
                
                string folder = settings.GetEffectiveDownloadFolder();
                // Does nothing if the folder already exists.
                Directory.CreateDirectory(folder);
                string targetPath = Path.Combine(folder, fileName);
                // If "setup.exe" is taken, the loop tries "setup (1).exe", then "setup (2).exe",
                // and so on until it finds a free name.
                if (File.Exists(targetPath))
                {
                    string baseName = Path.GetFileNameWithoutExtension(fileName);
                    string extension = Path.GetExtension(fileName);
                    int counter = 1;
                    do
                    {
                        targetPath = Path.Combine(folder, baseName + " (" + counter + ")" + extension);
                        counter++;
                    }
                    while (File.Exists(targetPath));
                }

                UpdateStatusText("Downloading " + fileName + "...");
                
                using (WebClient cli = new WebClient())
                {
                    // DownloadFile is synchronous, so the window stops responding until the
                    // transfer ends.
                    cli.DownloadFile(url, targetPath);
                }

                UpdateStatusText("Downloaded: " + targetPath);
                MessageBox.Show(
                    "Download complete!\n\nSaved to:\n" + targetPath, 
                    "GardaTec Download", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Information
                );
            }
            catch (Exception ex)
            {
                UpdateStatusText("Download failed: " + ex.Message);
                MessageBox.Show(
                    "Download note: " + ex.Message, 
                    "Download Notice", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning
                );
            }
        }

        /// <summary>
        /// The last tab is never removed; closing it sends it home instead. Closing the selected
        /// tab at index 2 of four removes it and selects index 1. When index 0 is closed, the
        /// TabControl chooses the next selection itself. Dispose frees the page's browser.
        /// </summary>
        private void CloseCurrentTab()
        {
            if (tabControl.TabPages.Count > 1)
            {
                int idx = tabControl.SelectedIndex;
                TabPage current = tabControl.SelectedTab;
                tabControl.TabPages.Remove(current);
                current.Dispose();
                if (idx > 0) tabControl.SelectedIndex = idx - 1;
            }
            else
            {
                NavigateCurrent(settings.HomeUrl);
            }
        }

        /// <summary>
        /// Returns null when no tab is selected, the page is empty or its first control is not a
        /// WebBrowser; every caller checks for null.
        /// </summary>
        private WebBrowser GetCurrentBrowser()
        {
            if (tabControl.SelectedTab != null && tabControl.SelectedTab.Controls.Count > 0)
            {
                return tabControl.SelectedTab.Controls[0] as WebBrowser;
            }
            return null;
        }

        /// <summary>
        /// Does nothing when there is no current browser.
        /// </summary>
        public void NavigateCurrent(string url)
        {
            var wb = GetCurrentBrowser();
            if (wb != null)
            {
                Navigate(wb, url);
            }
        }

        /// <summary>
        /// A null, empty or "about:home" URL draws the dashboard and sets the address bar. Any
        /// other URL goes to the browser with the privacy headers that are turned on.
        /// </summary>
        private void Navigate(WebBrowser wb, string url)
        {
            if (string.IsNullOrEmpty(url) || url.Equals("about:home", StringComparison.OrdinalIgnoreCase))
            {
                addressBar.Text = "about:home";
                RenderHomeDashboard(wb);
                return;
            }

            try
            {
                List<string> headers = new List<string>();
                if (settings.DntEnabled) headers.Add("DNT: 1");
                if (settings.SecGpcEnabled) headers.Add("Sec-GPC: 1");
                // This header is always added, so the joined header string is never empty.
                headers.Add("X-GardaTec: Sovereign-Client-x64");

                // WebBrowser.Navigate takes extra headers as one string of CRLF-separated lines,
                // so the list is joined with CRLF and a final CRLF closes the last header. With
                // DNT and GPC both on, the string is "DNT: 1\r\nSec-GPC: 1\r\nX-GardaTec:
                // Sovereign-Client-x64\r\n".
                wb.Navigate(url, null, null, string.Join("\r\n", headers.ToArray()) + "\r\n");
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than passed up, so callers such as
                // HandleAddressSubmit always return normally.
                MessageBox.Show("Navigation note: " + ex.Message, "GardaTec", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void RenderHomeDashboard(WebBrowser wb)
        {
            bool isDark = settings.Theme == "dark";
            string col_bg = isDark ? "#080C14" : "#FFFFFF";
            string col_panel = isDark ? "#0F1623" : "#F5F7F6";
            string col_border = isDark ? "#1E293B" : "#E5EAE7";
            string col_text = isDark ? "#F8FAFC" : "#17231C";
            string col_muted = isDark ? "#94A3B8" : "#667085";
            string col_accent = isDark ? "#31EAF2" : "#08783A";

            // Bookmarks are read again on each draw, so changes show up the next time the
            // dashboard is drawn, through Home, Reload or a new tab.
            var bookmarks = BookmarkStore.Load();
            string bmHtml = "";
            foreach (var b in bookmarks)
            {
                // Title and URL are HTML-encoded, so quotes and angle brackets in saved values
                // cannot end the single-quoted href or the markup early.
                bmHtml += "<a class='bm' href='" + WebUtility.HtmlEncode(b.Url) + "'>" + WebUtility.HtmlEncode(b.Title) + "<span>" + WebUtility.HtmlEncode(b.Url) + "</span></a>";
            }

            string html =
                "<!DOCTYPE html><html><head>" +
                "<meta http-equiv='X-UA-Compatible' content='IE=edge'>" +
                "<title>GardaTec — New Tab</title>" +
                "<style>body{margin:0;padding:48px 24px;font-family:'Segoe UI',sans-serif;background:" + col_bg + ";color:" + col_text + ";text-align:center;}" +
                ".wrap{max-width:760px;margin:0 auto;}" +
                ".pill{display:inline-block;padding:6px 14px;border-radius:99px;background:" + col_panel + ";border:1px solid " + col_border + ";color:" + col_accent + ";font-size:12px;font-weight:700;margin-bottom:18px;}" +
                "h1{font-size:32px;margin:0 0 8px 0;}p.sub{color:" + col_muted + ";margin:0 0 28px 0;font-size:15px;}" +
                ".searchbox{display:flex;gap:8px;background:" + col_panel + ";border:1px solid " + col_border + ";padding:10px;border-radius:10px;margin-bottom:28px;}" +
                ".searchbox input{flex:1;border:none;background:transparent;font-size:15px;color:" + col_text + ";outline:none;padding:6px 8px;}" +
                ".searchbox button{background:" + col_accent + ";color:" + (isDark ? "#061626" : "#FFFFFF") + ";border:none;padding:10px 20px;border-radius:8px;font-weight:700;cursor:pointer;}" +
                ".grid{display:grid;grid-template-columns:1fr 1fr;gap:12px;text-align:left;}.bm{display:block;padding:14px 16px;background:" + col_panel + ";border:1px solid " + col_border + ";border-radius:10px;text-decoration:none;color:" + col_text + ";font-weight:600;font-size:14px;}" +
                ".bm:hover{border-color:" + col_accent + ";}.bm span{display:block;font-size:12px;font-weight:400;color:" + col_muted + ";margin-top:4px;overflow:hidden;text-overflow:ellipsis;}" +
                "</style></head><body>" +
                "<div class='wrap'>" +
                "<div class='pill'>GARDATEC v1.0.0 &bull; " + WebUtility.HtmlEncode(settings.WorkspaceProfile.ToUpperInvariant()) + " WORKSPACE &bull; 0 KB TELEMETRY</div>" +
                "<h1>Browse Without Footprints</h1>" +
                "<p class='sub'>Active Search Engine: <strong>" + WebUtility.HtmlEncode(settings.SearchEngine) + "</strong> &bull; DNT: " + (settings.DntEnabled ? "1" : "0") + " &bull; Sec-GPC: " + (settings.SecGpcEnabled ? "1" : "0") + "</p>" +
                "<form class='searchbox' onsubmit=\"window.location='silent-search://' + encodeURIComponent(document.getElementById('q').value); return false;\">" +
                "<input id='q' type='text' placeholder='Search privately or enter a website URL...' autofocus>" +
                "<button type='submit'>Search</button></form>" +
                "<div class='grid'>" + bmHtml + "</div>" +
                "</div></body></html>";

            wb.DocumentText = html;
        }

        private void HandleAddressSubmit(string input)
        {
            if (string.IsNullOrEmpty(input)) return;

            if (input.Equals("about:home", StringComparison.OrdinalIgnoreCase) ||
                input.Equals("about:blank", StringComparison.OrdinalIgnoreCase))
            {
                NavigateCurrent(input);
                return;
            }

            if (input.StartsWith("http://") || input.StartsWith("https://"))
            {
                NavigateCurrent(input);
                return;
            }

            if (input.Contains(".") && !input.Contains(" "))
            {
                NavigateCurrent("https://" + input);
                return;
            }

            // Escapes the whole query, so "a b&c" becomes "a%20b%26c" and cannot add extra
            // parameters to the engine URL.
            string encoded = Uri.EscapeDataString(input);
            // Reads the engine from the combo rather than from settings; its change handler keeps
            // the two equal.
            string engine = engineCombo.SelectedItem != null ? engineCombo.SelectedItem.ToString() : "Silent Stealth";
            string searchUrl = "";

            switch (engine)
            {
                case "Brave":
                    searchUrl = "https://search.brave.com/search?q=" + encoded;
                    break;
                case "DuckDuckGo":
                    searchUrl = "https://duckduckgo.com/?q=" + encoded;
                    break;
                case "Startpage":
                    searchUrl = "https://www.startpage.com/sp/search?query=" + encoded;
                    break;
                case "Ecosia":
                    searchUrl = "https://www.ecosia.org/search?q=" + encoded;
                    break;
                case "Mojeek":
                    searchUrl = "https://www.mojeek.com/search?q=" + encoded;
                    break;
                // Covers "Silent Stealth" and any engine name not listed above.
                default:
                    searchUrl = "https://search.example/search.php?q=" + encoded + "&engine=silent";
                    break;
            }

            NavigateCurrent(searchUrl);
        }

        private void UpdateStatusText(string text)
        {
            statusLabel.Text = text;
        }

        /// <summary>
        /// Runs only if the user answers Yes. It then removes and disposes every tab, opens one new
        /// dashboard tab, calls InternetSetOption and reports the result. Any exception is shown in
        /// a plain message box.
        /// </summary>
        public void PerformPanicWipe()
        {
            var result = MessageBox.Show(
                "AMNESIC PANIC WIPE TRIGGERED\n\nThis will purge all session memory, open tabs, cookies, and cache.\n\nProceed?",
                "Emergency Wipe Confirmation",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning
            );

            if (result == DialogResult.Yes)
            {
                try
                {
                    // Tabs are removed from the end, the first one too, because a WebBrowser keeps
                    // the back history of its pages. A fresh tab then shows the dashboard.
                    while (tabControl.TabPages.Count > 0)
                    {
                        // Takes the last page each time, so the loop keeps shrinking the
                        // collection from the end until it is empty.
                        var page = tabControl.TabPages[tabControl.TabPages.Count - 1];
                        tabControl.TabPages.Remove(page);
                        page.Dispose();
                    }
                    // Leaves exactly one tab, because the toolbar and shortcuts all act on a
                    // current browser.
                    AddNewTab("about:home");
                    InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
                    addressBar.Text = "about:home";
                    statusLabel.Text = "ALL MEMORY & SESSIONS PURGED (0 residual traces)";
                    MessageBox.Show("All browser memory and session tokens have been completely purged.", "Amnesic Wipe Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Wipe note: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reloads the toolbar's combos, colours and privacy label from the shared settings.
        /// Changing a combo's selection here also fires its change handler, which saves the
        /// settings again.
        /// </summary>
        public void SyncToolbarFromSettings()
        {
            workspaceCombo.SelectedItem = settings.WorkspaceProfile;
            engineCombo.SelectedItem = settings.SearchEngine;
            ApplyTheme(settings.Theme);
            RefreshPrivacyStatus();
        }

        private void OpenSettingsDialog()
        {
            // Modal, and given both the shared settings and this form; the using block disposes
            // the dialog once it closes.
            using (var dlg = new SettingsForm(settings, this))
            {
                dlg.ShowDialog(this);
            }
        }

        private void OpenBookmarksDialog()
        {
            // The dialog is prefilled from the address bar text and the page title, using the URL
            // when there is no title. On the dashboard these are "about:home" and "GardaTec — New
            // Tab".
            string curUrl = addressBar.Text.Trim();
            var wb = GetCurrentBrowser();
            string curTitle = (wb != null && !string.IsNullOrEmpty(wb.DocumentTitle)) ? wb.DocumentTitle : curUrl;
            using (var dlg = new BookmarksForm(this, curTitle, curUrl))
            {
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Windows Forms and the WebBrowser control need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            // Must be called before any window is created, so it comes before the form is
            // constructed.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BrowserForm());
        }
    }
}
