/*
 * Drives the example host end to end. Tests register the add-in through ExcelHost.Main, lay out
 * both settings stores with SettingsTests.Stores, then build an ExcelHost and check its texts or
 * press its buttons. Shown flattens the window into text lines, and Find locates a button by
 * caption prefix. Click presses a button while a timer closes and counts the other forms the press
 * opens. Registration and the stores persist between hosts, so each step sets up the stores it
 * relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Example;
using Microsoft.Win32;
using TestAddinForOfficeFromStore;
using Xunit;

namespace Tests
{
    /// <summary>The add-in's jobs, with AddinModule joined to the example host as at the start.</summary>
    public class HostTests
    {
        /// <summary>
        /// The per-user entry that registration writes under Excel's Addins key, named after the
        /// module's ProgId.
        /// </summary>
        const string Entry = "Software\\Microsoft\\Office\\Excel\\Addins\\TestAddinForOfficeFromStore.AddinModule";
        /// <summary>
        /// Stored XML in which Button1 is pressed.
        /// </summary>
        const string Button1 = "<settings><setting name=\"Button1\" state=\"1\" /></settings>";

        /// <summary>The texts that the window shows, one a line, in order.</summary>
        static string Shown(Control control)
        {
            // Pre-order walk: a control's text and "\n", then each child's. A control with no text
            // adds an empty line. For example, GroupBox "Information" followed by its untitled
            // panel gives "Information\n\n" before the first label.
            return control.Text + "\n" + String.Concat(control.Controls.Cast<Control>().Select(Shown));
        }

        static Button Find(Control control, string caption)
        {
            // A prefix match ignores the " [pressed]" suffix. Direct children are searched before
            // deeper ones, and null comes back when nothing matches.
            return control.Controls.OfType<Button>().FirstOrDefault(b => b.Text.StartsWith(caption))
                ?? control.Controls.Cast<Control>().Select(c => Find(c, caption)).FirstOrDefault(b => b != null);
        }

        /// <summary>Clicks the window's button, closes each message box that the click shows, and counts them.</summary>
        static int Click(Form host, string caption)
        {
            // A set, so a form still open on a later tick is counted once.
            HashSet<Form> messages = new HashSet<Form>();
            using (Timer timer = new Timer { Interval = 100 })
            {
                // This Forms timer ticks on this thread only while messages are being pumped,
                // which happens when the click opens a modal form. Each tick closes every open
                // form except the host.
                timer.Tick += (sender, e) =>
                {
                    // ToList copies the forms first, because closing one changes OpenForms during
                    // the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != host).ToList())
                    {
                        messages.Add(form);
                        form.Close();
                    }
                };
                timer.Start();
                Find(host, caption).PerformClick();
            }
            // The number of distinct forms the click opened.
            return messages.Count;
        }

        [Fact]
        public void RegisterWritesExcelsEntryAndUnregisterRemovesIt()
        {
            // Removes any leftover entry, so the checks see only what registering writes.
            Registry.CurrentUser.DeleteSubKeyTree(Entry, false);
            ExcelHost.Main(new[] { "register" });
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Entry))
            {
                Assert.Equal("TestAddinForOfficeFromStore", key.GetValue("FriendlyName"));
                // LoadBehavior is written as a DWord, so it reads back as the int 3.
                Assert.Equal(3, key.GetValue("LoadBehavior"));
            }
            ExcelHost.Main(new[] { "unregister" });
            Assert.Null(Registry.CurrentUser.OpenSubKey(Entry));
            // With the entry gone, the host finds no module and shows only its label.
            using (ExcelHost host = new ExcelHost())
            {
                Assert.Contains("No add-in is registered", Shown(host));
            }
        }

        [Fact]
        public void TheRibbonShowsEachStoresPathAndState()
        {
            ExcelHost.Main(new[] { "register" });
            // The registry holds Button1 pressed. The file holds Button2 not pressed.
            SettingsTests.Stores(Button1, "<settings><setting name=\"Button2\" state=\"0\" /></settings>");
            // The path the window is expected to show for the file store: settings.xml beside
            // SettingsFile's directory.
            string file = Path.GetDirectoryName(SettingsTests.SettingsFile) + "\\settings.xml";
            using (ExcelHost host = new ExcelHost())
            {
                string shown = Shown(host);
                Assert.Contains("Information\n\n" + typeof(AddinModule).Assembly.GetName().Version + "\nSave settings\n", shown);
                // Compared ignoring case, since registry key names may come back in a different
                // case.
                Assert.Contains("Settings in the registry\n\nHKEY_CURRENT_USER\\" + SettingsTests.SettingsKey
                    + "\nThe button state obtained from settings is '1'; it is interpreted as '(pressed)'\nToggle Button1 [pressed]\n",
                    shown, StringComparison.OrdinalIgnoreCase);
                Assert.Contains("Settings on the file system\n\n" + file
                    + "\nThe button state obtained from settings is '0'; it is interpreted as '(not pressed)'\nToggle Button2 [not pressed]\n",
                    shown);
            }
            // Both stores absent, so each one reports how it is missing and shows "(missing)" as
            // the state.
            SettingsTests.Stores(null, null);
            using (ExcelHost host = new ExcelHost())
            {
                string shown = Shown(host);
                Assert.Contains("\nRegistry key not found\nThe button state obtained from settings is '(missing)'", shown);
                Assert.Contains("\nno  file at " + file + "\nThe button state obtained from settings is '(missing)'", shown);
            }
        }

        [Fact]
        public void ToggledStatesAreSavedToEachStoreThatCanSave()
        {
            ExcelHost.Main(new[] { "register" });
            SettingsTests.Stores(Button1, "<settings />");
            using (ExcelHost host = new ExcelHost())
            {
                host.Show();
                // Toggling opens no form and turns the stored pressed state into not pressed.
                Assert.Equal(0, Click(host, "Toggle Button1"));
                Assert.Contains("Toggle Button1 [not pressed]", Shown(host));
                // The first save opens two forms. Saving again with nothing changed opens none.
                Assert.Equal(2, Click(host, "Save settings"));
                Assert.Equal(0, Click(host, "Save settings"));
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsTests.SettingsKey))
            {
                Assert.Contains("name=\"Button1\" state=\"0\"", (string)key.GetValue("XML"));
            }
            Assert.Contains("name=\"Button1\" state=\"0\"", File.ReadAllText(SettingsTests.SettingsFile));

            // Only settings.xml exists, so one form is expected on save.
            SettingsTests.Stores(null, "<settings />");
            using (ExcelHost host = new ExcelHost())
            {
                host.Show();
                Click(host, "Toggle Button2");
                Assert.Equal(1, Click(host, "Save settings"));
            }
            Assert.Contains("name=\"Button2\" state=\"1\"", File.ReadAllText(SettingsTests.SettingsFile));

            // An unexpected state in the registry is shown, taken as not pressed, and the file is still read.
            SettingsTests.Stores("<settings><setting name=\"Button1\" state=\"true\" /></settings>",
                "<settings><setting name=\"Button2\" state=\"1\" /></settings>");
            using (ExcelHost host = new ExcelHost())
            {
                host.Show();
                Assert.Contains("'true'; it is interpreted as '(not pressed)'\nToggle Button1 [not pressed]\n", Shown(host));
                Assert.Contains("Toggle Button2 [pressed]", Shown(host));
                // After the unexpected registry state, toggling and saving still opens two forms.
                Click(host, "Toggle Button1");
                Assert.Equal(2, Click(host, "Save settings"));
            }
        }
    }
}
