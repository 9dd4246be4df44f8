/*
 * Uninstalls an application by running as a console process that hides its own window and then
 * removes the application's traces one step at a time. Main sets a known console title so that
 * setConsoleWindowVisibility can find and hide the window, then calls KillMeSoftly. KillMeSoftly
 * deletes the uninstall registry entry, shortcuts, program folders and the per-user registry key,
 * opens an uninstall web page, and finally ends its own process. Each step sits in its own try
 * block, so a failure is swallowed or printed and the next step still runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace UnInstaller
{
    internal class Program
    {
        /// <summary>
        /// Folder ids passed to SHGetSpecialFolderPath; COMMON_PROGRAMS selects the all-users Start
        /// menu Programs folder.
        /// </summary>
        private enum CSIDL
        {
            COMMON_STARTMENU = 0x16,
            COMMON_PROGRAMS = 0x17
        }

        /// <summary>
        /// UIDGenerator stores its "uid" value under this same current-user key, which KillMeSoftly
        /// deletes near the end.
        /// </summary>
        public const string APPLICATION_REG_KEY = @"Software\Microsoft\Norvanor";

        [DllImport("shell32.dll")]
        static extern bool SHGetSpecialFolderPath(
            IntPtr hwndOwner,
            StringBuilder lpszPath,
            CSIDL nFolder,
            bool fCreate);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// The URL is the fixed prefix plus the id that GenerateUserID reads from the registry, or
        /// creates and saves if none is stored yet.
        /// </summary>
        private static void VisitUninstallationLink()
        {
            UIDGenerator gen = new UIDGenerator();
            string uninstallationLink = "http://www.norvanor.example/uninstall/?uid=";
            uninstallationLink += gen.GenerateUserID();
            Process.Start(uninstallationLink);
        }

        /// <summary>
        /// The one-second sleeps space out the steps; their order matters only where a later step
        /// depends on an earlier one.
        /// </summary>
        private static void KillMeSoftly()
        {
            try
            {
                // This needs write access to HKLM and throws if the entry is absent; the message
                // is printed and removal continues.
                Registry.LocalMachine.DeleteSubKeyTree(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall" + @"\{45353EC7-17E3-4967-9A18-0D85A533A471}");
            }
            catch (Exception exRegistry)
            {
                Console.WriteLine(exRegistry.Message);
            }

            Thread.Sleep(1000);

            try
            {
                string desktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                File.Delete(desktopLocation + @"\Crayens Painter.lnk");
            }
            catch (Exception)
            {
            }

            Thread.Sleep(1000);

            try
            {
                string lnkLoc = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                File.Delete(lnkLoc + @"\Accessories\Paint for kids.lnk");

                // SHGetSpecialFolderPath writes the all-users Programs path into this
                // 512-character buffer, and the concatenation below uses its text.
                StringBuilder common = new StringBuilder(512);
                SHGetSpecialFolderPath(IntPtr.Zero, common, CSIDL.COMMON_PROGRAMS, false);
                File.Delete(common + @"\Accessories\Paint for kids.lnk");
            }
            catch (Exception)
            {
            }

            Thread.Sleep(1000);
            //Remove application links.
            try
            {
                string userProgFilesLoc = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                userProgFilesLoc = Path.Combine(userProgFilesLoc, "Norvanor Painter");
                // This is a recursive delete; a missing folder throws, which is swallowed.
                Directory.Delete(userProgFilesLoc , true);
            }
            catch (Exception)
            {
            }

            try
            {
                //Delete for all the users.
                StringBuilder common = new StringBuilder(512);
                SHGetSpecialFolderPath(IntPtr.Zero, common, CSIDL.COMMON_PROGRAMS, false);
                Directory.Delete(common + @"\Crayens Painter" , true);

            }
            catch (Exception)
            {
                
            }

            Thread.Sleep(1000);

            try
            {
                string progFilesLoc = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                progFilesLoc = Path.Combine(progFilesLoc, "Norvanor Painter");
                Directory.Delete(progFilesLoc, true);
            }
            catch (Exception)
            {
            }

            //64 bit computers- try to delete from x86 too.
            try
            {
                string progFilesLocx86 = ProgramFilesx86();
                progFilesLocx86 = Path.Combine(progFilesLocx86, "Norvanor Painter");
                Directory.Delete(progFilesLocx86, true);
            }
            catch (Exception)
            {
            }

            Thread.Sleep(1000);
            try
            {
                // This must run before the key deletion below, because GenerateUserID reads the
                // stored id from that key; deleting first would make it generate and save a new
                // id.
                VisitUninstallationLink();
            }
            catch (Exception exLink)
            {
                Console.WriteLine(exLink.Message);
            }

            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(APPLICATION_REG_KEY);
            }
            catch (Exception exceptionReg)
            {
                Console.WriteLine(exceptionReg.Message);
            }

            try
            {
                Process.GetCurrentProcess().CancelOutputRead();
            }
            catch (Exception)
            {
            }

            try
            {
                // Ending the process here stops the uninstaller itself once cleanup is done.
                Process.GetCurrentProcess().CloseMainWindow();
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
            }

            Thread.Sleep(1000);
        }

        private static string ProgramFilesx86()
        {
            // A pointer size of 8 means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a
            // 32-bit process on 64-bit Windows; either case returns ProgramFiles(x86), otherwise
            // plain ProgramFiles.
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        [STAThread]
        private static void Main(string[] args)
        {
            // The title must be set first, because setConsoleWindowVisibility looks the window up
            // by this exact title.
            Console.Title = "NorvanorUinstaller";
            setConsoleWindowVisibility(false, Console.Title);
            Thread.Sleep(1000);
            KillMeSoftly();
        }

        public static void setConsoleWindowVisibility(bool visible, string title)
        {
            // If no window has this title, the handle is zero and nothing is changed; otherwise a
            // show command of 0 hides the window and 1 shows it normally.
            IntPtr hWnd = FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
            {
                if (!visible)
                    ShowWindow(hWnd, 0);
                else
                    ShowWindow(hWnd, 1);
            }
        }
    }
}
