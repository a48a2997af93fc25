// Stand-in for Add-in Express (AddinExpress.MSO), the framework that Office loads the add-in
// through. It holds only what AddinModule uses, plus the few members that the example host
// calls in place of Office: HostApplication on connecting, GetCustomUI, ADXRibbonButton.Click
// and UninstallControls on disconnecting.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    public enum ADXRibbons { msrExcelWorkbook = 1 }

    [Flags]
    public enum ADXOfficeHostApp { ohaExcel = 1 }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonBeforeCreate_EventHandler(object sender, string ribbonId);

    public class ADXAddinModule : Component
    {
        const String addinsKey = "Software\\Microsoft\\Office\\Excel\\Addins\\";

        /// <summary>The module that the host created last.</summary>
        public static ADXAddinModule CurrentInstance { get; private set; }
        /// <summary>The host's application object, handed in by the host when it connects the module.</summary>
        public object HostApplication { get; set; }
        public string AddinName { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public event ADXRibbonBeforeCreate_EventHandler OnRibbonBeforeCreate;

        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public virtual IContainer GetContainer()
        {
            return null;
        }

        /// <summary>Called by the host when it disconnects the module.</summary>
        public virtual void UninstallControls()
        {
            HostApplication = null;
        }

        /// <summary>Called by the host when it asks the add-in for its ribbon.</summary>
        public void GetCustomUI(string ribbonId)
        {
            if (OnRibbonBeforeCreate != null) OnRibbonBeforeCreate(this, ribbonId);
        }

        /// <summary>Writes the per-user entry that Excel reads to load the add-in.</summary>
        public static void ADXRegister(Type t)
        {
            using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
            {
                if ((module.SupportedApps & ADXOfficeHostApp.ohaExcel) == 0) return;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(addinsKey + ProgId(t)))
                {
                    key.SetValue("FriendlyName", module.AddinName);
                    key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
            }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(addinsKey + ProgId(t), false);
        }

        static string ProgId(Type t)
        {
            return ((ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute))).Value;
        }
    }

    public class ADXRibbonControl : Component
    {
        public ADXRibbonControl(IContainer container)
        {
            container.Add(this);
            Controls = new List<ADXRibbonControl>();
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public Color ImageTransparentColor { get; set; }
        public List<ADXRibbonControl> Controls { get; private set; }
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
    }

    public class ADXRibbonLabel : ADXRibbonControl
    {
        public ADXRibbonLabel(IContainer container) : base(container) { }
    }

    public class ADXRibbonButton : ADXRibbonControl, IRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }

        public bool ToggleButton { get; set; }
        public bool Pressed { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>Called by the host when the user clicks the button.</summary>
        public void Click()
        {
            if (ToggleButton) Pressed = !Pressed;
            if (OnClick != null) OnClick(this, this, Pressed);
        }
    }
}
