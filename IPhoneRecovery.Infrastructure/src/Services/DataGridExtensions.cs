/*
 * Turns a DataGrid's rows into exporter calls, one column value at a time in display order, then
 * has the exporter write the result to a path.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Microsoft.Windows.Controls;

namespace IPhoneRecovery.Infrastructure.Services
{
	public static class DataGridExtensions
	{
        public static void Clear(this StringBuilder value)
        {
            value.Length = 0;
            // Length is zeroed first because Capacity cannot be set below the current Length.
            value.Capacity = 0;
        }

	    public static void ExportUsingRefection(this DataGrid grid, IExporter exporter, string exportPath)
		{
			if (grid.ItemsSource == null || grid.Items.Count.Equals(0))
			{
				throw new InvalidOperationException("You cannot export any data from an empty DataGrid.");
			}

			var columns = grid.Columns.OrderBy(c => c.DisplayIndex);

			var view = CollectionViewSource.GetDefaultView(grid.ItemsSource);

			foreach (var item in view)
			{
				// Skips the blank new-row placeholder that the view can include.
				if (!item.Equals(CollectionView.NewItemPlaceholder))
				{
					foreach (var column in columns)
					{
						var content = ExportBehaviour.GetExportString(column);
						// A column with no export string, or naming no public property on the
						// item, yields an empty cell so the row keeps its column count.
						var property = string.IsNullOrEmpty(content) ? null : item.GetType().GetProperty(content);
						exporter.AddColumn(property != null ? Convert.ToString(property.GetValue(item, null)) : string.Empty);
					}
					exporter.AddLineBreak();
				}
			}
			exporter.Export(exportPath);
		}
	}
}
