/*
 * Holds settings as name-to-state strings that the derived stores load from and save to XML. The
 * constructor starts clean and savable, and a derived constructor parses the stored text once and
 * may turn saving off. The indexer reads and writes states as booleans and marks the store dirty,
 * and Saved clears that flag after a successful write.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace TestAddinForOfficeFromStore
{
    abstract class Settings
    {
        public const String Manufacturer = "Default Company";
        public const String ProductName = "TestAddinForOfficeFromStore";
        public String Source { get; protected set; }
        public Boolean Dirty { get; protected set; }
        public Boolean CanSave { get; protected set; }
        /// <summary>
        /// Values are "0" or "1" when set through the indexer but can be any text when loaded.
        /// </summary>
        protected Dictionary<String, String> settingsDictionary = new Dictionary<string, string>();

        protected Settings()
        {
            this.Dirty = false;
            this.CanSave = true;
        }

        /// <summary>
        /// Returns the sentinels "(missing)" for an absent name and "(null)" for a null value, so
        /// callers always get text to show.
        /// </summary>
        public String RawValue(String name)
        {
            String value = "(missing)";
            if (settingsDictionary.ContainsKey(name))
            {
                value = settingsDictionary[name];
                if (value == null) value = "(null)";
            }
            return value;
        }

        public Boolean this[String name]
        {
            get
            {
                // Sentinels, "0" and empty read as false and only "1" as true; for example a
                // stored "yes" throws.
                switch (this.RawValue(name))
                {
                    case "(missing)":
                        return false;
                    case "(null)":
                        return false;
                    case "0":
                        return false;
                    case "":
                        return false;
                    case "1":
                        return true;
                    default:
                        throw new Exception("Unexpected value");
                }
            }
            set
            {
                // True is stored as "1" and false as "0", matching what the getter accepts.
                String state = value ? "1" : "0";
                if (settingsDictionary.ContainsKey(name))
                {
                    settingsDictionary[name] = state;
                }
                else
                {
                    settingsDictionary.Add(name, state);
                }
                Dirty = true;
            }
        }

        abstract public void Save();

        protected void Saved()
        {
            Dirty = false;
        }

        protected void ParseSettingsString(String entireString)
        {
            // Null or an empty string means nothing was stored.
            if (String.IsNullOrEmpty(entireString)) return;
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the text are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(entireString);
            XmlElement topNode = doc.DocumentElement;
            // Element names are not checked, so both the lowercase settings/setting and the
            // Settings/Setting written by SaveToString load. Each child of the root must carry
            // name and state attributes, and a repeated name makes Add throw.
            foreach (XmlNode node in topNode.ChildNodes)
            {
                settingsDictionary.Add(node.Attributes["name"].Value, node.Attributes["state"].Value);
            }
        }

        protected String SaveToString()
        {
            XmlDocument xmlDocument = new XmlDocument();
            // Produces, for example, a Settings root holding one Setting element with name
            // "Button1" and state "1" for a dictionary with that single entry.
            XmlNode rootNode = xmlDocument.CreateElement("Settings");
            xmlDocument.AppendChild(rootNode);

            foreach (KeyValuePair<String, String> pair in settingsDictionary)
            {
                XmlNode settingNode = xmlDocument.CreateElement("Setting");
                XmlAttribute nameAttribute = xmlDocument.CreateAttribute("name");
                nameAttribute.Value = pair.Key;
                settingNode.Attributes.Append(nameAttribute);
                XmlAttribute stateAttribute = xmlDocument.CreateAttribute("state");
                stateAttribute.Value = pair.Value;
                settingNode.Attributes.Append(stateAttribute);
                rootNode.AppendChild(settingNode);
            }
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xmlDocument.WriteTo(xw);
                    // Flushing moves any buffered output into the StringWriter before its text is
                    // read.
                    xw.Flush();
                    return sw.GetStringBuilder().ToString();
                }
            }
        }
    }
}
