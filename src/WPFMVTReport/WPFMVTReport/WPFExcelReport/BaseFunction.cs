/*
 * Runs report queries and reads dates from pickers. Connect2Proxy copies an OracleCommand's text
 * and parameters into a dictionary and sends them to the report-service client in proxy, returning
 * its DataSet. GetDate turns a DatePicker's choice into yyyyMMdd text. The dictionary constructor
 * only creates an ExcelAgent and does not read the dictionary, so callers must set OracleDB and
 * proxy themselves before querying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Windows.Controls;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    public class BaseFunction
    {
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        public OracleCommand orlReadCommand = new OracleCommand();
        public ExcelAgent exAgent;

        public BaseFunction()
        {
        }

        public BaseFunction(Dictionary<string, object> dicParamater)
        {
            exAgent = new ExcelAgent();
        }

        // 交给报表服务执行命令, 返回结果行
        public DataSet Connect2Proxy(OracleCommand orlCommand)
        {
            // Made first so that any failure still returns it: a null proxy, a refused command or
            // a duplicate parameter name is logged, and the caller gets a DataSet with no tables
            // rather than an exception.
            DataSet dsResult = new DataSet();
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                foreach (OracleParameter parameter in orlCommand.Parameters)
                {
                    parameters.Add(parameter.ParameterName, parameter.Value);
                }
                dsResult = proxy.RunQuery(orlCommand.CommandText, parameters);
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsResult;
        }

        public string GetDate(object sender)
        {
            // An unselected picker gives an empty string, and a sender that is not a DatePicker
            // throws InvalidCastException.
            return ((DatePicker)sender).SelectedDate?.ToString("yyyyMMdd") ?? "";
        }
    }
}
