/*
 * Holds a report's source data, print type and Excel agent, all set by the caller.
 * WriteExcelReport shows the Excel application and logs any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    public class BaseReport
    {
        public ArrayList columns = new ArrayList();
        public DataSet dsSource;
        public string PrintType;
        public ExcelAgent exAgent;

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, object> dicParamater)
        {
        }

        // 打开Excel给用户
        public virtual void WriteExcelReport(string fileType)
        {
            try
            {
                // exAgent must be assigned first; if it is null, the NullReferenceException is
                // caught and only logged.
                exAgent._app.Visible = true;
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
        }
    }
}
