using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BrandingResources;
using Serilog;

/// <summary>
/// The machine-wide folder of CA certificates trusted for SSL decryption, and the certificates
/// loaded from it.
/// </summary>
internal sealed class CertificateStore
{
    private static readonly CertificateStore Instance = new CertificateStore();

    private X509Certificate2Collection certificates = new X509Certificate2Collection();

    public static CertificateStore GetInstance() => Instance;

    public string GetCertificateFolder()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppResources.RelativeApplicationDataPath);
    }

    /// <summary>
    /// Reloads every .pem of the folder; a file that holds no certificate throws.
    /// </summary>
    public void LoadCertificates()
    {
        var loaded = new X509Certificate2Collection();
        foreach (string file in Directory.EnumerateFiles(GetCertificateFolder(), "*.pem"))
        {
            loaded.AddRange(Read(file));
        }

        certificates = loaded;
        Log.Logger.Information("Loaded {Count} CA certificates from {Folder}", certificates.Count, GetCertificateFolder());
    }

    /// <summary>
    /// The certificates of one .pem; a file that holds none throws.
    /// </summary>
    internal static X509Certificate2Collection Read(string file)
    {
        var read = new X509Certificate2Collection();
        read.ImportFromPemFile(file);
        if (read.Count == 0)
        {
            throw new CryptographicException($"{file} holds no certificate");
        }
        return read;
    }
}

/// <summary>
/// Copies a chosen CA certificate into the certificate folder.
/// </summary>
internal sealed class CertificateImporter
{
    private static readonly CertificateImporter Instance = new CertificateImporter();

    public static CertificateImporter GetInstance() => Instance;

    /// <summary>
    /// False when the folder may not be written (administrator rights are needed); a missing
    /// source throws FileNotFoundException, and a source that holds no certificate throws before
    /// the installed one is replaced.
    /// </summary>
    public bool Import(string source, string destination)
    {
        CertificateStore.Read(source);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            File.Copy(source, destination, true);
            return true;
        }
        catch (UnauthorizedAccessException ex)
        {
            Log.Logger.Error(ex, "Copying {Source} to {Destination} was refused", source, destination);
            return false;
        }
    }
}
