/*
 * Runs the profit query screen. SetUp takes the Oracle connection and service proxy from the
 * parameter dictionary, hands them to a ProfitMarginData instance and defines the UIData row
 * schema. Window_Loaded creates the single filter row dwUI. btnQuery_Click fills that row from the
 * inputs and stored dates and binds the EKVKVR result to MasterDg. setUI holds the last result,
 * which btnEXCEL_Click exports. Both SetUp and Window_Loaded must run before a query, since it
 * uses m_Data and dwUI.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ReflectionStudio.Core;
using System.Data.OracleClient;
using ReflectionStudio.Components.UserControls;
using System.ServiceModel;
using System.Security.Policy;
using ReflectionStudio.Core.Events;


namespace WPFExcelReport
{
    /// <summary>
    /// ProfitMarginView.xaml 的互動邏輯
    /// </summary>
        public partial class ProfitMarginView : DocumentBase
        {
        public OracleConnection OracleDB; 
        public IntexReptServBLClient proxy; 
        private Dictionary<string,object> dicParamater;

        public OracleCommand orlReadCommand = new OracleCommand();
        public DataSet setUI = new DataSet();
        public DataSet dsResult;
        private ProfitMarginData m_Data;
        private ProfitMarginData m_DataX;
        public DataSet dsParamaters;
        public DataRow dwABPOS;
        public INTEX.DataBase.Tools.INTEXDBC INTEXDBC;
        private DataRow dwUI;
        private DataTable tableUI;

        private string fromdate = "";
        private string enddate = "";
       
        public ProfitMarginView()
        {
            InitializeComponent();
            this.Name = "内销订单利润";
        }
        
        /// <summary>
        /// The OracleDB, dsParamaters and proxy entries must exist with these types; otherwise the
        /// lookup or cast throws here, outside any catch.
        /// </summary>
        public override   void SetUp(Dictionary<string,object> dicParamater)
        {
            base.SetUp(dicParamater);
            InitializeComponent();
            this.dicParamater = dicParamater;
            OracleDB = (OracleConnection)dicParamater["OracleDB"];
            dsParamaters = (DataSet)dicParamater["dsParamaters"];
            proxy = (IntexReptServBLClient)dicParamater["proxy"];
            
            orlReadCommand = OracleDB.CreateCommand();
            orlReadCommand.Parameters.Add("OrdNum", OracleType.NVarChar).Value = "";   
                
            // This query instance gets its connection and proxy by assignment, not through the
            // dictionary constructor.
            m_Data = new ProfitMarginData();
            m_Data.OracleDB = OracleDB;
            m_Data.proxy = proxy;
         
            INTEXDBC = new INTEX.DataBase.Tools.INTEXDBC(OracleDB,proxy);

            // The column names match what GetProfitRows reads; rows are created from this table
            // but never added to it.
            tableUI = new DataTable("UIData");
            tableUI.Columns.Add("PI", typeof(string));
            tableUI.Columns.Add("KUNDNR", typeof(string));
            tableUI.Columns.Add("INVOICE", typeof(string));
            tableUI.Columns.Add("STATUS", typeof(string));           
            tableUI.Columns.Add("FROMDATE", typeof(string));
            tableUI.Columns.Add("ENDDATE", typeof(string));
        }


        private void InitDataBinding()
        {

        }

        // 窗口相关事件方法
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // dwUI is a detached row used only to carry filter values; before this runs it is
            // null, and a query fails inside its own catch.
            try
            {
                //创建UI空行
                dwUI = tableUI.NewRow();
                //初始化界面数据绑定
                InitDataBinding();
                //设置光标位置
                txtPI.Focus();
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            try
            {
                DataSet dsData = new DataSet();

                // Clearing first keeps the previous query's rows out of the grid and the export.
                setUI.Clear();
                setUI.AcceptChanges();
              
                string INVOICE = txtINVOICE.Text.Trim();
                string KUND = txtKUNDNR.Text.Trim();
                // IsChecked.Value throws for an indeterminate check box; the catch logs it and no
                // query runs.
                string STATUS = cbSTATUS.IsChecked.Value.ToString();
                string PI = txtPI.Text.Trim();
                
                // Blank inputs become AAA, which the query treats as no filter; a ticked check box
                // filters on VRKKOMPL 'J'.
                if (INVOICE == "") INVOICE = "AAA";              
                if (STATUS == "True") dwUI["STATUS"] = "J";
                else dwUI["STATUS"] = "AAA";
                if (KUND == "") KUND = "AAA";
                if (PI == "") PI = "AAA";
                // The defaults are stored back into the fields, so they persist for later queries
                // until a date picker changes them.
                if (fromdate == "") fromdate = "20000000";
                if (enddate == "") enddate = "99999999";
                
                dwUI["INVOICE"] = INVOICE;
                dwUI["PI"] = PI;                
                dwUI["KUNDNR"] = KUND;
                dwUI["FROMDATE"] = fromdate;
                dwUI["ENDDATE"] = enddate;
             
                dsData = m_Data.BuildProfitData(dwUI);
                setUI.Merge(dsData);

                // After a failed query there is no EKVKVR table, and the grid is given null.
                MasterDg.DataContext = setUI.Tables["EKVKVR"];
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }

        private void btnEXCEL_Click(object sender, RoutedEventArgs e)
        {

            // A second data object is built with the dictionary constructor only for its exAgent;
            // that Excel application is hidden while the sheet is written.
            m_DataX = new ProfitMarginData(dicParamater);
           
            m_DataX.exAgent._app.Visible = false;
            m_DataX.OracleDB = OracleDB;
            m_DataX.proxy = proxy;

            ProfitMarginReport m_Report = new ProfitMarginReport(dicParamater);

            // The export takes whatever the last query left in setUI; before any query there is no
            // EKVKVR table and no data rows are written.
            m_Report.dsSource = setUI;
            m_Report.PrintType = "OpenExcel";
            m_Report.exAgent = m_DataX.exAgent;

            m_Report.WriteExcelReport("EXCEL");
        }
        private void FROM_DATE_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // The stored text later goes through TO_NUMBER in the query, so GetDate must yield
                // digits.
                fromdate = ""; fromdate = m_Data.GetDate(sender);
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }

        private void END_DATE_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                enddate = ""; enddate = m_Data.GetDate(sender);
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }

        private void txtFilter_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter starts a query; btnQuery_Click does not use its arguments, so nulls are
            // passed.
            if (e.Key != Key.Return)
                return;

            btnQuery_Click(null, null);
        }


        
    }
}
