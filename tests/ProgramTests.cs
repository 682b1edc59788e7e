/*
 * Runs the updater's entry point on real files in a fresh temporary folder and checks what it
 * changes on disk. Each test writes files with Make, passes their paths to Run as command-line
 * arguments, then asserts on file contents and deletions, and on a marker that a restarted script
 * creates.
 */
using System.IO;
using System.Threading;
using Xunit;

/// <summary>
/// Runs the updater on real files in a temporary folder.
/// </summary>
public class ProgramTests
{
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    string Make(string name, string text)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    static void Run(params string[] args)
    {
        // EntryPoint takes one string array, so the whole args array is wrapped as a single invoke
        // argument.
        typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }

    [Fact]
    public void ReplacesFilesDeletesDownloadsAndRestarts()
    {
        string marker = Path.Combine(dir, "started");
        string app = Make("app", "old");
        // As the new app, this script creates the marker, showing that the replaced app was
        // started.
        string newApp = Make("app.new", "#!/bin/sh\ntouch '" + marker + "'\n");
        File.SetUnixFileMode(newApp, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        string db = Make("db", "old");
        string newDb = Make("db.new", "new");

        // Arguments go in pairs: target path, then its replacement.
        Run(app, newApp, db, newDb);

        Assert.StartsWith("#!/bin/sh", File.ReadAllText(app));
        Assert.Equal("new", File.ReadAllText(db));
        Assert.False(File.Exists(newApp) || File.Exists(newDb));
        // The restarted app runs separately, so the test waits up to 5000 ms for the marker.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(marker), 5000));
    }

    [Fact]
    public void FewerThanFourArgumentsTouchNothing()
    {
        string app = Make("app", "old");
        string newApp = Make("app.new", "new");

        Run(app, newApp, Make("db", "old"));

        Assert.Equal("old", File.ReadAllText(app));
        Assert.True(File.Exists(newApp));
    }

    [Fact]
    public void FileIsLockedWhileHeldExclusively()
    {
        var file = new FileInfo(Make("app", ""));
        // FileShare.None makes the handle exclusive; disposing it must release the lock.
        using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.True(Program.IsFileLocked(file));
        Assert.False(Program.IsFileLocked(file));
    }
}
