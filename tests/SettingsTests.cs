/*
 * Tests the two settings stores without the host. Stores resets the registry XML value and
 * settings.xml before each case. The tests read states through the indexer, write and save them,
 * and check Source, CanSave and RawValue for missing, empty, malformed or unexpected input. Every
 * test rewrites the same key and file, which is why parallel runs are switched off.
 */
using System;
using System.IO;
using Microsoft.Win32;
using TestAddinForOfficeFromStore;
using Xunit;

// The tests share the registry and settings.xml, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The key whose "XML" value holds the registry store's settings.
        /// </summary>
        internal const string SettingsKey = "Software\\Default Company\\TestAddinForOfficeFromStore\\Settings";
        /// <summary>
        /// settings.xml beside the assembly that defines Settings. CodeBase is a URI, so it is
        /// turned into a local path first.
        /// </summary>
        internal static readonly string SettingsFile = Path.Combine(
            Path.GetDirectoryName(new Uri(typeof(Settings).Assembly.CodeBase).LocalPath), "settings.xml");

        /// <summary>Lays out the registry key's XML value and settings.xml; null leaves that store out.</summary>
        internal static void Stores(string registryXml, string fileXml)
        {
            // Deletes the whole parent tree, so a null registryXml leaves no key at all. Passing
            // false means an absent tree does not throw.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Default Company", false);
            if (registryXml != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                {
                    key.SetValue("XML", registryXml);
                }
            }
            // File.Delete does not throw when the file is absent.
            File.Delete(SettingsFile);
            if (fileXml != null) File.WriteAllText(SettingsFile, fileXml);
        }

        [Fact]
        public void StatesReadThroughTheIndexer()
        {
            // "1" reads as true. "0", an empty state and an absent name all read as false, and
            // only the absent name has RawValue "(missing)".
            Stores("<settings><setting name=\"On\" state=\"1\" /><setting name=\"Off\" state=\"0\" />"
                + "<setting name=\"Empty\" state=\"\" /></settings>", null);
            RegistrySettings settings = new RegistrySettings();
            Assert.True(settings["On"]);
            Assert.False(settings["Off"]);
            Assert.False(settings["Empty"]);
            Assert.False(settings["Absent"]);
            Assert.Equal("(missing)", settings.RawValue("Absent"));
        }

        [Fact]
        public void AnUnexpectedStateThrows()
        {
            // A file state of "true" makes the indexer throw.
            Stores(null, "<settings><setting name=\"Button2\" state=\"true\" /></settings>");
            FileSettings settings = new FileSettings();
            Assert.Throws<Exception>(() => settings["Button2"]);
        }

        [Fact]
        public void AWrittenStateReadsBackAfterSaveInEachStore()
        {
            Stores("<settings />", "<settings />");
            // The same steps run against both stores. load() builds a new instance, so the final
            // read comes from what Save wrote, not from memory.
            foreach (Func<Settings> load in new Func<Settings>[] { () => new RegistrySettings(), () => new FileSettings() })
            {
                Settings settings = load();
                settings["Button1"] = true;
                Assert.True(settings.Dirty);
                settings.Save();
                Assert.False(settings.Dirty);
                Assert.True(load()["Button1"]);
            }
        }

        [Fact]
        public void AMissingStoreCannotSave()
        {
            Stores(null, null);
            RegistrySettings registry = new RegistrySettings();
            Assert.Equal("Registry key not found", registry.Source);
            Assert.False(registry.CanSave);
            FileSettings file = new FileSettings();
            Assert.StartsWith("no  file at ", file.Source);
            Assert.False(file.CanSave);
        }

        [Fact]
        public void AnUnreadableSettingsFileIsNotSavedOver()
        {
            // The XML has no closing settings tag. A file that cannot be read must not be saved
            // over.
            Stores(null, "<settings><setting name=\"Button2\" state=\"1\" />");
            Assert.False(new FileSettings().CanSave);
        }

        [Fact]
        public void AnEmptyStoredStringMeansNothingStored()
        {
            // An empty value counts as no stored settings, yet the key exists, so saving is still
            // allowed.
            Stores("", null);
            RegistrySettings settings = new RegistrySettings();
            Assert.Equal("(missing)", settings.RawValue("Button1"));
            Assert.True(settings.CanSave);
        }
    }
}
