using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace FSUtilsNS
{
    public class FileOrFolderAttributes
    {
        public DateTime LastWriteTime;
        public long Length;
    }

    public class FolderListingBase
    {
        // The path the listing was opened on, as given.
        public string FolderName { get; protected set; }
    }

    /// <summary>
    /// A folder, or a .zip archive read the same way. Paths are relative to what it was opened on,
    /// with '\' or '/' between parts and "" for the top; a rooted path stands for itself.
    /// </summary>
    public class AnyFolder : FolderListingBase, IDisposable
    {
        ZipArchive zip;

        // A path ending in .zip opens that archive (a missing one throws); any other path is a
        // folder, which need not exist yet.
        public AnyFolder(string path, FileMode mode)
        {
            FolderName = path;
            if (path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                zip = new ZipArchive(File.Open(path, mode, FileAccess.Read), ZipArchiveMode.Read);
        }

        public void Dispose()
        {
            if (zip != null)
                zip.Dispose();
        }

        // The path on disk, with this system's separators.
        internal string FullPath(string path)
        {
            char sep = Path.DirectorySeparatorChar;
            return Path.Combine(FolderName.Replace('\\', sep).Replace('/', sep), path.Replace('\\', sep).Replace('/', sep));
        }

        // The archive's name of a path: parts joined by '/', no leading or trailing '/'.
        static string ZipName(string path)
        {
            return string.Join("/", path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries));
        }

        ZipArchiveEntry ZipEntry(string path)
        {
            return zip.Entries.First(e => ZipName(e.FullName) == ZipName(path));
        }

        static bool Matches(string name, string pattern)
        {
            return Regex.IsMatch(name, "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        // The names of the folders, or files, directly in path, a folder's in name order as Windows
        // lists them; "nohidden" leaves hidden ones out (entries of an archive carry no hidden flag).
        IEnumerable<string> Names(string path, bool folders, string attrFilter)
        {
            if (zip == null)
            {
                DirectoryInfo dir = new DirectoryInfo(FullPath(path));
                FileSystemInfo[] items = folders ? (FileSystemInfo[])dir.GetDirectories() : dir.GetFiles();
                return items.Where(i => attrFilter != "nohidden" || (i.Attributes & FileAttributes.Hidden) == 0).Select(i => i.Name)
                    .OrderBy(name => name, StringComparer.OrdinalIgnoreCase);
            }

            string prefix = ZipName(path);
            if (prefix != "")
                prefix += "/";
            return zip.Entries.Select(e => e.FullName.Replace('\\', '/'))
                .Where(n => n.StartsWith(prefix) && n.Length > prefix.Length)
                .Select(n => n.Substring(prefix.Length))
                .Where(rest => rest.Contains('/') == folders)
                .Select(rest => rest.Split('/')[0]).Distinct();
        }

        /// <summary>
        /// The folders under path, as names relative to it; with AllDirectories, those of all subfolders.
        /// </summary>
        public string[] GetFolderList(string path, string pattern, SearchOption searchOption, string attrFilter)
        {
            List<string> list = new List<string>();
            foreach (string name in Names(path, true, attrFilter))
            {
                if (Matches(name, pattern))
                    list.Add(name);
                if (searchOption == SearchOption.AllDirectories)
                    list.AddRange(GetFolderList(Path.Combine(path, name), pattern, searchOption, attrFilter).Select(sub => Path.Combine(name, sub)));
            }
            return list.ToArray();
        }

        public string[] GetFileList(string path, string pattern, string attrFilter)
        {
            return Names(path, false, attrFilter).Where(name => Matches(name, pattern)).ToArray();
        }

        public bool FolderExists(string path)
        {
            if (zip == null)
                return Directory.Exists(FullPath(path));

            string name = ZipName(path);
            return name == "" || zip.Entries.Any(e => ZipName(e.FullName).StartsWith(name + "/"));
        }

        internal bool FileExists(string path)
        {
            return zip == null ? File.Exists(FullPath(path)) : zip.Entries.Any(e => ZipName(e.FullName) == ZipName(path));
        }

        /// <summary>
        /// attrs names what to read: "lastwritetime", "length" or both.
        /// </summary>
        public FileOrFolderAttributes GetAttributes(string path, string attrs)
        {
            FileOrFolderAttributes result = new FileOrFolderAttributes();
            bool time = attrs.Contains("lastwritetime"), length = attrs.Contains("length");
            if (zip != null)
            {
                ZipArchiveEntry entry = ZipEntry(path);
                if (time)
                    result.LastWriteTime = entry.LastWriteTime.DateTime;
                if (length)
                    result.Length = entry.Length;
            }
            else
            {
                FileInfo info = new FileInfo(FullPath(path));
                if (time)
                    result.LastWriteTime = info.LastWriteTime;
                if (length)
                    result.Length = info.Length;
            }
            return result;
        }

        internal Stream OpenRead(string path)
        {
            return zip != null ? ZipEntry(path).Open() : File.OpenRead(FullPath(path));
        }
    }
}
