/*
 * Holds the installer's shared state about products, arguments and paths as static properties, and
 * maps installer names and product ids to lists of product names. CommandLineHelper reads the
 * arguments and silent flag from here and writes its parsed names back. SetProductsByProductId
 * fills the names for the productid form of the command line. CopySingleInstallerToProgramData
 * keeps a copy of the running installer under the program data path and replaces it only with a
 * newer file version.
 */
using Installer.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Installer.BLL
{
	public static class ProductsHelper
	{
		/// <summary>
		/// Fixed name lists per bundle; GetProductsByFullInstallerName returns these same
		/// instances, so a caller that changes a returned list changes it for later calls.
		/// </summary>
		static List<string> expertBundle = new List<string> { Utils.ProductNameToadForOracle, Utils.ProductNameSQLOptimizerForOracle };
		static List<string> devBundle = new List<string> { Utils.ProductNameToadForOracle, Utils.ProductNameBenchmarkFactory, Utils.ProductNameCodeTesterForOracle, Utils.ProductNameSQLOptimizerForOracle };
		static List<string> dbaBundle = new List<string> { Utils.ProductNameToadForOracle, Utils.ProductNameBenchmarkFactory, Utils.ProductNameSQLOptimizerForOracle, Utils.ProductNameSpotlightOnOracle, Utils.ProductNameToadDataModeler };
		static List<string> baseBundle = new List<string> { Utils.ProductNameToadForOracle };

		/// <summary>
		/// Where CopySingleInstallerToProgramData puts its copy of the installer.
		/// </summary>
		public static string fullDestinationPath = Path.Combine(Utils.ProgramDataPath, Utils.ToadForOracleDefaultInstallerFilename);
		private static List<string> commandLineArguments;
		private static List<string> productIdsFromArguments = new List<string>();

		private const string ProductCodeToadForOracleSubscription = "101";
		private const string ProductCodeBenchmarkFactorySubscription = "525";
		private const string ProductCodeCodeTesterForOracleSubscription = "530";
		private const string ProductCodeSQLOptimizerforOracleSubscription = "520";
		private const string ProductCodeSpotlightOnOracleSubscription = "535";
		private const string ProductCodeToadDataModelerSubscription = "540";

		public static SubscriptionEdition TOREntitledEdition { get; set; }

		private static string installerName = string.Empty;
		private static bool isTorInstalled;
		private static List<string> productNamesFromArguments = new List<string>();
		private static List<string> productsSelectedForUninstall = new List<string>();
		private static bool isSilentInstall;

		public static string InstallerName { get => installerName; set => installerName = value; }
		public static bool IsTorInstalled { get => isTorInstalled; set => isTorInstalled = value; }
		public static bool StartedWithArguments { get; set; }
		public static bool IsUninstall { get; set; }
		public static bool RunTorChecked { get; set; }
		public static string TorInstallLocation { get; set; }
		public static string OriginalSourcePath { get; set; }
		public static Version InstalledTorVersion { get; set; }
		public static Version LatestTorVersion { get; set; }
		public static List<string> CommandLineArguments { get => commandLineArguments; set => commandLineArguments = value; }
		public static List<string> ProductNamesFromArguments { get => productNamesFromArguments; set => productNamesFromArguments = value; }
		public static List<string> ProductsSelectedForUninstall { get => productsSelectedForUninstall; set => productsSelectedForUninstall = value; }
		public static bool IsSilentInstall { get => isSilentInstall; set => isSilentInstall = value; }

		/// <summary>
		/// Checked in this order, so a name holding more than one bundle marker gets the first
		/// match; a name with none gets the base list.
		/// </summary>
		public static List<string> GetProductsByFullInstallerName()
		{
			if (InstallerName.Contains(Utils.BundleNameXpertPlus))
			{
				return expertBundle;
			}
			if (InstallerName.Contains(Utils.BundleNameDevPlus))
			{
				return devBundle;
			}
			if (InstallerName.Contains(Utils.BundleNameDBAPlus))
			{
				return dbaBundle;
			}
			return baseBundle;
		}

		public static void SetTOREntitledEdition()
		{
			LibraryManagement.Instance.LoadQSLLib();
			TOREntitledEdition = EntitlementCheck.Instance.GetTOREntitledEdition();
			LibraryManagement.Instance.RemoveQSLLib();
		}

		/// <summary>
		/// Takes the text after the last '=' of the second argument, splits it on ';', then adds
		/// the text after the last '=' of the first argument; with no '=' the whole argument is
		/// used. E.g. "x=520;525" and "y=101" give ids 520, 525 and 101, but names only for 520 and
		/// 101. With fewer than two arguments the index throws and only 101 is added.
		/// </summary>
		public static void SetProductsByProductId()
		{
			try
			{
				var productsString = commandLineArguments[1].Substring(commandLineArguments[1].LastIndexOf("=", StringComparison.Ordinal) + 1);
				var delimeter = new char[] { ';' };
				productIdsFromArguments = productsString.Split(delimeter).ToList();
				productIdsFromArguments.Add(commandLineArguments[0].Substring(commandLineArguments[0].LastIndexOf("=", StringComparison.Ordinal) + 1));
			}
			catch
			{

				productIdsFromArguments.Add(ProductCodeToadForOracleSubscription);
			}


			foreach (var item in productIdsFromArguments)
			{

				switch (item)
				{
					case ProductCodeToadForOracleSubscription:
						// Appends to whatever list ProductNamesFromArguments holds at the time.
						ProductNamesFromArguments.Add(Utils.ProductNameToadForOracle);
						break;
					case ProductCodeSQLOptimizerforOracleSubscription:
						ProductNamesFromArguments.Add(Utils.ProductNameSQLOptimizerForOracle);
						break;
				}
			}
		}

		public static void CopySingleInstallerToProgramData()
		{
			// In the productid form nothing is copied; this check is case-sensitive.
			if (StartedWithArguments && commandLineArguments[0].Contains("ProductId"))
                {
				return;
            }
			Directory.CreateDirectory(Utils.ProgramDataPath);
			if (File.Exists(fullDestinationPath))
			{
			
				var sourceInstallerVersion = new Version(FileVersionInfo.GetVersionInfo(OriginalSourcePath).FileVersion);
				var destinationInstallerVersion = new Version(FileVersionInfo.GetVersionInfo(fullDestinationPath).FileVersion);
				if (sourceInstallerVersion > destinationInstallerVersion)
				{
					File.Copy(OriginalSourcePath, fullDestinationPath, true);
				}
			}
			else { File.Copy(OriginalSourcePath, fullDestinationPath, true); }

		}
    }
}
