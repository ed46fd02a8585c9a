/*
 * Runs msiexec to install an MSI for the current user into the directory from UpdaterPaths,
 * blocking until it exits and returning its exit code, with progress lines sent to a log callback
 * given at construction.
 */
using System;
using System.Diagnostics;
namespace AiAssistantLite.Updater
{
    internal sealed class MsiInstaller
    {
        private readonly Action<string> log;

        public MsiInstaller(Action<string> log)
        {
            // A null callback becomes a no-op, so later log calls need no null check.
            this.log = log ?? delegate { };
        }

        public int RunPerUserInstall(string msiPath, string msiLogPath)
        {
            string targetDir = UpdaterPaths.GetPerUserInstallDirectory();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "msiexec.exe";
            psi.Arguments =
                "/i \"" + msiPath + "\"" +
                " ALLUSERS=\"\"" +
                " MSIINSTALLPERUSER=1" +
                " TARGETDIR=\"" + targetDir + "\"" +
                " /passive" +
                " /norestart" +
                " /L*v \"" + msiLogPath + "\"";
            psi.UseShellExecute = true;
            using (Process process = Process.Start(psi))
            {
                // Process.Start can return null; -1 then tells the caller that no process was
                // started.
                if (process == null)
                    return -1;
                log("msiexec started. ProcessId=" + process.Id);
                log("MSI target directory=" + targetDir);
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
