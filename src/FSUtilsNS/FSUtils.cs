using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FSUtilsNS
{
    public static class FSUtils
    {
        public enum FileReplaceAction { doReplace, doNotReplace, cancel }

        public delegate FileReplaceAction delegateFileReplacePrompt(string sourceFileName, string targetFilename, FileOrFolderAttributes sourceattr, FileOrFolderAttributes targetattr, FolderListingBase infs, FolderListingBase outfs);

        // Asked about targets that exist and differ from their source; none means overwrite them.
        public static delegateFileReplacePrompt fileReplacePrompt;

        /// <summary>
        /// Copies every file under fromPath (all subfolders) to toPath, keeping each source's last
        /// write time. A target with the same time and size is left alone. The prompt is called for
        /// each other existing target, then once with nulls: that answer replaces them, keeps them,
        /// or cancels the whole copy. Returns false on cancel or an I/O error.
        /// </summary>
        public static bool CopyFiles(AnyFolder from, AnyFolder to, string fromPath, string toPath, string attrFilter)
        {
            try
            {
                List<string> files = from.GetFileList(fromPath, "*", attrFilter).ToList();
                foreach (string folder in from.GetFolderList(fromPath, "*", SearchOption.AllDirectories, attrFilter))
                    files.AddRange(from.GetFileList(Path.Combine(fromPath, folder), "*", attrFilter).Select(f => Path.Combine(folder, f)));

                List<string> toCopy = new List<string>(), existing = new List<string>();
                foreach (string file in files)
                {
                    string source = Path.Combine(fromPath, file), target = Path.Combine(toPath, file);
                    if (!to.FileExists(target))
                    {
                        toCopy.Add(file);
                        continue;
                    }

                    FileOrFolderAttributes sourceAttr = from.GetAttributes(source, "lastwritetime,length");
                    FileOrFolderAttributes targetAttr = to.GetAttributes(target, "lastwritetime,length");
                    if (sourceAttr.LastWriteTime == targetAttr.LastWriteTime && sourceAttr.Length == targetAttr.Length)
                        continue;

                    existing.Add(file);
                    if (fileReplacePrompt != null)
                        fileReplacePrompt(source, file, sourceAttr, targetAttr, from, to);
                }

                FileReplaceAction action = FileReplaceAction.doReplace;
                if (existing.Count > 0 && fileReplacePrompt != null)
                    action = fileReplacePrompt(null, null, null, null, from, to);
                if (action == FileReplaceAction.cancel)
                    return false;
                if (action == FileReplaceAction.doReplace)
                    toCopy.AddRange(existing);

                foreach (string file in toCopy)
                {
                    string target = to.FullPath(Path.Combine(toPath, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream input = from.OpenRead(Path.Combine(fromPath, file)))
                    using (Stream output = File.Create(target))
                        input.CopyTo(output);
                    File.SetLastWriteTime(target, from.GetAttributes(Path.Combine(fromPath, file), "lastwritetime").LastWriteTime);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
