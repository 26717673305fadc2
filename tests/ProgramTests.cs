/*
 * These tests run the built CpNwFile.exe under mono and check its output and copied files on
 * folders made fresh for each test. Each test object gets its own temp root, with source folder
 * "s" and target folder "t". Dispose deletes the root after the test. Put lays out files with set
 * write times and contents, Run starts the program with the arguments and returns its standard
 * output, and the asserts check text or target bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CpNwFile.Tests
{
    // Runs the built CpNwFile.exe under mono, as a user would, on folders made for each test
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid in "N" form (hex digits, no
        /// hyphens) gives every test its own root.
        /// </summary>
        string strRoot = Path.Combine(Path.GetTempPath(), "CpNwFile." + Guid.NewGuid().ToString("N"));
        string strSource;
        string strTarget;

        public ProgramTests()
        {
            // Full paths are kept because the tests build the program's arguments from them.
            strSource = Directory.CreateDirectory(Path.Combine(strRoot, "s")).FullName;
            strTarget = Directory.CreateDirectory(Path.Combine(strRoot, "t")).FullName;
        }

        public void Dispose()
        {
            // The recursive flag is needed because tests leave nested folders and files under the
            // root.
            Directory.Delete(strRoot, true);
        }


        // Writes a file under the test folder with the given write time
        string Put(string strRelative, byte[] arrBytes, DateTime dt)
        {
            string strFile = Path.Combine(strRoot, strRelative);
            // Parent folders such as "s/a" must exist before writing; CreateDirectory does nothing
            // when they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            File.WriteAllBytes(strFile, arrBytes);
            // The time is set after writing, because the write itself would stamp the current
            // time.
            File.SetLastWriteTime(strFile, dt);
            return strFile;
        }

        static int Count(string strOutput, string strLine)
        {
            // Splitting on the text gives one more piece than there are matches, e.g. "AxA" split
            // on "A" gives three pieces, so two matches.
            return strOutput.Split(strLine).Length - 1;
        }


        static string Run(params string[] args)
        {
            // tests/bin/<Configuration>/net10.0 -> src/bin/<Configuration>/net48
            DirectoryInfo diOutput = new DirectoryInfo(AppContext.BaseDirectory).Parent;
            // The configuration name (e.g. Debug) is taken from the test output path, and three
            // more parents reach the folder holding both tests and src.
            string strExe = Path.Combine(diOutput.Parent.Parent.Parent.FullName, "src", "bin", diOutput.Name, "net48", "CpNwFile.exe");

            ProcessStartInfo psi = new ProcessStartInfo("mono");
            psi.ArgumentList.Add(strExe);
            foreach (string strArg in args) { psi.ArgumentList.Add(strArg); }
            // Lets mono resolve the backslash-joined source patterns the tests pass on a Unix file
            // system.
            psi.Environment["MONO_IOMAP"] = "all";
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;

            using (Process p = Process.Start(psi))
            {
                // With input closed, any read the program makes from standard input ends at once
                // instead of waiting.
                p.StandardInput.Close();
                // Output is read fully before waiting for exit, so a full pipe buffer cannot block
                // the program.
                string strOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return strOutput;
            }
        }


        [Fact]
        public void FewerThanTwoArgumentsShowTheGuide()
        {
            string strOutput = Run(strSource + "\\*.txt");

            Assert.Contains("You must provide a valid Source Path\\Pattern and a Target Path.", strOutput);
            Assert.Contains("/B = Prevents a newer Target from being overwritten", strOutput);
            Assert.Contains("/V = Uses the Files Version instead of its DateTime Stamp", strOutput);
            Assert.DoesNotContain("Searching", strOutput);
        }

        [Fact]
        public void BadPathsCopyNothing()
        {
            File.WriteAllText(Path.Combine(strSource, "x.txt"), "x");

            // The source exists but the target folder does not.
            string strOutput = Run(strSource + "\\*.txt", Path.Combine(strRoot, "none"));
            Assert.Contains("ERROR: Source Path or Target Path does not exist", strOutput);
            Assert.Contains("       Source = " + strSource, strOutput);
            Assert.Contains("       Target = " + Path.Combine(strRoot, "none"), strOutput);

            // A bare file name with no folder part takes the fatal error path instead.
            strOutput = Run("x.txt", strTarget);
            Assert.Contains("FATAL ERROR:", strOutput);
            Assert.DoesNotContain("Searching", strOutput);
            Assert.Empty(Directory.GetFiles(strTarget));
        }


        [Fact]
        public void NewestByDateIsCopiedOverReadOnlyTarget()
        {
            Put("s/a/x.txt", new byte[] { 1 }, new DateTime(2020, 1, 1));
            Put("s/b/x.txt", new byte[] { 2 }, new DateTime(2021, 1, 1));
            // The target is the newest by date and read-only, yet without /B the newest source
            // (2021) must still replace it.
            string strFile = Put("t/x.txt", new byte[] { 3 }, new DateTime(2022, 1, 1));
            File.SetAttributes(strFile, FileAttributes.ReadOnly);

            string strOutput = Run(strSource + "\\*.txt", strTarget);

            Assert.Contains("Successful", strOutput);
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(strFile));
        }

        [Fact]
        public void VersionSwitchCopiesHighestVersion()
        {
            // 1.0.0.0 with the newest date, then 2.9.3, and 13.0.3 with the oldest, which as text is lowest
            Put("s/a/lib.dll", File.ReadAllBytes(typeof(ProgramTests).Assembly.Location), new DateTime(2021, 1, 1));
            Put("s/b/lib.dll", File.ReadAllBytes(typeof(Assert).Assembly.Location), new DateTime(2020, 1, 1));
            byte[] arrHigher = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Newtonsoft.Json.dll"));
            Put("s/c/lib.dll", arrHigher, new DateTime(2019, 1, 1));

            string strOutput = Run(strSource + "\\lib.dll", strTarget, "/V");

            Assert.Contains("Successful", strOutput);
            Assert.Equal(arrHigher, File.ReadAllBytes(Path.Combine(strTarget, "lib.dll")));
        }

        [Fact]
        public void BackupSwitchKeepsNewerTarget()
        {
            Put("s/a/x.txt", new byte[] { 1 }, new DateTime(2020, 1, 1));
            Put("s/b/x.txt", new byte[] { 2 }, new DateTime(2021, 1, 1));
            string strFile = Put("t/x.txt", new byte[] { 3 }, new DateTime(2022, 1, 1));

            // The lowercase switch also selects backup mode.
            string strOutput = Run(strSource + "\\*.txt", strTarget, "/b");

            // Both sources (2020, 2021) are older than the 2022 target, so each match is skipped
            // once.
            Assert.Equal(2, Count(strOutput, "File Skipped due to target having newer Date (/B switch)"));
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(strFile));
        }

        [Fact]
        public void BackupVersionSwitchesKeepEqualOrHigherVersion()
        {
            // the target is older by date, but no match has a higher version
            byte[] arrVersion = File.ReadAllBytes(typeof(Assert).Assembly.Location);
            Put("s/a/lib.dll", File.ReadAllBytes(typeof(ProgramTests).Assembly.Location), new DateTime(2021, 1, 1));
            Put("s/b/lib.dll", arrVersion, new DateTime(2021, 1, 1));
            // The target matches one source's bytes but is older by date, so only versions can
            // keep it.
            string strFile = Put("t/lib.dll", arrVersion, new DateTime(2020, 1, 1));

            string strOutput = Run(strSource + "\\lib.dll", strTarget, "/B", "/V");

            Assert.Equal(2, Count(strOutput, "File Skipped due to target having newer Version (/B + /V switch)"));
            // An unchanged write time shows the target was not copied over.
            Assert.Equal(new DateTime(2020, 1, 1), File.GetLastWriteTime(strFile));

            // 13.0.3 is higher than the target's 2.9.3
            byte[] arrHigher = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Newtonsoft.Json.dll"));
            // Oldest by date of the three sources, so only the version comparison can make it win.
            Put("s/c/lib.dll", arrHigher, new DateTime(2019, 1, 1));

            strOutput = Run(strSource + "\\lib.dll", strTarget, "/B", "/V");

            Assert.Contains("Successful", strOutput);
            Assert.Equal(arrHigher, File.ReadAllBytes(strFile));
        }
    }
}
