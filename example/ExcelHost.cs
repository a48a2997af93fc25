// Stands in for Excel, which is not on these machines: it registers the add-in, loads it, shows
// its ribbon tab in a window and passes the user's clicks to it, through the Add-in Express
// stand-in in stubs/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using TestAddinForOfficeFromStore;

namespace Example
{
    /// <summary>
    /// The form implements Excel's _Application interface so that it can hand itself to each module
    /// as its HostApplication.
    /// </summary>
    public class ExcelHost : Form, Microsoft.Office.Interop.Excel._Application
    {
        /// <summary>
        /// The modules in the order they were loaded. OnFormClosed disconnects and disposes each
        /// one.
        /// </summary>
        readonly List<ADXAddinModule> modules = new List<ADXAddinModule>();
        /// <summary>
        /// Maps each window control to the ribbon control it displays, so ShowCaptions can rewrite
        /// every text after any click. Each key is a freshly created control, so Add never meets a
        /// duplicate.
        /// </summary>
        readonly Dictionary<Control, ADXRibbonControl> shown = new Dictionary<Control, ADXRibbonControl>();

        /// <summary>"register" or "unregister" does what the registration tool does; no argument opens the window.</summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // With no argument, the window runs until it is closed.
            if (args.Length == 0)
            {
                Application.Run(new ExcelHost());
                return;
            }
            // Any first argument other than "register" unregisters, so "foo" also unregisters.
            Type attribute = args[0] == "register" ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            // Without FlattenHierarchy, GetMethods returns only the static methods declared on the
            // type itself. Each marked method is called with the type as its one argument, so it
            // must take a single Type parameter.
            foreach (Type type in typeof(AddinModule).Assembly.GetExportedTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (method.IsDefined(attribute, false)) method.Invoke(null, new object[] { type });
        }

        /// <summary>Loads each add-in registered for Excel with LoadBehavior 3 and shows its ribbon tabs.</summary>
        public ExcelHost()
        {
            Text = "Excel";
            Width = 900;
            Height = 300;
            // OpenSubKey returns null when Excel's Addins key does not exist. The next line turns
            // that into an empty list, which leaves no modules.
            using (RegistryKey addins = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\Excel\\Addins"))
            {
                foreach (string progId in addins == null ? new string[0] : addins.GetSubKeyNames())
                {
                    // The value must be a boxed int 3, which is how a DWORD reads back. A missing
                    // value (null) or the string "3" fails Equals, and the entry is skipped.
                    using (RegistryKey entry = addins.OpenSubKey(progId))
                        if (!3.Equals(entry.GetValue("LoadBehavior"))) continue;
                    // Mono keeps registry key names in lower case, and ProgIds ignore case.
                    foreach (Type type in typeof(AddinModule).Assembly.GetExportedTypes().Where(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                        .Any(a => String.Equals(((ProgIdAttribute)a).Value, progId, StringComparison.OrdinalIgnoreCase))))
                    {
                        // A new module is created for every matching exported type.
                        // HostApplication is set before GetCustomUI so that any
                        // OnRibbonBeforeCreate handler already sees the host.
                        ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(type);
                        module.HostApplication = this;
                        // Raises OnRibbonBeforeCreate, letting the module adjust its controls
                        // before the tabs are read below.
                        module.GetCustomUI("Microsoft.Excel.Workbook");
                        modules.Add(module);
                    }
                }
            }
            TabControl ribbon = new TabControl { Dock = DockStyle.Fill };
            // Only two levels under a tab are shown: groups, then their items. Any controls nested
            // inside an item are ignored.
            foreach (ADXRibbonTab tab in modules.SelectMany(m => m.GetContainer().Components.OfType<ADXRibbonTab>()))
            {
                TabPage page = new TabPage(tab.Caption);
                FlowLayoutPanel groups = new FlowLayoutPanel { Dock = DockStyle.Fill };
                foreach (ADXRibbonControl group in tab.Controls)
                {
                    GroupBox box = new GroupBox { Text = group.Caption, AutoSize = true };
                    FlowLayoutPanel items = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
                    foreach (ADXRibbonControl item in group.Controls)
                    {
                        ADXRibbonButton button = item as ADXRibbonButton;
                        // Only ADXRibbonButton becomes a clickable Button. Every other kind, such
                        // as a label, becomes a Label, and ShowCaptions still refreshes its text.
                        Control control = button != null ? (Control)new Button() : new Label();
                        control.AutoSize = true;
                        // Click flips Pressed on a toggle button and raises OnClick. All captions
                        // are then redrawn because a handler may change any control's caption or
                        // state.
                        if (button != null) control.Click += (sender, e) => { button.Click(); ShowCaptions(); };
                        shown.Add(control, item);
                        items.Controls.Add(control);
                    }
                    box.Controls.Add(items);
                    groups.Controls.Add(box);
                }
                page.Controls.Add(groups);
                ribbon.TabPages.Add(page);
            }
            // This tests modules, not tabs: a loaded module without tabs still gets an empty tab
            // control.
            if (modules.Count == 0) Controls.Add(new Label { Text = "No add-in is registered for Excel.", AutoSize = true });
            else Controls.Add(ribbon);
            // The controls are created without text, so this fills them in the first time.
            ShowCaptions();
        }

        /// <summary>
        /// Sets each text to its Caption. Toggle buttons add their state: Caption "Toggle Button1"
        /// with Pressed true shows "Toggle Button1 [pressed]". Plain buttons and labels show only
        /// the caption.
        /// </summary>
        void ShowCaptions()
        {
            foreach (KeyValuePair<Control, ADXRibbonControl> pair in shown)
            {
                ADXRibbonButton button = pair.Value as ADXRibbonButton;
                pair.Key.Text = pair.Value.Caption
                    + (button != null && button.ToggleButton ? (button.Pressed ? " [pressed]" : " [not pressed]") : "");
            }
        }

        /// <summary>Disconnects and disposes the add-ins when the window closes.</summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // UninstallControls runs before Dispose and clears HostApplication, so the module is
            // disconnected first.
            foreach (ADXAddinModule module in modules)
            {
                module.UninstallControls();
                module.Dispose();
            }
            base.OnFormClosed(e);
        }
    }
}
