/*
 * Runs the installer window step by step and checks three things: its gating, the files and
 * per-user registry entry it writes, and the uninstall that removes them. Progress is read from
 * the private field currentStep. ToLocationPage brings a new window to step 2, the install
 * location page, by accepting the license on the way. The install test works in a temporary folder
 * set as the current directory, and restores the old one in finally.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GardaTecInstaller;
using Microsoft.Win32;
using Xunit;

namespace GardaTec.Tests
{
    public class InstallerTests
    {
        const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\GardaTec";

        static InstallerForm ToLocationPage()
        {
            var setup = new InstallerForm();
            setup.Show();
            Ui.Click(setup, "btnNext");
            Ui.Get<CheckBox>(setup, "chkAcceptLicense").Checked = true;
            Ui.Click(setup, "btnNext");
            return setup;
        }

        [Fact]
        public void NextNeedsTheLicenseAcceptedAndAnInstallPath()
        {
            using (var setup = new InstallerForm())
            {
                setup.Show();
                Ui.Click(setup, "btnNext");
                // One Next from the welcome page reaches step 1, the license. There, Next stays
                // disabled until the license box is ticked.
                Assert.Equal(1, Ui.Get<int>(setup, "currentStep"));
                Assert.False(Ui.Get<Button>(setup, "btnNext").Enabled);
                // The click handler is called directly because the disabled button can't be
                // clicked. This shows that the handler itself also refuses to move on.
                typeof(InstallerForm).GetMethod("BtnNext_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(setup, new object[] { null, EventArgs.Empty });
                Assert.Equal(1, Ui.Get<int>(setup, "currentStep"));

                Ui.Get<CheckBox>(setup, "chkAcceptLicense").Checked = true;
                Ui.Click(setup, "btnNext");
                Assert.Equal(2, Ui.Get<int>(setup, "currentStep"));
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "GardaTec"), Ui.Get<TextBox>(setup, "txtInstallPath").Text);

                // A path of only spaces counts as empty: a warning is shown and the step stays at
                // 2.
                Ui.Get<TextBox>(setup, "txtInstallPath").Text = "   ";
                var shown = Ui.WhenOpen("OK");
                Ui.Click(setup, "btnNext");
                Assert.Equal(new[] { "Install Location Required" }, shown);
                Assert.Equal(2, Ui.Get<int>(setup, "currentStep"));
            }
        }

        [Fact]
        public void InstallWritesTheFilesAndRegistrationAndUninstallRemovesThem()
        {
            string before = Environment.CurrentDirectory;
            string work = Ui.TempFolder();
            string dir = Path.Combine(work, "Apps", "GardaTec");
            Environment.CurrentDirectory = work;
            try
            {
                using (var setup = ToLocationPage())
                {
                    Ui.Get<TextBox>(setup, "txtInstallPath").Text = dir;
                    // Next on the location page runs the install, and the window ends at step 4.
                    Ui.Click(setup, "btnNext");
                    Assert.Equal(4, Ui.Get<int>(setup, "currentStep"));
                }

                byte[] payload = File.ReadAllBytes(Path.Combine(dir, "GardaTec.exe"));
                Assert.True(payload.Length > 1000);
                // The installed GardaTec.exe is a byte-for-byte copy of the assembly that holds
                // BrowserForm.
                Assert.Equal(File.ReadAllBytes(typeof(GardaTec.BrowserForm).Assembly.Location), payload);
                Assert.True(File.Exists(Path.Combine(dir, "app.ico")));
                Assert.True(File.Exists(Path.Combine(dir, "Uninstall.exe")));
                using (var key = Registry.CurrentUser.OpenSubKey(UninstallKey))
                {
                    Assert.Equal("GardaTec v1.0.0", key.GetValue("DisplayName"));
                    Assert.Equal(dir, key.GetValue("InstallLocation"));
                    Assert.Equal("\"" + Path.Combine(dir, "Uninstall.exe") + "\" --uninstall", key.GetValue("UninstallString"));
                    // NoModify is stored as a number, so it is compared with the int 1.
                    Assert.Equal(1, key.GetValue("NoModify"));
                }

                // Uninstall first asks, which is answered Yes, then reports completion, which is
                // answered OK.
                var shown = Ui.WhenOpen("Yes", "OK");
                InstallerForm.Main(new[] { "--uninstall" });
                Assert.Equal(new[] { "Uninstall GardaTec", "Uninstall Complete" }, shown);
                Assert.False(File.Exists(Path.Combine(dir, "GardaTec.exe")));
                Assert.False(File.Exists(Path.Combine(dir, "app.ico")));
                // No GardaTec folder may appear under the working directory either.
                Assert.False(Directory.Exists(Path.Combine(work, "GardaTec")));
                Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
        }
    }
}
