/*
 * Runs one Oracle query that joins purchase positions to their linked sales positions and returns
 * per-position prices, quantities, surcharges, commission and profit as a DataSet. GetProfitRows
 * takes six filter values from a DataRow, binds them, runs the query through the inherited
 * Connect2Proxy and renames the result table to EKVKVR; BuildProfitData only copies that result
 * into a new DataSet. With the parameterless constructor the caller must set OracleDB and proxy,
 * because GetProfitRows calls OracleDB.CreateCommand. Errors are logged through Tracer, and the
 * caller then receives an empty DataSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ReflectionStudio.Core.Events;
using System.Data.OracleClient;

namespace WPFExcelReport
{
    public class ProfitMarginData : BaseFunction
    {

        /// <summary>
        /// OracleDB and proxy stay unset; the view assigns them right after calling this
        /// constructor.
        /// </summary>
        public ProfitMarginData()
        {
        }

        /// <summary>
        /// Gives the global parameter dictionary to BaseFunction; the Excel export builds its
        /// instance this way and then reads exAgent from it.
        /// </summary>
        public ProfitMarginData(Dictionary<string,object> DicGlobalPara):base(DicGlobalPara)
        {

        }


        /// <summary>
        /// dwUI must have PI, INVOICE, KUNDNR, STATUS, FROMDATE and ENDDATE columns; a missing one
        /// throws before the try block and is not caught in this method.
        /// </summary>
        public DataSet GetProfitRows(DataRow dwUI)
        {
            DataSet Query = new DataSet();
            DataSet dscalc = new DataSet();
            // Both the Excel writer and the view's grid find the result table by this name.
            string tableName = "EKVKVR";
            string PI = dwUI["PI"].ToString().Trim();

          
            string INVOICE = dwUI["INVOICE"].ToString().Trim();
           
            string KUNDNR = dwUI["KUNDNR"].ToString().Trim();
            string STATUS = dwUI["STATUS"].ToString().Trim();            
            string FROMDATE = dwUI["FROMDATE"].ToString().Trim();
            string ENDDATE = dwUI["ENDDATE"].ToString().Trim();


            // A holds purchase positions (EKPSA 'PO', EKPAUFART 'BE'); the DISTINCT ABAUFM set B
            // links each to a sales position C with VKPSA other than 'AJ' and VKPVB 'RMB', and E
            // adds the customer name. F, G and D are outer-joined, so a position with no
            // surcharge, delivery or invoice still appears, with nulls. G returns one row per
            // delivery note and D one row per RE invoice line with VRPSTORNO other than 'J', so a
            // position with two delivery notes gives two rows. Rows are sorted on EKPNEUD, the
            // first column.
            try
            {
                // A new command per call means no parameters from a previous call remain. Stored
                // integers are rescaled: quantities by 0.01, prices by 0.001, RATE by 0.0001,
                // price factors by 0.000001; EKPPRME 8000 over EKPPREHFKT 1000000 gives POMTRPRICE
                // 8.00. COMMISSION is 0 for a blank VRPVERTNR1 and
                // VRPGESWERT×0.001×VRPPROVP1×0.0001 when a percentage is set (1000000 and 500 give
                // 50). Otherwise it is the invoice value minus the matching GS line's value, and
                // it is null when no GS line exists.
                orlReadCommand = OracleDB.CreateCommand();
                // QDMTRPRICE adds 20% of the gap between SOMTRPRICE and POMTRPRICE to POMTRPRICE,
                // plus 0.5 if VKPART starts with EM and 0.3 otherwise: 12.00 and 8.00 give 9.10,
                // or 9.30 for EM. PROFITS is 0 without a delivered quantity. Otherwise it is
                // ((SOMTRPRICE − that value) × delivered quantity, rounded, plus SOSUR minus
                // rounded POSUR) × 0.85, so 100 delivered with no surcharges gives 2.90 × 100 ×
                // 0.85 = 246.50.
                orlReadCommand.CommandText =
"SELECT A.EKPNEUD,D.VRPRENR,G.VVTLIEFSCH,C.VKPAUFKRS,C.VKPAUFLFD,"+
                "\n" + "C.VKPAUFPOS,A.EKPAUFPOS,C.VKPNEUBEN, "+
                "\n" + "C.VKPAUFKRS||'-'||TO_NUMBER(C.VKPAUFLFD)||'-'||TRIM(E.KDKUNDNA) AS PI,"+
                "\n" + "C.VKPWAEHRSL,E.KDKUNDNA,C.VKPART,C.VKPFARBE,C.VKPMENGE1*0.01 AS ORDQTY,C.VKPMEEH,"+
                "\n" + "ROUND(C.VKPMENGE1*0.01*c.vkpmeehfkt*0.000001,2) AS ORDMTR, "+
                "\n" + "C.VKPKURS*0.0001 AS RATE,C.VKPPREIS*0.001 AS SOPRICE, "+
                "ROUND((C.VKPPREIS*0.001)/(C.vkpprehfkt*0.000001),2) as SOMTRPRICE, " +
                "\n" + "A.EKPPRME*0.001 AS POPRICE, "+
                "\n" + "ROUND((A.EKPPRME*0.001)/(A.EKPPREHFKT*0.000001),2) AS POMTRPRICE, " +

                "\n" + "DECODE(SUBSTR(C.VKPART,1,2),'EM',"+
              "\n" + "ROUND((ROUND((C.VKPPREIS * 0.001) / (C.vkpprehfkt * 0.000001), 2) " +

                "\n" + "- ROUND((A.EKPPRME * 0.001) / (A.EKPPREHFKT * 0.000001), 2))*0.2 "+
                "\n" + "+0.5+ROUND((A.EKPPRME * 0.001) / (A.EKPPREHFKT * 0.000001), 2),2), "+
                "\n" + "ROUND((ROUND((C.VKPPREIS * 0.001) / (C.vkpprehfkt * 0.000001), 2) "+
                "\n" + "- ROUND((A.EKPPRME * 0.001) / (A.EKPPREHFKT * 0.000001), 2))*0.2 "+
                "\n" + "+0.3+ROUND((A.EKPPRME * 0.001) / (A.EKPPREHFKT * 0.000001), 2),2)) AS QDMTRPRICE, " +

                "\n" + "nvl(G.VVQTY,0) AS DELQTY,D.INVQTY,D.VRKKOMPL, "+
                "\n" + "(EKPZUABWE1+EKPZUABWE2+EKPZUABWE3+EKPZUABWE4+EKPZUABWE5)*0.001 AS POSUR,D.COMMISSION,D.VEVERTNA, "+
                "\n" + "NVL((VKZZUABWERT1+VKZZUABWERT2+VKZZUABWERT3+VKZZUABWERT4+VKZZUABWERT5)*0.01,0) AS SOSUR, "+
                "\n" + "(CASE WHEN nvl(G.VVQTY,0)=0 THEN 0  " +
                "\n" + "ELSE (round((ROUND((C.VKPPREIS * 0.001) / (C.vkpprehfkt * 0.000001), 2) - " +
                "\n" + " DECODE(SUBSTR(C.VKPART,1,2),'EM',"+
                "\n" + " (ROUND((C.VKPPREIS * 0.001) / (C.vkpprehfkt * 0.000001), 2) " +
                "\n" + "- ROUND((A.EKPPRME * 0.001) / (A.EKPPREHFKT * 0.000001), 2))*0.2 "+
                "\n" + "+0.5+ROUND((A.EKPPRME * 0.001) / (A.EKPPREHFKT * 0.000001), 2), "+
                "\n" + "(ROUND((C.VKPPREIS * 0.001) / (C.vkpprehfkt * 0.000001), 2) " +
                "\n" + "- ROUND((A.EKPPRME * 0.001) / (A.EKPPREHFKT * 0.000001), 2))*0.2 "+
                "\n" + "+0.3+ROUND((A.EKPPRME * 0.001) / (A.EKPPREHFKT * 0.000001), 2)) "+


                "\n" + ") * NVL(G.VVQTY, 0),2)  "+ 
                "\n" + " + (NVL((VKZZUABWERT1 + VKZZUABWERT2 + VKZZUABWERT3 +  "+
                "\n" + " VKZZUABWERT4 + VKZZUABWERT5) * 0.01,0))  "+
                "\n" + " - ROUND(((EKPZUABWE1 + EKPZUABWE2 + EKPZUABWE3 + EKPZUABWE4 + " +
                "\n" + " EKPZUABWE5) * 0.001),2))*0.85 END) AS PROFITS"+

                "\n" + " FROM EKPOS A,(SELECT DISTINCT ABAMANDANT,ABAAUFKRS,ABAAUFLFD,ABAAUFPOS, "+
                           "\n" + "ABAVKAUFKRS,ABAVKAUFLFD,ABAVKAUFPOS "+
                            "\n" + "FROM ABAUFM " +
                            "\n" + "WHERE ABAAUFTYP = 'B' AND ABAAPOS >'0001' AND ABAVKAUFTYP='K' ) B, "+
                "\n" + "VKPOS C,KDSTAMM E,VKZUAB F, "+
                
                "\n" + "(SELECT VVTMANDANT,VVTAUFKRS,VVTAUFLFD,VVTAUFPOS,VVTLIEFSCH, "+
                    "\n" + "SUM(VVTMTR*0.01) AS VVQTY  " +
                    "\n" + " FROM VVTLIEF GROUP BY VVTMANDANT,VVTAUFKRS,VVTAUFLFD,VVTAUFPOS,VVTLIEFSCH) G, "+

                "\n" + " (SELECT X.VRPMANDANT,X.VRPRENR,Y.VRKKOMPL,X.VRPAUFKRS,X.VRPAUFLFD, "+
                    "\n" + "X.VRPAUFPOS,X.VRPMENGE * 0.01 AS INVQTY,Z.VEVERTNA, "+
                    "\n" + "DECODE(X.VRPVERTNR1,'        ',0,(CASE WHEN X.VRPPROVP1=0 " +
                    "\n" + " THEN X.VRPGESWERT*0.001-T.VA ELSE X.VRPGESWERT*0.001*X.VRPPROVP1*0.0001 END )) AS COMMISSION " +
                "\n" + " FROM VRPOS X, VRKOPF Y,VESTAMM Z, "+
                "\n" + " (SELECT A1.VRPAUFKRS,A1.VRPAUFLFD,A1.VRPAUFPOS,A1.VRPLIEFSCH, "+
                     "\n" + " A1.VRPRRENR,A1.VRPRREPOS,A1.VRPGESWERT*0.001 AS VA,A1.VRPRENR " +
                    "\n" + " FROM VRPOS A1,VRKOPF B1 WHERE A1.VRPMANDANT = B1.VRKMANDANT " +
                    "\n" + " AND A1.VRPRENR = B1.VRKRENR AND B1.VRKREART = 'GS' AND A1.VRPSTORNO <>'J') T "+
                "\n" + " WHERE X.VRPMANDANT = Y.VRKMANDANT AND X.VRPRENR = Y.VRKRENR "+
                "\n" + " AND X.VRPMANDANT = Z.VEMANDANT(+) AND X.VRPVERTNR1 = Z.VEVERTNR(+) "+
                "\n" + " AND X.VRPRENR = T.VRPRRENR(+) AND X.VRPREPOS = T.VRPRREPOS(+) "+ 
                "\n" + " AND X.VRPAUFKRS = T.VRPAUFKRS(+) AND X.VRPAUFLFD = T.VRPAUFLFD(+) "+
                "\n" + " AND X.VRPAUFPOS = T.VRPAUFPOS(+) AND X.VRPLIEFSCH = T.VRPLIEFSCH(+) "+
                "\n" + " AND X.VRPSTORNO <> 'J' AND Y.VRKREART = 'RE' ) D "+

                "\n" + " WHERE A.EKPSA = 'PO' AND A.EKPAUFART = 'BE' " +
                "\n" + " AND A.EKPMANDANT = B.ABAMANDANT AND A.EKPAUFKRS = B.ABAAUFKRS "+
                "\n" + " AND A.EKPAUFLFD = B.ABAAUFLFD AND A.EKPAUFPOS = B.ABAAUFPOS "+
                "\n" + " AND B.ABAMANDANT = C.VKPMANDANT AND B.ABAVKAUFKRS = C.VKPAUFKRS "+
                "\n" + " AND B.ABAVKAUFLFD = C.VKPAUFLFD AND B.ABAVKAUFPOS = C.VKPAUFPOS "+
                "\n" + " AND C.VKPSA <>'AJ' AND C.VKPMANDANT = E.KDMANDANT "+
                "\n" + " AND C.VKPKUNDNR = E.KDKUNDNR AND C.VKPMANDANT = D.VRPMANDANT(+) "+
                "\n" + " AND C.VKPAUFKRS = D.VRPAUFKRS(+) AND C.VKPAUFLFD = D.VRPAUFLFD(+) " +
                "\n" + " AND C.VKPAUFPOS = D.VRPAUFPOS(+) AND C.VKPMANDANT = F.VKZMANDANT(+) "  +
                "\n" + " AND C.VKPAUFKRS = F.VKZAUFKRS(+) AND C.VKPAUFLFD = F.VKZAUFLFD(+) " +
                "\n" + " AND C.VKPAUFPOS = F.VKZAUFPOS(+) AND C.VKPSA = F.VKZSA(+) "+
                "\n" + " AND C.VKPMANDANT = G.VVTMANDANT(+) AND C.VKPAUFKRS = G.VVTAUFKRS(+) "+
                "\n" + " AND C.VKPAUFLFD = G.VVTAUFLFD(+) AND C.VKPAUFPOS = G.VVTAUFPOS(+) " +
                "\n" + " AND C.VKPVB='RMB' "+

                "\n" + " AND (A.EKPNEUD >= TO_NUMBER(:FROMDATE) AND " +
                "\n" + " A.EKPNEUD <= TO_NUMBER(:ENDDATE))" +

                "\n" + " AND (trim(E.KDKUNDNA) = :KUNDNR OR :KUNDNR = 'AAA' ) " +
                "\n" + " AND (C.VKPAUFKRS||'-'||TO_NUMBER(C.VKPAUFLFD)||'-'||TRIM(E.KDKUNDNA) = :PI OR :PI = 'AAA' ) " +

               "\n" + " AND (D.VRKKOMPL = :STATUS OR :STATUS = 'AAA' ) " +
               "\n" + " AND (TO_NUMBER(D.VRPRENR) = :INVOICE OR :INVOICE = 'AAA' ) " +

                "\n" + " ORDER BY 1 ";
                // The text filters each read "column = :X OR :X = 'AAA'", so binding AAA turns
                // them off. FROMDATE and ENDDATE are converted with TO_NUMBER and bound EKPNEUD
                // inclusively, so they must be numeric.
                orlReadCommand.Parameters.Add("FROMDATE", OracleType.NVarChar).Value = FROMDATE;
                orlReadCommand.Parameters.Add("ENDDATE", OracleType.NVarChar).Value = ENDDATE;
                orlReadCommand.Parameters.Add("KUNDNR", OracleType.NVarChar).Value = KUNDNR;
                orlReadCommand.Parameters.Add("PI", OracleType.NVarChar).Value = PI;
                // D's columns are compared here without (+), so a STATUS or INVOICE value other
                // than AAA removes positions that have no invoice row.
                orlReadCommand.Parameters.Add("STATUS", OracleType.NVarChar).Value = STATUS;
                orlReadCommand.Parameters.Add("INVOICE", OracleType.NVarChar).Value = INVOICE;
                dscalc = Connect2Proxy(orlReadCommand);
                // Only the first table gets the name; if no table came back, nothing is merged and
                // callers find no EKVKVR table.
                if (dscalc.Tables.Count > 0) { dscalc.Tables[0].TableName = tableName; }
                Query.Merge(dscalc);
            }
            catch (Exception err)
            {
                // The error is only logged; Query is still empty when the failure happened before
                // the merge.
                Tracer.Error(err.StackTrace, err);
            }

            return Query;
        }
        // 用户操作相关方法

        public DataSet BuildProfitData(DataRow dwUI)
        {            
            DataSet dsData = new DataSet();
            DataSet dsCalc = new DataSet();
            try
            {
                
                // Failures, including a missing filter column, end here as a log entry and an
                // empty DataSet.
                dsCalc = GetProfitRows(dwUI);
               
                dsData.Merge(dsCalc);
                
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsData;
        }
       
       
    }
}
