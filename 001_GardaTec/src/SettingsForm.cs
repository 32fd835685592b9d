/*
 * Two modal dialogs. BookmarksForm loads the bookmark list once, edits it in memory, writes the
 * whole list back through BookmarkStore after each add or remove, and can send a chosen URL to the
 * parent BrowserForm. SettingsForm copies a BrowserSettings object into controls, and only the
 * Save button writes control values back, persists them and asks the parent to refresh its
 * toolbar. Both forms use the parent BrowserForm only for navigation, the panic wipe and toolbar
 * sync.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace GardaTec
{
    // ==========================================
    // LOCAL BOOKMARKS MANAGER FORM
    // ==========================================
    public class BookmarksForm : Form
    {
        private ListBox lst;
        /// <summary>
        /// Working copy of the stored bookmarks. Its order must match the list box rows, because
        /// rows are found by index.
        /// </summary>
        private List<BookmarkItem> items;
        private BrowserForm mainForm;

        public BookmarksForm(BrowserForm parent, string currentTitle, string currentUrl)
        {
            mainForm = parent;
            this.Text = "GardaTec — Local Bookmarks";
            this.Size = new Size(560, 400);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.BackColor = Color.White;
            this.Font = new Font("Segoe UI", 9.25f);

            // Loaded once when the form opens. Later edits change only this list until SaveItems
            // writes it out.
            items = BookmarkStore.Load();

            lst = new ListBox();
            lst.Location = new Point(16, 16);
            lst.Size = new Size(512, 260);
            // Fills the rows before any handler runs, so a SelectedIndex always points at the same
            // position in items.
            RefreshList();

            var btnOpen = new Button() { Text = "Open in Tab", Location = new Point(16, 290), Size = new Size(110, 34) };
            btnOpen.Click += (s, e) => {
                // SelectedIndex is -1 when no row is selected, so the button then does nothing.
                if (lst.SelectedIndex >= 0)
                {
                    mainForm.NavigateCurrent(items[lst.SelectedIndex].Url);
                    this.Close();
                }
            };

            var btnAdd = new Button() { Text = "Bookmark Current", Location = new Point(134, 290), Size = new Size(140, 34) };
            btnAdd.Click += (s, e) => {
                // The start page and an empty address are not bookmarked. The same URL can still
                // be added more than once, since nothing checks for it.
                if (!string.IsNullOrEmpty(currentUrl) && currentUrl != "about:home")
                {
                    // Appending at the end keeps items and the list box rows in the same order
                    // after RefreshList rebuilds them.
                    items.Add(new BookmarkItem { Title = currentTitle, Url = currentUrl });
                    SaveItems();
                    RefreshList();
                }
            };

            var btnRemove = new Button() { Text = "Remove", Location = new Point(282, 290), Size = new Size(90, 34) };
            btnRemove.Click += (s, e) => {
                if (lst.SelectedIndex >= 0)
                {
                    // Removes by row index, then saves and rebuilds the rows, so the next
                    // selection maps onto the shortened list.
                    items.RemoveAt(lst.SelectedIndex);
                    SaveItems();
                    RefreshList();
                }
            };

            var btnClose = new Button() { Text = "Close", Location = new Point(438, 290), Size = new Size(90, 34) };
            btnClose.Click += (s, e) => { this.Close(); };

            this.Controls.AddRange(new Control[] { lst, btnOpen, btnAdd, btnRemove, btnClose });
        }

        /// <summary>
        /// Writes the list back to bookmarks.cfg, and tells the user when that fails.
        /// </summary>
        private void SaveItems()
        {
            // Save reports failure by returning false. The in-memory list keeps the change either
            // way, so the dialog and the stored file can differ until a later save succeeds.
            if (!BookmarkStore.Save(items)) MessageBox.Show("Bookmarks could not be saved to:\n" + BookmarkStore.GetPath(), "Bookmark Notice", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void RefreshList()
        {
            // Rebuilds every row from items rather than patching rows, so row i always shows
            // items[i].
            lst.Items.Clear();
            foreach (var b in items)
            {
                lst.Items.Add(b.Title + "  —  " + b.Url);
            }
        }
    }

    // ==========================================
    // SETTINGS CONFIGURATION FORM
    // ==========================================
    public class SettingsForm : Form
    {
        /// <summary>
        /// Shared settings object from the caller. It is changed only in the Save handler, so
        /// Cancel or closing the window leaves it as it was.
        /// </summary>
        private BrowserSettings settings;
        private BrowserForm mainForm;
        private ComboBox cmbTheme;
        private ComboBox cmbEngine;
        private ComboBox cmbWorkspace;
        private TextBox txtHome;
        private TextBox txtDownloads;
        private CheckBox chkDnt;
        private CheckBox chkGpc;
        private CheckBox chkAdblock;

        public SettingsForm(BrowserSettings s, BrowserForm parent)
        {
            settings = s;
            mainForm = parent;
            this.Text = "GardaTec — Settings (v1.0.0)";
            this.Size = new Size(680, 520);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.BackColor = Color.White;
            this.Font = new Font("Segoe UI", 9.25f);

            var tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;

            // TAB 1: GENERAL & THEME
            var pGen = new TabPage("General & Theme");
            pGen.Padding = new Padding(20);

            AddLabel(pGen, "Display Theme:", 20, 22);
            cmbTheme = new ComboBox() { Location = new Point(190, 19), Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbTheme.Items.AddRange(new object[] { "light", "dark" });
            // The match uses case-sensitive string equality, so a stored value such as "Dark"
            // matches no item. The box then has no selection, and Save falls back to the default.
            cmbTheme.SelectedItem = settings.Theme;

            AddLabel(pGen, "Default Search Engine:", 20, 62);
            cmbEngine = new ComboBox() { Location = new Point(190, 59), Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbEngine.Items.AddRange(new object[] { "Silent Stealth", "Brave", "DuckDuckGo", "Startpage", "Ecosia", "Mojeek" });
            cmbEngine.SelectedItem = settings.SearchEngine;

            AddLabel(pGen, "Workspace Profile:", 20, 102);
            cmbWorkspace = new ComboBox() { Location = new Point(190, 99), Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbWorkspace.Items.AddRange(new object[] { "Personal", "Work", "Stealth", "Research" });
            cmbWorkspace.SelectedItem = settings.WorkspaceProfile;

            AddLabel(pGen, "Home Page URL:", 20, 142);
            txtHome = new TextBox() { Location = new Point(190, 139), Width = 380, Text = settings.HomeUrl };

            AddLabel(pGen, "Download Folder:", 20, 182);
            // Starts from the effective folder rather than the raw setting. Saving without editing
            // therefore stores that effective path into DownloadFolder.
            txtDownloads = new TextBox() { Location = new Point(190, 179), Width = 290, Text = settings.GetEffectiveDownloadFolder() };
            var btnBrowseFolder = new Button() { Text = "Browse...", Location = new Point(488, 178), Size = new Size(82, 26) };
            btnBrowseFolder.Click += (sender, args) => {
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {
                    if (fbd.ShowDialog(this) == DialogResult.OK)
                    {
                        txtDownloads.Text = fbd.SelectedPath;
                    }
                }
            };

            // The bold labels were already added by AddLabel. Inputs sit at x=190, three pixels
            // above their labels, so the text lines up.
            pGen.Controls.AddRange(new Control[] { cmbTheme, cmbEngine, cmbWorkspace, txtHome, txtDownloads, btnBrowseFolder });

            // TAB 2: PRIVACY & SECURITY
            var pPriv = new TabPage("Privacy & Security");
            pPriv.Padding = new Padding(20);

            chkDnt = new CheckBox() { Text = "Enforce Do Not Track (DNT: 1) header on all requests", Checked = settings.DntEnabled, Location = new Point(20, 24), AutoSize = true };
            chkGpc = new CheckBox() { Text = "Enforce Global Privacy Control (Sec-GPC: 1) header", Checked = settings.SecGpcEnabled, Location = new Point(20, 58), AutoSize = true };
            chkAdblock = new CheckBox() { Text = "Enable local tracker & telemetry defense shields", Checked = settings.AdblockEnabled, Location = new Point(20, 92), AutoSize = true };
            
            var btnPanic = new Button() { Text = "Run Amnesic Panic Wipe Now", Location = new Point(20, 140), Size = new Size(220, 34) };
            btnPanic.Click += (sender, args) => {
                // Runs at once through the parent, apart from Save or Cancel, and leaves this
                // dialog open.
                mainForm.PerformPanicWipe();
            };

            pPriv.Controls.AddRange(new Control[] { chkDnt, chkGpc, chkAdblock, btnPanic });

            // TAB 3: ABOUT
            var pAbout = new TabPage("About GardaTec");
            pAbout.Padding = new Padding(20);
            var lblAbout = new Label() {
                Location = new Point(20, 20),
                Size = new Size(600, 260),
                Text = "Product: GardaTec v1.0.0 (Windows 64-bit)\n" +
                       "Publisher: Example Publisher LLC (https://publisher.example/)\n" +
                       "Official Portal: https://browser.publisher.example/\n\n" +
                       "Architecture:\n" +
                       "• Zero-Telemetry Sovereign Web Client\n" +
                       "• Local-First Settings & Bookmarks (" + BrowserSettings.GetConfigDirectory() + ")\n" +
                       "• Compatible with Windows 7, 8, 8.1, 10, and 11 (x64)"
            };
            pAbout.Controls.Add(lblAbout);

            tabs.TabPages.Add(pGen);
            tabs.TabPages.Add(pPriv);
            tabs.TabPages.Add(pAbout);

            // FOOTER BUTTONS
            var footer = new Panel() { Dock = DockStyle.Bottom, Height = 54, BackColor = Color.FromArgb(245, 247, 246) };
            var btnSave = new Button() { Text = "Save & Apply", Width = 120, Height = 34, Location = new Point(430, 10), BackColor = Color.FromArgb(8, 120, 58), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            btnSave.FlatAppearance.BorderSize = 0;
            btnSave.Click += (sender, args) => {
                // A null SelectedItem means no matching value was found when loading. These
                // fallbacks then give a valid choice.
                settings.Theme = cmbTheme.SelectedItem != null ? cmbTheme.SelectedItem.ToString() : "light";
                settings.SearchEngine = cmbEngine.SelectedItem != null ? cmbEngine.SelectedItem.ToString() : "Silent Stealth";
                settings.WorkspaceProfile = cmbWorkspace.SelectedItem != null ? cmbWorkspace.SelectedItem.ToString() : "Personal";
                // Blank or whitespace-only input, such as "   ", trims to "" and becomes
                // "about:home".
                settings.HomeUrl = string.IsNullOrEmpty(txtHome.Text.Trim()) ? "about:home" : txtHome.Text.Trim();
                // Stored trimmed and may be an empty string. How an empty value is resolved is
                // left to GetEffectiveDownloadFolder.
                settings.DownloadFolder = txtDownloads.Text.Trim();
                settings.DntEnabled = chkDnt.Checked;
                settings.SecGpcEnabled = chkGpc.Checked;
                settings.AdblockEnabled = chkAdblock.Checked;

                // Persist first, then sync the toolbar from the now-updated object, then close.
                // The toolbar thus reflects exactly what was saved.
                settings.Save();
                mainForm.SyncToolbarFromSettings();
                this.Close();
            };

            var btnCancel = new Button() { Text = "Cancel", Width = 90, Height = 34, Location = new Point(560, 10) };
            btnCancel.Click += (sender, args) => { this.Close(); };

            footer.Controls.AddRange(new Control[] { btnSave, btnCancel });
            this.Controls.Add(tabs);
            // The footer is added after the tabs. WinForms docks later-added controls first, so
            // the footer claims the bottom strip before the Fill tab control takes the rest.
            // Reversing the order would let the tabs cover the footer.
            this.Controls.Add(footer);
        }

        private void AddLabel(TabPage p, string text, int x, int y)
        {
            // Each label gets its own bold font instance, at the same size as the form font.
            var l = new Label() { Text = text, Location = new Point(x, y), AutoSize = true, Font = new Font("Segoe UI", 9.25f, FontStyle.Bold) };
            p.Controls.Add(l);
        }
    }
}
