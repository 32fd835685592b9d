using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GardaTec;

namespace GardaTec.Tests
{
    /// <summary>
    /// Reaches the forms' private controls and answers their modal dialogs, which run their own
    /// message loop: a timer on this thread finds the open dialog and acts on it.
    /// </summary>
    static class Ui
    {
        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Click(object owner, string field)
        {
            Get<Button>(owner, field).PerformClick();
        }

        public static Button Button(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button && c.Text == text) return (Button)c;
                Button inner = Button(c, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>
        /// Runs each action, in order, on the next open form of its type; a message box is
        /// answered by its button text. Returns the captions of the forms it acted on.
        /// </summary>
        public static List<string> WhenOpen(params object[] steps)
        {
            var captions = new List<string>();
            var queue = new Queue<object>(steps);
            var handled = new HashSet<Form>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !handled.Contains(f) && Matches(f, queue.Peek()));
                if (form == null) return;
                handled.Add(form);
                object step = queue.Dequeue();
                if (queue.Count == 0) timer.Dispose();
                captions.Add(form.Text);
                if (step is string) Button(form, (string)step).PerformClick();
                else ((Delegate)step).DynamicInvoke(form);
            };
            timer.Start();
            return captions;
        }

        static bool Matches(Form form, object step)
        {
            if (step is string) return form.GetType().Name == "MessageBoxForm";
            return step.GetType().GetGenericArguments()[0].IsInstanceOfType(form);
        }

        /// <summary>
        /// A browser on a fresh profile: no settings.cfg or bookmarks.cfg, unless given.
        /// </summary>
        public static BrowserForm Browser(params string[] settingsLines)
        {
            foreach (string f in Directory.GetFiles(BrowserSettings.GetConfigDirectory())) File.Delete(f);
            if (settingsLines.Length > 0) File.WriteAllLines(BrowserSettings.GetSettingsPath(), settingsLines);
            var form = new BrowserForm();
            form.Show();
            return form;
        }

        public static WebBrowser Page(BrowserForm form)
        {
            return (WebBrowser)typeof(BrowserForm).GetMethod("GetCurrentBrowser", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        }

        public static string TempFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        public static string Settings()
        {
            return File.ReadAllText(BrowserSettings.GetSettingsPath());
        }
    }
}
