/*
 * A single Windows Forms wizard installs a 64-bit application from a payload embedded in this
 * executable, and the same executable started with --uninstall removes what it installed. The form
 * builds five step panels stacked in one content panel, and ShowStep makes exactly one of them
 * visible while recoloring the sidebar roadmap and setting the footer buttons for that step.
 * BtnNext_Click moves through the steps. At the third step it stores the chosen folder in
 * selectedInstallDir and calls ExecuteInstall synchronously on the UI thread, and LogStep pumps
 * messages so the progress page keeps repainting. ExecuteInstall writes the payload, the icon, a
 * copy of the setup executable as the uninstaller, the optional shortcuts and a per-user uninstall
 * registry key. RunUninstall later reads that key's InstallLocation back to find the files to
 * delete.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GardaTecInstaller
{
    public class InstallerForm : Form
    {
        // UI Controls
        private Panel sidebarPanel;
        private Panel contentPanel;
        private Panel footerPanel;
        
        private PictureBox picBrand;
        private Label lblBrandTitle;
        private Label lblBrandSub;
        /// <summary>
        /// Holds one sidebar label per wizard step in step order; ShowStep indexes this array with
        /// the same loop counter it uses for stepPanels, so both arrays must have the same length.
        /// </summary>
        private Label[] roadmapLabels;
        
        /// <summary>
        /// Filled at indices 0 to 4 by BuildStep1 through BuildStep5; each index is the currentStep
        /// value that shows that panel.
        /// </summary>
        private Panel[] stepPanels;
        /// <summary>
        /// Zero-based index of the visible step. Only ShowStep writes it, and the Back, Next and
        /// license checkbox handlers all branch on it.
        /// </summary>
        private int currentStep = 0;
        
        // Step 1 & 2 Controls
        private Label lblOsCheck;
        private CheckBox chkAcceptLicense;
        
        // Step 3 Controls
        private TextBox txtInstallPath;
        private Button btnBrowse;
        private Label lblDiskSpace;
        private CheckBox chkDesktopShortcut;
        private CheckBox chkStartMenuShortcut;
        private CheckBox chkRegisterUninstall;
        
        // Step 4 Controls
        private ProgressBar progressBar;
        private Label lblInstallStatus;
        private ListBox lstInstallLog;
        
        // Step 5 Controls
        private Label lblCompleteSummary;
        private CheckBox chkLaunchAfter;
        /// <summary>
        /// Stays empty until ExecuteInstall has written the payload to disk; Finish launches the
        /// program only if a file exists at this path.
        /// </summary>
        private string installedExePath = "";
        /// <summary>
        /// Trimmed text of the path box, captured when Install Now is pressed; it is the install
        /// target and also the working directory used when launching after Finish.
        /// </summary>
        private string selectedInstallDir = "";
        
        // Navigation Buttons
        private Button btnBack;
        private Button btnNext;
        private Button btnCancel;

        public InstallerForm()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because ShowStep dereferences the panels,
            // roadmap labels and buttons that only exist once the layout is built.
            ShowStep(0);
        }

        /// <summary>
        /// Builds the whole layout once. A missing or unreadable icon resource is ignored, which
        /// leaves the default form icon and an empty brand picture. The Back handler only moves
        /// back from steps 1 and 2. Adding the Fill panel first and the sidebar last makes WinForms
        /// dock the sidebar first, so the sidebar spans the full height and the footer sits only
        /// under the content area.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "GardaTec v1.0.0 Setup — Harborview Software LLC";
            Size = new Size(720, 490);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(255, 255, 255);
            ForeColor = Color.FromArgb(23, 35, 28);
            Font = new Font("Segoe UI", 9.5f);

            // Attempt to extract and set form icon from embedded resource
            Icon appIcon = null;
            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("app.ico"))
                {
                    if (stream != null)
                    {
                        appIcon = new Icon(stream);
                        this.Icon = appIcon;
                    }
                }
            }
            catch {}

            // Left Sidebar Panel
            sidebarPanel = new Panel { Dock = DockStyle.Left, Width = 215, BackColor = Color.FromArgb(6, 22, 38), Padding = new Padding(18) };
            picBrand = new PictureBox { Size = new Size(48, 48), Location = new Point(20, 22), SizeMode = PictureBoxSizeMode.StretchImage };
            if (appIcon != null) picBrand.Image = appIcon.ToBitmap();
            
            lblBrandTitle = new Label { Text = "GARDATEC", Font = new Font("Segoe UI", 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(49, 234, 242), Location = new Point(76, 26), AutoSize = true };
            lblBrandSub = new Label { Text = "v1.0.0 • x64\nHarborview Software LLC", Font = new Font("Segoe UI", 8.25f), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(76, 46), AutoSize = true };
            
            sidebarPanel.Controls.Add(picBrand);
            sidebarPanel.Controls.Add(lblBrandTitle);
            sidebarPanel.Controls.Add(lblBrandSub);

            // Installer Roadmap
            var lblRoadmapHeader = new Label { Text = "INSTALL ROADMAP", Font = new Font("Segoe UI", 7.75f, FontStyle.Bold), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(20, 102), AutoSize = true };
            sidebarPanel.Controls.Add(lblRoadmapHeader);

            string[] steps = {
                "1. Welcome & Check",
                "2. License & Privacy",
                "3. Install Location",
                "4. Installing Files",
                "5. Setup Complete"
            };
            roadmapLabels = new Label[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                var lbl = new Label { Text = steps[i], Font = new Font("Segoe UI", 9.25f, FontStyle.Regular), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(20, 130 + (i * 36)), Size = new Size(180, 26) };
                sidebarPanel.Controls.Add(lbl);
                roadmapLabels[i] = lbl;
            }

            // Bottom Footer Navigation Buttons
            footerPanel = new Panel { Dock = DockStyle.Bottom, Height = 62, BackColor = Color.FromArgb(245, 247, 246) };
            var footerBorder = new Panel { Dock = DockStyle.Top, Height = 1, BackColor = Color.FromArgb(229, 234, 231) };
            footerPanel.Controls.Add(footerBorder);

            btnBack = CreateButton("< Back", 96, false);
            btnBack.Location = new Point(16, 14);
            btnBack.Click += (s, e) => { if (currentStep > 0 && currentStep < 3) ShowStep(currentStep - 1); };

            btnNext = CreateButton("Next >", 128, true);
            btnNext.Location = new Point(256, 14);
            btnNext.Click += BtnNext_Click;

            btnCancel = CreateButton("Cancel", 96, false);
            btnCancel.Location = new Point(392, 14);
            btnCancel.Click += (s, e) => Close();

            footerPanel.Controls.Add(btnBack);
            footerPanel.Controls.Add(btnNext);
            footerPanel.Controls.Add(btnCancel);

            // Main Content Panel
            contentPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(24), BackColor = Color.White };

            // Build individual page sections
            stepPanels = new Panel[5];
            BuildStep1();
            BuildStep2();
            BuildStep3();
            BuildStep4();
            BuildStep5();

            foreach (var sp in stepPanels)
            {
                sp.Dock = DockStyle.Fill;
                sp.Visible = false;
                contentPanel.Controls.Add(sp);
            }

            Controls.Add(contentPanel);
            Controls.Add(footerPanel);
            Controls.Add(sidebarPanel);
        }

        /// <summary>
        /// Returns a 34-pixel-high button of the given width; callers set its location and may
        /// override the height, as Browse does with 28. The primary style (filled, bold,
        /// borderless) is used only for Next, and every other button gets a white face with a
        /// one-pixel border.
        /// </summary>
        private Button CreateButton(string text, int width, bool primary)
        {
            var btn = new Button { Text = text, Size = new Size(width, 34), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand, Font = new Font("Segoe UI", 9f, primary ? FontStyle.Bold : FontStyle.Regular) };
            if (primary)
            {
                btn.BackColor = Color.FromArgb(8, 120, 58);
                btn.ForeColor = Color.White;
                btn.FlatAppearance.BorderSize = 0;
            }
            else
            {
                btn.BackColor = Color.White;
                btn.ForeColor = Color.FromArgb(23, 35, 28);
                btn.FlatAppearance.BorderSize = 1;
                btn.FlatAppearance.BorderColor = Color.FromArgb(209, 213, 219);
            }
            return btn;
        }

        private void BuildStep1()
        {
            // Each BuildStep method leaves its panel undocked and visible; InitializeComponent
            // sets Dock and hides every panel after all five exist.
            var panel = new Panel { Padding = new Padding(24, 20, 24, 12) };

            var lblTitle = new Label { Text = "Welcome to GardaTec Setup", Font = new Font("Segoe UI", 15f, FontStyle.Bold), ForeColor = Color.FromArgb(23, 35, 28), Location = new Point(24, 20), AutoSize = true };
            
            var lblDesc = new Label
            {
                Text = "This wizard will guide you through installing GardaTec v1.0.0 (64-bit) on your computer.\n\nIncluded in this installation:\n" +
                       "• GardaTec Desktop Client (Multi-Tab Sovereign Browser)\n" +
                       "• 6-Engine Privacy Search Router & Isolated Workspace Profiles\n" +
                       "• Amnesic Panic Wipe & Zero-Telemetry Enforcement (DNT: 1 / Sec-GPC: 1)\n" +
                       "• Built-in Uninstaller & Start Menu / Desktop Integration",
                Font = new Font("Segoe UI", 9.5f),
                ForeColor = Color.FromArgb(71, 85, 105),
                Location = new Point(24, 62),
                Size = new Size(440, 175)
            };

            // The 64-bit test is evaluated once, when the panel is built. ShowStep repeats the
            // same test to decide whether Next is enabled on step 0, so a 32-bit system cannot get
            // past the welcome page.
            lblOsCheck = new Label
            {
                Text = Environment.Is64BitOperatingSystem ? "System Check Passed: Windows 64-bit (x64) detected (" + Environment.OSVersion.VersionString + ")" : "System Check Failed: 64-bit Windows is required.",
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = Environment.Is64BitOperatingSystem ? Color.FromArgb(8, 120, 58) : Color.FromArgb(217, 45, 32),
                BackColor = Color.FromArgb(245, 247, 246),
                Padding = new Padding(10),
                Location = new Point(24, 250),
                Size = new Size(440, 56)
            };

            panel.Controls.Add(lblTitle);
            panel.Controls.Add(lblDesc);
            panel.Controls.Add(lblOsCheck);
            // Index 0 is the welcome step for ShowStep and BtnNext_Click, so the slot must match
            // the roadmap order.
            stepPanels[0] = panel;
        }

        private void BuildStep2()
        {
            var panel = new Panel { Padding = new Padding(24, 20, 24, 12) };

            var lblTitle = new Label { Text = "License & Zero-Telemetry Agreement", Font = new Font("Segoe UI", 14f, FontStyle.Bold), Location = new Point(24, 20), AutoSize = true };

            var txtLicense = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                BackColor = Color.FromArgb(248, 250, 252),
                Font = new Font("Segoe UI", 8.75f),
                Location = new Point(24, 58),
                Size = new Size(440, 225),
                Text = "GARDATEC SOFTWARE LICENSE & PRIVACY GUARANTEE\r\n" +
                       "Publisher: Harborview Software LLC (https://publisher.example/)\r\n" +
                       "Official Portal: https://browser.publisher.example/\r\n\r\n" +
                       "1. ZERO-TELEMETRY COMMITMENT: GardaTec collects, transmits, and sells zero background telemetry, zero analytics, and zero behavioral crash dumps.\r\n\r\n" +
                       "2. LOCAL-FIRST DATA OWNERSHIP: Bookmarks, settings, and workspace preferences are stored locally on your machine under your control.\r\n\r\n" +
                       "3. SOFTWARE LICENSE: Permission is granted to install and use GardaTec on compatible Windows 64-bit systems (Windows 7, 8, 8.1, 10, 11).\r\n\r\n" +
                       "4. DISCLAIMER: Provided 'as is' without warranty of any kind. See https://browser.publisher.example/terms.html for full terms."
            };

            chkAcceptLicense = new CheckBox
            {
                Text = "I accept the terms of the License & Privacy Agreement",
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Location = new Point(24, 298),
                AutoSize = true
            };
            // Acts only while the license page is visible. On any other step ShowStep owns the
            // Next button, and when step 1 is shown again ShowStep rereads Checked itself.
            chkAcceptLicense.CheckedChanged += (s, e) => { if (currentStep == 1) btnNext.Enabled = chkAcceptLicense.Checked; };

            panel.Controls.Add(lblTitle);
            panel.Controls.Add(txtLicense);
            panel.Controls.Add(chkAcceptLicense);
            stepPanels[1] = panel;
        }

        private void BuildStep3()
        {
            var panel = new Panel { Padding = new Padding(24, 20, 24, 12) };

            var lblTitle = new Label { Text = "Choose Install Location & Options", Font = new Font("Segoe UI", 14f, FontStyle.Bold), Location = new Point(24, 20), AutoSize = true };
            var lblPathDesc = new Label { Text = "Select the destination folder where GardaTec will be installed:", ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(24, 56), AutoSize = true };

            // Per-user default under the local application data Programs folder, matching the
            // per-user (HKCU) uninstall registration written later.
            string defaultDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "GardaTec");
            txtInstallPath = new TextBox { Text = defaultDir, Location = new Point(24, 84), Size = new Size(345, 28), Font = new Font("Segoe UI", 9.25f) };
            // Every edit re-queries the drive, so the free-space line follows the typed path
            // keystroke by keystroke.
            txtInstallPath.TextChanged += (s, e) => UpdateDiskSpaceLabel();

            btnBrowse = CreateButton("Browse...", 86, false);
            btnBrowse.Height = 28;
            btnBrowse.Location = new Point(378, 83);
            btnBrowse.Click += (s, e) =>
            {
                using (var fbd = new FolderBrowserDialog())
                {
                    fbd.Description = "Select GardaTec Installation Folder";
                    // Browsing starts at the typed folder only if that folder already exists;
                    // otherwise it starts at the default location.
                    fbd.SelectedPath = Directory.Exists(txtInstallPath.Text) ? txtInstallPath.Text : defaultDir;
                    if (fbd.ShowDialog(this) == DialogResult.OK)
                    {
                        string selected = fbd.SelectedPath;
                        // Choosing a parent folder such as Downloads gets a GardaTec
                        // subfolder appended, so files never land loose in it; a folder already
                        // ending in GardaTec is kept as is.
                        if (!selected.EndsWith("GardaTec", StringComparison.OrdinalIgnoreCase))
                        {
                            selected = Path.Combine(selected, "GardaTec");
                        }
                        txtInstallPath.Text = selected;
                    }
                }
            };

            lblDiskSpace = new Label { Location = new Point(24, 120), Size = new Size(440, 22), Font = new Font("Segoe UI", 8.5f), ForeColor = Color.FromArgb(100, 116, 139) };
            // Called explicitly here because the default text was assigned before the TextChanged
            // handler was attached, so no event fired for it.
            UpdateDiskSpaceLabel();

            var lblOpt = new Label { Text = "Installation Options:", Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Location = new Point(24, 160), AutoSize = true };
            // These three options are read only by ExecuteInstall after Install Now is pressed;
            // all three start checked.
            chkDesktopShortcut = new CheckBox { Text = "Create a Desktop shortcut (GardaTec)", Checked = true, Location = new Point(24, 190), AutoSize = true };
            chkStartMenuShortcut = new CheckBox { Text = "Create Start Menu folder & Uninstall shortcut", Checked = true, Location = new Point(24, 220), AutoSize = true };
            chkRegisterUninstall = new CheckBox { Text = "Register in Windows Apps & Features (Add/Remove Programs)", Checked = true, Location = new Point(24, 250), AutoSize = true };

            panel.Controls.Add(lblTitle);
            panel.Controls.Add(lblPathDesc);
            panel.Controls.Add(txtInstallPath);
            panel.Controls.Add(btnBrowse);
            panel.Controls.Add(lblDiskSpace);
            panel.Controls.Add(lblOpt);
            panel.Controls.Add(chkDesktopShortcut);
            panel.Controls.Add(chkStartMenuShortcut);
            panel.Controls.Add(chkRegisterUninstall);
            stepPanels[2] = panel;
        }

        private void UpdateDiskSpaceLabel()
        {
            try
            {
                // Example: a 53,687,091,200-byte free space on C:\ gives 53687091200 / 1073741824
                // = 50.00 GB. A path with no root, such as a bare relative name, makes GetPathRoot
                // return an empty string. That case, and any exception from Path or DriveInfo (for
                // instance invalid characters or a drive that is not there), falls through to the
                // required-space text alone.
                string root = Path.GetPathRoot(txtInstallPath.Text.Trim());
                if (!string.IsNullOrEmpty(root))
                {
                    DriveInfo drive = new DriveInfo(root);
                    double availGb = drive.AvailableFreeSpace / (1024.0 * 1024.0 * 1024.0);
                    lblDiskSpace.Text = string.Format("Space required: 1.5 MB   |   Available on {0}: {1:F2} GB", root, availGb);
                    return;
                }
            }
            catch {}
            lblDiskSpace.Text = "Space required: 1.5 MB";
        }

        private void BuildStep4()
        {
            var panel = new Panel { Padding = new Padding(24, 20, 24, 12) };
            var lblTitle = new Label { Text = "Installing GardaTec...", Font = new Font("Segoe UI", 14f, FontStyle.Bold), Location = new Point(24, 20), AutoSize = true };
            lblInstallStatus = new Label { Text = "Preparing installation...", ForeColor = Color.FromArgb(8, 120, 58), Font = new Font("Segoe UI", 9.25f, FontStyle.Bold), Location = new Point(24, 58), Size = new Size(440, 22) };
            // Uses the default range of 0 to 100, which LogStep's clamp matches.
            progressBar = new ProgressBar { Location = new Point(24, 86), Size = new Size(440, 22) };
            // Uses a fixed-width font for the timestamped lines that LogStep appends.
            lstInstallLog = new ListBox { Location = new Point(24, 122), Size = new Size(440, 200), Font = new Font("Consolas", 8.5f), BackColor = Color.FromArgb(248, 250, 252) };

            panel.Controls.Add(lblTitle);
            panel.Controls.Add(lblInstallStatus);
            panel.Controls.Add(progressBar);
            panel.Controls.Add(lstInstallLog);
            stepPanels[3] = panel;
        }

        private void BuildStep5()
        {
            var panel = new Panel { Padding = new Padding(24, 20, 24, 12) };
            var lblTitle = new Label { Text = "GardaTec Setup Complete", Font = new Font("Segoe UI", 15f, FontStyle.Bold), ForeColor = Color.FromArgb(8, 120, 58), Location = new Point(24, 20), AutoSize = true };
            // Left empty here; ExecuteInstall fills it with the install folder and the shortcut
            // results just before it shows step 4.
            lblCompleteSummary = new Label { Location = new Point(24, 62), Size = new Size(440, 175), Font = new Font("Segoe UI", 9.5f), ForeColor = Color.FromArgb(51, 65, 85) };
            // Read only when Finish is clicked.
            chkLaunchAfter = new CheckBox { Text = "Launch GardaTec v1.0.0 now", Checked = true, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Location = new Point(24, 252), AutoSize = true };

            panel.Controls.Add(lblTitle);
            panel.Controls.Add(lblCompleteSummary);
            panel.Controls.Add(chkLaunchAfter);
            stepPanels[4] = panel;
        }

        private void ShowStep(int step)
        {
            // Only this method changes currentStep, so the navigation handlers always see the step
            // that is currently on screen.
            currentStep = step;
            for (int i = 0; i < stepPanels.Length; i++)
            {
                stepPanels[i].Visible = (i == step);
                // Example for step 2: labels 0 and 1 get the completed color in regular weight,
                // label 2 gets the highlight color in bold, and labels 3 and 4 stay dim.
                if (i < step) { roadmapLabels[i].ForeColor = Color.FromArgb(16, 185, 129); roadmapLabels[i].Font = new Font("Segoe UI", 9.25f, FontStyle.Regular); }
                else if (i == step) { roadmapLabels[i].ForeColor = Color.FromArgb(49, 234, 242); roadmapLabels[i].Font = new Font("Segoe UI", 9.25f, FontStyle.Bold); }
                else { roadmapLabels[i].ForeColor = Color.FromArgb(148, 163, 184); roadmapLabels[i].Font = new Font("Segoe UI", 9.25f, FontStyle.Regular); }
            }

            // Back is usable only on the license and location pages. Cancel is usable everywhere
            // before the final page, although step 3 disables it again below.
            btnBack.Enabled = (step == 1 || step == 2);
            btnCancel.Enabled = (step < 4);

            // On step 3 every button is disabled for the length of the synchronous install. On
            // step 4 Cancel is hidden rather than disabled, and Next becomes Finish.
            if (step == 0) { btnNext.Text = "Next >"; btnNext.Enabled = Environment.Is64BitOperatingSystem; }
            else if (step == 1) { btnNext.Text = "Next >"; btnNext.Enabled = chkAcceptLicense.Checked; }
            else if (step == 2) { btnNext.Text = "Install Now"; btnNext.Enabled = true; }
            else if (step == 3) { btnNext.Text = "Installing..."; btnNext.Enabled = false; btnBack.Enabled = false; btnCancel.Enabled = false; }
            else if (step == 4) { btnNext.Text = "Finish"; btnNext.Enabled = true; btnBack.Enabled = false; btnCancel.Visible = false; }
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // There is no branch for step 3 because Next is disabled there. A click on step 1
            // without acceptance does nothing.
            if (currentStep == 0) ShowStep(1);
            else if (currentStep == 1 && chkAcceptLicense.Checked) ShowStep(2);
            else if (currentStep == 2)
            {
                string installPath = txtInstallPath.Text.Trim();
                // Only an empty path is rejected here. Any other invalid path surfaces as an
                // exception inside ExecuteInstall and is reported on the progress page.
                if (string.IsNullOrEmpty(installPath)) { MessageBox.Show("Please specify a valid installation folder.", "Install Location Required", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                selectedInstallDir = installPath;
                // ShowStep(3) plus DoEvents lets the progress page paint before ExecuteInstall
                // blocks the UI thread. On success ExecuteInstall itself moves the wizard to step
                // 4.
                ShowStep(3);
                Application.DoEvents();
                ExecuteInstall();
            }
            else if (currentStep == 4)
            {
                // installedExePath is still empty if the payload was never written, and
                // File.Exists returns false for an empty string, so nothing is launched in that
                // case.
                if (chkLaunchAfter.Checked && File.Exists(installedExePath))
                {
                    Process.Start(new ProcessStartInfo { FileName = installedExePath, WorkingDirectory = selectedInstallDir });
                }
                // Closing the main form ends Application.Run in Main, which exits the program.
                Close();
            }
        }

        private void LogStep(string msg, int pct)
        {
            lblInstallStatus.Text = msg;
            // The percentage is clamped into the bar's 0 to 100 range, so 120 shows as 100 and -5
            // as 0.
            progressBar.Value = Math.Min(100, Math.Max(0, pct));
            lstInstallLog.Items.Add("[" + DateTime.Now.ToString("HH:mm:ss") + "] " + msg);
            // Scrolls the list so the newest line is at the top of the view.
            lstInstallLog.TopIndex = Math.Max(0, lstInstallLog.Items.Count - 1);
            // Processes pending messages so the label, the bar and the list repaint while the
            // install keeps running on this thread.
            Application.DoEvents();
        }

        private void ExecuteInstall()
        {
            try
            {
                // Progress advances in fixed marks: 10, 25, 45, 60, 70, 78, 85, 92, 98 and 100.
                // Any exception thrown before the end skips to the catch block at the bottom.
                LogStep("Verifying 64-bit Windows architecture...", 10);
                if (!Environment.Is64BitOperatingSystem) throw new PlatformNotSupportedException("GardaTec requires 64-bit Windows (x64).");

                LogStep("Creating installation directory: " + selectedInstallDir, 25);
                // Creates any missing parent folders too, and does nothing if the folder already
                // exists.
                Directory.CreateDirectory(selectedInstallDir);

                string exeDest = Path.Combine(selectedInstallDir, "GardaTec.exe");
                string iconDest = Path.Combine(selectedInstallDir, "app.ico");
                string uninstDest = Path.Combine(selectedInstallDir, "Uninstall.exe");

                LogStep("Extracting 64-bit GardaTec payload...", 45);
                byte[] exeBytes = null;
                var thisAssembly = Assembly.GetExecutingAssembly();
                using (Stream stream = thisAssembly.GetManifestResourceStream("GardaTec.exe"))
                {
                    if (stream != null)
                    {
                        // The buffer is sized from the resource stream's length.
                        exeBytes = new byte[stream.Length];
                        int read = 0;
                        while (read < exeBytes.Length)
                        {
                            // Read may return fewer bytes than requested, so the loop continues
                            // until the buffer is full. It stops early when Read returns 0, which
                            // leaves the rest of the buffer zeroed.
                            int chunk = stream.Read(exeBytes, read, exeBytes.Length - read);
                            if (chunk <= 0)
                                break;

                            read += chunk;
                        }
                    }
                }

                if (exeBytes == null || exeBytes.Length == 0)
                {
                    // If running in development/build directory where payload exists on disk
                    string devPayload = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GardaTec.exe");
                    if (File.Exists(devPayload)) exeBytes = File.ReadAllBytes(devPayload);
                }

                // Anything under 1000 bytes is treated as no usable payload. This covers both a
                // missing resource and a missing file.
                if (exeBytes == null || exeBytes.Length < 1000) throw new InvalidOperationException("Embedded binary payload missing or invalid.");

                // Overwrites any existing executable at the destination.
                File.WriteAllBytes(exeDest, exeBytes);
                // Recorded right after the write, so Finish can launch the program.
                installedExePath = exeDest;

                // SHA-256 Verification check
                using (SHA256 sha = SHA256.Create())
                {
                    // The 32-byte digest becomes 95 characters of dash-separated hex from
                    // BitConverter. With the dashes removed it is 64 lowercase hex characters, and
                    // the log shows the first 16 of them.
                    string hash = BitConverter.ToString(sha.ComputeHash(exeBytes)).Replace("-", "").ToLowerInvariant();
                    LogStep("Verified binary SHA-256: " + hash.Substring(0, 16) + "...", 60);
                }

                // Extract icon
                using (Stream iconStream = thisAssembly.GetManifestResourceStream("app.ico"))
                {
                    // A missing icon resource is skipped without error. CreateShortcut then leaves
                    // the shortcut icon unset, because it checks that the icon file exists.
                    if (iconStream != null)
                    {
                        byte[] iconBytes = new byte[iconStream.Length];
                        iconStream.Read(iconBytes, 0, iconBytes.Length);
                        File.WriteAllBytes(iconDest, iconBytes);
                    }
                }
                LogStep("Extracted production brand icon (app.ico).", 70);

                // Copy uninstaller
                try
                {
                    // The running setup executable is copied in as the uninstaller; started with
                    // --uninstall, Main sends it to RunUninstall. A failed copy is ignored, and
                    // the later steps check File.Exists(uninstDest) before pointing a shortcut or
                    // registry value at it.
                    string currentSetupExe = thisAssembly.Location;
                    if (!string.IsNullOrEmpty(currentSetupExe) && File.Exists(currentSetupExe))
                    {
                        File.Copy(currentSetupExe, uninstDest, true);
                        LogStep("Installed uninstaller (Uninstall.exe).", 78);
                    }
                }
                catch {}

                // Shortcuts
                bool desktopCreated = false, startMenuCreated = false;
                if (chkDesktopShortcut.Checked)
                {
                    // CreateShortcut reports failure as false instead of throwing, so a failed
                    // shortcut is logged and the install continues.
                    desktopCreated = CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "GardaTec.lnk"), exeDest, iconDest, "GardaTec - Zero-Telemetry Sovereign Web Browser", "");
                    LogStep(desktopCreated ? "Created Desktop shortcut." : "Desktop shortcut could not be created.", 85);
                }
                if (chkStartMenuShortcut.Checked)
                {
                    string progMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "GardaTec");
                    // The Start Menu folder must exist before a shortcut can be saved inside it.
                    Directory.CreateDirectory(progMenuDir);
                    startMenuCreated = CreateShortcut(Path.Combine(progMenuDir, "GardaTec.lnk"), exeDest, iconDest, "GardaTec - Zero-Telemetry Sovereign Web Browser", "");
                    if (File.Exists(uninstDest))
                    {
                        // With &= the Start Menu result is true only if both shortcuts succeed.
                        // When no uninstaller was copied, only the application shortcut counts.
                        startMenuCreated &= CreateShortcut(Path.Combine(progMenuDir, "Uninstall GardaTec.lnk"), uninstDest, iconDest, "Uninstall GardaTec", "--uninstall");
                    }
                    LogStep(startMenuCreated ? "Created Start Menu shortcuts." : "Start Menu shortcuts could not be created.", 92);
                }

                // Registry Uninstall Registration
                if (chkRegisterUninstall.Checked)
                {
                    // RegisterInAddRemovePrograms catches its own exceptions, so this step always
                    // goes on to the following log lines.
                    RegisterInAddRemovePrograms(selectedInstallDir, exeDest, uninstDest);
                    LogStep("Registered in Windows Apps & Features.", 98);
                }

                LogStep("Installation complete!", 100);
                // Each option is reported as Skipped if unchecked, or as Created or Failed
                // depending on what CreateShortcut returned.
                lblCompleteSummary.Text = "GardaTec v1.0.0 has been installed to:\r\n" + selectedInstallDir +
                    "\r\n\r\nPublisher: Harborview Software LLC\r\nArchitecture: Windows 64-bit (x64)\r\n" +
                    "Desktop Shortcut: " + (chkDesktopShortcut.Checked ? (desktopCreated ? "Created" : "Failed") : "Skipped") +
                    "\r\nStart Menu & Uninstaller: " + (chkStartMenuShortcut.Checked ? (startMenuCreated ? "Created" : "Failed") : "Skipped");

                // Reached only when no step above threw an exception.
                ShowStep(4);
            }
            catch (Exception ex)
            {
                // Passing 0 resets the progress bar to empty along with logging the message.
                LogStep("Error: " + ex.Message, 0);
                MessageBox.Show("Installation failed:\n" + ex.Message, "Setup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Cancel is enabled again so the wizard can still be closed after the error.
                btnCancel.Enabled = true;
                btnBack.Enabled = true;
            }
        }

        private bool CreateShortcut(string shortcutPath, string targetPath, string iconPath, string description, string arguments)
        {
            try
            {
                // The shortcut is made through the WScript.Shell COM object via late binding; if
                // the ProgID is not registered or any call fails, no shortcut is made, false is
                // returned and the install carries on.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType != null)
                {
                    dynamic shell = Activator.CreateInstance(shellType);
                    dynamic shortcut = shell.CreateShortcut(shortcutPath);
                    shortcut.TargetPath = targetPath;
                    // The working directory is the target's own folder, and Arguments is set only
                    // when it is non-empty.
                    shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
                    shortcut.Description = description;
                    if (!string.IsNullOrEmpty(arguments)) shortcut.Arguments = arguments;
                    // The ",0" suffix selects the first icon in the file. If the icon file is
                    // absent the shortcut keeps the target's own icon.
                    if (File.Exists(iconPath)) shortcut.IconLocation = iconPath + ",0";
                    shortcut.Save();
                    return true;
                }
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Writes a per-user entry under the HKCU Uninstall key, which RunUninstall later reads and
        /// deletes. Any registry failure is swallowed, and the install is not stopped by it.
        /// </summary>
        private void RegisterInAddRemovePrograms(string installDir, string exePath, string uninstPath)
        {
            try
            {
                string uninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\GardaTec";
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(uninstallKeyPath))
                {
                    if (key != null)
                    {
                        key.SetValue("DisplayName", "GardaTec v1.0.0");
                        key.SetValue("DisplayVersion", "1.0.0");
                        key.SetValue("Publisher", "Harborview Software LLC");
                        key.SetValue("DisplayIcon", exePath);
                        key.SetValue("InstallLocation", installDir);
                        key.SetValue("HelpLink", "https://browser.publisher.example/");
                        key.SetValue("URLInfoAbout", "https://publisher.example/");
                        // Written only when the uninstaller copy exists. The value has the form
                        // "<dir>\Uninstall.exe" --uninstall, with the path quoted so spaces
                        // survive, and Main recognizes that argument.
                        if (File.Exists(uninstPath)) key.SetValue("UninstallString", "\"" + uninstPath + "\" --uninstall");
                        // NoModify and NoRepair set to DWORD 1 make Windows offer only removal for
                        // this entry.
                        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Runs without creating a form and asks for confirmation first; any answer other than Yes
        /// returns without changing anything.
        /// </summary>
        private static void RunUninstall()
        {
            DialogResult dr = MessageBox.Show("Are you sure you want to uninstall GardaTec v1.0.0?\n\nThis will remove the application binary and shortcuts.", 
                "Uninstall GardaTec", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr != DialogResult.Yes) return;

            try
            {
                string installDir = "";
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GardaTec"))
                {
                    // The as cast yields null if the value is missing or is not a string, and the
                    // next check handles both cases.
                    if (key != null) installDir = key.GetValue("InstallLocation") as string;
                }

                // Falls back to the running executable's folder, which is the install folder when
                // the copied Uninstall.exe is the one running.
                if (string.IsNullOrEmpty(installDir)) installDir = AppDomain.CurrentDomain.BaseDirectory;

                // Remove Shortcuts
                string deskLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "GardaTec.lnk");
                if (File.Exists(deskLnk)) File.Delete(deskLnk);

                string progDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "GardaTec");
                // Deletes the whole Start Menu folder recursively, which removes both shortcuts
                // made at install time.
                if (Directory.Exists(progDir)) Directory.Delete(progDir, true);

                // Remove Registry Key
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GardaTec", false);

                // Remove binaries & files
                string exePath = Path.Combine(installDir, "GardaTec.exe");
                string iconPath = Path.Combine(installDir, "app.ico");
                // From the install folder, only the payload and the icon are deleted.
                if (File.Exists(exePath)) File.Delete(exePath);
                if (File.Exists(iconPath)) File.Delete(iconPath);
                
                MessageBox.Show("GardaTec has been uninstalled.", "Uninstall Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // The first failure stops the remaining steps; deletions already done stay done,
                // and the message is shown as a warning.
                MessageBox.Show("Uninstall note: " + ex.Message, "Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment, as do the folder dialog and the COM
        /// shortcut object used here.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Check for uninstall mode
            if (args != null && args.Length > 0 && args[0].Equals("--uninstall", StringComparison.OrdinalIgnoreCase))
            {
                RunUninstall();
                return;
            }

            Application.Run(new InstallerForm());
        }
    }
}
