/*
 * Command-line utility that configures the SLPS runtime. Main returns Execute's ReturnCode as the
 * process exit code. Execute prints the banner and picks a mode from the first argument: install,
 * MSBuildTargets or obliterate. Each mode wraps its work in an InstallerDelegate and runs it
 * through InvokeInstallationStep, which prints the start and end messages and turns any exception
 * into ReturnCode.Exception. Any other command line shows help, and only /? or /help counts as
 * success.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Reflection;

using Microsoft.Licensing;

using Slps.Common;
using Slps.Licensing.Installation;
using Slps.Runtime.Installer;
using Slps.Runtime.Installer.MsBuild;

namespace Slps.Runtime.Configuration
{
	class Program
	{
		static int Main(string[] args)
		{
			return (int)Execute(args);
		}

		/// <summary>
		/// Exit codes in declaration order: Success 0, Skipped 1, Exception 2, InvalidCommandline
		/// 3.
		/// </summary>
		enum ReturnCode
		{
			Success = 0,
			Skipped,
			Exception,
			InvalidCommandline
		}

		private static ReturnCode Execute(string[] args)
		{
			ShowBanner();

			if (args.Length >= 1 && ParameterIsOption(args[0], "install"))
			{
				Program.InstallerDelegate installerDelegate = delegate()
					{
						using (TransactedInstaller installer = new TransactedInstaller())
						{
							// The full args array, including the /install option itself, is passed
							// as the installer command line, so extra installutil-style options
							// flow through.
							AssemblyInstaller assemblyInstaller = new AssemblyInstaller(typeof (MasterPermutationInstaller).Assembly, args);
		
							installer.Installers.Add(assemblyInstaller);
		
							// TransactedInstaller.Install needs a saved-state dictionary, so an
							// empty Hashtable is supplied; the installer runs Commit on success
							// and Rollback if any installer throws.
							System.Collections.IDictionary state = new System.Collections.Hashtable();

							installer.Install(state);
						}

						return true;
					};

				return InvokeInstallationStep("Invoking SLPS installation step ...", "Installation step completed - please see above for complete details of success/failure - the Commit phase needs to have completed successfully", installerDelegate);
			}

			// This mode accepts at most one option string after /MSBuildTargets.
			if (args.Length >= 1 && args.Length <= 2 && ParameterIsOption(args[0], "MSBuildTargets"))
			{
				// Default is x86 / x64 - adding either switch disables the current contents
				var parm = args.Length == 2 ? args[1] : string.Empty;

				string effectiveParm;
				// A missing option or a bare install both become installAuto with the default
				// platforms and versions appended below.
				if (ArgumentIsSwitch(parm, "install") || ArgumentIsSwitch(parm, string.Empty))
					effectiveParm = "installAuto";
				else if (ArgumentIsSwitch(parm, "uninstall"))
					effectiveParm = "uninstall";
				else
					effectiveParm = null;

				if (effectiveParm != null)
					effectiveParm = effectiveParm + ";" + "Platform=x86" + ";" + "Platform=x64" + ";" + "Version=v2.0" + ";" + "Version=v3.5" + ";" + "version=v4.0";
					
				// When no default was chosen, the user's own string is split, e.g.
				// "status;Platform=x64;Version=v4.0" gives three entries.
				var parameters = new List<string>((effectiveParm ?? parm).Split(';'));

				// RemoveAll returns how many entries it removed, so a flag counts only if it
				// appears exactly once; a repeated flag (count 2) reads as absent.
				var isInstallAuto = parameters.RemoveAll(arg => ArgumentIsSwitch(arg, "installAuto")) == 1;
				var isInstallTargets = parameters.RemoveAll(arg => ArgumentIsSwitch(arg, "installTargets")) == 1;
				var isUninstall = parameters.RemoveAll(arg => ArgumentIsSwitch(arg, "uninstall")) == 1;
				var isShowStatus = parameters.RemoveAll(arg => ArgumentIsSwitch(arg, "status")) == 1;

				// Both platform switches map to bit flags that are ORed together, so giving both
				// yields X86|X64 and giving neither yields 0.
				var platforms = (MsBuildTargetsInstaller.Platforms)((parameters.RemoveAll(arg => ArgumentIsSwitch(arg, "platform=x86")) == 1 ? MsBuildTargetsInstaller.Platforms.X86 : 0) |
																	(parameters.RemoveAll(arg => ArgumentIsSwitch(arg, "platform=x64")) == 1 ? MsBuildTargetsInstaller.Platforms.X64 : 0));

				var versions = new List<string>();

				// note that below does a removal
				parameters.RemoveAll(arg =>
					{
						string value;
						var versionValueMatches = ArgumentIsParameterWithValue(arg, "version", out value);
						versions.Add(value);
						return versionValueMatches;
					});

				// A chained exclusive-or is true when an odd number of the four flags is set, so
				// zero or two operations are rejected here.
				if (!(isInstallAuto ^ isInstallTargets ^ isUninstall ^ isShowStatus))
					return ReportParameterProblem("Please specify either installAuto/installTargets, uninstall or status");

				if (platforms == 0)
					return ReportParameterProblem("Please specify at least one of platform=x86 or platform=x64");

				if (versions.Count == 0)
					return ReportParameterProblem("Please specify at least one version, e.g., version=v2.0, version=v3.5 or version=v4.0");

				// Anything still left was matched by none of the removals above and is listed back
				// to the user.
				if (parameters.Count != 0)
					return ReportParameterProblem("Could not interpret the following options: " + string.Join(", ", parameters.ToArray()));

				var operation = isInstallAuto || isInstallTargets ? "Installation" : (isUninstall ? "Uninstallation" : "Status");

				Program.InstallerDelegate msBuildTargetsInstallerDelegate = delegate()
					{
						// isInstallAuto tells the installer whether to do full MSBuild integration
						// or install only the targets files.
						var msBuildTargetsInstaller = new MsBuildTargetsInstaller(platforms, versions.ToArray(), isInstallAuto);
		
						// The status operation changes nothing, but every operation ends by
						// printing the status for the chosen platforms and versions.
						if (isInstallAuto || isInstallTargets) 
							msBuildTargetsInstaller.Install();
						else if (isUninstall) 
							msBuildTargetsInstaller.Uninstall();

						Console.WriteLine();
						Console.WriteLine("Current Installation Status Summary for selected versions/platforms:-");

						foreach (var installStatus in msBuildTargetsInstaller.RetrieveInstallationStatus())
							Console.WriteLine(installStatus);

						return true;
					};

				return InvokeInstallationStep(String.Format("Invoking SLPS MSBuild Protection targets {2} step for Platforms: {0}; MSBuild Versions: {1}", platforms.ToString(), String.Join(", ", versions.ToArray()), operation), operation + " step completed", msBuildTargetsInstallerDelegate);
			}

			if (args.Length >= 1 && ParameterIsOption(args[0], "obliterate"))
			{
				// A second argument is only accepted if it is force; any other second argument
				// falls through to help and InvalidCommandline.
				if (args.Length == 1 || ParameterIsOption(args[1], "force"))
				{
					Program.InstallerDelegate obliterationInstallerDelegate = delegate()
						{
							var argumentAllowed = args.Length >= 2 && ParameterIsOption(args[1], "force");

							if (!argumentAllowed)
							{
								Console.WriteLine("Enter capital Y if you are sure you wish to invoke this nuclear option");
								// Only an uppercase Y confirms; any other key, including a
								// lowercase y, skips.
								argumentAllowed = Console.ReadKey().KeyChar == 'Y';
							}

							if (!argumentAllowed)
							{
								Console.WriteLine("Skipping deletion");
								// Returning false makes InvokeInstallationStep return Skipped
								// without printing the completion message.
								return false;
							}

							new MasterPermutationInstaller().Obliterate();

							return true;
						};

					return InvokeInstallationStep("Obliterating SLPS registry including all licenses from all SLPS-protected applications...", "Obliteration step completed", obliterationInstallerDelegate);
				}
			}

			// Reached by every command line that matched no mode, including a failed obliterate
			// form.
			ShowHelp();

			if (args.Length == 1 && (ParameterIsOption(args[0], "?") || ParameterIsOption(args[0], "help")))
				return ReturnCode.Success;

			return ReturnCode.InvalidCommandline;
		}

		static bool ParameterIsOption(string parameter, string option)
		{
			return Slps.Common.CommandLineParsing.ParameterIsOption(parameter, option);
		}

		static bool ArgumentIsSwitch(string argument, string @switch)
		{
			return CommandLineParsing.IsParameter(argument, @switch);
		}

		static bool ArgumentIsParameterWithValue(string argument, string parameter, out string value)
		{
			return CommandLineParsing.IsParameterWithValue(argument, parameter, out value);
		}

		/// <summary>
		/// Returns true when the step did its work and false when it chose to skip.
		/// </summary>
		internal delegate bool InstallerDelegate();

		/// <summary>
		/// The inner try catches only StorageInaccessibleException, prints the privilege hint and
		/// rethrows. The outer catch then prints the full exception and returns Exception. Any
		/// other exception goes straight to the outer catch, so no exception escapes to Main.
		/// </summary>
		static ReturnCode InvokeInstallationStep(string startMessage, string successMessage, InstallerDelegate step)
		{
			try
			{
				try
				{
					Console.WriteLine(startMessage);

					if (!step())
						return ReturnCode.Skipped;

					Console.WriteLine();
					Console.WriteLine(successMessage);

					return ReturnCode.Success;
				}
				catch (Microsoft.Licensing.StorageInaccessibleException)
				{
					ShowPrivilegeRequirementsHint();

					throw;
				}
			}
			catch (Exception e) 
			{
				ShowSlpsConfigurationException(e);

				return ReturnCode.Exception;
			}
		}

		static void ShowBanner()
		{
			Console.WriteLine(CopyrightBanner.ForUtilityInAssembly("SLP Services Runtime Configuration Utility", ThisAssembly));
		}

		/// <summary>
		/// The message goes to standard error and the help to standard output. Returning
		/// InvalidCommandline lets Execute return this call directly.
		/// </summary>
		private static ReturnCode ReportParameterProblem(string message)
		{
			Console.Error.WriteLine("Commandline options error: " + message);

			ShowHelp();

			return ReturnCode.InvalidCommandline;
		}

		private static void ShowHelp()
		{
			Console.WriteLine(@"Options:
    /install [additionalOptions]?

        Invoke standard .NET installation routine in Slps.Runtime.Installer 
        Executes in same way that executing the .NET installutil -i does
        additionalOptions are as for installutil ( see installutil /? )

    /MSBuildTargets ((installAuto|installTargets|uninstall|status);(Version=vx.x)+;(Platform=x64|x86)+)?

        Install / Uninstall / Show status of MsBuild Custom targets to versions and platforms indicated
    
        installAuto: installs with full MsBuild integration
        installTargets: installs only the MsBuild targets, requiring explicit importation of targets files into protected projects

        Example: /MSBuildTargets installAuto;Platform=x86;Platform=x64;Version=x86;Version=x64 will install for both platforms and both MsBuild versions

    /help, /?

        Display this text
");
		}

		static void ShowPrivilegeRequirementsHint()
		{
			Console.Error.WriteLine("There has been a problem accessing the license storage. Common causes of issues of this nature are that this tool requires invocation with administrative rights (i.e., Run As Administrator or 'elevated')");
		}

		static void ShowSlpsConfigurationException(Exception ex)
		{
			Console.Error.WriteLine("There has been a problem configuring SLPS Runtime services, full details:-" + System.Environment.NewLine + ex);
		}

		static Assembly ThisAssembly { get { return typeof (Program).Assembly; } }
	}
}
