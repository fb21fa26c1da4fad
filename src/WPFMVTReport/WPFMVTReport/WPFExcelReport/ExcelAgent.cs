/*
 * Drives one Excel application and workbook. The constructor starts Excel, Open loads a workbook,
 * CreateNewSheet appends a copy of its first sheet and makes it the current WorkSheet, and
 * SetCellValue writes text into that sheet. The calls must come in this order, since each uses the
 * field the one before set. Each method logs its failures through Tracer instead of throwing, so
 * after a failed step the later steps fail and are logged as well.
 */
using System;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    public class ExcelAgent
    {
        public Application _app;
        public Worksheet WorkSheet;
        public string strExcelFile;
        private Workbook workBook;

        public ExcelAgent()
        {
            try
            {
                _app = new Application();
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }

        public void Open(string ExcelFile)
        {
            try
            {
                workBook = _app.Workbooks.Open(ExcelFile);
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }

        // 复制模板的第一页为新页
        public void CreateNewSheet(string NewSheetName, string strModule, string ExOperatedTime, string strParam1, string strParam2)
        {
            try
            {
                ((Worksheet)workBook.Sheets[1]).Copy(Missing.Value, workBook.Sheets[workBook.Sheets.Count]);
                WorkSheet = (Worksheet)workBook.Sheets[workBook.Sheets.Count];
                WorkSheet.Name = NewSheetName;
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }

        public void SetCellValue(int intX, int intY, string CellValue, bool flag)
        {
            try
            {
                // Indexes are 1-based as in Excel, with intX the row and intY the column, so (3,
                // 1) is cell A3.
                WorkSheet.Cells[intX, intY].Value2 = CellValue;
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }
    }
}
