/*
 * Checks callers against a shared key from application settings and loads the license.
 * DecryptAndDeserialize reads the Base64 license file at the application root, decrypts it with
 * DES and parses the JSON into LicenseXml. Field initializers read HttpContext.Current, so
 * instances can only be built during a web request.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Configuration;
using Newtonsoft.Json;

namespace ePracownik_out.Data
{
    public class SecurityHelper
    {
        private readonly string key = WebConfigurationManager.AppSettings["SecurityKey"];

        private const string licenceKey = "CHANGEME";
        /// <summary>
        /// A missing setting gives false; any text other than true or false throws FormatException
        /// at construction.
        /// </summary>
        public readonly bool licenceValidationEnabled = Convert.ToBoolean(WebConfigurationManager.AppSettings["LicenceValidationEnabled"]);
        public readonly string licencePath = HttpContext.Current.Request.MapPath(@"~\ePracownik.lic");

        /// <summary>
        /// Zwróć string z kluczem uwierzytelniającym dostęp do usługi
        /// </summary>
        /// <returns></returns>
        public string GetSecurityKey()
        {
            return key;
        }

        /// <summary>
        /// Sprawdź klucz dostępu do usługi
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsAuthorized(string key)
        {
            // An unset or empty configured key rejects every caller, even one sending an empty
            // key; the comparison is case-sensitive.
            return !string.IsNullOrEmpty(this.key) && this.key == key;
        }

        public LicenseXml DecryptAndDeserialize()
        {
            var xmlText = File.ReadAllText(licencePath);

            var symmetricAlgorithm = GetSymmetricAlgorithm();

            var memoryStream = new MemoryStream(Convert.FromBase64String(xmlText));
            var cryptoStream = new CryptoStream(memoryStream, symmetricAlgorithm.CreateDecryptor(), CryptoStreamMode.Read);
            var streamReader = new StreamReader(cryptoStream);

            var value = streamReader.ReadToEnd();
            var result = JsonConvert.DeserializeObject<LicenseXml>(value);

            return result;
        }

        private static SymmetricAlgorithm GetSymmetricAlgorithm()
        {
            // DES needs an 8-byte key, so licenceKey must encode to exactly 8 ASCII bytes; the
            // same bytes are the IV under default CBC mode and PKCS7 padding.
            var algorithm = new DESCryptoServiceProvider
            {
                Key = Encoding.ASCII.GetBytes(licenceKey),
                IV = Encoding.ASCII.GetBytes(licenceKey)
            };
            return algorithm;
        }
    }
}
