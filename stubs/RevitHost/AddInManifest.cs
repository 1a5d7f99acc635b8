// Stand-in for the Revit program: reading of Revit's add-in manifest (.addin) files.

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace RevitHost
{
    /// <summary>
    /// One &lt;AddIn&gt; entry of a Revit add-in manifest.
    /// </summary>
    public class AddInManifestEntry
    {
        /// <summary>"Application" or "Command".</summary>
        public string Type { get; internal set; }

        /// <summary>The add-in's name (Name).</summary>
        public string Name { get; internal set; }

        /// <summary>Full path of the assembly (Assembly, relative to the manifest's folder).</summary>
        public string AssemblyPath { get; internal set; }

        /// <summary>Full name of the IExternalApplication (or IExternalCommand) class.</summary>
        public string FullClassName { get; internal set; }

        /// <summary>The add-in's id (AddInId, or the older ClientId).</summary>
        public Guid AddInId { get; internal set; }

        /// <summary>The vendor's id (VendorId).</summary>
        public string VendorId { get; internal set; }

        /// <summary>The vendor's description (VendorDescription), or null.</summary>
        public string VendorDescription { get; internal set; }
    }

    /// <summary>
    /// Reads a Revit add-in manifest: &lt;RevitAddIns&gt; holding &lt;AddIn Type="Application"|"Command"&gt;
    /// entries with Name, Assembly, FullClassName, AddInId (or ClientId), VendorId,
    /// VendorDescription.
    /// </summary>
    public static class AddInManifest
    {
        /// <summary>
        /// The valid entries of the manifest. An entry lacking a required node is left out and
        /// described in <paramref name="errors"/>, as Revit reports it and goes on. Throws when the
        /// file is missing or is not a manifest at all.
        /// </summary>
        public static IList<AddInManifestEntry> Read(string manifestPath, IList<string> errors)
        {
            string fullPath = Path.GetFullPath(manifestPath);
            var xml = new XmlDocument();
            using (var stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                xml.Load(stream);
            }
            XmlElement root = xml.DocumentElement;
            if (root == null || root.Name != "RevitAddIns")
            {
                throw new FormatException("The add-in manifest \"" + fullPath + "\" has no RevitAddIns root node.");
            }

            string folder = Path.GetDirectoryName(fullPath);
            var entries = new List<AddInManifestEntry>();
            int index = 0;
            foreach (XmlNode node in root.ChildNodes)
            {
                var element = node as XmlElement;
                if (element == null || element.Name != "AddIn")
                {
                    continue;
                }
                index++;
                string where = "AddIn node " + index + " of \"" + fullPath + "\"";
                var entry = new AddInManifestEntry();
                entry.Type = element.GetAttribute("Type");
                if (entry.Type != "Application" && entry.Type != "Command")
                {
                    errors.Add(where + ": the Type attribute must be \"Application\" or \"Command\".");
                    continue;
                }
                entry.Name = Child(element, "Name");
                string assembly = Child(element, "Assembly");
                entry.FullClassName = Child(element, "FullClassName");
                string id = Child(element, "AddInId") ?? Child(element, "ClientId");
                entry.VendorId = Child(element, "VendorId");
                entry.VendorDescription = Child(element, "VendorDescription");

                var missing = new List<string>();
                if (entry.Type == "Application" && entry.Name == null)
                {
                    missing.Add("Name");
                }
                if (assembly == null)
                {
                    missing.Add("Assembly");
                }
                if (entry.FullClassName == null)
                {
                    missing.Add("FullClassName");
                }
                if (id == null)
                {
                    missing.Add("AddInId");
                }
                if (entry.VendorId == null)
                {
                    missing.Add("VendorId");
                }
                if (missing.Count > 0)
                {
                    errors.Add(where + ": missing node(s) " + string.Join(", ", missing) + ".");
                    continue;
                }
                Guid guid;
                if (!Guid.TryParse(id, out guid))
                {
                    errors.Add(where + ": the AddInId \"" + id + "\" is not a GUID.");
                    continue;
                }
                entry.AddInId = guid;

                // Paths written for Windows use backslashes; a relative path starts at the
                // manifest's folder.
                string localAssembly = assembly.Replace('\\', Path.DirectorySeparatorChar);
                entry.AssemblyPath = Path.GetFullPath(Path.IsPathRooted(localAssembly) ? localAssembly : Path.Combine(folder, localAssembly));
                entries.Add(entry);
            }
            return entries;
        }

        private static string Child(XmlElement element, string name)
        {
            XmlElement child = element[name];
            if (child == null)
            {
                return null;
            }
            string text = child.InnerText.Trim();
            return text.Length == 0 ? null : text;
        }
    }
}
