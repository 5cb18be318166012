using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace AI.Cli.Shell.Helpers
{
    internal static class CertificateHelper
    {
        private const string PrivateKeySectionName = "PRIVATE KEY";

        /// <summary>
        /// Returns null for an empty path; otherwise reads the first "PRIVATE KEY" PEM block and
        /// converts it to RSA.
        /// </summary>
        internal static RSA GetPrivateKey(string privateKeyPath)
        {
            if (!string.IsNullOrEmpty(privateKeyPath))
            {
                var bytes = GetBytesFromPEM(File.ReadAllText(privateKeyPath), PrivateKeySectionName);

                using (var memoryStream = new MemoryStream(bytes))
                using (var sr = new StreamReader(memoryStream))
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    var reader = new PemReader(sr);
                    var key = reader.ReadObject();
                    // A key that does not parse as an RSA private CRT key gives a null argument to
                    // the conversion.
                    return DotNetUtilities.ToRSA(key as RsaPrivateCrtKeyParameters);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns only the text from the header through the footer, so other PEM blocks in the
        /// file are ignored; null if the header is absent.
        /// </summary>
        private static byte[] GetBytesFromPEM(string pemString, string section)
        {
            var header = "-----BEGIN " + section + "-----";
            var footer = "-----END " + section + "-----";

            var start = pemString.IndexOf(header, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }

            // The footer is searched from the header onward, so its length is end index minus
            // start plus footer length.
            var length = pemString.IndexOf(footer, start, StringComparison.Ordinal) - start + footer.Length;
            if (length < 0)
            {
                return null;
            }

            return Encoding.UTF8.GetBytes(pemString.Substring(start, length));
        }
    }
}
