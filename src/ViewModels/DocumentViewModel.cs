using System.Collections.Generic;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Docnet.Core;
using Docnet.Core.Models;

namespace PdfApp.ViewModels;

/// <summary>One open PDF: its path, its title and its pages, rendered with PDFium.</summary>
public class DocumentViewModel : ViewModelBase
{
    // PDF points are 1/72 inch; this scale draws a page at its real size on a 96 dpi screen.
    private const double Scale = 96.0 / 72.0;

    /// <summary>Renders every page; throws when the file is missing or not a PDF.</summary>
    public DocumentViewModel(string path)
    {
        Path = path;
        using var reader = DocLib.Instance.GetDocReader(path, new PageDimensions(Scale));
        for (var i = 0; i < reader.GetPageCount(); i++)
        {
            using var page = reader.GetPageReader(i);
            Pages.Add(ToBitmap(page.GetImage(), page.GetPageWidth(), page.GetPageHeight()));
        }
    }

    public string Path { get; }

    public string Title => System.IO.Path.GetFileName(Path);

    public List<Bitmap> Pages { get; } = new();

    // PDFium gives BGRA rows without padding.
    private static Bitmap ToBitmap(byte[] bgra, int width, int height)
    {
        var bitmap = new WriteableBitmap(new PixelSize(width, height), new Vector(96, 96),
            PixelFormat.Bgra8888, AlphaFormat.Unpremul);
        using var buffer = bitmap.Lock();
        for (var y = 0; y < height; y++)
            Marshal.Copy(bgra, y * width * 4, buffer.Address + y * buffer.RowBytes, width * 4);
        return bitmap;
    }
}
