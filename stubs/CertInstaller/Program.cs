// Stand-in for the certificate installer the wizard runs elevated: arguments are pairs of a store code
// (TrustedPublisher, CA, Root) and a certificate file, each added to that LocalMachine store.
using System;
using System.Security.Cryptography.X509Certificates;

namespace CertInstaller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length % 2 != 0)
            {
                Console.Error.WriteLine("Expected pairs of a store code and a certificate file, got " + args.Length + " arguments");
                return 1;
            }

            for (int i = 0; i < args.Length; i += 2)
            {
                string code = args[i];
                string file = args[i + 1];

                StoreName storeName;
                if (!TryMapStore(code, out storeName))
                {
                    Console.Error.WriteLine("Unknown store code \"" + code + "\" (expected TrustedPublisher, CA or Root)");
                    return 1;
                }

                X509Certificate2 certificate;
                try
                {
                    certificate = X509CertificateLoader.LoadCertificateFromFile(file);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Cannot read the certificate " + file + ": " + ex.Message);
                    return 1;
                }

                try
                {
                    using (certificate)
                    using (var store = new X509Store(storeName, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(certificate);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("The store " + code + " refused " + file + ": " + ex.Message);
                    return 1;
                }
            }

            return 0;
        }

        static bool TryMapStore(string code, out StoreName storeName)
        {
            switch (code)
            {
                case "TrustedPublisher":
                    storeName = StoreName.TrustedPublisher;
                    return true;
                case "CA":
                    storeName = StoreName.CertificateAuthority;
                    return true;
                case "Root":
                    storeName = StoreName.Root;
                    return true;
                default:
                    storeName = default(StoreName);
                    return false;
            }
        }
    }
}
