/*
 * Checks what the program does on start before any conversion: it prints usage with no arguments,
 * and for -v it copies the referenced assembly from ReferencedAssemblyLocation and prints the
 * version. When that copy fails, it reports an exception.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard.Tests
{
    public class StartTests
    {
        [Fact]
        public void NoArgumentsPrintsTheUsage()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Run with no arguments.
                string output = run.Run();

                Assert.StartsWith("Usage: ESMPolicyToCCSStandard.exe -e <ESM policy xml> -m <STRING|NUMERIC>", output);
                // Each option must be listed on its own line, indented two spaces.
                foreach (string option in new[] { "-e ", "-s ", "-o ", "-c ", "-xs ", "-m ", "-v " })
                {
                    Assert.Contains("\n  " + option, output);
                }
            }
        }

        [Fact]
        public void VersionPrintsTheAssemblyVersionAfterCopyingTheStandIn()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // The expected version is read from the copied program's assembly metadata, and
                // the referenced dll is not in the folder yet.
                string version = AssemblyName.GetAssemblyName(Path.Combine(run.Folder, "ESMPolicyToCCSStandard.exe")).Version.ToString();
                Assert.False(File.Exists(Path.Combine(run.Folder, "Alvovio.Stubs.dll")));

                // Running with -v copies the dll into the working folder.
                Assert.Equal("Version : " + version + ".", run.Run("-v").Trim());
                Assert.True(File.Exists(Path.Combine(run.Folder, "Alvovio.Stubs.dll")));
            }
        }

        [Fact]
        public void AnAssemblyThatCannotBeCopiedStopsTheStart()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Points the setting at a folder that does not exist, so the copy fails and
                // nothing is copied.
                run.SetSetting("ReferencedAssemblyLocation", Path.Combine(run.Folder, "missing") + Path.DirectorySeparatorChar);

                Assert.StartsWith("Exception Thrown : ", run.Run("-v"));
                Assert.False(File.Exists(Path.Combine(run.Folder, "Alvovio.Stubs.dll")));
            }
        }
    }
}
