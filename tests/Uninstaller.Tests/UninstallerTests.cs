/*
 * Checks the uninstaller against Mono's file-backed registry, where each key is a lowercased
 * folder, so key presence is tested with Directory.Exists. Each test instance works in its own
 * temp root. Install lays out a fake install: app files, a plugins folder, a desktop shortcut, and
 * user and machine uninstall keys. RunCleanup copies the uninstaller into the folder as
 * Uninstall.exe and runs its --cleanup mode. Dispose waits up to 10 seconds for the background
 * shell to remove the folder, then deletes the root. Other tests call IsAllUsers directly and
 * check that each wizard page has readable text contrast.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Runs under Mono: the cleanup runs in a child `mono` process whose home, desktop and machine registry are temporary folders.
public sealed class UninstallerTests : IDisposable
{
    const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\MIVORIA Manager";
    readonly string root = Path.Combine(Path.GetTempPath(), "uninstaller-tests-" + Guid.NewGuid().ToString("N"));
    readonly string folder;
    readonly string shortcut;
    readonly string userKey;
    readonly string machineKey;

    static UninstallerTests()
    {
        // This is set before any Registry use, so this process's own registry lives under the test
        // output folder and is kept apart from the child process's machine registry.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
    }

    public UninstallerTests()
    {
        folder = Path.Combine(root, "MIVORIA Manager");
        shortcut = Path.Combine(root, "Desktop", "MIVORIA Manager.lnk");
        userKey = Path.Combine(root, "home", ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "uninstall", "mivoria manager");
        machineKey = Path.Combine(root, "machine", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "mivoria manager");
    }

    public void Dispose()
    {
        // The folder is removed in the background by the shell that Cleanup starts. Waiting here
        // keeps root deletion from racing it. A timeout is ignored.
        SpinWait.SpinUntil(() => !Directory.Exists(folder), 10000);
        if (Directory.Exists(root)) { Directory.Delete(root, true); }
    }

    void Install()
    {
        Directory.CreateDirectory(Path.Combine(folder, "plugins"));
        File.WriteAllText(Path.Combine(folder, "MIVORIA Manager.exe"), "app");
        File.WriteAllText(Path.Combine(folder, "plugins", "mivoria-plugin-v1.dll"), "plugin");
        Directory.CreateDirectory(Path.GetDirectoryName(shortcut));
        File.WriteAllText(shortcut, "link");
        Directory.CreateDirectory(userKey);
        Directory.CreateDirectory(machineKey);
    }

    int RunCleanup(string scope, int processId)
    {
        Directory.CreateDirectory(folder);
        // The copy makes Uninstall.exe the running assembly that Cleanup must skip.
        File.Copy(typeof(UninstallerProgram).Assembly.Location, Path.Combine(folder, "Uninstall.exe"));
        var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Uninstall.exe") + "\" --cleanup \"" + folder + "\" " + scope + " " + processId) { UseShellExecute = false };
        startInfo.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
        // This points the child's DesktopDirectory at the test Desktop folder, where Install
        // places the shortcut.
        startInfo.EnvironmentVariables["XDG_DESKTOP_DIR"] = Path.GetDirectoryName(shortcut);
        startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "machine");
        using (var process = Process.Start(startInfo))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    /// <summary>
    /// Returns the id of a process that has already exited, so the shell removes the folder almost
    /// at once.
    /// </summary>
    static int ExitedProcessId()
    {
        using (var process = Process.Start("true"))
        {
            process.WaitForExit();
            return process.Id;
        }
    }

    [Fact]
    public void CleanupRemovesTheUserInstallAndTheFolderOnceTheProcessExits()
    {
        Install();
        // A 60-second sleep stands for the still-running wizard, so the folder has to survive the
        // cleanup call.
        using (var wizard = Process.Start("sleep", "60"))
        {
            Assert.Equal(0, RunCleanup("user", wizard.Id));
            Assert.False(File.Exists(shortcut));
            Assert.False(Directory.Exists(userKey));
            Assert.True(Directory.Exists(machineKey));
            // Only the running Uninstall.exe is left. The other files and the plugins subfolder
            // are gone.
            Assert.Equal([Path.Combine(folder, "Uninstall.exe")], Directory.GetFileSystemEntries(folder));
            wizard.Kill();
            wizard.WaitForExit();
        }
        // Once the waited-on process is killed, the shell's once-a-second check notices and
        // removes the folder.
        Assert.True(SpinWait.SpinUntil(() => !Directory.Exists(folder), 10000));
    }

    [Fact]
    public void CleanupForAllUsersRemovesTheMachineEntryOnly()
    {
        Install();
        // Machine scope uses only the common desktop and program folders, so the user key and the
        // user desktop shortcut stay.
        Assert.Equal(0, RunCleanup("all", ExitedProcessId()));
        Assert.False(Directory.Exists(machineKey));
        Assert.True(Directory.Exists(userKey));
        Assert.True(File.Exists(shortcut));
    }

    [Fact]
    public void CleanupSkipsItemsAlreadyGone()
    {
        // With nothing installed, only Uninstall.exe exists. The 0 exit code shows that missing
        // shortcuts and keys throw nothing.
        Assert.Equal(0, RunCleanup("user", ExitedProcessId()));
    }

    [Fact]
    public void IsAllUsersWhenTheMachineEntryPointsToTheFolder()
    {
        using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            key.SetValue("InstallLocation", folder + "\\");
        Assert.True(UninstallerProgram.IsAllUsers(folder));
        // The parent of the install folder is not a match.
        Assert.False(UninstallerProgram.IsAllUsers(root));
        Registry.LocalMachine.DeleteSubKeyTree(UninstallKey);
    }

    [Fact]
    public void EveryWizardPageIsReadable()
    {
        using (var wizard = new UninstallWizard())
        {
            var showPage = typeof(UninstallWizard).GetMethod("ShowPage", BindingFlags.Instance | BindingFlags.NonPublic);
            // ShowPage is private, so it is called by reflection for pages 0, 1 and 2.
            for (int page = 0; page < 3; page++)
            {
                showPage.Invoke(wizard, [page]);
                // Only controls that show text, plus list views, are checked. Each needs a
                // contrast ratio of at least 4.5.
                foreach (var control in Descendants(wizard).Where(control => control.Text.Length > 0 || control is ListView))
                    Assert.True(Contrast(control.ForeColor, control.BackColor) >= 4.5, control.Text);
            }
        }
    }

    static IEnumerable<Control> Descendants(Control parent)
    {
        // Prepend puts each child ahead of its own descendants, which gives a depth-first,
        // pre-order walk.
        return parent.Controls.Cast<Control>().SelectMany(child => Descendants(child).Prepend(child));
    }

    static double Contrast(Color first, Color second)
    {
        // Example: white has luminance 1 and black 0, which gives 1.05 / 0.05 = 21, the highest
        // ratio possible.
        double lighter = Math.Max(Luminance(first), Luminance(second)) + 0.05;
        double darker = Math.Min(Luminance(first), Luminance(second)) + 0.05;
        return lighter / darker;
    }

    static double Luminance(Color color)
    {
        // This is sRGB linearization. The integer cutoff of 10 matches the 0.04045 threshold,
        // since 10/255 is about 0.039 and 11/255 is about 0.043.
        Func<int, double> linear = value => value <= 10 ? value / 255.0 / 12.92 : Math.Pow((value / 255.0 + 0.055) / 1.055, 2.4);
        return 0.2126 * linear(color.R) + 0.7152 * linear(color.G) + 0.0722 * linear(color.B);
    }
}
