using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace PdfApp;

/// <summary>Key/value settings in settings.ini in the settings folder.</summary>
/// <remarks>Inside an MSIX package the folder is Packages/&lt;family&gt;/LocalState/RizmaPDF
/// under the local application data; otherwise RizmaPDF under the roaming application data.
/// Files under the old name are moved over once.</remarks>
public static class Settings
{
    /// <summary>Package Family Name. Null outside MSIX.</summary>
    public static string PackageFamily { get; } = FindPackageFamily();

    /// <summary>Settings folder - see the class comment.</summary>
    public static string Folder { get; } = FindFolder();

    public static string Get(string key)
    {
        try
        {
            // Prefix match is case-insensitive and ignores sections; a missing file, a missing key
            // or a read error gives null.
            return !File.Exists(FilePath)
                ? null
                : File.ReadAllLines(FilePath).FirstOrDefault(l => l.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                    ?[(key.Length + 1)..].Trim();
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static void Set(string key, string value)
    {
        try
        {
            // The whole file is rewritten; there is no locking, so concurrent writers can lose
            // changes.
            var lines = File.Exists(FilePath) ? File.ReadAllLines(FilePath).ToList() : new List<string>();
            // Settings go in a [General] section.
            if (!lines.Any(l => l.Trim().Equals("[General]", StringComparison.OrdinalIgnoreCase)))
                lines.Insert(0, "[General]");
            var prefix = key + "=";
            var i = lines.FindIndex(l => l.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
            {
                lines[i] = prefix + value;
            }
            else
            {
                var general = lines.FindIndex(l => l.Trim().Equals("[General]", StringComparison.OrdinalIgnoreCase));
                // New keys go at the end of the [General] section, before the next section header,
                // or at the end of the file.
                var next = lines.FindIndex(general + 1, l => l.TrimStart().StartsWith('['));
                lines.Insert(next < 0 ? lines.Count : next, prefix + value);
            }
            // The folder may not exist yet on first use.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, lines);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// FilePath is built on each access.
    /// </summary>
    private static string FilePath => Path.Combine(Folder, "settings.ini");

    // MSIX: the package family name of the current process. The first call reports the
    // needed length (122, insufficient buffer) only when the process is packaged.
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFamilyName(ref uint length, char[] name);

    private static string FindPackageFamily()
    {
        if (!OperatingSystem.IsWindows()) return null;
        try
        {
            uint length = 0;
            // Error 122 means insufficient buffer; any other result means the process is not
            // packaged.
            if (GetCurrentPackageFamilyName(ref length, null) != 122 || length == 0) return null; // not packaged
            var name = new char[length];
            // The returned length counts the terminating null, hence the minus one.
            return GetCurrentPackageFamilyName(ref length, name) == 0 ? new string(name, 0, (int)length - 1) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string FindFolder()
    {
        // Called again rather than reading PackageFamily, whose initialiser may not have run yet.
        var family = FindPackageFamily();
        if (family != null)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify), "Packages", family, "LocalState", "RizmaPDF");
        }

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolderOption.DoNotVerify);
        // DoNotVerify can still give an empty path when no such folder is defined.
        if (string.IsNullOrEmpty(appData))
        {
            // No application data folder: use .config in the user's home, or in the temp
            // folder when there is no home either.
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile,
                Environment.SpecialFolderOption.DoNotVerify);
            appData = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, ".config");
        }

        var folder = Path.Combine(appData, "RizmaPDF");
        // The migration runs only outside MSIX, on each first use of Folder per process.
        MoveFromOldName(Path.Combine(appData, "AwraqPDF"), folder);
        return folder;
    }

    // Moves the files from the folder of the old name; an existing settings.ini is
    // merged instead of replaced.
    private static void MoveFromOldName(string old, string folder)
    {
        try
        {
            if (!Directory.Exists(old)) return;
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(old))
            {
                var dest = Path.Combine(folder, Path.GetFileName(file));
                if (!File.Exists(dest))
                {
                    File.Move(file, dest);
                    continue;
                }
                // Other files that already exist in the new folder stay in the old folder.
                if (!Path.GetFileName(file).Equals("settings.ini", StringComparison.OrdinalIgnoreCase)) continue;

                // Old settings win.
                var oldLines = File.ReadAllLines(file).Where(l => l.Contains('=') && !l.TrimStart().StartsWith('[')).ToList();
                var newLines = File.ReadAllLines(dest).ToList();
                foreach (var line in oldLines)
                {
                    // The prefix includes the equals sign, so a key is matched only as a whole
                    // key.
                    var prefix = line[..(line.IndexOf('=') + 1)];
                    var i = newLines.FindIndex(l => l.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                    if (i >= 0) newLines[i] = line; else newLines.Add(line);
                }
                if (!newLines.Any(l => l.Trim().Equals("[General]", StringComparison.OrdinalIgnoreCase))) newLines.Insert(0, "[General]");
                File.WriteAllLines(dest, newLines);
                File.Delete(file);
            }
            // The old folder is removed only once empty, so files skipped above keep it alive.
            if (!Directory.EnumerateFileSystemEntries(old).Any()) Directory.Delete(old);
        }
        catch (Exception)
        {
        }
    }
}
