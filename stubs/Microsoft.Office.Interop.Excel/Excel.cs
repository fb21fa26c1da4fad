// Stand-in for Excel and its interop assembly, which can't be had here: a workbook kept in memory, with only
// the members that the report's Excel agent calls. It reads and writes no file; cells and fonts can be read back.
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public bool Visible;
        public Workbooks Workbooks = new Workbooks();
    }

    public class Workbooks
    {
        /// <summary>
        /// Ignores Filename and reads no file, unlike Excel, which opens the named workbook and
        /// fails if it is missing; here each call gives a new workbook with one empty Sheet1.
        /// </summary>
        public Workbook Open(string Filename)
        {
            Workbook workbook = new Workbook();
            workbook.Sheets.Add(new Worksheet(workbook.Sheets) { Name = "Sheet1" });
            return workbook;
        }
    }

    public class Workbook
    {
        public Sheets Sheets = new Sheets();
    }

    public class Sheets : List<Worksheet>
    {
        public Worksheet this[object Index]
        {
            // Only integer positions work in this stub, while Excel's Sheets also accepts a sheet
            // name.
            get { return base[(int)Index - 1]; }
        }
    }

    public class Worksheet
    {
        public string Name;
        private readonly Sheets sheets;
        private readonly Dictionary<string, Range> ranges = new Dictionary<string, Range>();

        public Worksheet(Sheets sheets)
        {
            this.sheets = sheets;
        }

        public Range Cells
        {
            get { return new Range(this); }
        }

        public Range Rows
        {
            get { return new Range(this); }
        }

        public void Copy(object Before, object After)
        {
            Worksheet copy = new Worksheet(sheets) { Name = Name + " (2)" };
            foreach (KeyValuePair<string, Range> range in ranges)
            {
                copy.ranges[range.Key] = new Range(copy) { Value2 = range.Value.Value2, Font = new Font { Color = range.Value.Font.Color } };
            }
            sheets.Insert(After is Worksheet ? sheets.IndexOf((Worksheet)After) + 1 : sheets.IndexOf((Worksheet)Before), copy);
        }

        internal Range Get(object row, object column)
        {
            string key = row + "," + (column == Missing.Value ? "" : column);
            if (!ranges.ContainsKey(key))
            {
                ranges[key] = new Range(this);
            }
            return ranges[key];
        }
    }

    public class Range
    {
        public object Value2;
        public Font Font = new Font();
        private readonly Worksheet sheet;

        public Range(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public Range this[object RowIndex, object ColumnIndex]
        {
            get { return sheet.Get(RowIndex, ColumnIndex); }
        }
    }

    public class Font
    {
        public object Color;
    }
}
