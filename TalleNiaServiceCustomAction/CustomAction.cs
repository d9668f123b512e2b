/*
 * Installer custom action that registers and removes the TalleNiaService Windows service by
 * running the service program found beside this assembly. On commit it first adds a read access
 * rule to the install folder, ignoring any failure. It then runs the program with -install and
 * fails the whole commit on any error or non-zero exit code. Before uninstall it runs the program
 * with -uninstall and then deletes the service with sc, catching every error so a failure in these
 * steps does not stop the uninstall.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Security.AccessControl;
using System.IO;

namespace TalleNiaServiceCustomAction
{
    [RunInstaller(true)]
    public class CustomAction : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        public CustomAction()
        {
            InitializeComponent();
        }
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            try
            {
                String fileDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                String fileName = fileDir + "\\TalleNiaService.exe";
                // Makes the install folder the current directory so the started program runs from
                // its own folder.
                Directory.SetCurrentDirectory(fileDir);

                ProcessStartInfo psi = new ProcessStartInfo(fileName, "-uninstall");
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                Process p = Process.Start(psi);
                // Waits at most 30 seconds; the sc step runs next whether or not the program has
                // finished.
                p.WaitForExit(30000);
                p.Dispose();

                // Removes the service registration through sc as a second step after the program's
                // own -uninstall.
                psi = new ProcessStartInfo("sc", "delete TalleNiaService");
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                p = Process.Start(psi);
                p.WaitForExit(5000);
                p.Dispose();
            }
            catch (Exception)
            {
            }

            // Runs even when the steps above failed, since their errors are caught.
            base.OnBeforeUninstall(savedState);
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            try
            {
                //Let everyone read and run the installed files; only administrators may change the
                //service's program
                String path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                Directory.SetCurrentDirectory(path);

                DirectorySecurity ds = Directory.GetAccessControl(path);
                FileSystemAccessRule fsa = new FileSystemAccessRule(@"BUILTIN\Everyone", FileSystemRights.ReadAndExecute, AccessControlType.Allow);
                ds.AddAccessRule(fsa);
                Directory.SetAccessControl(path, ds);
            }
            catch (Exception) { }

            try
            {
                //Install the service
                String fileDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                String fileName = fileDir + "\\TalleNiaService.exe";
                Directory.SetCurrentDirectory(fileDir);
                
                ProcessStartInfo psi = new ProcessStartInfo(fileName, "-install");
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                Process p = Process.Start(psi);
                p.WaitForExit(10000);
                // ExitCode throws where the program has not ended
                int exitCode = p.ExitCode;
                p.Dispose();
                // A non-zero code is thrown here and caught below, so the final message reads, for
                // example, "The service could not be installed: TalleNiaService.exe -install ended
                // with 1".
                if (exitCode != 0)
                {
                    throw new InstallException("TalleNiaService.exe -install ended with " + exitCode);
                }
            }
            catch (Exception e)
            {
                // The installation fails where the service was not installed
                throw new InstallException("The service could not be installed: " + e.Message, e);
            }

            // Reached only when the install step succeeded, because the catch above always throws.
            base.OnCommitted(savedState);
        }
    }
}
