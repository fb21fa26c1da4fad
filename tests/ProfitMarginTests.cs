/*
 * Tests the profit-margin query and its Excel export against a temporary SQLite file, through the
 * report-service client. Each test gets a fresh file: the constructor builds the client, which
 * creates the tables, then inserts the seed rows, and Dispose deletes the file. Query fills a UI
 * row the way the view does and calls BuildProfitData. "AAA" is passed for each text filter that
 * should not narrow the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using Mono.Data.Sqlite;
using WPFExcelReport;
using Xunit;

namespace WPFMVTReport.Tests
{
    public class ProfitMarginTests : IDisposable
    {
        // PO-000001-001 → SO-000123-001 for ACME, delivered and invoiced on 00004711 (complete);
        // PO-000002-001 → SO-000124-001 for BETA, delivered, not invoiced.
        private const string Rows = @"
INSERT INTO EKPOS VALUES ('00','PO','000001','001','PO','BE',20261105,25000,1000000,0,0,0,0,0);
INSERT INTO EKPOS VALUES ('00','PO','000002','001','PO','BE',20261120,25000,1000000,0,0,0,0,0);
INSERT INTO ABAUFM VALUES ('00','B','PO','000001','001','0002','K','SO','000123','001');
INSERT INTO ABAUFM VALUES ('00','B','PO','000002','001','0002','K','SO','000124','001');
INSERT INTO VKPOS VALUES ('00','SO','000123','001','AA','ADMIN','1001','RMB','EM-COTTON','WHITE',100000,'M',1000000,10000,30000,1000000,'RMB');
INSERT INTO VKPOS VALUES ('00','SO','000124','001','AA','ADMIN','1002','RMB','CO-LINEN','BLUE',100000,'M',1000000,10000,20000,1000000,'RMB');
INSERT INTO KDSTAMM VALUES ('00','1001','ACME ');
INSERT INTO KDSTAMM VALUES ('00','1002','BETA');
INSERT INTO VVTLIEF VALUES ('00','SO','000123','001','00000555',90000);
INSERT INTO VVTLIEF VALUES ('00','SO','000124','001','00000556',10000);
INSERT INTO VRPOS VALUES ('00','00004711','0001','SO','000123','001','00000555',90000,'        ',0,0,'N','','');
INSERT INTO VRKOPF VALUES ('00','00004711','RE','J');";

        /// <summary>
        /// Path.GetTempFileName creates an empty file, which SQLite opens as an empty database;
        /// xUnit makes a new instance for each test, so no test sees another's rows.
        /// </summary>
        private readonly string dbFile = Path.GetTempFileName();
        private readonly Dictionary<string, object> dicParamater = new Dictionary<string, object>();

        public ProfitMarginTests()
        {
            dicParamater["OracleDB"] = new OracleConnection();
            dicParamater["dsParamaters"] = new DataSet();
            // The client must be built before Execute(Rows), because its constructor creates the
            // tables that the inserts fill.
            dicParamater["proxy"] = new IntexReptServBLClient(dbFile);
            dicParamater["DocType"] = "";
            dicParamater["Company"] = "";
            dicParamater["ExcelFile"] = "";
            Execute(Rows);
        }

        public void Dispose()
        {
            File.Delete(dbFile);
        }

        /// <summary>
        /// Opens its own connection on the same file as the client, so seed rows and the DROP in
        /// one test reach the database the query reads.
        /// </summary>
        private void Execute(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + dbFile))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        // The view's 查询: its m_Data, and dwUI filled as btnQuery_Click fills it.
        private DataSet Query(string PI, string INVOICE, string STATUS, string KUNDNR, string FROMDATE, string ENDDATE)
        {
            ProfitMarginData m_Data = new ProfitMarginData();
            m_Data.OracleDB = (OracleConnection)dicParamater["OracleDB"];
            m_Data.proxy = (IntexReptServBLClient)dicParamater["proxy"];
            // All six filters are strings, with dates as yyyyMMdd text as GetDate produces them.
            System.Data.DataTable tableUI = new System.Data.DataTable("UIData");
            foreach (string column in new[] { "PI", "KUNDNR", "INVOICE", "STATUS", "FROMDATE", "ENDDATE" })
            {
                tableUI.Columns.Add(column, typeof(string));
            }
            DataRow dwUI = tableUI.NewRow();
            dwUI["PI"] = PI;
            dwUI["INVOICE"] = INVOICE;
            dwUI["STATUS"] = STATUS;
            dwUI["KUNDNR"] = KUNDNR;
            dwUI["FROMDATE"] = FROMDATE;
            dwUI["ENDDATE"] = ENDDATE;
            return m_Data.BuildProfitData(dwUI);
        }

        [Fact]
        public void QueryWithNoFilterGivesEveryPositionWithItsProfit()
        {
            // The date range 20000000–99999999 covers both seeded EKPOS dates, 20261105 and
            // 20261120, so both positions come back in that order.
            DataRowCollection rows = Query("AAA", "AAA", "AAA", "AAA", "20000000", "99999999").Tables["EKVKVR"].Rows;

            Assert.Equal(2, rows.Count);
            // The expected PI uses the order number without its leading zeros and the customer
            // name without the trailing space stored in KDSTAMM as 'ACME '.
            Assert.Equal("SO-123-ACME", rows[0]["PI"]);
            Assert.Equal("00004711", rows[0]["VRPRENR"]);
            Assert.Equal(26.5m, Convert.ToDecimal(rows[0]["QDMTRPRICE"]));
            // VVTLIEF holds 90000 for this position, and the test expects it back as 900.
            Assert.Equal(900m, Convert.ToDecimal(rows[0]["DELQTY"]));
            Assert.Equal(2677.5m, Convert.ToDecimal(rows[0]["PROFITS"]));
            Assert.Equal("SO-124-BETA", rows[1]["PI"]);
            Assert.Equal(24.3m, Convert.ToDecimal(rows[1]["QDMTRPRICE"]));
            Assert.Equal(-365.5m, Convert.ToDecimal(rows[1]["PROFITS"]));
        }

        /// <summary>
        /// Each case narrows by one filter: customer ACME, the full PI text, invoice 4711 (stored
        /// as 00004711), invoice status J from VRKOPF, or the range 20261115–20261130, which
        /// contains only PO 000002's date 20261120.
        /// </summary>
        [Theory]
        [InlineData("AAA", "AAA", "AAA", "ACME", "20000000", "99999999", "SO-123-ACME")]
        [InlineData("SO-124-BETA", "AAA", "AAA", "AAA", "20000000", "99999999", "SO-124-BETA")]
        [InlineData("AAA", "4711", "AAA", "AAA", "20000000", "99999999", "SO-123-ACME")]
        [InlineData("AAA", "AAA", "J", "AAA", "20000000", "99999999", "SO-123-ACME")]
        [InlineData("AAA", "AAA", "AAA", "AAA", "20261115", "20261130", "SO-124-BETA")]
        public void EachFilterKeepsOnlyTheMatchingPosition(string PI, string INVOICE, string STATUS, string KUNDNR,
            string FROMDATE, string ENDDATE, string expectedPI)
        {
            DataSet dsData = Query(PI, INVOICE, STATUS, KUNDNR, FROMDATE, ENDDATE);

            // Assert.Single fails if the filter keeps none of the positions or both.
            Assert.Equal(expectedPI, ((DataRow)Assert.Single(dsData.Tables["EKVKVR"].Rows))["PI"]);
        }

        [Fact]
        public void CommandThatTheDatabaseRefusesGivesAnEmptyDataSet()
        {
            // With EKPOS gone the SQL fails; Connect2Proxy catches the error and returns its empty
            // DataSet, so the test expects no tables at all.
            Execute("DROP TABLE EKPOS");

            Assert.Empty(Query("AAA", "AAA", "AAA", "AAA", "20000000", "99999999").Tables);
        }

        [Fact]
        public void ExportWritesEveryRowFromRow3AndColoursNegativeProfits()
        {
            DataSet setUI = new DataSet();
            setUI.Merge(Query("AAA", "AAA", "AAA", "AAA", "20000000", "99999999"));

            // The view's EXCEL button.
            ProfitMarginData m_DataX = new ProfitMarginData(dicParamater);
            // Turned off first, so that the last assertion shows the export itself made Excel
            // visible.
            m_DataX.exAgent._app.Visible = false;
            ProfitMarginReport m_Report = new ProfitMarginReport(dicParamater);
            m_Report.dsSource = setUI;
            m_Report.PrintType = "OpenExcel";
            // The report shares m_DataX's agent, so the sheet it writes is read back through
            // m_DataX.exAgent.WorkSheet.
            m_Report.exAgent = m_DataX.exAgent;
            m_Report.WriteExcelReport("EXCEL");

            Worksheet sheet = m_DataX.exAgent.WorkSheet;
            DataRowCollection rows = setUI.Tables["EKVKVR"].Rows;
            DateTime now = DateTime.Now;
            // Year, month and day are joined without zero padding, so month 3 and day 5 end the
            // name with "35.xls".
            Assert.Equal("内销订单利润" + now.Year + now.Month + now.Day + ".xls", sheet.Name);
            for (int i = 0; i < 2; i++)
            {
                // Data rows start at row 3, with EKPNEUD in column 1 and PROFITS in column 26;
                // column 27 must stay empty.
                Assert.Equal(rows[i]["EKPNEUD"].ToString(), sheet.Cells[3 + i, 1].Value2);
                Assert.Equal(rows[i]["PROFITS"].ToString(), sheet.Cells[3 + i, 26].Value2);
                Assert.Null(sheet.Cells[3 + i, 27].Value2);
            }
            // The first row, with a positive profit, keeps no colour, while the second row, BETA's
            // negative profit, gets 999900.
            Assert.Null(sheet.Rows[3, Missing.Value].Font.Color);
            Assert.Equal(999900, sheet.Rows[4, Missing.Value].Font.Color);
            Assert.True(m_DataX.exAgent._app.Visible);
        }
    }
}
