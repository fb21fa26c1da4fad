// The host's part of the start, as the INTEX report shell does it: the parameters that it hands to SetUp,
// with the report service opened on the database file named on the command line, and a window for the view.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Windows;
using WPFExcelReport;

namespace ProfitMarginExample
{
    public static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment, and building the Application or the view on an
        /// MTA thread throws.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection();
            dicParamater["dsParamaters"] = new DataSet();
            // The database file comes from args[0], so starting without a command-line argument
            // throws here, before any window opens.
            dicParamater["proxy"] = new IntexReptServBLClient(args[0]);
            dicParamater["DocType"] = "ProfitMargin";
            dicParamater["Company"] = "INTEX";
            dicParamater["ExcelFile"] = "VALNOTO\\VALNOTOStandard.xls";

            ProfitMarginView view = new ProfitMarginView();
            view.SetUp(dicParamater);
            new Application().Run(new Window { Title = view.Name, Content = view });
        }
    }
}
