// Stand-in for FiddlerCore's CertMaker (not served): the proxy's root certificate, made with .NET's
// CertificateRequest, kept under ApplicationData and trusted in the user's root store, and the per-host
// certificates it signs for decrypted HTTPS. Written from the program's callers only.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Fiddler;

public static class CertMaker
{
    private static readonly string RootFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "fiddlercore-stand-in", "root.pfx");

    private static readonly object Gate = new();
    private static readonly ConcurrentDictionary<string, X509Certificate2> HostCertificates = new(StringComparer.OrdinalIgnoreCase);
    private static X509Certificate2? _root;

    public static bool rootCertExists()
    {
        lock (Gate) return LoadRoot() != null;
    }

    public static bool createRootCert()
    {
        lock (Gate)
        {
            try
            {
                using var key = RSA.Create(2048);
                var request = new CertificateRequest("CN=FiddlerCore stand-in root, O=DreadHunger proxy stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                using var root = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
                Directory.CreateDirectory(Path.GetDirectoryName(RootFile)!);
                File.WriteAllBytes(RootFile, root.Export(X509ContentType.Pfx));
                if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(RootFile, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                _root = null;
                HostCertificates.Clear();
                return LoadRoot() != null;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"FiddlerCore stand-in: cannot create the root certificate: {ex.Message}");
                return false;
            }
        }
    }

    // Adds the root (public part only) to the current user's trusted root store.
    public static bool trustRootCert()
    {
        lock (Gate)
        {
            var root = LoadRoot();
            if (root == null) return false;
            try
            {
                using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                using var publicPart = X509CertificateLoader.LoadCertificate(root.RawData);
                store.Add(publicPart);
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"FiddlerCore stand-in: cannot trust the root certificate: {ex.Message}");
                return false;
            }
        }
    }

    // Forgets the per-host certificates; with bRemoveRoot also untrusts and deletes the root.
    public static bool removeFiddlerGeneratedCerts(bool bRemoveRoot)
    {
        lock (Gate)
        {
            HostCertificates.Clear();
            if (!bRemoveRoot) return true;
            try
            {
                if (LoadRoot() is { } root)
                {
                    using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadWrite);
                    foreach (var trusted in store.Certificates.Find(X509FindType.FindByThumbprint, root.Thumbprint, false))
                        store.Remove(trusted);
                }
                File.Delete(RootFile);
                _root = null;
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"FiddlerCore stand-in: cannot remove the root certificate: {ex.Message}");
                return false;
            }
        }
    }

    // The certificate the proxy shows a client for host, signed by the root (made on first use if missing).
    internal static X509Certificate2 GetCertificateFor(string host)
    {
        return HostCertificates.GetOrAdd(host, name =>
        {
            X509Certificate2 root;
            lock (Gate)
            {
                if (LoadRoot() == null) createRootCert();
                root = LoadRoot() ?? throw new InvalidOperationException("No root certificate.");
            }
            using var key = RSA.Create(2048);
            var request = new CertificateRequest(new X500DistinguishedName("CN=" + name.Replace(",", "\\,")), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(name.Trim('[', ']'), out var ip)) names.AddIpAddress(ip);
            else names.AddDnsName(name);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(root, true, false));
            var notAfter = DateTimeOffset.UtcNow.AddYears(1);
            if (notAfter > root.NotAfter) notAfter = root.NotAfter;
            using var signed = request.Create(root, DateTimeOffset.UtcNow.AddDays(-1), notAfter, RandomNumberGenerator.GetBytes(16));
            using var withKey = signed.CopyWithPrivateKey(key);
            return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
        });
    }

    private static X509Certificate2? LoadRoot()
    {
        if (_root != null && File.Exists(RootFile)) return _root;
        _root = null;
        if (!File.Exists(RootFile)) return null;
        try
        {
            _root = X509CertificateLoader.LoadPkcs12FromFile(RootFile, null, X509KeyStorageFlags.Exportable);
            return _root.HasPrivateKey ? _root : _root = null;
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}
