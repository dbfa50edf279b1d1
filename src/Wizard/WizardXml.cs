using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// Reads and writes the sections of the wizard's xml files (setupwizard.xml, helperresults.xml).
    /// </summary>
    public static class WizardXml
    {
        public enum WizardXmlType
        {
            ImageOnly,
            ImageNumAndLabel,
            Model,
            PathAndInstall,
            Normal,
            Value,
            InUse
        }

        /// <summary>
        /// The attributes of one row of each type, in the order of the row's columns; the name
        /// column comes first.
        /// </summary>
        private static string[] Columns(WizardXmlType type)
        {
            switch (type)
            {
                case WizardXmlType.Model:
                    return new string[] { "number", "name", "link", "swkey", "map", "usb", "pairingid" };
                case WizardXmlType.PathAndInstall:
                    return new string[] { "name", "path", "install" };
                case WizardXmlType.Value:
                case WizardXmlType.InUse:
                    return new string[] { "name", "value" };
            }
            return null;
        }

        public static void AddError(string file)
        {
            OsLog.WriteMessage("wizard xml error: " + file);
        }

        /// <summary>
        /// The root element of the file, or null (an error unless the file is missing and
        /// noFileOk).
        /// </summary>
        private static XElement Load(string file, bool noFileOk, string root = null)
        {
            if (!OsFile.Exists(file))
            {
                if (!noFileOk)
                    AddError(file);
                return null;
            }

            try
            {
                XElement element = XDocument.Load(OsFile.PathSet(file)).Root;
                if (root == null || element.Name.LocalName == root)
                    return element;
            }
            catch (XmlException ex)
            {
                OsLog.WriteMessage("unable to read <" + file + ">: " + ex.Message);
            }
            AddError(file);
            return null;
        }

        private static XElement Section(string file, string section, bool noFileOk, string root = "setupwizard")
        {
            XElement element = Load(file, noFileOk, root);
            return element == null ? null : element.Element(section);
        }

        /// <summary>
        /// One row a child of the section: the attributes of the type's columns, with the name
        /// lower-cased, or [tag, text] for the other types.
        /// </summary>
        public static List<List<string>> ReadSection(string file, string section, WizardXmlType type, bool noFileOk, string root = "setupwizard")
        {
            List<List<string>> rows = new List<List<string>>();
            XElement element = Section(file, section, noFileOk, root);
            if (element == null)
                return rows;

            string[] columns = Columns(type);
            foreach (XElement child in element.Elements())
            {
                if (columns == null)
                {
                    rows.Add(new List<string> { child.Name.LocalName, child.Value });
                    continue;
                }
                List<string> row = columns.Select(column => (string)child.Attribute(column) ?? "").ToList();
                if (type != WizardXmlType.Model)
                    row[0] = row[0].ToLowerInvariant();
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// The attributes of &lt;tag&gt; inside &lt;parent&gt;, one value a name (null where it is
        /// missing), or null where there is no such tag.
        /// </summary>
        public static List<string> ReadAttributes(string file, string tag, string[] names, bool noFileOk, string parent)
        {
            XElement element = Section(file, parent, noFileOk);
            element = element == null ? null : element.Element(tag);
            if (element == null)
                return null;
            return names.Select(name => (string)element.Attribute(name)).ToList();
        }

        /// <summary>
        /// One [lower-cased tag, text] row a child of the section.
        /// </summary>
        public static List<List<string>> ReadTagsAll(string file, string section, bool noFileOk)
        {
            List<List<string>> rows = ReadSection(file, section, WizardXmlType.Normal, noFileOk);
            rows.ForEach(row => row[0] = row[0].ToLowerInvariant());
            return rows;
        }

        /// <summary>
        /// The texts of the &lt;tag&gt; children of &lt;section&gt; inside &lt;parent&gt;.
        /// </summary>
        public static List<string> ReadValues(string file, string section, string parent, bool noFileOk, string tag)
        {
            XElement element = Section(file, parent, noFileOk);
            element = element == null ? null : element.Element(section);
            if (element == null)
                return new List<string>();
            return element.Elements(tag).Select(child => child.Value).ToList();
        }

        public static bool SectionExist(string file, string section, bool noFileOk)
        {
            return Section(file, section, noFileOk) != null;
        }

        /// <summary>
        /// Replaces the section with the given xml text, or adds it at the end, keeping the rest of
        /// the file.
        /// </summary>
        public static bool WriteSection(string file, string section, string text)
        {
            try
            {
                XDocument document = XDocument.Load(OsFile.PathSet(file), LoadOptions.PreserveWhitespace);
                XElement element = XElement.Parse(text.Trim(), LoadOptions.PreserveWhitespace);
                XElement old = document.Root.Element(section);
                if (old != null)
                    old.ReplaceWith(element);
                else
                    document.Root.Add(element, Environment.NewLine);
                document.Save(OsFile.PathSet(file));
                return true;
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("unable to write <" + section + "> to <" + file + ">: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The value of the named attribute in a row read with the type, or null.
        /// </summary>
        public static string GetSectionAttribute(WizardXmlType type, List<string> row, string attribute)
        {
            string[] columns = Columns(type);
            int index = columns == null ? -1 : Array.FindIndex(columns, column => String.Equals(column, attribute, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index < row.Count ? row[index] : null;
        }

        /// <summary>
        /// The text of a row read with the Normal type.
        /// </summary>
        public static string GetSectionTagValue(WizardXmlType type, List<string> row)
        {
            return row.Count > 1 ? row[1] : null;
        }
    }
}
