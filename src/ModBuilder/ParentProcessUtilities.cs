/*
 * Reads the parent's process id in one of two ways and turns it into a Process. It first asks
 * ntdll for the current process's basic information record and takes InheritedFromUniqueProcessId
 * from it. If ntdll cannot be loaded, it reads the PPid line of /proc/self/status instead. Either
 * id then goes to Process.GetProcessById.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ModBuilder
{
    /// <summary>
    /// Finds the process that started this one: through ntdll on Windows, else from /proc.
    /// </summary>
    public static class ParentProcessUtilities
    {
        /// <summary>
        /// NtQueryInformationProcess fills this struct by position, so it needs sequential layout
        /// with six pointer-sized fields in this order. Marshal.SizeOf of it is passed as the
        /// buffer length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct ProcessBasicInformation
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// Returns null when there is no parent, or it has already exited.
        /// </summary>
        public static Process GetParentProcess()
        {
            int parentId;
            try
            {
                ProcessBasicInformation info = new ProcessBasicInformation();
                int returnLength;
                // Class 0 asks for the basic information record; any nonzero status makes the
                // method return null.
                if (NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref info, Marshal.SizeOf(info), out returnLength) != 0)
                    return null;
                parentId = info.InheritedFromUniqueProcessId.ToInt32();
            }
            catch (DllNotFoundException)
            {
                string line = File.ReadLines("/proc/self/status").FirstOrDefault(l => l.StartsWith("PPid:"));
                if (line == null)
                    return null;
                // A line such as "PPid:\t812" gives 812: Substring(5) drops "PPid:" and Trim
                // removes the tab.
                parentId = int.Parse(line.Substring(5).Trim());
            }

            try
            {
                return Process.GetProcessById(parentId);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
