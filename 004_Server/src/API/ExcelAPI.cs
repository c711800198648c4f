using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Server
{
    /// <summary>
    /// One .xlsx workbook, written and read through ClosedXML. Sheets are numbered from 1 in the
    /// order they were made; rows and columns from 1. Text is kept as text.
    /// </summary>
    public class ExcelAPI
    {
        XLWorkbook Workbook;

        /// <summary>
        /// Starts a new workbook holding one sheet.
        /// </summary>
        public void Create_excel_application(string sheet_name)
        {
            Release_excel();
            Workbook = new XLWorkbook();
            Workbook.AddWorksheet(sheet_name);
        }

        /// <summary>
        /// Adds a sheet and returns its number.
        /// </summary>
        public int Create_new_sheet(string sheet_name)
        {
            Workbook.AddWorksheet(sheet_name);
            return Workbook.Worksheets.Count;
        }

        /// <summary>
        /// Writes value into the cell at column and row of the first sheet.
        /// </summary>
        public void Add_value(string value, int column, int row)
        {
            Workbook.Worksheet(1).Cell(row, column).SetValue(value);
        }

        /// <summary>
        /// Writes data in the row below the last used one of the sheet; with numbers_as_numbers a
        /// value that reads as a number is written as a number.
        /// </summary>
        public void Add_row(int sheet_index, List<string> data, bool numbers_as_numbers)
        {
            IXLWorksheet sheet = Workbook.Worksheet(sheet_index);
            int row = (sheet.LastRowUsed()?.RowNumber() ?? 0) + 1;
            for (int column = 0; column < data.Count; column++)
            {
                if (numbers_as_numbers && double.TryParse(data[column], NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    sheet.Cell(row, column + 1).SetValue(number);
                else
                    sheet.Cell(row, column + 1).SetValue(data[column]);
            }
        }

        /// <summary>
        /// Writes data_table (a header row with the column names, then its rows) into the sheet at
        /// sheet_index and names the sheet.
        /// </summary>
        public void Add_table(DataTable data_table, int sheet_index, string sheet_name)
        {
            IXLWorksheet sheet = Workbook.Worksheet(sheet_index);
            sheet.Name = sheet_name;
            for (int column = 0; column < data_table.Columns.Count; column++)
            {
                sheet.Cell(1, column + 1).SetValue(data_table.Columns[column].ColumnName);
                for (int row = 0; row < data_table.Rows.Count; row++)
                    sheet.Cell(row + 2, column + 1).SetValue(data_table.Rows[row][column].ToString());
            }
        }

        /// <summary>
        /// Reads the sheet of the file: its first row names the columns, each next row is a row
        /// of text values.
        /// </summary>
        public DataTable Get_sheet_data_to_data_table(string file_path, string sheet_name)
        {
            Release_excel();
            Workbook = new XLWorkbook(file_path);
            DataTable data_table = new DataTable(sheet_name);
            IXLRange used = Workbook.Worksheet(sheet_name).RangeUsed();
            if (used == null)
                return data_table;
            foreach (IXLCell header in used.FirstRow().Cells())
                data_table.Columns.Add(header.GetString());
            foreach (IXLRangeRow row in used.Rows().Skip(1))
                data_table.Rows.Add(row.Cells().Select(cell => (object)cell.GetString()).ToArray());
            return data_table;
        }

        /// <summary>
        /// Saves the workbook as file_path\file_name (.xlsx added when the name has no extension).
        /// An existing file is replaced only with override_file. Returns whether it was saved.
        /// </summary>
        public bool Save_excel(string file_path, string file_name, bool override_file)
        {
            try
            {
                string full_path = Path.Combine(file_path, Path.HasExtension(file_name) ? file_name : file_name + ".xlsx");
                if (File.Exists(full_path) && !override_file)
                    return false;
                Directory.CreateDirectory(file_path);
                Workbook.SaveAs(full_path);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Save excel " + file_name, ex);
                return false;
            }
        }

        /// <summary>
        /// Closes the workbook.
        /// </summary>
        public bool Release_excel()
        {
            Workbook?.Dispose();
            Workbook = null;
            return true;
        }
    }
}
