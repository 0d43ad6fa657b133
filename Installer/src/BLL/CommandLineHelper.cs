/*
 * Parses the installer's command-line arguments and runs the chosen action, either silently
 * through msiexec or by queuing steps for the interactive installer. ParseCommandLine first scans
 * every argument for a product list and a target folder and keeps them in static fields, then
 * dispatches on the first argument. Silent extract, install and uninstall each copy the installer
 * into the program data folder, unpack its containers into a temp folder, and act on the unpacked
 * MSI files. They then delete the program data folder. Results travel through the shared
 * errorMessage, successMessage and exitCode fields, which the dispatcher logs and passes to
 * CloseInstaller.
 */
using Installer.Properties;
using Installer.UIL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Installer.BLL
{
	public static class CommandLineHelper
	{
		/// <summary>
		/// Scratch folder under the program data path; RemoveTempLocation deletes it together with
		/// its parent, so nothing here outlives a silent action.
		/// </summary>
		private static readonly string tempLocation = Path.Combine(Utils.ProgramDataPath, "temp");
		/// <summary>
		/// Product names mapped from the /p: ids; every filter below keeps a file only if one of
		/// these names appears in its upper-cased path.
		/// </summary>
		private static List<string> productNamesFromArguments = new List<string>();
		private const string ProductCodeToadForOracleSubscription = "101";
		private const string ProductCodeSQLOptimizerforOracleSubscription = "520";
		/// <summary>
		/// Once set, later /p: arguments are skipped, so the first one that parses without throwing
		/// wins.
		/// </summary>
		private static bool areProductsSet = false;
		/// <summary>
		/// Set by ParseInstallDir, after which later /installdir: arguments are skipped.
		/// </summary>
		private static bool isInstallDirSet = false;
		/// <summary>
		/// When not null this is logged in place of successMessage, so any failure recorded during
		/// an action replaces the success text.
		/// </summary>
		private static string errorMessage;
		/// <summary>
		/// Stays 0 unless an msiexec run exits non-zero; silent install and uninstall close the
		/// installer with it.
		/// </summary>
		private static int exitCode;
		private static string successMessage;
		/// <summary>
		/// All arguments joined by spaces, prefixed to every error message so the log shows the
		/// whole command line.
		/// </summary>
		private static string joinedCommand;
		private static CliAction cliAction;
		private static string installDir = string.Empty;
		/// <summary>
		/// Raw ids from the /p: argument, used only to word the success messages.
		/// </summary>
		private static List<string> productsList = new List<string>();
		/// <summary>
		/// Set at the start of ParseCommandLine; logging, help and step queuing go through it, so
		/// the other methods depend on that call having run.
		/// </summary>
		private static Business businessObj;

		public static CliAction CliAction { get => cliAction; set => cliAction = value; }
		public static bool IsInstallDirSet { get => isInstallDirSet; set => isInstallDirSet = value; }
		public static string InstallDir { get => installDir; set => installDir = value; }
		public static bool AreProductsSet { get => areProductsSet; set => areProductsSet = value; }

		/// <summary>
		/// Works in two passes: the loop picks up /p: and /installdir: from any position, then only
		/// the first argument decides the action. An empty argument list makes the index below
		/// throw.
		/// </summary>
		public static void ParseCommandLine(Business business)
		{
			businessObj = business;
			joinedCommand = string.Join(" ", ProductsHelper.CommandLineArguments);

			foreach (var command in ProductsHelper.CommandLineArguments)
			{
				// /p: is matched in any case and its value is lowercased, which leaves numeric ids
				// unchanged; /installdir: is matched as written, so the path keeps its case.
				if (command.ToLower().Contains("/p:"))
				{
					if (areProductsSet) { continue; }
					ParseProductsList(command.ToLower());
				}
				if (command.Contains("/installdir:"))
				{
					if (isInstallDirSet) { continue; }
					ParseInstallDir(command);
				}
			}
			// An argument containing productid in any case bypasses the switch: only the product
			// names are set, and nothing is logged or closed here.
			var firstArgument = ProductsHelper.CommandLineArguments[0].ToLower();
			if (firstArgument.Contains("productid"))
			{
				ProductsHelper.SetProductsByProductId();
				return;
			}
			switch (firstArgument)
			{
				case "/extract":
					Extract();
					business.LogEvent(errorMessage ?? successMessage);
					business.CloseInstaller();
					break;
				case "/install":
				case "/i":
					// Without the silent flag the install only records the action, queues steps
					// and hands over the parsed names, leaving the installer open; with it the
					// work runs now and the process closes with exitCode.
					if (!ProductsHelper.IsSilentInstall)
					{
						CliAction = CliAction.Install;
						AddStepsToInstaller();
						ProductsHelper.ProductNamesFromArguments = productNamesFromArguments;
						break;
					}
					Install();
					business.LogEvent(errorMessage ?? successMessage);
					business.CloseInstaller(exitCode);
					break;
				case "/uninstall":
				case "/x":
					// Mirrors install with the branches swapped; the interactive path also sets
					// IsUninstall.
					if (ProductsHelper.IsSilentInstall)
					{
						Uninstall();
						business.LogEvent(errorMessage ?? successMessage);
						business.CloseInstaller(exitCode);
						break;
					}
					CliAction = CliAction.Uninstall;
					AddStepsToInstaller();
					ProductsHelper.IsUninstall = true;
					ProductsHelper.ProductNamesFromArguments = productNamesFromArguments;
					break;
				default:
					// Any other first argument is logged and the help dialog shown.
					business.LogEvent(string.Format("{0}: First argument not recognized. It should be: /extract /install /uninstall or /help /? ", joinedCommand));
					ShowHelp();
					break;
			}
		}

		/// <summary>
		/// The text after the prefix is the folder, e.g. "/installdir:D:\Apps" gives D:\Apps.
		/// CreateDirectory makes missing parents and does nothing for an existing folder, but
		/// throws if a file has that path, which lands in the catch.
		/// </summary>
		private static void ParseInstallDir(string command)
		{
			try
			{
				installDir = command.Replace("/installdir:", "");
				Directory.CreateDirectory(installDir);
				// Confirms the path now names a directory; otherwise the error is logged and help
				// shown.
				if ((File.GetAttributes(installDir) & FileAttributes.Directory) != FileAttributes.Directory)
				{
					errorMessage = string.Format("{0}: There is a problem with entered path. Make sure that path is correct, that it leads to directory and that you have permissions to access it", joinedCommand);
					businessObj.LogEvent(errorMessage);
					ShowHelp();
				}
				IsInstallDirSet = true;
			}
			catch (Exception ex)
			{
				errorMessage = string.Format("{0}: There is a problem with entered path. Make sure that path is correct, that it leads to directory and that you have permissions to access it. Error message: {1}", joinedCommand, ex.Message);
				businessObj.LogEvent(errorMessage);
				ShowHelp();
			}
		}

		/// <summary>
		/// Takes the text between the first colon and the next and splits it on commas, e.g.
		/// "/p:101,520" gives 101 and 520. Ids PopulateProductNamesFromArguments does not know are
		/// dropped, so "/p:999" leaves no names and reports bad syntax.
		/// </summary>
		private static void ParseProductsList(string command)
		{
			try
			{
				var switchDelimiter = new char[] { ':' };
				var listDelimiter = new char[] { ',' };
				var splitCommand = command.Split(switchDelimiter);
				productsList = splitCommand[1].Split(listDelimiter).ToList();
				PopulateProductNamesFromArguments(productsList);
				if(productNamesFromArguments.Count == 0)
                {
					errorMessage = string.Format("{0}: Bad syntax for Product IDs. They must be entered like this: /extract:101 or /extract:101,520. Also check in /? if entered Product IDs are valid", joinedCommand);
					businessObj.LogEvent(errorMessage);
					ShowHelp();
				}
				// Also set after a bad list, in which case the filters below match no file and the
				// run ends on the error message, not on a success message.
				areProductsSet = true;
			}
			catch
			{
				// A throw leaves areProductsSet false, so a later /p: argument gets its own
				// attempt.
				errorMessage = string.Format("{0}: Bad syntax for Product IDs. They must be entered like this: /extract:101 or /extract:101,520. Also check in /? if entered Product IDs are valid", joinedCommand);
				businessObj.LogEvent(errorMessage);
				ShowHelp();
			}
		}

		/// <summary>
		/// Runs msiexec /x on each unpacked MSI, filtered by product name when a /p: list was
		/// parsed. RunCommandLine waits for each run, so they go one at a time; the success message
		/// is set even after a failed run, but the dispatcher logs errorMessage first.
		/// </summary>
		private static void Uninstall()
		{
			ProductsHelper.CopySingleInstallerToProgramData();
			ExtractMsiToTempLocation();

			if (AreProductsSet)
			{
				var files = Directory.GetFiles(Path.Combine(tempLocation, "AttachedContainer"));
				foreach (var file in files)
				{
					if (productNamesFromArguments.Any(s => file.ToUpper().Contains(s)))
					{
						var command = string.Format("/x \"{0}\" /qn", file);
						RunCommandLine(command);
					}

				}
				successMessage = string.Format("Successfully uninstalled products with product codes {0} out of Single installer", string.Join(",", productsList));
			}
			else
			{
				var files = Directory.GetFiles(Path.Combine(tempLocation, "AttachedContainer"));
				foreach (var file in files)
				{
					var command = string.Format("/x \"{0}\" /qn", file);
					RunCommandLine(command);
				}
				successMessage = "Successfully uninstalled all products out of Single installer";
			}

			RemoveTempLocation();
		}

		/// <summary>
		/// Same unpack-and-run shape as Uninstall, with four cases from the product and folder
		/// flags. With a folder, two known MSIs get their own subfolder, e.g. installDir D:\Apps
		/// and a file whose path contains Utils.TorMsiName runs /i "file" INSTALLDIR="D:\Apps\"
		/// plus Utils.TorInstallFolderName and /qn; other MSIs install straight into installDir.
		/// </summary>
		private static void Install()
		{
			ProductsHelper.CopySingleInstallerToProgramData();
			ExtractMsiToTempLocation();
			if (areProductsSet)
			{
				if (isInstallDirSet)
				{
					var files = Directory.GetFiles(Path.Combine(tempLocation, "AttachedContainer"));
					foreach (var file in files)
					{
						if (productNamesFromArguments.Any(s => file.ToUpper().Contains(s)))
						{
							var customInstallDir = installDir;
							// Both checks run in turn, so a path containing both MSI names ends
							// with the second subfolder.
							if (file.Contains(Utils.TorMsiName))
							{
								customInstallDir = Path.Combine(installDir, Utils.TorInstallFolderName);
								Directory.CreateDirectory(customInstallDir);
							}
							if (file.Contains(Utils.SqlOptMsiName))
							{
								customInstallDir = Path.Combine(installDir, Utils.SqlOptInstallFolderName);
								Directory.CreateDirectory(customInstallDir);
							}
							var command = string.Format("/i \"{0}\" INSTALLDIR=\"{1}\" /qn", file, customInstallDir);
							RunCommandLine(command);
						}

					}
					successMessage = string.Format("Successfully installed products with product codes {0} to {1}", string.Join(",", productsList), installDir);
				}
				else
				{
					var files = Directory.GetFiles(Path.Combine(tempLocation, "AttachedContainer"));
					foreach (var file in files)
					{
						if (productNamesFromArguments.Any(s => file.ToUpper().Contains(s)))
						{
							var command = string.Format("/i \"{0}\" /qn", file);
							RunCommandLine(command);
						}

					}
					successMessage = string.Format("Successfully installed products with product codes {0} to default location", string.Join(",", productsList));
				}
			}
			else
			{
				if (isInstallDirSet)
				{
					var files = Directory.GetFiles(Path.Combine(tempLocation, "AttachedContainer"));
					foreach (var file in files)
					{
						var customInstallDir = installDir;
						if (file.Contains(Utils.TorMsiName))
						{
							customInstallDir= Path.Combine(installDir, Utils.TorInstallFolderName);
							Directory.CreateDirectory(customInstallDir);
						}
						if (file.Contains(Utils.SqlOptMsiName))
						{
							customInstallDir= Path.Combine(installDir, Utils.SqlOptInstallFolderName);
							Directory.CreateDirectory(customInstallDir);
						}
						var command = string.Format("/i \"{0}\" INSTALLDIR=\"{1}\" /qn",file,customInstallDir);
						RunCommandLine(command);
					}
					successMessage = string.Format("Successfully installed all products out of Single installer to {0}", installDir);
				}
				else
				{
					var files = Directory.GetFiles(Path.Combine(tempLocation, "AttachedContainer"));
					foreach (var file in files)
					{
						var command = string.Format("/i \"{0}\" /qn", file);
						RunCommandLine(command);
					}
					successMessage = "Successfully installed all products out of Single installer to default location";
				}
			}
			RemoveTempLocation();
		}

		/// <summary>
		/// Copies unpacked MSIs instead of running them: into installDir when one was given,
		/// otherwise next to the original installer file.
		/// </summary>
		private static void Extract()
		{
			ProductsHelper.CopySingleInstallerToProgramData();
			ExtractMsiToTempLocation();
			if (AreProductsSet)
			{
				if (IsInstallDirSet)
				{
					CopyInstallersFromTempLocationToCustomLocation(installDir, true);
					successMessage = string.Format("Successfully extracted products with product codes {0} out of Single installer to {1}", string.Join(",", productsList), installDir);
				}
				else
				{
					CopyInstallersFromTempLocationToCustomLocation(string.Empty, true);
					successMessage = string.Format("Successfully extracted products with product codes {0} out of Single installer to {1}", string.Join(",", productsList), Path.GetDirectoryName(ProductsHelper.OriginalSourcePath));
				}
			}
			else
			{
				if (isInstallDirSet)
				{
					CopyInstallersFromTempLocationToCustomLocation(installDir, false);
					successMessage = string.Format("Successfully extracted all products out of Single installer to {0}", installDir);
				}
				else
				{
					CopyInstallersFromTempLocationToCustomLocation(string.Empty, false);
					successMessage = string.Format("Successfully extracted all products out of Single installer to {0}", Path.GetDirectoryName(ProductsHelper.OriginalSourcePath));
				}
			}
			RemoveTempLocation();
		}

		/// <summary>
		/// An empty path means the folder of OriginalSourcePath; productsSwitch applies the
		/// product-name filter. Files of the same name at the target are overwritten.
		/// </summary>
		private static void CopyInstallersFromTempLocationToCustomLocation(string path, bool productsSwitch)
		{
			if (string.IsNullOrEmpty(path))
			{
				var files = Directory.GetFiles(Path.Combine(tempLocation, "AttachedContainer"));
				foreach (var file in files)
				{
					if (productsSwitch)
					{
						if (productNamesFromArguments.Any(s => file.ToUpper().Contains(s)))
						{
							File.Copy(file, Path.Combine(Path.GetDirectoryName(ProductsHelper.OriginalSourcePath), Path.GetFileName(file)), true);
						}
					}
					else
					{
						File.Copy(file, Path.Combine(Path.GetDirectoryName(ProductsHelper.OriginalSourcePath), Path.GetFileName(file)), true);
					}

				}
			}
			else
			{
				Directory.CreateDirectory(path);
				var files = Directory.GetFiles(Path.Combine(tempLocation, "AttachedContainer"));
				foreach (var file in files)
				{
					if (productsSwitch)
					{
						if (productNamesFromArguments.Any(s => file.ToUpper().Contains(s)))
						{
							File.Copy(file, Path.Combine(path, Path.GetFileName(file)), true);
						}
					}
					else
					{
						File.Copy(file, Path.Combine(path, Path.GetFileName(file)), true);
					}
				}
			}
		}

		/// <summary>
		/// Unpacks the UX and attached containers of the installer at OriginalSourcePath into
		/// temp\UX and temp\AttachedContainer; every action then reads its MSIs from the second
		/// folder.
		/// </summary>
		private static void ExtractMsiToTempLocation()
		{
			Directory.CreateDirectory(tempLocation);
			string uxLocation = Path.Combine(tempLocation, "UX");
			string attachedContainerLocation = Path.Combine(tempLocation, "AttachedContainer");
			using (BurnReader br = BurnReader.Open(ProductsHelper.OriginalSourcePath, null))
			{
				br.ExtractUXContainer(uxLocation, tempLocation);
				br.ExtractAttachedContainer(attachedContainerLocation, tempLocation);
			}
		}

		/// <summary>
		/// Starts msiexec hidden with the runas verb and blocks until it exits, so product runs
		/// never overlap and each exit code is checked before the next starts.
		/// </summary>
		private static void RunCommandLine(string command)
		{
			var process = new Process();
			var procInfo = new ProcessStartInfo
			{
				WindowStyle = ProcessWindowStyle.Hidden,
				FileName = "msiexec.exe",
				Arguments = command,
				Verb = "runas"
			};
			process.StartInfo = procInfo;
			process.Start();
			process.WaitForExit();
			// A failed run is logged, and its exit code becomes the run's in place of success.
			if (process.ExitCode != 0)
			{
				exitCode = process.ExitCode;
				errorMessage = string.Format("{0}: msiexec {1} failed with exit code {2}", joinedCommand, command, exitCode);
				businessObj.LogEvent(errorMessage);
			}
			process.Close();
		}

		/// <summary>
		/// Deletes the scratch folder and then the whole program data path, including the installer
		/// copied there at the start of the action.
		/// </summary>
		private static void RemoveTempLocation()
		{
			Directory.Delete(tempLocation, true);
			Directory.Delete(Utils.ProgramDataPath, true);            
        }

		/// <summary>
		/// Only ids 101 and 520 map to names; anything else is skipped. A repeated id adds its name
		/// twice, which the Any filters tolerate.
		/// </summary>
		private static void PopulateProductNamesFromArguments(List<string> listOfProductIds)
		{
			foreach (var item in listOfProductIds)
			{

				switch (item)
				{
					case ProductCodeToadForOracleSubscription:
						productNamesFromArguments.Add(Utils.ProductNameToadForOracle);
						break;
					case ProductCodeSQLOptimizerforOracleSubscription:
						productNamesFromArguments.Add(Utils.ProductNameSQLOptimizerForOracle);
						break;
				}
			}
		}

		public static string GetHelp() => Utils.HelpContent;

		/// <summary>
		/// Appends steps to Steps in this order: seven for install, two for uninstall, none
		/// otherwise. Steps is only added to, so a repeated call would queue them again.
		/// </summary>
		private static void AddStepsToInstaller()
		{
			switch (CliAction)
			{
				case CliAction.Install:
					businessObj.Steps.Add(Business.InstallerSteps.Welcome);
					businessObj.Steps.Add(Business.InstallerSteps.LicenseAgreement);
					businessObj.Steps.Add(Business.InstallerSteps.ProductSelection);
					businessObj.Steps.Add(Business.InstallerSteps.DestinationSelection);
					businessObj.Steps.Add(Business.InstallerSteps.Prerequisite);
					businessObj.Steps.Add(Business.InstallerSteps.Installation);
					businessObj.Steps.Add(Business.InstallerSteps.Final);
					break;
				case CliAction.Uninstall:
					businessObj.Steps.Add(Business.InstallerSteps.ProductSelection);
					businessObj.Steps.Add(Business.InstallerSteps.Uninstallation);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Blocks until the help dialog is closed; the using block disposes the form afterwards.
		/// </summary>
		private static void ShowHelp()
		{
			using (var form = new CommandLineHelp(businessObj))
			{
				form.ShowDialog();
			}
		}
    }
}
