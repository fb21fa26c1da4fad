/*
 * Holds an Oracle connection and a report-service client given to the constructor; no other code
 * here reads them.
 */
using System.Data.OracleClient;
using WPFExcelReport;

namespace INTEX.DataBase.Tools
{
    public class INTEXDBC
    {
        private OracleConnection OracleDB;
        private IntexReptServBLClient proxy;

        public INTEXDBC(OracleConnection OracleDB, IntexReptServBLClient proxy)
        {
            this.OracleDB = OracleDB;
            this.proxy = proxy;
        }
    }
}
