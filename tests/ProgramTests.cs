using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CDBurnerXP.CommandLine.Tests
{
    /// <summary>
    /// Runs the built program as a user does, with BURNER_DRIVES naming a temporary folder that
    /// holds the stand-in drives D and E.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so this root already exists when
        /// the constructor creates the drives under it.
        /// </summary>
        private readonly string m_Root = Directory.CreateTempSubdirectory().FullName;
        private readonly string m_Drives;
        private readonly string m_D;
        private readonly string m_E;

        public ProgramTests()
        {
            m_Drives = Path.Combine(m_Root, "drives");
            m_D = Directory.CreateDirectory(Path.Combine(m_Drives, "D")).FullName;
            m_E = Directory.CreateDirectory(Path.Combine(m_Drives, "E")).FullName;
        }

        public void Dispose()
        {
            // A recursive delete of the root also removes the source files, the drives and any
            // .open markers beside them.
            Directory.Delete(m_Root, true);
        }

        private (string Output, int ExitCode) Run(params string[] args)
        {
            // Standard output is read to the end before WaitForExit, so a child that fills the
            // pipe cannot block while the test waits for it.
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            // The variable is set only in the child's environment, which leaves the test process
            // unchanged.
            info.Environment["BURNER_DRIVES"] = m_Drives;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (output, process.ExitCode);
            }
        }

        private string MakeFile(string name, int size)
        {
            string path = Path.Combine(m_Root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            byte[] bytes = new byte[size];
            // Seeding with the size makes the content repeatable for each size, so two files of
            // the same size hold identical bytes.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static void AssertSameBytes(string expected, string actual)
        {
            Assert.Equal(File.ReadAllBytes(expected), File.ReadAllBytes(actual));
        }

        [Fact]
        public void ListDrivesPrintsEachDriveWithItsIndex()
        {
            Assert.Equal("0: Stand-in Disc Drive (D:\\)\n1: Stand-in Disc Drive (E:\\)\n", Run("--list-drives").Output);
        }

        [Fact]
        public void EjectByLetterOpensThatTray()
        {
            // The lowercase letter is expected to select drive E.
            Assert.Equal("Ejecting disc...\n", Run("--eject", "-device:e").Output);
            Assert.True(File.Exists(m_E + ".open"));
            Assert.False(File.Exists(m_D + ".open"));
        }

        [Fact]
        public void LoadByIndexClosesThatTray()
        {
            File.Create(m_E + ".open").Dispose();
            Assert.Equal("Closing tray...\n", Run("--load", "-device:1").Output);
            Assert.False(File.Exists(m_E + ".open"));
        }

        [Theory]
        [InlineData("No command line arguments given.\n")]
        [InlineData("No command line arguments given.\n", "--eject", "-device:Z")]
        [InlineData("Drive index '7' is invalid.\n", "--eject", "-device:7")]
        [InlineData("Drive index '-1' is invalid.\n", "--erase", "-device:-1")]
        public void BadArgumentsPrintAMessageAndTouchNoDrive(string expected, params string[] args)
        {
            (string output, int exitCode) = Run(args);
            Assert.Equal(expected, output);
            Assert.Equal(0, exitCode);
            // Besides D and E, only .open markers could appear here, so a count of two proves that
            // no tray was touched.
            Assert.Equal(2, Directory.GetFileSystemEntries(m_Drives).Length);
        }

        [Fact]
        public void BurnIsoWritesTheImageUnderItsName()
        {
            // With 64 KiB reads, 200000 bytes are copied in four reads, giving 32, 65, 98 and then
            // 100 percent after the initial 0.
            string image = MakeFile("disc.iso", 200000);
            string output = Run("--burn-iso", "-device:D", "-file:" + image, "-speed:16").Output;
            AssertSameBytes(image, Path.Combine(m_D, "disc.iso"));
            Assert.EndsWith("\n100%\n", output);
        }

        [Fact]
        public void BurnIsoWithoutAFileWritesNothing()
        {
            Assert.Equal("No image file given.\n", Run("--burn-iso", "-device:E", "-file:" + Path.Combine(m_Root, "missing.iso")).Output);
            Assert.Empty(Directory.GetFileSystemEntries(m_E));
        }

        [Fact]
        public void BurnAudioWritesTracksInOrder()
        {
            // Tracks are numbered in the order they are added and keep their source extensions.
            string a = MakeFile("a.wav", 1000), b = MakeFile("b.mp3", 2000);
            Run("--burn-audio", "-device:E", "-file:" + a, "-file:" + b);
            AssertSameBytes(a, Path.Combine(m_E, "Track01.wav"));
            AssertSameBytes(b, Path.Combine(m_E, "Track02.mp3"));
        }

        [Fact]
        public void EraseEmptiesOnlyThatDrive()
        {
            File.WriteAllText(Path.Combine(m_D, "keep.txt"), "d");
            Directory.CreateDirectory(Path.Combine(m_E, "old"));
            File.WriteAllText(Path.Combine(m_E, "old", "x.txt"), "e");
            Assert.EndsWith("\n100%\n", Run("--erase", "-device:E").Output);
            Assert.Empty(Directory.GetFileSystemEntries(m_E));
            Assert.True(File.Exists(Path.Combine(m_D, "keep.txt")));
        }

        [Fact]
        public void BurnDataWritesVerifiesAndEjects()
        {
            string a = MakeFile("a.txt", 100);
            // MakeFile creates photos/sub under the root. With no target given, the folder is
            // written under its own name, photos, and sub/two.jpg keeps its relative path.
            string photo = MakeFile("photos/one.jpg", 70000), nested = MakeFile("photos/sub/two.jpg", 30000);
            // The backslash in the target docs\a.txt becomes a folder separator on the disc, and
            // one file plus the folder's two files make the 3 files that are verified.
            string output = Run("--burn-data", "-device:D", "-file[docs\\a.txt]:" + a, "-folder:" + Path.GetDirectoryName(photo), "-verify", "-eject").Output;
            Assert.Contains("Added: " + a + "\n", output);
            Assert.Contains("Writing lead-in...\n0%\n", output);
            Assert.Contains("100%\nWriting lead-out...\nClosing track...\nStarted verifying 3 files...\nVerified 3 of 3 files.\nBurned disc successfully.\nEjecting disc...\n", output);
            AssertSameBytes(a, Path.Combine(m_D, "docs", "a.txt"));
            AssertSameBytes(photo, Path.Combine(m_D, "photos", "one.jpg"));
            AssertSameBytes(nested, Path.Combine(m_D, "photos", "sub", "two.jpg"));
            Assert.True(File.Exists(m_D + ".open"));
        }

        [Fact]
        public void BurnDataWithUdfWritesAndVerifies()
        {
            string photo = MakeFile("photos/one.jpg", 70000), nested = MakeFile("photos/sub/two.jpg", 30000);
            // The target backup replaces the folder's own name on the disc, and verifying its two
            // files reports 50 and then 100 percent.
            string output = Run("--burn-data", "-device:E", "-udf", "-folder[backup]:" + Path.GetDirectoryName(photo), "-verify").Output;
            AssertSameBytes(photo, Path.Combine(m_E, "backup", "one.jpg"));
            AssertSameBytes(nested, Path.Combine(m_E, "backup", "sub", "two.jpg"));
            Assert.EndsWith("\nVerifying: 100%\n", output);
        }

        [Fact]
        public void BurnDataOfAMissingSourceFails()
        {
            (string output, int exitCode) = Run("--burn-data", "-device:E", "-file:" + Path.Combine(m_Root, "missing.txt"));
            Assert.StartsWith("An error occured while executing the command: ", output);
            Assert.NotEqual(0, exitCode);
            Assert.Empty(Directory.GetFileSystemEntries(m_E));
        }
    }
}
