using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

public sealed class ProcessQuery
{
    /// <summary>
    /// Field order and the fixed 260-character name must match the native entry, because
    /// Marshal.SizeOf of this layout is passed as dwSize.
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

    private static uint snapProcess = 2u;

    /// <summary>
    /// The i argument is the child's process id. Every public getter reports on that process's
    /// parent.
    /// </summary>
    public static string GetProcessName(int i)
    {
        try
        {
            var process = GetParentProcess(i);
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

    public static int GetProcessId(int i)
    {
        try
        {
            var process = GetParentProcess(i);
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

    public static string GetExecutablePath(int i)
    {
        try
        {
            var process = GetParentProcess(i);
            if (process != null)
            {
                // MainModule throws when the parent cannot be opened for reading. The catch then
                // returns empty text.
                return process.MainModule.FileName;
            }

            return string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    public static string GetExecutableName(int i)
    {
        try
        {
            var process = GetParentProcess(i);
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

    public static string GetExecutableDirectory(int i)
    {
        try
        {
            var process = GetParentProcess(i);
            // Failure to read the module path gives empty text here rather than falling through to
            // the last return.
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

    private static Process GetParentProcess(int i)
    {
        var num = 0;
        // A negative id can never equal an unsigned entry id, so it finds no parent.
        var num2 = (long)i;
        var intPtr = IntPtr.Zero;
        try
        {
            intPtr = CreateToolhelp32Snapshot(snapProcess, 0u);
            if (intPtr == IntPtr.Zero)
            {
                return null;
            }

            var pptep = new PROCESSENTRY32();
            // The snapshot API requires dwSize to be filled in before the first call, so it must
            // match the marshalled size of this struct.
            pptep.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));
            if (!Process32First(intPtr, ref pptep))
            {
                return null;
            }

            // Scanning stops at the first entry whose id matches and whose parent id is nonzero.
            // If no entry matches, num stays 0 and null is returned.
            do
            {
                if (num2 == pptep.th32ProcessID)
                {
                    num = (int)pptep.th32ParentProcessID;
                }
            }
            while (num == 0 && Process32Next(intPtr, ref pptep));

            if (num > 0)
            {
                // The parent may already have exited. GetProcessById then throws, and the catch
                // below turns that into null.
                return Process.GetProcessById(num);
            }

            return null;
        }
        catch
        {
            return null;
        }
        finally
        {
            CloseHandle(intPtr);
        }
    }

    /// <summary>
    /// This performs the same scan as GetParentProcess but returns only the id, without opening the
    /// parent.
    /// </summary>
    private static int GetParentProcessID(int i)
    {
        var num = 0;
        var num2 = (long)i;
        var intPtr = IntPtr.Zero;
        try
        {
            intPtr = CreateToolhelp32Snapshot(snapProcess, 0u);
            if (intPtr == IntPtr.Zero)
            {
                return 0;
            }

            var pptep = new PROCESSENTRY32();
            pptep.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));
            if (!Process32First(intPtr, ref pptep))
            {
                return 0;
            }

            do
            {
                if (num2 == pptep.th32ProcessID)
                {
                    num = (int)pptep.th32ParentProcessID;
                }
            }
            while (num == 0 && Process32Next(intPtr, ref pptep));

            if (num > 0)
            {
                return num;
            }
            return 0;
        }
        catch
        {
            return 0;
        }
        finally
        {
            CloseHandle(intPtr);
        }
    }
}
