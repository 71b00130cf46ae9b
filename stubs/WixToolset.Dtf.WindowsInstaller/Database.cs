// STAND-IN for the Windows Installer database API, with only the members this project calls.
// There is no Windows Installer on Linux: the table a query names is read whole by
// "msiinfo export -s" (Debian's msitools), and the query is answered from it here. Only the one
// shape of query these callers send is understood:
//   SELECT `Col` FROM `Table` WHERE `Col` = ?
// where the ? takes the one field of the Record given with the query.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WixToolset.Dtf.WindowsInstaller
{
    /// <summary>
    /// A read-only view of an .msi or .msp database. Each table is read the first time a query
    /// names it and kept for the life of the object.
    /// </summary>
    public class Database : IDisposable
    {
        private static readonly Regex s_query =
            new Regex(@"^SELECT `(\w+)` FROM `(\w+)` WHERE `(\w+)`\s*=\s*\?$");

        private readonly string _path;
        private readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>();

        public Database(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Installer database not found.", path);
            _path = path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The Value of the named row of the Property table, or null when there is no such row.
        /// </summary>
        public string ExecutePropertyQuery(string property) =>
            ExecuteStringQuery("SELECT `Value` FROM `Property` WHERE `Property` = ?", new Record(property)).FirstOrDefault();

        /// <summary>
        /// Runs the query and returns the selected field of every row whose WHERE column equals
        /// the field of <paramref name="record"/>, in table order. A null field is returned as
        /// null. The comparison is exact (ordinal), with the record's field taken as its
        /// invariant-culture text. Any other query throws NotSupportedException.
        /// </summary>
        public IList<string> ExecuteStringQuery(string sql, Record record)
        {
            Match query = s_query.Match(sql);
            if (!query.Success)
            {
                throw new NotSupportedException("This stand-in does not understand the query: " + sql);
            }
            string column = query.Groups[1].Value;
            string tableName = query.Groups[2].Value;
            string whereColumn = query.Groups[3].Value;
            string value = Convert.ToString(record.Fields[0], CultureInfo.InvariantCulture);

            Table table = GetTable(tableName);
            foreach (string name in new[] { column, whereColumn })
            {
                if (!table.Columns.Contains(name))
                {
                    throw new InvalidOperationException($"Table '{tableName}' has no column '{name}'.");
                }
            }

            var result = new List<string>();
            foreach (var row in table.Rows)
            {
                if (Get(row, whereColumn) == value)
                {
                    result.Add(Get(row, column));
                }
            }
            return result;
        }

        public void Dispose() { }

        private static string Get(Dictionary<string, string> row, string column) =>
            row.TryGetValue(column, out var value) ? value : null;

        private Table GetTable(string name)
        {
            if (!_tables.TryGetValue(name, out var table))
                _tables[name] = table = Table.Parse(Msiinfo.Run("export", "-s", _path, name));
            return table;
        }

        /// <summary>
        /// One table as "msiinfo export -s" prints it: a CREATE TABLE line naming the columns,
        /// then one INSERT line per row. An INSERT lists only the non-null fields; strings are in
        /// single quotes with \n, \r, \\ and \' escaped, numbers are bare. (msitools 0.101 leaves
        /// an empty item in both lists when the first column is null; empty items are skipped.)
        /// </summary>
        private class Table
        {
            public List<string> Columns = new List<string>();
            public List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();

            private static readonly Regex s_columnDefinition =
                new Regex(@"(?:\(|, )`([^`]+)` ");

            public static Table Parse(string export)
            {
                var table = new Table();
                foreach (var line in export.Split('\n'))
                {
                    if (line.StartsWith("CREATE TABLE ", StringComparison.Ordinal))
                    {
                        int primaryKey = line.IndexOf(" PRIMARY KEY ", StringComparison.Ordinal);
                        string definitions = primaryKey < 0 ? line : line.Substring(0, primaryKey);
                        table.Columns.AddRange(s_columnDefinition.Matches(definitions).Cast<Match>().Select(m => m.Groups[1].Value));
                    }
                    else if (line.StartsWith("INSERT INTO ", StringComparison.Ordinal))
                    {
                        table.Rows.Add(ParseInsert(line));
                    }
                }
                return table;
            }

            private static Dictionary<string, string> ParseInsert(string line)
            {
                int open = line.IndexOf(" (", StringComparison.Ordinal);
                int values = line.IndexOf(") VALUES (", StringComparison.Ordinal);
                if (open < 0 || values < open)
                    throw new InvalidDataException("Unexpected msiinfo output: " + line);

                var names = Regex.Matches(line.Substring(open, values - open), "`([^`]+)`").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                var fields = new List<string>();
                int i = values + ") VALUES (".Length;
                while (i < line.Length && line[i] != ')')
                {
                    if (line[i] == ',' || line[i] == ' ')
                    {
                        i++;
                        continue;
                    }
                    var field = new StringBuilder();
                    if (line[i] == '\'')
                    {
                        for (i++; i < line.Length && line[i] != '\''; i++)
                        {
                            if (line[i] == '\\' && i + 1 < line.Length)
                            {
                                char next = line[++i];
                                field.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
                            }
                            else field.Append(line[i]);
                        }
                        i++;
                    }
                    else
                    {
                        for (; i < line.Length && line[i] != ',' && line[i] != ')'; i++)
                            field.Append(line[i]);
                    }
                    fields.Add(field.ToString().Trim());
                }
                if (names.Count != fields.Count)
                    throw new InvalidDataException("Unexpected msiinfo output: " + line);

                var row = new Dictionary<string, string>();
                for (int n = 0; n < names.Count; n++)
                    row[names[n]] = fields[n];
                return row;
            }
        }
    }
}
