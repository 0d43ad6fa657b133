/*
 * Reads subscription licences for product code 101 through functions of the native qsllib32.dll
 * and reduces them to an edition. Each GetLicence method fetches one licence as an ANSI text
 * block, cuts it at the ManagedOnline marker and splits it into key=value lines.
 * GetTOREntitledEdition maps every licence to an edition and keeps the highest. TORLicenceDebugLog
 * and ProductsHelper.SetTOREntitledEdition write the native files out through LibraryManagement
 * before these calls and remove them afterwards.
 */
using System;
using Installer.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Installer.BLL
{
    public class EntitlementCheck
    {
        #region --> Variables

        private const int TOR_PRODUCT_CODE = 101;

        #endregion

        #region --> Methods

        /// <summary>
        /// Native entry points bound with StdCall and ANSI strings; GetLicense returns a pointer to
        /// licence text that the methods below read.
        /// </summary>
        [DllImport("qsllib32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern bool HasActiveLicense(int inputInt);

        [DllImport("qsllib32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int GetLicenseCount(int inputInt);

        [DllImport("qsllib32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern IntPtr GetLicense(int productId, int a);

        #endregion
        /// <summary>
        /// Lazy builds the single instance on first use; its default mode lets only one thread run
        /// the factory.
        /// </summary>
        private static readonly Lazy<EntitlementCheck> instance = new Lazy<EntitlementCheck>(() => new EntitlementCheck());
        public static EntitlementCheck Instance
        {
            get
            {
                return instance.Value;
            }
        }
        /// <summary>
        /// Asks the native library whether TOR_PRODUCT_CODE has an active licence.
        /// </summary>
        public bool IsLicenceActive(int productCode)
        {
            return HasActiveLicense(TOR_PRODUCT_CODE);
        }
        /// <summary>
        /// Builds a text report of the licence count, each licence number marked Valid or Expired,
        /// and the edition chosen by GetTOREntitledEdition, between loading and removing the native
        /// files.
        /// </summary>
        public string TORLicenceDebugLog()
        {
            LibraryManagement.Instance.LoadQSLLib();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Environment.NewLine + "License count: " + GetLicenseCount(TOR_PRODUCT_CODE).ToString());
            sb.AppendLine(Environment.NewLine + "Retrieved license list:");
            for (int i = 0; i < GetLicenseCount(TOR_PRODUCT_CODE); i++)
            {
                sb.AppendLine(GetLicenceSubscriptionKeyInfo(TOR_PRODUCT_CODE, i));
            }
            sb.AppendLine(Environment.NewLine + "Highest TOR entitled edition: " + GetTOREntitledEdition().ToString());
            LibraryManagement.Instance.RemoveQSLLib();
            return sb.ToString();
        }
        /// <summary>
        /// Gets all TOR licences and chekcs which one is highes and returns that
        /// </summary>
        public SubscriptionEdition GetTOREntitledEdition()
        {
            int licenceCount = GetLicenseCount(TOR_PRODUCT_CODE);
            var foundLicences = new List<SubscriptionEdition>();
            for (int i = 0; i < licenceCount; i++)
            {
                foundLicences.Add(GetEdition(GetLicenceSubscriptionInfo(TOR_PRODUCT_CODE, i)));
            }
            // XpertPlus outranks Base; DBAPlus, DevPlus and expired licences count for neither, so
            // licences of only those kinds yield None. E.g. Base and XpertPlus together give
            // XpertPlus.
            if (foundLicences.Contains(SubscriptionEdition.XpertPlus)) { return SubscriptionEdition.XpertPlus; }
            if (foundLicences.Contains(SubscriptionEdition.Base)) { return SubscriptionEdition.Base; }else return SubscriptionEdition.None;
        }
        /// <summary>
        /// Exact, case-sensitive match on the edition text; any other string, including "Expired
        /// licence", maps to None.
        /// </summary>
        public SubscriptionEdition GetEdition(string edition)
        {
            switch (edition)
            {
                case "Toad for Oracle Base Subscription":
                    return SubscriptionEdition.Base;
                case "Toad for Oracle Xpert Plus Subscription":
                    return SubscriptionEdition.XpertPlus;
                case "Toad for Oracle DBA Plus Subscription":
                    return SubscriptionEdition.DBAPlus;
                case "Toad for Oracle Dev Plus Subscription":
                    return SubscriptionEdition.DevPlus;
                default:
                    return SubscriptionEdition.None;
            }
        }
        public List<string> GetLicenceInfo(int productId, int licenceNumber = 0)
        {
            IntPtr el = GetLicense(productId, licenceNumber);
            // Reads at most 2500 ANSI characters, drops NUL characters and keeps the text before
            // ManagedOnline; if that marker is absent, IndexOf gives -1 and Substring throws. The
            // rest splits on CRLF into key=value lines.
            string eString = Marshal.PtrToStringAnsi(el, 2500).Replace("\0", "");
            eString = eString.Substring(0, eString.IndexOf("ManagedOnline"));
            var li = eString.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            return li;
        }
        public string GetLicenceSubscriptionInfo(int productId, int licenceNumber = 0)
        {
            IntPtr el = GetLicense(productId, licenceNumber);
            string eString = Marshal.PtrToStringAnsi(el, 2500).Replace("\0", "");
            eString = eString.Substring(0, eString.IndexOf("ManagedOnline"));
            var li = eString.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            // Returns the value after the first '=' of the Edition line, e.g. Edition=X gives X,
            // unless the Expired line contains True. First throws when no Expired line exists.
            string lic = li.FirstOrDefault(x => x.Contains("Edition"));
            string exp = li.First(x => x.Contains("Expired"));
            bool isExpired = exp.Contains("True");
            if (isExpired) { return "Expired licence"; }
            return lic.Substring(lic.IndexOf("=") + 1);

        }
        public string GetLicenceSubscriptionKeyInfo(int productId, int licenceNumber = 0)
        {
            IntPtr el = GetLicense(productId, licenceNumber);
            string eString = Marshal.PtrToStringAnsi(el, 2500).Replace("\0", "");
            eString = eString.Substring(0, eString.IndexOf("ManagedOnline"));
            var li = eString.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            string lic = li.FirstOrDefault(x => x.Contains("LicenseNumber"));
            string exp = li.First(x => x.Contains("Expired"));
            // Pairs the licence number with ", Valid" or ", Expired" for the debug report.
            string expVal = exp.Contains("True") ? ", Expired" : ", Valid";
            return lic.Substring(lic.IndexOf("=") + 1) + expVal;

        }
    }
}
