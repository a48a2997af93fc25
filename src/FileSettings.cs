using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace TestAddinForOfficeFromStore
{
    /// <summary>
    /// Settings kept in settings.xml in the folder of the executing assembly. Saving is allowed
    /// only when that file already existed at load time and could be read.
    /// </summary>
    class FileSettings : Settings
    {
        public FileSettings()
            : base()
        {
            // Get the folder of the assembly that is being executed
            String dllLocation = Assembly.GetExecutingAssembly().CodeBase;
            // CodeBase is a file URI; converting it through Uri gives a plain local path that Path
            // can split.
            String path = new Uri(dllLocation).LocalPath;
            String folderPath = Path.GetDirectoryName(path);
            String fullFilePath = folderPath + "\\settings.xml";
            this.Source = fullFilePath;

            try
            {
                if (File.Exists(fullFilePath))
                {
                    String theContents = File.ReadAllText(fullFilePath);
                    this.ParseSettingsString(theContents);
                    this.CanSave = true;
                }
                else
                {
                    // Source is overwritten with a message, which is safe only because CanSave is
                    // false and Save never uses it as a path.
                    this.Source = "no  file at " + fullFilePath;
                    Debug.WriteLine("!!! " + this.Source);
                    this.CanSave = false;
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure is logged, and the file, which may hold more than the
                // partly filled dictionary, is not saved over.
                Debug.WriteLine("!!! FileSettingscs.  exception=" + ex.Message);
                this.CanSave = false;
            }
        }

        public override void Save()
        {
            if (!this.CanSave) return;

            try
            {
                // Replaces the whole file with the dictionary contents. Entries that were read but
                // never changed are written back unchanged.
                File.WriteAllText(this.Source, this.SaveToString());
                this.Saved();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can't save to file. path=" + this.Source + " Exception=:" + ex.Message);
                throw;
            }
        }
    }
}
