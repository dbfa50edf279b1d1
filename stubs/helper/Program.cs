// Stand-in for helper.exe, the outside program that SetupHelper starts, which cannot be had. It is
// written from SetupHelper's side of the exchange alone: it reads the input file that SetupHelper
// writes and writes the results file that SetupHelper reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Velneto.LorsaTix.HelperExe
{
    static class Program
    {
        static readonly string[] Sections =
        {
            "documentation", "drivers", "driverapps", "applications", "languages", "general",
            "drvlets", "drvletinstallers", "drvletconfigs", "inuse"
        };

        /// <summary>
        /// -t "input file" (in the temp folder unless rooted), -ns: no manifest (setup.txt).
        /// </summary>
        static int Main(string[] args)
        {
            int t = Array.IndexOf(args, "-t");
            if (t < 0 || t + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: helper -t \"input.xml\" [-ns]");
                return 1;
            }
            XElement input = XDocument.Load(Path.Combine(Path.GetTempPath(), args[t + 1])).Root;
            string rootDir = (string)input.Element("rootdir") ?? "";

            Dictionary<string, XElement> results = Sections.ToDictionary(name => name, name => new XElement(name));
            string manifest = Path.Combine(rootDir, "setup.txt");
            if (!args.Contains("-ns") && File.Exists(manifest))
            {
                // each line: section name relative-path
                foreach (string line in File.ReadAllLines(manifest))
                {
                    string[] parts = line.Trim().Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 3 || !results.ContainsKey(parts[0].ToLowerInvariant()))
                        continue;
                    string path = Path.Combine(rootDir, parts[2].Replace('\\', Path.DirectorySeparatorChar));
                    bool exists = File.Exists(path) || Directory.Exists(path);
                    results[parts[0].ToLowerInvariant()].Add(new XElement("item",
                        new XAttribute("name", parts[1]), new XAttribute("path", path), new XAttribute("install", exists ? "1" : "0")));
                }
            }

            string customPath = EarlierInstall((string)input.Element("title"));
            if (customPath != null)
                results["general"].Add(new XElement("item", new XAttribute("name", "CustomPath"), new XAttribute("value", customPath)));

            new XDocument(new XElement("setupresults", Sections.Select(name => results[name]))).Save((string)input.Element("resultsfile"));
            return 0;
        }

        /// <summary>
        /// The folder of the install.log that the uninstall entry of the title names, or null.
        /// </summary>
        static string EarlierInstall(string title)
        {
            if (String.IsNullOrEmpty(title))
                return null;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\kadrvlet " + title))
            {
                Match match = Regex.Match(key == null ? "" : key.GetValue("UninstallString", "").ToString(), "-uil \"([^\"]+)\"");
                return match.Success ? Path.GetDirectoryName(match.Groups[1].Value) : null;
            }
        }
    }
}
