/*
 * Waits until the application file is no longer locked, then overwrites the application and its
 * database with the temporary copies, deletes those copies and restarts the application.
 */
using System.IO;
using System.Threading;
using System.Diagnostics;

class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 4)
            return;

        string appPath = args[0];
        string tempExe = args[1];
        string dbPath = args[2];
        string tempDb = args[3];

        int retry = 0;
        // Checks every 200 ms, at most 50 times (about 10 seconds), and copies anyway if the file
        // is still locked.
        while (IsFileLocked(new FileInfo(appPath)) && retry < 50)
        {
            Thread.Sleep(200);
            retry++;
        }

        File.Copy(tempExe, appPath, true);
        File.Copy(tempDb, dbPath, true);

        File.Delete(tempExe);
        File.Delete(tempDb);

        Process.Start(appPath);
    }

    public static bool IsFileLocked(FileInfo file)
    {
        FileStream stream = null;
        try
        {
            // An exclusive open throws IOException while another process holds the file.
            stream = file.Open(
                FileMode.Open,
                FileAccess.ReadWrite,
                FileShare.None
            );
        }
        catch (IOException)
        {
            return true;
        }
        finally
        {
            if (stream != null)
                stream.Close();
        }

        return false;
    }
}
