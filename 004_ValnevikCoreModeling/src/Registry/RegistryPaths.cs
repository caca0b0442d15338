namespace Valnevik.Core.Modeling.Registry;

/// <summary>
/// A robust LOCAL directory that is normally synced by a provider such as OneDrive.
/// </summary>
public static class RegistryPaths
{
    public const string RegistryFileName = "model_registry.db";

    public static string DefaultRegistryPath()
    {
        // On Windows this is Documents\VALNEVIK, which a sync provider often covers. Elsewhere it is
        // ~/VALNEVIK in the home folder.
        string documents = OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VALNEVIK")
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "VALNEVIK");
        return Path.Combine(documents, RegistryFileName);
    }

    public static IReadOnlyList<string> FindConflictedCopies(string registryPath)
    {
        string? dir = Path.GetDirectoryName(Path.GetFullPath(registryPath));
        if (dir is null || !Directory.Exists(dir))
        {
            return Array.Empty<string>();
        }

        string name = Path.GetFileNameWithoutExtension(registryPath);
        string ext = Path.GetExtension(registryPath);
        string canonical = Path.GetFileName(registryPath);
        // The file glob only narrows the search by base name and extension. The canonical file
        // itself also matches it and is dropped below.
        return Directory.EnumerateFiles(dir, name + "*" + ext)
            .Where(f =>
            {
                string fileName = Path.GetFileName(f);
                if (string.Equals(fileName, canonical, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // Any name containing "conflict" also contains... rather, any name containing
                // "conflicted" contains "conflict", so the second test alone decides the match.
                // The names are sorted so results are stable from call to call.
                return fileName.Contains("conflicted", StringComparison.OrdinalIgnoreCase)
                    || fileName.Contains("conflict", StringComparison.OrdinalIgnoreCase);
            })
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
