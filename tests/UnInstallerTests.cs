/*
 * Tests the uninstaller by running UnInstaller.exe under mono in a child process. Its HOME,
 * registry root and all-users profile point into a fresh temp folder, so the keys, shortcuts and
 * folders it must remove are ones the test builds itself. The user-id test instead works on the
 * real current-user settings key and puts back whatever value was there before.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using UnInstaller;
using Xunit;

namespace Tests
{
    public class UnInstallerTests
    {
        [Fact]
        public void UninstallerRemovesWhatThePainterLeftBehind()
        {
            // A fresh folder per run, named by a hyphen-free GUID, holds everything the
            // uninstaller will see.
            string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string machine = Path.Combine(home, "machine");
            string allUsers = Path.Combine(home, "all");
            string common = Path.Combine(allUsers, "Microsoft", "Windows", "Start Menu", "Programs");
            // Mono keeps each registry key as a folder, named in lower case, with its values in values.xml.
            string uninstallKey = Path.Combine(machine, "LocalMachine", "software", "microsoft", "windows",
                "currentversion", "uninstall", "{45353ec7-17e3-4967-9a18-0d85a533a471}");
            // Under Mono the current user's registry lives in HOME/.mono/registry, so this folder
            // is the settings key the uninstaller opens.
            string settingsKey = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "microsoft", "norvanor");
            Directory.CreateDirectory(uninstallKey);
            Directory.CreateDirectory(settingsKey);
            // Gives the settings key one string value, so it is not just an empty folder.
            File.WriteAllText(Path.Combine(settingsKey, "values.xml"), "<values><value name=\"uid\" type=\"string\">0a1b2c</value></values>");
            string desktopLink = MakeFile(home, "Desktop", "Crayens Painter.lnk");
            string commonLink = MakeFile(common, "Accessories", "Paint for kids.lnk");
            string commonFolder = Path.GetDirectoryName(MakeFile(common, "Crayens Painter", "Paint for kids.lnk"));
            string userFolder = Path.GetDirectoryName(MakeFile(home, "Norvanor Painter", "SyvoLia.exe"));

            RunUninstaller(home, machine, allUsers);

            Assert.False(Directory.Exists(uninstallKey));
            Assert.False(File.Exists(desktopLink));
            Assert.False(File.Exists(commonLink));
            Assert.False(Directory.Exists(commonFolder));
            Assert.False(Directory.Exists(userFolder));
            Assert.False(Directory.Exists(settingsKey));

            // Without the user's folder, the all-users folder still goes.
            MakeFile(common, "Crayens Painter", "Paint for kids.lnk");
            RunUninstaller(home, machine, allUsers);
            Assert.False(Directory.Exists(commonFolder));
            Directory.Delete(home, true);
        }

        [Fact]
        public void UserIdIsKeptOnceStored()
        {
            // Under Mono, closing a key closes every handle open on it, and the generator closes
            // its own: each step opens the key anew.
            object before = Settings().GetValue("uid");
            // finally puts the previous uid back, or removes it if there was none, so the settings
            // end as they began.
            try
            {
                Settings().SetValue("uid", "stored");
                // An id that is already stored comes back unchanged.
                Assert.Equal("stored", new UIDGenerator().GenerateUserID());

                Settings().DeleteValue("uid");
                // With no stored value, the generator makes a lowercase hex id; the next generator
                // returning the same id shows that it was stored.
                string made = new UIDGenerator().GenerateUserID();
                Assert.Matches("^[0-9a-f]+$", made);
                Assert.Equal(made, new UIDGenerator().GenerateUserID());
            }
            finally
            {
                if (before != null)
                {
                    Settings().SetValue("uid", before);
                }
                else
                {
                    // false stops DeleteValue from throwing when the value is already absent.
                    Settings().DeleteValue("uid", false);
                }
            }
        }

        private static RegistryKey Settings()
        {
            // CreateSubKey opens the key, or makes it if missing, and returns a new handle on each
            // call.
            return Registry.CurrentUser.CreateSubKey(Program.APPLICATION_REG_KEY);
        }

        private static string MakeFile(string folder, string subFolder, string name)
        {
            Directory.CreateDirectory(Path.Combine(folder, subFolder));
            string path = Path.Combine(folder, subFolder, name);
            File.WriteAllText(path, "");
            return path;
        }

        private static void RunUninstaller(string home, string machine, string allUsers)
        {
            // The executable path is quoted so that a base directory containing spaces stays one
            // argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnInstaller.exe") + "\"");
            // Must be false for EnvironmentVariables to reach the child process.
            start.UseShellExecute = false;
            start.WorkingDirectory = home;
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = machine;
            start.EnvironmentVariables["ALLUSERSPROFILE"] = allUsers;
            // Lets Mono resolve Windows-style paths regardless of letter case and separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process uninstaller = Process.Start(start))
            {
                // The assertions need the uninstaller to have finished.
                uninstaller.WaitForExit();
            }
        }
    }
}
