// Stand-in for the WPF Toolkit (WPFToolkit.dll) DataGrid: the toolkit names over WPF's own DataGrid, so
// XAML under the toolkit xmlns and code typed Microsoft.Windows.Controls.DataGrid get the in-box control.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }

    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn
    {
    }
}
