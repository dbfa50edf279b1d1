// Stand-in for the maker's OS services library (Velneto.LorsaTix.OS), which cannot be had:
// only the members that the wizard calls, working through .NET and System.IO.
using System;
using System.IO;
using System.Xml.Linq;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    public static class OsCfg
    {
        public static class Brand
        {
            public static string CompanyNameShort
            {
                get { return "Velneto"; }
            }
        }

        /// <summary>
        /// Starts the log named by the arguments' uniquename, at the arguments' loglevel.
        /// </summary>
        public static bool OsServicesStart(string xmlArguments)
        {
            XElement arguments = XElement.Parse(xmlArguments);
            string name = (string)arguments.Element("uniquename") ?? "os";
            int level;
            if (!int.TryParse((string)arguments.Element("loglevel"), out level))
                level = 0;
            return OsLog.Start(GetLogFile(name + ".log", true), level);
        }

        public static void OsServicesStop()
        {
            OsLog.Stop();
        }

        /// <summary>
        /// A file in the log folder, the temp folder's Velneto\logs; create makes the folder.
        /// </summary>
        public static string GetLogFile(string name, bool create)
        {
            string folder = Path.Combine(Path.GetTempPath(), Brand.CompanyNameShort, "logs");
            if (create)
                Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Mono gives an empty path for Program Files and the Start menu's Programs folder: the
        /// environment variable of the folder's name (ProgramFiles, Programs) is taken then.
        /// </summary>
        public static string GetFolderPath(Environment.SpecialFolder folder)
        {
            string path = Environment.GetFolderPath(folder);
            if (String.IsNullOrEmpty(path))
                path = Environment.GetEnvironmentVariable(folder.ToString());
            return path;
        }

        public static bool IsOs64bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static bool IsWindows()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        public static bool IsWindowsXp()
        {
            return IsWindows() && Environment.OSVersion.Version.Major == 5;
        }

        /// <summary>
        /// A server edition of Windows names a product type other than WinNT.
        /// </summary>
        public static bool PcIsServerSystem()
        {
            if (!IsWindows())
                return false;
            object type = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", null);
            return type != null && !"WinNT".Equals(type.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
