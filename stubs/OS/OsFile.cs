// Stand-in for the maker's OS services library (Velneto.LorsaTix.OS), which cannot be had:
// only the members that the wizard calls, working through .NET and System.IO.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Velneto.LorsaTix.OS
{
    public static class OsFile
    {
        /// <summary>
        /// The path with the system's separator, so that Windows paths work where it is '/'.
        /// </summary>
        public static string PathSet(string path)
        {
            if (path == null || Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Appends a part to a path; a rooted part stands for itself.
        /// </summary>
        public static string PathAppend(string path, string more)
        {
            return Path.Combine(PathSet(path) ?? "", PathSet(more) ?? "");
        }

        /// <summary>
        /// The last part of a path: the file or folder name.
        /// </summary>
        public static string PathSplit(string path)
        {
            return Path.GetFileName(PathSet(path).TrimEnd(Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The folder that holds the file or folder.
        /// </summary>
        public static string PathBase(string path, bool noSeparator)
        {
            string trimmed = PathSet(path).TrimEnd(Path.DirectorySeparatorChar);
            return Path.GetDirectoryName(trimmed.Length == 0 ? path : trimmed) ?? "";
        }

        public static bool Exists(string path)
        {
            return File.Exists(PathSet(path));
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(PathSet(path));
        }

        public static bool CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(PathSet(path));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Copy(string source, string dest, bool overwrite, bool logError)
        {
            try
            {
                File.Copy(PathSet(source), PathSet(dest), overwrite);
                return true;
            }
            catch (Exception ex)
            {
                if (logError)
                    Logging.OsLog.WriteMessage("unable to copy <" + source + "> <" + dest + ">: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Below zero where a was written before b, above where after; failed where either is
        /// missing.
        /// </summary>
        public static int CompareTimestamp(string a, string b, out bool failed)
        {
            failed = !Exists(a) || !Exists(b);
            if (failed)
                return 0;
            return File.GetLastWriteTimeUtc(PathSet(a)).CompareTo(File.GetLastWriteTimeUtc(PathSet(b)));
        }

        /// <summary>
        /// Compares the file versions; a file without one is lower, and two without are equal.
        /// </summary>
        public static int CompareVersion(string a, string b)
        {
            Version versionA = FileVersion(a);
            Version versionB = FileVersion(b);
            if (versionA == null || versionB == null)
                return (versionA == null ? 0 : 1) - (versionB == null ? 0 : 1);
            return versionA.CompareTo(versionB);
        }

        private static Version FileVersion(string path)
        {
            try
            {
                string text = FileVersionInfo.GetVersionInfo(PathSet(path)).FileVersion;
                Version version;
                return Version.TryParse(text, out version) ? version : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Only Windows can replace a file at the next start; elsewhere this fails.
        /// </summary>
        public static bool RenameOnReboot(string source, string dest, bool logError)
        {
            if (logError)
                Logging.OsLog.WriteMessage("unable to rename on reboot <" + source + "> <" + dest + ">");
            return false;
        }

        public static bool Create(string path, bool overwrite, bool logError, int retries)
        {
            return Retry(retries, () =>
            {
                using (new FileStream(PathSet(path), overwrite ? FileMode.Create : FileMode.CreateNew)) { }
            });
        }

        public static bool WriteAppend(string path, string text, Encoding encoding, bool create, bool logError, int retries)
        {
            if (!create && !Exists(path))
                return false;
            return Retry(retries, () => File.AppendAllText(PathSet(path), text, encoding ?? new UTF8Encoding(false)));
        }

        /// <summary>
        /// A root, or a folder that the system names (such as Program Files).
        /// </summary>
        public static bool IsDirectorySpecial(string path)
        {
            string full = Path.GetFullPath(PathSet(path));
            if (Path.GetDirectoryName(full) == null)
                return true;
            full = full.TrimEnd(Path.DirectorySeparatorChar);
            foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                string special = OsCfg.GetFolderPath(folder);
                if (!String.IsNullOrEmpty(special) && String.Equals(special.TrimEnd(Path.DirectorySeparatorChar), full, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public static string GetTempPath()
        {
            return Path.GetTempPath();
        }

        private static bool Retry(int retries, Action action)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    action();
                    return true;
                }
                catch (IOException)
                {
                    if (i >= retries)
                        return false;
                    Thread.Sleep(10);
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }
    }
}
