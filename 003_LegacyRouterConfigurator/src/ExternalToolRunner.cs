using System.IO;
using System.Linq;

/// <summary>Installs a CA certificate file into the configurator's certificate folder.</summary>
internal sealed class ExternalToolRunner
{
    private static readonly ExternalToolRunner instance = new ExternalToolRunner();

    public static ExternalToolRunner GetInstance() => instance;

    /// <summary>True when the destination already holds the same certificate; else copies it there.</summary>
    public bool RunTool(string sourcePath, string destinationPath)
    {
        byte[] source = File.ReadAllBytes(sourcePath);
        if (File.Exists(destinationPath) && File.ReadAllBytes(destinationPath).SequenceEqual(source))
            return true;
        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
        File.WriteAllBytes(destinationPath, source);
        return false;
    }
}
