/*
 * Pins TLS server certificates to a fixed list of RSA public keys. The static constructor builds
 * the list once, and Clean normalises each hex modulus. ServerCertificateValidationCallback has
 * the shape of a RemoteCertificateValidationCallback. It uses the ordinary policy result when
 * pinning is off or every entry has expired. Otherwise it requires the subject to contain the base
 * URL domain and ValidatePublicKey to find the key in the list. Both entry points check
 * CheckAllAllowedCertificatesExpired first, so once every entry is past its expiration the pin is
 * no longer applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TorvaNia.RxWebApi
{
    public static class Certificates
    {
        /// <summary>
        /// Filled only by the static constructor and only read afterwards; every lookup below scans
        /// it with LINQ.
        /// </summary>
        private static readonly List<Certificate> AllowedCertificates = new List<Certificate>();
        static Certificates()
        {
            // The verbatim literal spans several source lines, so Clean must strip its spaces and
            // line breaks before it can equal the hex string built in ValidatePublicKey.
            var cert = new Certificate
            {
                PublicKey = @"CB D3 BA 1D CB C7 FE 80 A4 7E D1 09 3D 14 9B 99 1E E3 BA C1 05 EB 84 84 E3 90 AA FF 
                C9 76 F4 51 9A 86 DD 0B 4D A2 84 42 F0 C7 88 F4 62 9B FC 68 7C 19 35 EF 5B 19 20 09 A3 B1 E0 18 
                85 F4 4C 37 36 2A 3B 1C F4 CC BF 3A E4 39 5F 89 8F 94 45 40 4B A3 5B DC E7 F1 17 63 B6 65 43 20 
                E2 15 E5 CC 97 50 A5 00 2A 92 D4 2F EC 0E 1E CB 0F AF 0E 1A F6 CD C4 B6 40 3B FA 6F EF E0 71 95 
                5E 1E 80 8A 5A 72 D8 8A FC FB F4 F8 15 61 BB 44 56 3C 6F 4A 19 F0 11 54 6D A3 F7 45 EE 1A EC BA 
                23 48 97 BF F2 EF 69 41 1E 84 AC 6A 09 1E A6 27 32 98 CE 95 4D 4C D2 A9 C7 97 7C 67 C9 75 E1 00 
                17 16 87 6E 66 E8 7B A8 C3 05 05 3D A5 10 CE FF 58 B3 81 AA 38 B7 44 EE A7 4E F9 F1 FA 79 D1 4C 
                37 5B 46 EE D8 0D 32 D0 E9 FE E0 00 54 B3 EF 66 6C 83 EC 29 95 3E 4F 56 77 54 25 91 70 10 46 B4 
                85 E1 B0 2B",
                Issuer = @"CN=Network Solutions OV Server CA 2, O=Network Solutions L.L.C., L=Herndon, S=VA, C=US",
                Subject = @"CN=*.torvania.example, OU=Secure Link SSL Wildcard, OU=Secured DMZ, O=Example Media Inc, STREET=""100 Sample Rd # 1"", L=Springfield, S=TX, OID.2.5.4.17=00000, C=US",
                Expiration = new DateTime(2021,8,11,23,59,59, DateTimeKind.Utc)
            };
            cert.Clean();
            AllowedCertificates.Add(cert);

            var cert2 = new Certificate
            {
                PublicKey = @"D1 4E 77 25 06 93 EA 8E 7E 06 3D 7F 8C 1A DD FA 76 7C C5 3A 4C 89 01 AE A9 1D B9 9F
                18 0D 69 39 C5 C4 CF F0 33 38 0A D0 3C 72 E8 A6 A0 4F B7 95 21 06 79 91 04 22 6F B2 2A 2E AC CC F8 34 87 46 30 CA
                F7 BC BE 02 09 A2 D8 EF BA 19 B8 6B 6A AB 45 AF AC CF 8E 85 00 4E 3D 7F 38 9C 54 ED C3 2F E7 9D C0 29 63 5E 82 DC
                E7 FA AF 8D FD 97 8B C5 2F 46 76 36 28 62 47 03 A4 14 1B E2 21 EA EB 4B 5F 27 5B 01 06 F2 20 79 8B 37 2D 20 97 02
                A9 21 29 5C 9F C3 66 07 98 7D D1 44 67 D1 4A A9 75 79 3A 0C 96 63 1A DD B5 BB FC 1A E7 FB 24 76 A9 54 E7 AB 82 0D
                77 6D 0B B1 44 C3 59 D1 58 CB D0 E4 89 33 5D 99 8F 45 92 46 07 A8 78 29 72 6F 08 1F FC 94 2B 46 B5 BB EF 89 BD 31
                F4 F4 3A A4 AF A0 AC 89 32 EA 2B 8E B0 9C C8 96 E2 0A 62 AF 74 BE 44 52 42 DD 91 E2 9E C5 A8 9D BE 0C 64 47 CD B7",
                Issuer = @"CN=Go Daddy Secure Certificate Authority - G2, OU=http://certs.godaddy.com/repository/, O=""GoDaddy.com, Inc."", L=Scottsdale, S=Arizona, C=US",
                Subject = @"CN=*.torvania.example, OU=Domain Control Validated",
                Expiration = new DateTime(2021,5,9,15,10,36, DateTimeKind.Utc)
            };
            cert2.Clean();
            AllowedCertificates.Add(cert2);
        }

        public static bool ValidatePublicKey(byte[] rawCertificate)
        {
            // When every entry has expired, this returns true before the bytes are even parsed.
            if (CheckAllAllowedCertificatesExpired())
            {
                 return true;
            }
            
            try
            {
                var certificate = new X509Certificate2(rawCertificate);
                // Only keys exposed as RSACryptoServiceProvider are compared; any other key type
                // leaves raw null and the method returns false.
                var raw = certificate.PublicKey.Key as RSACryptoServiceProvider;
                if (raw != null)
                {
                    var parameters = raw.ExportParameters(false);
                    // BitConverter.ToString gives uppercase hex pairs joined by dashes: bytes
                    // 0x0A, 0xFF become "0A-FF" and then "0AFF", the same form Clean leaves in
                    // PublicKey. The comparisons below are ordinal and case-sensitive.
                    var key = BitConverter.ToString(parameters.Modulus).Replace("-", "");
                    if (AllowedCertificates.Any(x => !x.IsExpired && x.PublicKey == key))
                    {
                        return true;
                    }
                    else
                    {
                        // A match on an expired entry is still accepted; expiry changes only the
                        // log line, not the result.
                        if (AllowedCertificates.Any(x => x.IsExpired && x.PublicKey == key))
                        {
                            var foundExpired = AllowedCertificates.FirstOrDefault(x => x.IsExpired && x.PublicKey == key);
                            
                            Console.WriteLine("A certificate marked expired matches the public key. Issuer: " + foundExpired.Issuer + "; Subject: " + foundExpired.Subject);
                            return true;
                        }

                        Console.WriteLine("Key not found: " + key);
                    }
                }
            }
            catch (Exception e)
            {
                // Parse and export failures are logged and end in false instead of leaving the
                // method.
                Console.WriteLine("Exception: " + e.Message);
            }

            return false;
        }

        public static bool ServerCertificateValidationCallback(object sender, X509Certificate cert, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // With pinning off, or no unexpired entry left, the answer is simply whether the
            // platform reported no policy errors.
            if (!Configs.AppConfigs.EnablePublicKeyPinning || CheckAllAllowedCertificatesExpired())
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            }  
            
            var baseUrlDomain = WebApi.GetBaseUrlDomain();
            // On this path sslPolicyErrors is not consulted. Acceptance needs a non-null
            // certificate whose Subject contains the domain as a substring and whose modulus is in
            // the list.
            if (cert != null && cert.Subject.Contains(baseUrlDomain) &&
                ValidatePublicKey(cert.GetRawCertData()))
            {
                return true;
            }

            return false;
        }

        private static bool CheckAllAllowedCertificatesExpired()
        {
            // True only when both entries are expired; All would also be true for an empty list.
            // The message is written on every call that gets here.
            if (AllowedCertificates.All(x => x.IsExpired))
            {
                Console.WriteLine("All certificates are expired!");
                return true;
            }

            return false;
        }

        private class Certificate
        {
            public string PublicKey { get; set; }
            public string Issuer { get; set; }
            public string Subject { get; set; }
            public DateTime Expiration { get; set; }

            /// <summary>
            /// An entry counts as expired only once the current time is strictly later than
            /// Expiration.
            /// </summary>
            public bool IsExpired => DateTime.Compare(DateTime.Now, Expiration) > 0;

            public void Clean()
            {
                PublicKey = CleanString(PublicKey);
            }
            
            private string CleanString(string toClean)
            {
                // Removes only spaces and line feeds; any other character stays in the key. A null
                // PublicKey would throw here.
                return toClean.Replace(" ", "").Replace("\n", "");
            }
        }
    }
}
