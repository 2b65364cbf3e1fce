/*
 * Code-behind of the document view, which only loads its markup.
 */
using Avalonia.Controls;

namespace PdfApp.Views;

public partial class DocumentView : UserControl
{
    public DocumentView()
    {
        InitializeComponent();
    }
}
