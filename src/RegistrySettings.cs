/*
 * Keeps the settings XML in the XML value of a per-user registry key named from the manufacturer
 * and product constants. Loading opens the key read-only and parses the stored text. Saving
 * reopens the key writable and replaces the whole value.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace TestAddinForOfficeFromStore
{
    class RegistrySettings : Settings
    {
        const String valueName = "XML";

        public RegistrySettings()
            : base()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(String.Format(
                                                              "Software\\{0}\\{1}\\Settings",
                                                              Settings.Manufacturer, 
                                                              Settings.ProductName
                                                              ), false);

            // Without the key there is nothing to write into, so saving is turned off.
            if (key == null)
            {
                this.Source = "Registry key not found";
                this.CanSave = false;
                return;
            }
            this.Source = key.ToString();

            Object rawSettings = key.GetValue(valueName);
            String settingsString = rawSettings == null ? null : rawSettings.ToString();
            // Closing before parsing releases the key even when the parse throws; a missing XML
            // value arrives as null and leaves the dictionary empty.
            key.Close();
            this.ParseSettingsString(settingsString);
            this.CanSave = true;
        }

        public override void Save()
        {
            if (!this.CanSave) return;

            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(String.Format(
                                                                  "Software\\{0}\\{1}\\Settings",
                                                                  Settings.Manufacturer,
                                                                  Settings.ProductName), true);
                // The whole dictionary is written back, so entries added by clicks are kept
                // alongside those loaded.
                key.SetValue(valueName, this.SaveToString());
                key.Close();
                // Reached only after a successful write, so Dirty stays true when saving fails.
                this.Saved();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can't save to the registry. path=" + this.Source + " Exception=:" + ex.Message);
                throw;
            }
        }
    }
}
