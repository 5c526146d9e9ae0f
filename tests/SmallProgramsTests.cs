/*
 * Runs three console programs' Main through ProgramRun and checks their printed text, exit codes
 * or thrown exception. The programs are AppPoolRecycler, CreateVirtDirectory and the runtime
 * configuration tool, whose install and obliterate steps act on the licence storage folder.
 */
using System;
using System.IO;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>023_AppPoolRecycler: the usage line and the recycle call's error path.</summary>
    public class AppPoolRecyclerTests
    {
        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            // Zero arguments and three arguments both print the usage text; the recycle test
            // passes two.
            var run = ProgramRun.Main("AppPoolRecycler", "AppPoolRecycler.Program");
            Assert.StartsWith("Usage:\tapppoolrecycler.exe apppool <machine>", run.Out);
            run = ProgramRun.Main("AppPoolRecycler", "AppPoolRecycler.Program", "a", "b", "c");
            Assert.StartsWith("Usage:", run.Out);
        }

        [Fact]
        public void RecycleWithoutIisMetabasePrintsTheError()
        {
            // A pool name with an empty machine name. The program catches the failure itself and
            // prints it, so Thrown stays null.
            var run = ProgramRun.Main("AppPoolRecycler", "AppPoolRecycler.Program", "mypool", "");
            Assert.Null(run.Thrown);
            Assert.StartsWith("Error: ", run.Out);
        }
    }

    /// <summary>015_CreateVirtDirectory: the IIS metabase lookup that starts its one job.</summary>
    public class CreateVirtDirectoryTests
    {
        [Fact]
        public void WithoutIisMetabaseTheLookupFails()
        {
            // Called without arguments, the failure escapes Main, so ProgramRun records it in
            // Thrown instead of in the output.
            var run = ProgramRun.Main("CreateVirtDirectory", "CreateVirtDirectory.CreateVirtualDirectory");
            Assert.NotNull(run.Thrown);
            Assert.Contains("ActiveX", run.Thrown.Message);
        }
    }

    /// <summary>041_SlpsRuntimeConfiguration: help, the MSBuild targets switches, install and obliterate.</summary>
    public class SlpsRuntimeConfigurationTests
    {
        /// <summary>
        /// Assembly and type names shared by every call. Inside this class, Type names this
        /// constant rather than System.Type.
        /// </summary>
        const string Asm = "Slps.Runtime.Configuration", Type = "Slps.Runtime.Configuration.Program";

        [Fact]
        public void HelpSucceedsAndUnknownOptionIsInvalid()
        {
            var run = ProgramRun.Main(Asm, Type, "/?");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("SLP Services Runtime Configuration Utility", run.Out);
            Assert.Contains("/MSBuildTargets", run.Out);
            // Exit code 3 marks invalid input: an unknown option, or obliterate followed by an
            // unrecognised argument.
            Assert.Equal(3, ProgramRun.Main(Asm, Type, "/bogus").ExitCode);
            Assert.Equal(3, ProgramRun.Main(Asm, Type, "/obliterate", "now").ExitCode);
        }

        [Fact]
        public void MsBuildTargetsInstallStatusUninstall()
        {
            // The switch value is a semicolon-separated list holding one action plus Platform and
            // Version items. The second call shows that the switch name and the keys are matched
            // without regard to case.
            var run = ProgramRun.Main(Asm, Type, "/MSBuildTargets", "installTargets;Platform=x64;Version=v4.0");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("v4.0 X64: installed, targets only", run.Out);
            // Status reports installed only because the previous call installed; the uninstall
            // after it leaves the machine as it was.
            run = ProgramRun.Main(Asm, Type, "-msbuildtargets", "status;platform=X64;version=v4.0");
            Assert.Contains("v4.0 X64: installed, targets only", run.Out);
            run = ProgramRun.Main(Asm, Type, "/MSBuildTargets", "uninstall;Platform=x64;Version=v4.0");
            Assert.Contains("v4.0 X64: not installed", run.Out);
        }

        [Fact]
        public void MsBuildTargetsRejectsBadSwitchLists()
        {
            // Each bad list gets its own message on standard error: two actions, no platform, no
            // version, and an unknown item.
            var run = ProgramRun.Main(Asm, Type, "/MSBuildTargets", "status;uninstall;Platform=x86;Version=v4.0");
            Assert.Equal(3, run.ExitCode);
            Assert.Contains("Please specify either installAuto/installTargets, uninstall or status", run.Error);
            run = ProgramRun.Main(Asm, Type, "/MSBuildTargets", "status;Version=v4.0");
            Assert.Contains("platform=x86 or platform=x64", run.Error);
            run = ProgramRun.Main(Asm, Type, "/MSBuildTargets", "status;Platform=x86");
            Assert.Contains("at least one version", run.Error);
            run = ProgramRun.Main(Asm, Type, "/MSBuildTargets", "status;Platform=x86;Version=v4.0;extra");
            Assert.Contains("Could not interpret the following options: extra", run.Error);
        }

        [Fact]
        public void InstallRunsTheInstallerStepAndObliterateRemovesTheStorage()
        {
            var run = ProgramRun.Main(Asm, Type, "/install");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Installation step completed", run.Out);
            // The folder is created before obliterate so that its removal can be observed; it must
            // be gone afterwards.
            Directory.CreateDirectory(Microsoft.Licensing.LicenseStorage.Folder);
            run = ProgramRun.Main(Asm, Type, "/obliterate", "/force");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Obliteration step completed", run.Out);
            Assert.False(Directory.Exists(Microsoft.Licensing.LicenseStorage.Folder));
        }
    }
}
