/*
 * Given a child's id, ProcessQuery's lookups must report this test process as the parent: its
 * name, id, executable path, file name and directory. Once the child has exited, its id, like -1,
 * must give empty strings and 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public sealed class ProcessQueryTests
{
    [Fact]
    public void ParentOfAChildIsThisProcessAndUnknownIdsGiveNothing()
    {
        Process self = Process.GetCurrentProcess();
        // This needs sleep on PATH, and five seconds outlasts the asserts.
        Process child = Process.Start("sleep", "5");

        try
        {
            Assert.Equal(self.ProcessName, ProcessQuery.GetProcessName(child.Id));
            Assert.Equal(Environment.ProcessId, ProcessQuery.GetProcessId(child.Id));
            Assert.Equal(self.MainModule.FileName, ProcessQuery.GetExecutablePath(child.Id));
            Assert.Equal(Path.GetFileName(self.MainModule.FileName), ProcessQuery.GetExecutableName(child.Id));
            Assert.Equal(Path.GetDirectoryName(self.MainModule.FileName), ProcessQuery.GetExecutableDirectory(child.Id));
        }
        finally
        {
            child.Kill();
            // Waiting for exit means the child's id no longer names a live process when the loop
            // below uses it again.
            child.WaitForExit();
        }

        foreach (int id in new[] { -1, child.Id })
        {
            Assert.Equal(string.Empty, ProcessQuery.GetProcessName(id));
            Assert.Equal(0, ProcessQuery.GetProcessId(id));
            Assert.Equal(string.Empty, ProcessQuery.GetExecutablePath(id));
            Assert.Equal(string.Empty, ProcessQuery.GetExecutableName(id));
            Assert.Equal(string.Empty, ProcessQuery.GetExecutableDirectory(id));
        }
    }
}
