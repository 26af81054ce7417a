/*
 * Finds the parent of a given process id by walking a Windows Toolhelp process snapshot, then
 * wraps that parent id in a Process object. Each public getter calls GetParentProcess and reads
 * one property of the result: the name, id, main module path, file name or directory. Every getter
 * catches all exceptions and falls back to an empty string or 0, so callers cannot tell an unknown
 * process from one whose details are denied. GetParentProcessID runs the same scan but returns the
 * raw id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

public sealed class ProcessQuery
{
    /// <summary>
    /// Mirrors the native PROCESSENTRY32 layout field by field. dwSize must hold the marshalled
    /// size before Process32First is called, and both scanning methods set it.
    /// </summary>
    public struct PROCESSENTRY32
    {
        public uint dwSize;

        public uint cntUsage;

        public uint th32ProcessID;

        public IntPtr th32DefaultHeapID;

        public uint th32ModuleID;

        public uint cntThreads;

        public uint th32ParentProcessID;

        public int pcPriClassBase;

        public uint dwFlags;

        /// <summary>
        /// Marshalled as an inline buffer of 260 characters, which matches the native
        /// MAX_PATH-sized field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szExeFile;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr CreateToolhelp32Snapshot([In] uint dwFlags, [In] uint th32ProcessID);

    [DllImport("kernel32.dll")]
    private static extern bool Process32First([In] IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

    [DllImport("kernel32.dll")]
    private static extern bool Process32Next([In] IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle([In] IntPtr hObject);

    /// <summary>
    /// The value 2 is TH32CS_SNAPPROCESS, which asks for a snapshot of all processes in the system.
    /// The process id argument of 0 is ignored for this flag.
    /// </summary>
    private static uint snapProcess = 2u;

    /// <summary>
    /// The processId argument is the child's process id. Every public getter reports on that
    /// process's parent.
    /// </summary>
    public static string GetProcessName(int processId)
    {
        try
        {
            var process = GetParentProcess(processId);
            if (process != null)
            {
                return process.ProcessName;
            }

            return string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    public static int GetProcessId(int processId)
    {
        try
        {
            var process = GetParentProcess(processId);
            if (process != null)
            {
                return process.Id;
            }

            return 0;
        }
        catch
        {
            return 0;
        }
    }

    public static string GetExecutablePath(int processId)
    {
        try
        {
            var process = GetParentProcess(processId);
            if (process != null)
            {
                // MainModule can throw for a parent this process cannot open, such as one that is
                // higher-privileged or has exited. The catch turns that into an empty string.
                return process.MainModule.FileName;
            }

            return string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    public static string GetExecutableName(int processId)
    {
        try
        {
            var process = GetParentProcess(processId);
            if (process != null)
            {
                if (process.MainModule != null && process.MainModule.FileName != null)
                {
                    return Path.GetFileName(process.MainModule.FileName);
                }
            }

            return string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    public static string GetExecutableDirectory(int processId)
    {
        try
        {
            var process = GetParentProcess(processId);
            // The inner try separates a failure to read MainModule from a failure in the lookup,
            // but both paths return an empty string.
            try
            {
                if (process != null)
                {
                    if (process.MainModule != null && process.MainModule.FileName != null)
                    {
                        return Path.GetDirectoryName(process.MainModule.FileName);
                    }
                }
            }
            catch
            {
                return string.Empty;
            }

            return process != null ? process.ToString() : string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static Process GetParentProcess(int processId)
    {
        var parentId = 0;
        var snapshot = IntPtr.Zero;
        try
        {
            // The snapshot is a point-in-time copy, so the parent may have exited before
            // GetProcessById runs. That call then throws, and the catch returns null.
            snapshot = CreateToolhelp32Snapshot(snapProcess, 0u);
            if (snapshot == IntPtr.Zero)
            {
                return null;
            }

            var entry = new PROCESSENTRY32();
            // Process32First fails unless dwSize equals the size of the structure.
            entry.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));
            if (!Process32First(snapshot, ref entry))
            {
                return null;
            }

            // Scanning stops at the first entry whose id matches and whose parent id is nonzero.
            // If no entry matches, parentId stays 0 and null is returned.
            do
            {
                // Example: for processId 4321 whose entry lists parent 1200, parentId becomes
                // 1200, the loop ends, and GetProcessById(1200) supplies the result.
                if (processId == entry.th32ProcessID)
                {
                    parentId = (int)entry.th32ParentProcessID;
                }
            }
            while (parentId == 0 && Process32Next(snapshot, ref entry));

            // The cast from uint gives a value of 0 or less only for a parent id of 0 or one above
            // int.MaxValue. Both cases return null.
            if (parentId > 0)
            {
                return Process.GetProcessById(parentId);
            }

            return null;
        }
        catch
        {
            return null;
        }
        finally
        {
            // Runs on every exit path, including early returns and caught exceptions, so the
            // snapshot handle is released after a partial scan.
            CloseHandle(snapshot);
        }
    }

    /// <summary>
    /// Uses the same scan as GetParentProcess but returns the parent id itself without opening that
    /// process. It returns 0 when no entry matches, the snapshot fails, or anything throws.
    /// </summary>
    private static int GetParentProcessID(int processId)
    {
        var parentId = 0;
        var snapshot = IntPtr.Zero;
        try
        {
            snapshot = CreateToolhelp32Snapshot(snapProcess, 0u);
            if (snapshot == IntPtr.Zero)
            {
                return 0;
            }

            var entry = new PROCESSENTRY32();
            entry.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));
            if (!Process32First(snapshot, ref entry))
            {
                return 0;
            }

            do
            {
                if (processId == entry.th32ProcessID)
                {
                    parentId = (int)entry.th32ParentProcessID;
                }
            }
            while (parentId == 0 && Process32Next(snapshot, ref entry));

            if (parentId > 0)
            {
                return parentId;
            }
            return 0;
        }
        catch
        {
            return 0;
        }
        finally
        {
            CloseHandle(snapshot);
        }
    }
}
