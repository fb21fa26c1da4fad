/*
 * Writes the EKVKVR table of a DataSet into a new sheet of a fixed Excel template through the
 * inherited exAgent. The constructor sets the column order. WriteExcelReport opens the template,
 * creates a sheet named with the date, has FillInExcelData write one sheet row per data row from
 * row 3, column 1, and then lets BaseReport open the workbook. dsSource and exAgent must be set
 * before WriteExcelReport is called.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using ReflectionStudio.Core.Events;


namespace WPFExcelReport
{
    internal class ProfitMarginReport : BaseReport
    {
        public OracleConnection OracleDB; 
        public IntexReptServBLClient proxy; 

        private Dictionary<string,object> dicParamater;
        public OracleCommand orlReadCommand = new OracleCommand();
        public DataSet setUI = new DataSet();
        private string ABPAUFFKRS;
        private string ABPAUFFLFD;
        private string ABPAUFFPOS;
        public DataSet dsResult;
        private string DocType;
        private string strCompany;
        private string CellName = "";
        private string CellValue = "";
        private string strExcelFile;
       
        public ProfitMarginReport()
        {

        }

        public ProfitMarginReport(Dictionary<string,object> dicParamater)
            : base(dicParamater)
        {
            // DocType, Company and ExcelFile must all be present, or the dictionary indexer throws
            // KeyNotFoundException.
            DocType = dicParamater["DocType"].ToString().Trim();
            strCompany = dicParamater["Company"].ToString().Trim();
            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();
          
        
            // These 26 names set the spreadsheet column order; each must be a column of EKVKVR, or
            // the row lookup throws.
            columns.Add("EKPNEUD"); columns.Add("VRPRENR"); columns.Add("VRKKOMPL"); columns.Add("VVTLIEFSCH");
            columns.Add("VKPNEUBEN"); columns.Add("PI"); columns.Add("VKPAUFPOS"); columns.Add("KDKUNDNA");
            columns.Add("VEVERTNA"); columns.Add("VKPWAEHRSL"); columns.Add("VKPART"); columns.Add("VKPFARBE");
            columns.Add("ORDQTY"); columns.Add("VKPMEEH"); columns.Add("ORDMTR"); columns.Add("SOPRICE"); 
            columns.Add("SOMTRPRICE"); columns.Add("POPRICE"); columns.Add("POMTRPRICE"); columns.Add("RATE"); 
            columns.Add("QDMTRPRICE"); columns.Add("DELQTY"); columns.Add("POSUR"); columns.Add("SOSUR"); 
            columns.Add("COMMISSION"); columns.Add("PROFITS");
        }

        public void FillInExcelData(ArrayList columns, DataSet setSource, int xStart = 2, int  yStart = 1)
        {           
            try
            {                
                int intX = xStart;
                int intY = yStart;
                decimal decProfits = new decimal(0);
                
                // A DataSet lacking EKVKVR makes this null; the loop then throws and the catch
                // only logs it.
                System.Data.DataTable dtDetail = setSource.Tables["EKVKVR"];

                foreach (DataRow rowDetail in dtDetail.Rows)
                {
                    // Columns restart at yStart for each data row, while the sheet row advances
                    // once per data row.
                    intY = yStart;
                    foreach (string strCol in columns)
                    {                        
                        exAgent.SetCellValue(intX, intY, rowDetail[strCol].ToString(), false);
                        intY += 1;
                    }                    

                    // PROFITS is parsed after the row is written; a blank value throws here,
                    // ending the loop with later rows unwritten.
                    decProfits =System.Convert.ToDecimal(rowDetail["PROFITS"].ToString().Trim());

                    if (decProfits < 0)
                    {
                        // The whole sheet row is recoloured, not only the PROFITS cell, whenever
                        // profit is below zero.
                        exAgent.WorkSheet.Rows[intX,Missing.Value].Font.Color = 999900;
                    }
                   
                    intX += 1;
                }
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }

            
        }


        public override void WriteExcelReport(string fileType)
        {
            string NewSheetName = "";
            string ExOperatedTime = "";
            string strModule = "BRANOTRA";
            // This overwrites the value read from the constructor's ExcelFile entry, so that entry
            // does not choose the template.
            strExcelFile = "VALNOTO\\VALNOTOStandard.xls";
            string ExcelFile = "C:\\intex.w\\Report\\" + strExcelFile;
            exAgent.Open(ExcelFile);
            exAgent.strExcelFile = strExcelFile;
            // No zero-padding is used, so month 1, day 11 appends "111" after the year.
            string ExDate = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
            NewSheetName = "内销订单利润"+ExDate+".xls";
            // The short time in the current culture's format, with colons stripped.
            ExOperatedTime = DateTime.Now.ToShortTimeString().Replace(":","");
            exAgent.CreateNewSheet(NewSheetName, strModule, ExOperatedTime, "", "");

            FillInExcelData(this.columns, this.dsSource, 3, 1);
            base.WriteExcelReport("OpenExcel");
        }


    }
}
