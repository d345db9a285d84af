using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using OfficeOpenXml;

namespace RevitPlugin
{
    /// <summary>
    /// Окно предварительного просмотра выгружаемых данных из Revit.
    /// Позволяет объединять одинаковые строки переключателем (с подсчетом их количества)
    /// и сохранять таблицу в Excel.
    /// </summary>
    public partial class DataDisplayWindow : System.Windows.Window
    {
        private readonly DataTable _originalData;

        public DataDisplayWindow(DataTable data)
        {
            InitializeComponent();
            _originalData = data;
            ResultsDataGrid.ItemsSource = _originalData.DefaultView;
        }

        private void UniqueRows_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (UniqueRowsCheckbox.IsChecked == true)
            {
                ApplyUniqueFilter();
            }
            else
            {
                ResultsDataGrid.ItemsSource = _originalData.DefaultView;
            }
        }

        private void ApplyUniqueFilter()
        {
            if (_originalData.Rows.Count == 0) return;

            var countDict = new Dictionary<string, int>();
            foreach (DataRow row in _originalData.Rows)
            {
                // Each row is reduced to one string key joined by "|||"; two rows get the same key
                // only when every cell matches. A cell that itself contains "|||" would make the
                // later split yield more parts than there are columns.
                string key = string.Join("|||", row.ItemArray);
                if (countDict.ContainsKey(key))
                    countDict[key]++;
                else
                    countDict.Add(key, 1);
            }

            // Clone copies the column schema without rows, so the new table has the original
            // columns plus the count column appended last.
            var newTable = _originalData.Clone();
            newTable.Columns.Add("Количество (Count)", typeof(int));

            foreach (var pair in countDict)
            {
                // Splitting the key restores the cell values in column order; the count is
                // appended to match the extra column. For example, the key "A|||B" seen 3 times
                // becomes the row A, B, 3.
                var splitArray = pair.Key.Split(new string[] { "|||" }, StringSplitOptions.None);
                DataRow newRow = newTable.NewRow();
                newRow.ItemArray = splitArray.Concat(new object[] { pair.Value }).ToArray();
                newTable.Rows.Add(newRow);
            }

            ResultsDataGrid.ItemsSource = newTable.DefaultView;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SaveToExcelButton_Click(object sender, RoutedEventArgs e)
        {
            // The export takes whatever the grid currently shows, so with the checkbox on, the
            // merged table with counts is saved instead of the original rows.
            var view = ResultsDataGrid.ItemsSource as DataView;
            if (view == null || view.Count == 0) return;

            DataTable exportTable = view.ToTable();
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                Title = "Сохранить как Excel",
                FileName = exportTable.TableName + ".xlsx"
            };

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // EPPlus 4.5 has no licence context and needs none: ExcelPackage.License.SetNonCommercialPersonal("ExportCommand");
                    using (ExcelPackage excelPackage = new ExcelPackage())
                    {
                        ExcelWorksheet worksheet = excelPackage.Workbook.Worksheets.Add(exportTable.TableName);
                        worksheet.Cells["A1"].LoadFromDataTable(exportTable, true);
                        // Dimension is read only after the data is loaded; the view count check above
                        // makes sure the sheet is not empty here.
                        worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
                        excelPackage.SaveAs(new FileInfo(saveFileDialog.FileName));
                    }
                    System.Windows.MessageBox.Show("Файл успешно создан!", "Excel", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
