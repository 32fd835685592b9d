/*
 * Checks the emergency wipe end to end. Answering the confirmation with No leaves all three tabs
 * in place. Answering Yes, then OK on the completion box, leaves a single home tab with no back
 * history, the home address and a purge status.
 */
using System.Windows.Forms;
using Xunit;

namespace GardaTec.Tests
{
    public class PanicWipeTests
    {
        [Fact]
        public void WipeLeavesOneHomeTabWithNoHistoryOnlyAfterYes()
        {
            using (var form = Ui.Browser())
            {
                var tabs = Ui.Get<TabControl>(form, "tabControl");
                Ui.Click(form, "btnNewTab");
                Ui.Click(form, "btnNewTab");

                // The confirmation box blocks PerformPanicWipe, so the answer must be queued
                // before the call.
                var shown = Ui.WhenOpen("No");
                form.PerformPanicWipe();
                Assert.Equal(new[] { "Emergency Wipe Confirmation" }, shown);
                Assert.Equal(3, tabs.TabPages.Count);

                tabs.SelectedIndex = 0;
                // The visit gives the tab back history and the typed address is stale text, and
                // the wipe must clear both.
                form.NavigateCurrent("https://visited.example/");
                Ui.Get<TextBox>(form, "addressBar").Text = "https://left.example/";
                shown = Ui.WhenOpen("Yes", "OK");
                form.PerformPanicWipe();
                Assert.Equal(new[] { "Emergency Wipe Confirmation", "Amnesic Wipe Complete" }, shown);
                Assert.Single(tabs.TabPages);
                Assert.Equal("about:home", Ui.Get<TextBox>(form, "addressBar").Text);
                Assert.Equal("ALL MEMORY & SESSIONS PURGED (0 residual traces)", Ui.Get<ToolStripStatusLabel>(form, "statusLabel").Text);
                Assert.Contains("Browse Without Footprints", Ui.Page(form).DocumentText);
                Assert.False(Ui.Page(form).CanGoBack);
            }
        }
    }
}
