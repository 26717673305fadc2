using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CpNwFile.Tests
{
    // Runs the built CpNwFile.exe under mono, as a user would, on folders made for each test
    public class ProgramTests : IDisposable
    {
        string strRoot = Path.Combine(Path.GetTempPath(), "CpNwFile." + Guid.NewGuid().ToString("N"));
        string strSource;
        string strTarget;

        public ProgramTests()
        {
            strSource = Directory.CreateDirectory(Path.Combine(strRoot, "s")).FullName;
            strTarget = Directory.CreateDirectory(Path.Combine(strRoot, "t")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(strRoot, true);
        }


        static string Run(params string[] args)
        {
            // tests/bin/<Configuration>/net10.0 -> src/bin/<Configuration>/net48
            DirectoryInfo diOutput = new DirectoryInfo(AppContext.BaseDirectory).Parent;
            string strExe = Path.Combine(diOutput.Parent.Parent.Parent.FullName, "src", "bin", diOutput.Name, "net48", "CpNwFile.exe");

            ProcessStartInfo psi = new ProcessStartInfo("mono");
            psi.ArgumentList.Add(strExe);
            foreach (string strArg in args) { psi.ArgumentList.Add(strArg); }
            psi.Environment["MONO_IOMAP"] = "all";
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;

            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Close();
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

            string strOutput = Run(strSource + "\\*.txt", Path.Combine(strRoot, "none"));
            Assert.Contains("ERROR: Source Path or Target Path does not exist", strOutput);
            Assert.Contains("       Source = " + strSource, strOutput);
            Assert.Contains("       Target = " + Path.Combine(strRoot, "none"), strOutput);

            strOutput = Run("x.txt", strTarget);
            Assert.Contains("FATAL ERROR:", strOutput);
            Assert.DoesNotContain("Searching", strOutput);
            Assert.Empty(Directory.GetFiles(strTarget));
        }
    }
}
