/*
 * Launches the program as a child process under mono and checks its console output, exit code and
 * the msiexec command lines it produces. Start puts a stubs folder first on PATH and passes a log
 * path and an exit code through MSIEXEC_LOG and MSIEXEC_EXIT. The msiexec found there records each
 * call and returns that code, and MsiexecCalls reads the log back. Run adds the common assertions
 * for a successful job. Tests share the sample folder and program-data path, so they rely on the
 * assembly's disabled parallelization.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Installer.BLL;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// Runs the command-line jobs as the README does: Burn.exe under Mono, with the msiexec
    /// stand-in first on PATH.
    /// </summary>
    public class CommandLineTests
    {
        private static readonly string Payloads = Path.Combine(WizardHost.Directory, "payloads");
        private static readonly string BundleFolder = Path.Combine(WizardHost.Directory, "sample");
        private const string ProgramDataPath = "/tmp/InstallerProgramData";
        /// <summary>
        /// This is a new empty temp file per test, since xUnit creates one instance per test. Calls
        /// from several runs within one test end up in it, as the uninstall test shows.
        /// </summary>
        private readonly string msiexecLog = Path.GetTempFileName();
        /// <summary>
        /// The value is read when Start builds the environment, so changing it affects only later
        /// starts.
        /// </summary>
        private string msiexecExitCode = "0";

        private Process Start(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "Burn.exe " + string.Join(" ", args))
            {
                WorkingDirectory = WizardHost.Directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Climbs five levels from WizardHost.Directory to reach the stubs/bin folder.
            var stubs = Path.GetFullPath(Path.Combine(WizardHost.Directory, "..", "..", "..", "..", "..", "stubs", "bin"));
            start.EnvironmentVariables["PATH"] = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["MSIEXEC_LOG"] = msiexecLog;
            start.EnvironmentVariables["MSIEXEC_EXIT"] = msiexecExitCode;
            // A fresh state file path per run means no engine state carries from one run to the
            // next.
            start.EnvironmentVariables["BURN_STATE"] = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            return Process.Start(start);
        }

        private string Run(params string[] args)
        {
            using (var process = Start(args))
            {
                // Stdout is read to the end before waiting, so a full pipe cannot stall the child;
                // stderr is read only for the failure message.
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.True(process.ExitCode == 0, output + process.StandardError.ReadToEnd());
                // Each successful job must leave no program-data folder behind.
                Assert.False(Directory.Exists(ProgramDataPath));
                return output;
            }
        }

        private string[] MsiexecCalls() => File.ReadAllLines(msiexecLog);

        /// <summary>
        /// Jobs unpack installers here, and the expected msiexec calls name these paths.
        /// </summary>
        private static string Extracted(string name) => Path.Combine(ProgramDataPath, "temp", "AttachedContainer", name);

        [Fact]
        public void Extract_CopiesTheInstallers()
        {
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                // With no /installdir, the installers go into the sample folder. Deleting them
                // lets the /p:520 run show that only one is extracted.
                Assert.Contains("Successfully extracted all products out of Single installer to " + BundleFolder, Run("/extract"));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Payloads, "SQLOptimizerForOracle_x64.msi")), File.ReadAllBytes(Path.Combine(BundleFolder, "SQLOptimizerForOracle_x64.msi")));
                Assert.True(File.Exists(Path.Combine(BundleFolder, "ToadForOracle_x64.msi")));
                Directory.GetFiles(BundleFolder, "*.msi").ToList().ForEach(File.Delete);

                Assert.Contains("Successfully extracted products with product codes 520", Run("/extract", "/p:520"));
                Assert.Equal(new[] { "SQLOptimizerForOracle_x64.msi" }, Directory.GetFiles(BundleFolder, "*.msi").Select(Path.GetFileName));

                Assert.Contains("Successfully extracted all products out of Single installer to " + target, Run("/extract", "/installdir:" + target));
                Assert.Equal(new[] { "SQLOptimizerForOracle_x64.msi", "ToadForOracle_x64.msi" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                Directory.GetFiles(BundleFolder, "*.msi").ToList().ForEach(File.Delete);
            }
        }

        [Fact]
        public void SilentInstall_RunsMsiexecForEachChosenInstaller()
        {
            Assert.Contains("Successfully installed all products out of Single installer to default location", Run("/install", "/qn"));
            // The calls are sorted because their order is not part of what is checked.
            Assert.Equal(new[] { "/i " + Extracted("SQLOptimizerForOracle_x64.msi") + " /qn", "/i " + Extracted("ToadForOracle_x64.msi") + " /qn" }, MsiexecCalls().OrderBy(c => c));

            // The log is deleted so the next assertion sees only that run's calls.
            File.Delete(msiexecLog);
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Assert.Contains("Successfully installed products with product codes 101 to " + root, Run("/install", "/qn", "/p:101", "/installdir:" + root));
            // With /installdir, each product gets its own subfolder under the root, passed as
            // INSTALLDIR.
            Assert.Equal(new[] { "/i " + Extracted("ToadForOracle_x64.msi") + " INSTALLDIR=" + Path.Combine(root, "ToadForOracle") + " /qn" }, MsiexecCalls());

            // The child's exit code must follow msiexec's failing code, and no success line may be
            // printed.
            msiexecExitCode = "87";
            using (var process = Start("/install", "/qn", "/p:520"))
            {
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(87, process.ExitCode);
                Assert.Contains("failed with exit code 87", output);
                Assert.DoesNotContain("Successfully", output);
            }
        }

        [Fact]
        public void SilentUninstall_RunsMsiexecRemoveForEachInstaller()
        {
            Assert.Contains("Successfully uninstalled all products out of Single installer", Run("/uninstall", "/qn"));
            Assert.Contains("Successfully uninstalled all products out of Single installer", Run("/x", "/qn"));
            var remove = new[] { "/x " + Extracted("SQLOptimizerForOracle_x64.msi") + " /qn", "/x " + Extracted("ToadForOracle_x64.msi") + " /qn" };
            // Both switches remove both installers, so the log holds each /x call twice.
            Assert.Equal(remove.Concat(remove).OrderBy(c => c), MsiexecCalls().OrderBy(c => c));
        }

        [Fact]
        public void UnknownProductCodes_LogTheSyntaxMessage_AndShowHelp()
        {
            using (var process = Start("/extract", "/p:999"))
            {
                string line;
                // Reads until the syntax line or the end of output; a null line means the message
                // never appeared.
                while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Bad syntax for Product IDs"))
                {
                }

                Assert.NotNull(line);
                // The run waits in the help window.
                var exited = process.WaitForExit(2000);
                // The output is added to the failure message only when the process did exit early.
                // Kill then ends the still-waiting process.
                Assert.False(exited, exited ? process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd() : null);
                process.Kill();
            }
        }

        [Fact]
        public void BurnReader_ExtractsPayloadsWhoseBlocksShareHistory()
        {
            var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            using (var reader = BurnReader.Open(Path.Combine(BundleFolder, "Setup.exe"), null))
            {
                reader.ExtractUXContainer(Path.Combine(output, "UX"), output);
                reader.ExtractAttachedContainer(Path.Combine(output, "Attached"), output);
            }

            Assert.Contains("BurnManifest", File.ReadAllText(Path.Combine(output, "UX", "manifest.xml")));
            foreach (var name in new[] { "ToadForOracle_x64.msi", "SQLOptimizerForOracle_x64.msi" })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(Payloads, name)), File.ReadAllBytes(Path.Combine(output, "Attached", name)));
            }

            // Asserts this payload is larger than 2 × 32768 bytes, so the byte comparison above
            // covers at least that much data.
            Assert.True(new FileInfo(Path.Combine(Payloads, "SQLOptimizerForOracle_x64.msi")).Length > 2 * 32768);
        }
    }
}
