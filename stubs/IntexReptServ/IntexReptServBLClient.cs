// Stand-in for the client of the INTEX report service, which in production runs the report's Oracle commands
// on the INTEX database. This replacement runs them on a SQLite database file, whose missing tables it creates
// from schema.sql, and bridges Oracle's dialect: (+) outer joins, DECODE, NVL, TO_NUMBER, and a parameter
// compared with TO_NUMBER(...) compared as a number.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace WPFExcelReport
{
    public class IntexReptServBLClient
    {
        private readonly string connectionString;

        static IntexReptServBLClient()
        {
            SqliteFunction.RegisterFunction(typeof(Decode));
            SqliteFunction.RegisterFunction(typeof(Nvl));
            SqliteFunction.RegisterFunction(typeof(ToNumber));
        }

        public IntexReptServBLClient(string databaseFile)
        {
            connectionString = "Data Source=" + databaseFile;
            using (StreamReader schema = new StreamReader(GetType().Assembly.GetManifestResourceStream("schema.sql")))
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            using (SqliteCommand command = new SqliteCommand(schema.ReadToEnd(), connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public DataSet RunQuery(string commandText, Dictionary<string, object> parameters)
        {
            DataSet result = new DataSet();
            string text = Regex.Replace(Bridge(commandText),
                @"(TO_NUMBER\s*\((?:[^()]|\([^()]*\))*\)\s*(?:=|<>|!=|<=|>=|<|>)\s*)(:\w+)", "$1TO_NUMBER($2)",
                RegexOptions.IgnoreCase);
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            using (SqliteCommand command = new SqliteCommand(text, connection))
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(":" + parameter.Key, parameter.Value);
                }
                connection.Open();
                new SqliteDataAdapter(command).Fill(result);
            }
            return result;
        }

        // Each bracketed part first, subqueries among them, then this level's (+) joins.
        private static string Bridge(string sql)
        {
            string mask = Mask(sql);
            StringBuilder text = new StringBuilder();
            int done = 0;
            for (int open = mask.IndexOf('('); open >= 0; open = mask.IndexOf('(', done))
            {
                int close = mask.IndexOf(')', open);
                text.Append(sql, done, open + 1 - done).Append(Bridge(sql.Substring(open + 1, close - open - 1)));
                done = close;
            }
            sql = text.Append(sql.Substring(done)).ToString();
            return OuterJoins(sql, Mask(sql));
        }

        // The text with its quoted and bracketed parts blanked, so that only this level's words show.
        private static string Mask(string sql)
        {
            char[] mask = sql.ToCharArray();
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < mask.Length; i++)
            {
                if (sql[i] == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && sql[i] == ')')
                {
                    depth--;
                }
                if (quoted || depth > 0 || sql[i] == '\'')
                {
                    mask[i] = ' ';
                }
                if (!quoted && sql[i] == '(')
                {
                    depth++;
                }
            }
            return new string(mask);
        }

        // FROM a, b, c WHERE a.x = c.x(+) AND ...  becomes  FROM a, b LEFT JOIN c ON a.x = c.x WHERE ...
        private static string OuterJoins(string sql, string mask)
        {
            Match from = Regex.Match(mask, @"\bFROM\b", RegexOptions.IgnoreCase);
            Match where = Regex.Match(mask, @"\bWHERE\b", RegexOptions.IgnoreCase);
            if (!from.Success || !where.Success || !sql.Contains("(+)"))
            {
                return sql;
            }
            int end = where.Index + Regex.Match(mask.Substring(where.Index),
                @"\b(GROUP\s+BY|ORDER\s+BY|HAVING|UNION)\b|\z", RegexOptions.IgnoreCase).Index;
            Dictionary<string, List<string>> joins = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<string> filters = new List<string>();
            foreach (string condition in Pieces(sql, mask, where.Index + 5, end, @"\bAND\b"))
            {
                Match outer = Regex.Match(condition, @"(\w+)\.\w+\s*\(\+\)");
                if (!outer.Success)
                {
                    filters.Add(condition);
                    continue;
                }
                if (!joins.ContainsKey(outer.Groups[1].Value))
                {
                    joins[outer.Groups[1].Value] = new List<string>();
                }
                joins[outer.Groups[1].Value].Add(Regex.Replace(condition, @"\s*\(\+\)", ""));
            }
            List<string> tables = new List<string>();
            StringBuilder leftJoins = new StringBuilder();
            foreach (string table in Pieces(sql, mask, from.Index + 4, where.Index, ","))
            {
                string alias = Regex.Match(table, @"(\w+)\s*$").Groups[1].Value;
                if (joins.ContainsKey(alias))
                {
                    leftJoins.Append(" LEFT JOIN " + table + " ON " + string.Join(" AND ", joins[alias]));
                }
                else
                {
                    tables.Add(table);
                }
            }
            return sql.Substring(0, from.Index + 4) + " " + string.Join(", ", tables) + leftJoins
                + (filters.Count > 0 ? " WHERE " + string.Join(" AND ", filters) : "") + " " + sql.Substring(end);
        }

        // The part of sql from start to end, cut where separator stands on this level.
        private static List<string> Pieces(string sql, string mask, int start, int end, string separator)
        {
            List<string> pieces = new List<string>();
            int at = start;
            foreach (Match cut in new Regex(separator, RegexOptions.IgnoreCase).Matches(mask.Substring(0, end), start))
            {
                pieces.Add(sql.Substring(at, cut.Index - at).Trim());
                at = cut.Index + cut.Length;
            }
            pieces.Add(sql.Substring(at, end - at).Trim());
            return pieces;
        }

        // DECODE(expr, search1, result1, ..., default): NULL matches NULL, as in Oracle.
        [SqliteFunction(Name = "DECODE", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class Decode : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                for (int i = 1; i + 1 < args.Length; i += 2)
                {
                    if (Convert.ToString(args[0], CultureInfo.InvariantCulture) == Convert.ToString(args[i], CultureInfo.InvariantCulture)
                        && (args[0] is DBNull) == (args[i] is DBNull))
                    {
                        return args[i + 1];
                    }
                }
                return args.Length % 2 == 0 ? args[args.Length - 1] : DBNull.Value;
            }
        }

        [SqliteFunction(Name = "NVL", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class Nvl : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Only DBNull counts as null here, so an empty string is returned as it is,
                // whereas Oracle stores '' as NULL and NVL would give the second argument.
                return args[0] is DBNull ? args[1] : args[0];
            }
        }

        // TO_NUMBER('000123') is 123; a text that is no number gives NULL.
        [SqliteFunction(Name = "TO_NUMBER", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class ToNumber : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string text = Convert.ToString(args[0], CultureInfo.InvariantCulture).Trim();
                long whole;
                double number;
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                {
                    return whole;
                }
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
                // Oracle's TO_NUMBER raises an invalid-number error for such text instead of
                // giving NULL.
                return DBNull.Value;
            }
        }
    }
}
