// STAND-IN for the Windows Installer database API, with only the members this project calls.
// There is no Windows Installer on Linux: each table is read whole by "msiinfo export -s"
// (Debian's msitools), and the queries are answered from it here. Only the SQL these callers
// send is understood:
//   SELECT `Col`[, `Col`...] | * FROM `Table` [WHERE `Col` = ?|'text'|number [AND ...]]
// Backquotes are optional, keywords ignore case, and each ? takes the next field of the Record
// given with the query, in order.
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
        /// Runs a SELECT and returns the selected fields of every matching row, row after row, in
        /// table order. A null field is returned as null. Comparisons are exact (ordinal), and a
        /// field of <paramref name="record"/> is compared by its invariant-culture text.
        /// </summary>
        public IList<string> ExecuteStringQuery(string sql, Record record)
        {
            var query = Select.Parse(sql, record?.Fields ?? new object[0]);
            var table = GetTable(query.Table);
            var columns = query.Columns ?? table.Columns;
            foreach (var column in columns.Concat(query.Where.Select(w => w.Key)))
                if (!table.Columns.Contains(column))
                    throw new InvalidOperationException($"Table '{query.Table}' has no column '{column}'.");

            var result = new List<string>();
            foreach (var row in table.Rows)
            {
                if (query.Where.All(w => Get(row, w.Key) == w.Value))
                    result.AddRange(columns.Select(c => Get(row, c)));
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
                    if (line[i] == ',' || line[i] == ' ') { i++; continue; }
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

        /// <summary>
        /// A parsed SELECT: the table, the columns (null for *) and the equality tests, with every
        /// ? already replaced by its parameter.
        /// </summary>
        private class Select
        {
            public string Table;
            public List<string> Columns;
            public List<KeyValuePair<string, string>> Where = new List<KeyValuePair<string, string>>();

            private static readonly Regex s_token = new Regex(@"\s*(`[^`]*`|'[^']*'|-?\d+|\w+|[,=*?])");

            public static Select Parse(string sql, object[] parameters)
            {
                var tokens = new List<string>();
                int at = 0;
                for (var m = s_token.Match(sql); m.Success && m.Index == at; m = m.NextMatch())
                {
                    tokens.Add(m.Groups[1].Value);
                    at = m.Index + m.Length;
                }
                if (sql.Substring(at).Trim().Length != 0)
                    throw Unsupported(sql);

                var query = new Select();
                int t = 0, parameter = 0;
                string Next() => t < tokens.Count ? tokens[t++] : throw Unsupported(sql);
                bool Keyword(string word)
                {
                    if (t == tokens.Count || !string.Equals(tokens[t], word, StringComparison.OrdinalIgnoreCase)) return false;
                    t++;
                    return true;
                }
                string Name(string token) => token.StartsWith("`") ? token.Trim('`') :
                    Regex.IsMatch(token, @"^[A-Za-z_]\w*$") ? token : throw Unsupported(sql);

                if (!Keyword("SELECT")) throw Unsupported(sql);
                if (Keyword("*")) { }
                else
                {
                    query.Columns = new List<string> { Name(Next()) };
                    while (Keyword(",")) query.Columns.Add(Name(Next()));
                }
                if (!Keyword("FROM")) throw Unsupported(sql);
                query.Table = Name(Next());
                if (Keyword("WHERE"))
                {
                    do
                    {
                        string column = Name(Next());
                        if (!Keyword("=")) throw Unsupported(sql);
                        string value = Next();
                        if (value == "?")
                        {
                            if (parameter >= parameters.Length)
                                throw new ArgumentException($"The query has more ? than the {parameters.Length} parameter(s) given.");
                            object bound = parameters[parameter++];
                            value = bound == null ? null : Convert.ToString(bound, CultureInfo.InvariantCulture);
                        }
                        else if (value.StartsWith("'")) value = value.Substring(1, value.Length - 2);
                        else if (!Regex.IsMatch(value, @"^-?\d+$")) throw Unsupported(sql);
                        query.Where.Add(new KeyValuePair<string, string>(column, value));
                    } while (Keyword("AND"));
                }
                if (t != tokens.Count) throw Unsupported(sql);
                if (parameter != parameters.Length)
                    throw new ArgumentException($"The query has {parameter} ? but {parameters.Length} parameter(s) were given.");
                return query;
            }

            private static NotSupportedException Unsupported(string sql) =>
                new NotSupportedException("This stand-in does not understand the query: " + sql);
        }
    }
}
