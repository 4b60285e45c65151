namespace IPhoneRecovery.Infrastructure.Controls
{
    /// <summary>
    /// The list views' data grid: the toolkit DataGrid under this assembly's controls namespace.
    /// </summary>
    public class CustomWPFToolkitDataGrid : Microsoft.Windows.Controls.DataGrid
    {
    }
}
