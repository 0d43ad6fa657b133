/*
 * Table-driven checks of Package id parsing, licence-edition mapping, and the product choice
 * ProductsHelper derives from the installer name and from product id arguments. The helper tests
 * assign its static properties before each call, since those values persist from test to test.
 */
using System.Collections.Generic;
using Installer.BLL;
using Installer.DAL;
using Xunit;

namespace Installer.Tests
{
    public class PackageAndHelperTests
    {
        /// <summary>
        /// The rows show that a trailing _PACKAGE is dropped from ShortName, that MULTILANG gives
        /// both cultures and CHS gives ZH, and that an underscore inside a product name is kept. An
        /// unstructured id gives style None with empty architecture and cultures.
        /// </summary>
        [Theory]
        [InlineData("TOADFORORACLE_MSI_X64_MULTILANG_PACKAGE", "TOADFORORACLE_MSI_X64_MULTILANG", "TOADFORORACLE", "MSI", "X64", "EN,ZH")]
        [InlineData("SQLOPTIMIZERFORORACLE_EXE_X86_CHS_PACKAGE", "SQLOPTIMIZERFORORACLE_EXE_X86_CHS", "SQLOPTIMIZERFORORACLE", "EXE", "X86", "ZH")]
        [InlineData("TOAD_DATA_MSI_X86_EN_PACKAGE", "TOAD_DATA_MSI_X86_EN", "TOAD_DATA", "MSI", "X86", "EN")]
        [InlineData("ToadInstallerAssitant", "ToadInstallerAssitant", "ToadInstallerAssitant", "None", "", "")]
        public void Package_ParsesItsId(string id, string shortName, string productName, string style, string architecture, string cultures)
        {
            var package = new Package(id);
            Assert.Equal(id, package.Id);
            Assert.Equal(shortName, package.ShortName);
            Assert.Equal(productName, package.ProductName);
            Assert.Equal(style, package.Style.ToString());
            Assert.Equal(architecture, package.Architecture);
            Assert.Equal(cultures, string.Join(",", package.Cultures));
        }

        [Theory]
        [InlineData("Toad for Oracle Base Subscription", SubscriptionEdition.Base)]
        [InlineData("Toad for Oracle Xpert Plus Subscription", SubscriptionEdition.XpertPlus)]
        [InlineData("Toad for Oracle DBA Plus Subscription", SubscriptionEdition.DBAPlus)]
        [InlineData("Toad for Oracle Dev Plus Subscription", SubscriptionEdition.DevPlus)]
        [InlineData("Expired licence", SubscriptionEdition.None)]
        public void GetEdition_MapsLicenceEditions(string edition, SubscriptionEdition expected)
        {
            // Text that matches no edition, such as an expired licence, maps to None.
            Assert.Equal(expected, EntitlementCheck.Instance.GetEdition(edition));
        }

        /// <summary>
        /// Names with a prefix or suffix around the edition still match, and a name with no edition
        /// gives only the main product.
        /// </summary>
        [Theory]
        [InlineData("Setup_XpertPlus_2024", "TOADFORORACLE,SQLOPTIMIZERFORORACLE")]
        [InlineData("Setup_DevPlus", "TOADFORORACLE,BENCHMARKFACTORY,CODETESTERFORORACLE,SQLOPTIMIZERFORORACLE")]
        [InlineData("DBAPlus", "TOADFORORACLE,BENCHMARKFACTORY,SQLOPTIMIZERFORORACLE,SPOTLIGHTONORACLE,TOADDATAMODELER")]
        [InlineData("mono-sgen", "TOADFORORACLE")]
        public void BundleChoice_FollowsInstallerName(string installerName, string products)
        {
            ProductsHelper.InstallerName = installerName;
            Assert.Equal(products, string.Join(",", ProductsHelper.GetProductsByFullInstallerName()));
        }

        [Fact]
        public void ProductIdArguments_ChooseProducts_AndTooFewArgumentsAddTheMainProduct()
        {
            // Both ProductId= and semicolon-separated ProductIds= are read. Id 999 matches no
            // product and adds nothing, which leaves two names.
            ProductsHelper.CommandLineArguments = new List<string> { "ProductId=520", "ProductIds=101;999" };
            ProductsHelper.ProductNamesFromArguments = new List<string>();
            ProductsHelper.SetProductsByProductId();
            Assert.Equal("TOADFORORACLE,SQLOPTIMIZERFORORACLE", string.Join(",", ProductsHelper.ProductNamesFromArguments));

            // The ids parsed before are kept, and 101 is added.
            ProductsHelper.CommandLineArguments = new List<string> { "ProductId=520" };
            ProductsHelper.ProductNamesFromArguments = new List<string>();
            ProductsHelper.SetProductsByProductId();
            Assert.Equal("TOADFORORACLE,SQLOPTIMIZERFORORACLE,TOADFORORACLE", string.Join(",", ProductsHelper.ProductNamesFromArguments));
        }
    }
}
