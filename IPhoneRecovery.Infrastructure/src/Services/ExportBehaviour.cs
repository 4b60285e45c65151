/*
 * Declares an attached string property, ExportString, that can be set on DataGrid columns,
 * defaults to an empty string and has static get and set accessors.
 */
namespace IPhoneRecovery.Infrastructure.Services
{
    using Microsoft.Windows.Controls;
    using System.Windows;
    using System.Windows.Controls;

    public class ExportBehaviour
    {
        /// <summary>
        /// Returns the column's value, or the empty-string default when none was set.
        /// </summary>
        public static string GetExportString(DataGridColumn column)
        {
            return (string)column.GetValue(ExportStringProperty);
        }

        public static void SetExportString(DataGridColumn column, string value)
        {
            column.SetValue(ExportStringProperty, value);
        }

        // Using a DependencyProperty as the backing store for ExportString. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ExportStringProperty = DependencyProperty.RegisterAttached(
            "ExportString", 
            typeof(string), 
            typeof(ExportBehaviour), 
            new PropertyMetadata(string.Empty));
    }
}
