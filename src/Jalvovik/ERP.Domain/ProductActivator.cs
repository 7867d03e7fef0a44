/*
 * Verifies and stores license keys made of Base64 information, a dot and a Base64 signature,
 * checked with SHA-256 PKCS#1 against a built-in RSA public key. ActivateLicense writes the
 * decoded information and the signature text as a pair of files in a ProductActivation folder
 * under the application base directory. HasActiveLicense verifies that pair again on every call
 * rather than trusting that the files exist.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ERP.Domain
{
    public enum ProductActivationStatus { Success, Failure }

    public static class ProductActivator
    {
        private const string VendorPublicKey = "<RSAKeyValue><Modulus>+kEg9RXrLTBQwjQygo/Qy11IOHeg2Epl/elmBhsGRktQHF7znhYDi5oHheLVYMMgKdFHjk/2uM5tFtpjrNKTieTiO7dbIgNYewjuQ0ZGhb8yctv8fbSyvu3DwPmPUKiqlJwX9tk2HZipKwxhwYICfD2DHMMKfxBksaafHwQMai9qGVQHOk4q0gZyV+MKzPLaD7AGOvdTVoomi9tJ0JzSoMvk3ADRBrDnJzzXED5BPspvTtfhf6nyB2uEZK0hAYubfZxQqVS7Asl4ZmNszl7azZ6LKOGy2iF2w3qTtkPwhhRKa8YABr+90pEBIGlN3It9VboNc0jn30OA1xG4/uGI0Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static string LicenseFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProductActivation", "Jalvovik.license");

        /// <summary>
        /// Uses the same folder and file name as the license file, with a json extension.
        /// </summary>
        private static string InformationFilePath => Path.ChangeExtension(LicenseFilePath, "json");

        public static bool HasActiveLicense()
        {
            return File.Exists(LicenseFilePath) && File.Exists(InformationFilePath)
                && _isSigned(File.ReadAllBytes(InformationFilePath), File.ReadAllText(LicenseFilePath));
        }

        public static ProductActivationStatus ActivateLicense(string licenseKey)
        {
            // Split always gives at least one part, so reading parts[0] cannot go out of range;
            // for a null or empty key it is empty, decodes to no bytes, and the length check then
            // fails it.
            var parts = (licenseKey ?? string.Empty).Split('.');
            var information = _fromBase64(parts[0]);
            if (parts.Length != 2 || !_isSigned(information, parts[1]))
            {
                return ProductActivationStatus.Failure;
            }
            // Files are written only after the signature verifies, so a rejected key leaves the
            // disk untouched.
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFilePath));
            File.WriteAllBytes(InformationFilePath, information);
            File.WriteAllText(LicenseFilePath, parts[1]);
            return ProductActivationStatus.Success;
        }

        private static bool _isSigned(byte[] information, string signature)
        {
            var signatureBytes = _fromBase64(signature);
            if (information == null || signatureBytes == null)
            {
                return false;
            }
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(VendorPublicKey);
                return rsa.VerifyData(information, signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        private static byte[] _fromBase64(string text)
        {
            try
            {
                return Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                // Null tells _isSigned that the text was not Base64, and _isSigned then returns
                // false instead of throwing.
                return null;
            }
        }
    }
}
