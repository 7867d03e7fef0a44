/*
 * Checks that ProductActivator accepts only licenses signed by the vendor key and that the
 * Resources lookup finds the activation texts App shows. The first two tests share the
 * ProductActivation folder under the base directory, and the first assumes that folder starts
 * absent. The second test removes the folder in finally, so the first still sees it absent
 * whichever order they run in.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ERP.Domain.Utilities;
using Xunit;

namespace ERP.Domain.Tests
{
    public class ProductActivationTests
    {
        private static readonly byte[] Information = Encoding.UTF8.GetBytes("{\"Customer\":\"Forger\"}");
        /// <summary>
        /// Signed with a freshly generated key, so it is a well-formed SHA-256 PKCS#1 signature
        /// that the vendor key never verifies.
        /// </summary>
        private static readonly string ForgedSignature = Convert.ToBase64String(new RSACryptoServiceProvider(2048).SignData(Information, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        [Fact]
        public void ActivateLicenseRefusesAKeyTheVendorDidNotSignAndWritesNothing()
        {
            Assert.False(ProductActivator.HasActiveLicense());
            // The empty and dotless keys split into one part, %%.%% is not Base64, and the last
            // key has the right shape but the forged signature.
            foreach (var key in new[] { "", "no-dot", "%%.%%", Convert.ToBase64String(Information) + "." + ForgedSignature })
            {
                Assert.Equal(ProductActivationStatus.Failure, ProductActivator.ActivateLicense(key));
            }
            // No folder afterwards shows that no rejected key reached the write step.
            Assert.False(Directory.Exists(Path.GetDirectoryName(ProductActivator.LicenseFilePath)));
        }

        [Fact]
        public void ForgedLicenseFilesMakeNoActiveLicense()
        {
            var directory = Path.GetDirectoryName(ProductActivator.LicenseFilePath);
            Directory.CreateDirectory(directory);
            try
            {
                File.WriteAllBytes(Path.Combine(directory, "Jalvovik.json"), Information);
                File.WriteAllText(ProductActivator.LicenseFilePath, ForgedSignature);
                Assert.False(ProductActivator.HasActiveLicense());
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void ResourcesResolveAppsKeysThroughTheDomainsManagerAndGiveBackAnUnknownKey()
        {
            var resources = new Resources(Properties.Resources.ResourceManager);
            foreach (var key in new[] { "ProductActivation.Input.Message", "ProductActivation.Input.Title", "ProductActivation.Failure.Message", "ProductActivation.Success.Message" })
            {
                // A key that no manager holds would come back unchanged, so inequality shows the
                // key was found.
                Assert.NotEqual(key, resources.GetByKey(key));
            }
            Assert.Equal("Unknown.Key", resources.GetByKey("Unknown.Key"));
        }
    }
}
