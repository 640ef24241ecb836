/*
 * Runs the uninstaller in one of two modes. With --cleanup it runs Cleanup without a window and
 * returns 0, or 1 on any exception, including missing or unparsable arguments. Otherwise it runs
 * UninstallWizard. Cleanup deletes the scope's desktop and Start menu shortcuts, then every file
 * in the install folder except the running assembly, then the subfolders and the uninstall
 * registry key. Last, it starts a hidden shell that waits for a given process to exit and then
 * removes the folder. showStep gets a percentage and the item being removed, and may be null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class UninstallerProgram
{
    const string ProductName = "MIVORIA Manager";
    const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductName;

    [STAThread]
    static int Main(string[] args)
    {
        // The expected arguments are: args[1] the folder, args[2] "all" for machine scope (any
        // other value means the current user), and args[3] a process id.
        if (args.Length > 0 && args[0] == "--cleanup")
        {
            try
            {
                Cleanup(args[1], args[2] == "all", Int32.Parse(args[3]), null);
                return 0;
            }
            catch
            {
                return 1;
            }
        }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new UninstallWizard());
        return 0;
    }

    internal static bool IsAllUsers(string folder)
    {
        // Trailing slashes are trimmed from the stored location only, so "X\" matches "X". A
        // missing key gives false, and a missing value becomes an empty string, which matches only
        // an empty folder.
        using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey))
            return key != null && String.Equals(Convert.ToString(key.GetValue("InstallLocation")).TrimEnd('\\', '/'), folder, StringComparison.OrdinalIgnoreCase);
    }

    internal static void Cleanup(string folder, bool allUsers, int processId, Action<int, string> showStep)
    {
        var places = allUsers
            ? new[] { Environment.SpecialFolder.CommonDesktopDirectory, Environment.SpecialFolder.CommonPrograms }
            : new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.Programs };
        foreach (var place in places)
        {
            string directory = Environment.GetFolderPath(place);
            string shortcut = Path.Combine(directory, ProductName + ".lnk");
            // GetFolderPath returns an empty string for a special folder that doesn't exist.
            // Missing shortcuts are skipped too, so items that are already gone raise no error.
            if (directory.Length == 0 || !File.Exists(shortcut)) { continue; }
            showStep?.Invoke(15, shortcut);
            File.Delete(shortcut);
        }

        string self = Assembly.GetExecutingAssembly().Location;
        var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
        for (int index = 0; index < files.Length; index++)
        {
            // The running executable can't delete itself, so it is left for the shell started at
            // the end.
            if (String.Equals(files[index], self, StringComparison.OrdinalIgnoreCase)) { continue; }
            // Progress runs from 35 up to just under 70 by integer division. For example, with 10
            // files, index 4 gives 35 + 140 / 10 = 49. With no files the loop never divides.
            showStep?.Invoke(35 + index * 35 / files.Length, files[index]);
            File.Delete(files[index]);
        }
        foreach (var directory in Directory.GetDirectories(folder)) { Directory.Delete(directory, true); }

        var root = allUsers ? Registry.LocalMachine : Registry.CurrentUser;
        showStep?.Invoke(80, root.Name + "\\" + UninstallKey);
        // Passing false means a key that is already missing is not an error.
        root.DeleteSubKeyTree(UninstallKey, false);

        showStep?.Invoke(90, folder);
        // On Unix, sh checks the process with kill -0 once a second, then runs rm -rf on $0, which
        // holds the folder. On Windows, for /l with (0,0,1) loops without end. Each second
        // tasklist is searched for " pid " with spaces around it, so 12 does not match 1234. Once
        // find fails, the folder is removed and cmd exits.
        var startInfo = Environment.OSVersion.Platform == PlatformID.Unix
            ? new ProcessStartInfo("/bin/sh", "-c \"while kill -0 " + processId + " 2>/dev/null; do sleep 1; done; rm -rf \\\"$0\\\"\" \"" + folder + "\"")
            : new ProcessStartInfo("cmd.exe", "/c for /l %i in (0,0,1) do (tasklist /fi \"PID eq " + processId + "\" /nh | find \" " + processId + " \" >nul || (rmdir /s /q \"" + folder + "\" & exit) & timeout /t 1 /nobreak >nul)");
        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = true;
        // Setting the working directory to the temp folder keeps the shell's current directory out
        // of the folder it is deleting.
        startInfo.WorkingDirectory = Path.GetTempPath();
        // Dispose releases only this Process object. The shell keeps running after Cleanup
        // returns.
        Process.Start(startInfo).Dispose();
        showStep?.Invoke(100, "Tamamlandı");
    }
}
