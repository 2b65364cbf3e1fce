/*
 * Keeps recently opened paths in recent.txt in the settings folder, one per line. Each change
 * reloads the file through Load, edits the list and rewrites it, so nothing is cached; read and
 * write errors are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PdfApp;

/// <summary>Recently opened documents, most recent first.</summary>
public static class RecentFiles
{
    public const int Limit = 20;

    private static string FilePath => Path.Combine(Settings.Folder, "recent.txt");

    public static List<string> Load()
    {
        try
        {
            // Distinct keeps the first, most recent, of case-insensitive duplicates before the
            // cut, so "A.pdf" then "a.pdf" leaves only "A.pdf".
            return File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Trim()).Where(l => l.Length > 0)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Take(Limit).ToList()
                : new List<string>();
        }
        catch (Exception)
        {
            return new List<string>();
        }
    }

    /// <summary>Moves path to the top of the list.</summary>
    public static void Add(string path)
    {
        var list = Load();
        // Dropping every match first makes re-adding a path move it up instead of duplicating it.
        list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        list.Insert(0, path);
        Write(list);
    }

    public static void Remove(string path)
    {
        var list = Load();
        if (list.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) > 0) Write(list);
    }

    public static void Clear() => Write(new List<string>());

    private static void Write(List<string> list)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Load caps at Limit, so after Add inserts a 21st path this drops the oldest.
            File.WriteAllLines(FilePath, list.Take(Limit));
        }
        catch (Exception)
        {
        }
    }
}
