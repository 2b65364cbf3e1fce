using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PdfApp.Localization;

namespace PdfApp.ViewModels;

public partial class MainViewModel : ViewModelBase
{
    public ObservableCollection<DocumentViewModel> Documents { get; } = new();

    [ObservableProperty]
    private DocumentViewModel selectedDocument;

    /// <summary>The files that could not be opened by the last Open, or null.</summary>
    [ObservableProperty]
    private string error;

    /// <summary>RecentFiles as it is now, most recent first.</summary>
    [ObservableProperty]
    private List<string> recent = RecentFiles.Load();

    /// <summary>Opens each file in a tab of its own; relative paths are taken from the working
    /// folder. A file that cannot be opened makes no tab and leaves the recent list.</summary>
    public void Open(IEnumerable<string> paths)
    {
        var failed = new List<string>();
        foreach (var path in paths)
        {
            var full = path;
            try
            {
                full = Path.GetFullPath(path);
                var document = new DocumentViewModel(full);
                Documents.Add(document);
                SelectedDocument = document;
                RecentFiles.Add(full);
            }
            catch (Exception)
            {
                failed.Add(string.Format(Loc.Get("CannotOpen"), full));
                RecentFiles.Remove(full);
            }
        }
        Error = failed.Count > 0 ? string.Join("   ", failed) : null;
        Recent = RecentFiles.Load();
    }

    [RelayCommand]
    private void OpenRecent(string path) => Open([path]);

    [RelayCommand]
    private void ClearRecent()
    {
        RecentFiles.Clear();
        Recent = RecentFiles.Load();
    }

    [RelayCommand]
    private void Close(DocumentViewModel document) => Documents.Remove(document);

    [RelayCommand]
    private void SetLanguage(string code) => Loc.SetLanguage(code);
}
