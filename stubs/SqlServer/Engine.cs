// The T-SQL side of the SQL Server stand-in: runs the statements ExchBGCS sends on SQLite files, one a
// database, in the data folder. It understands IF [NOT] EXISTS / BEGIN … END / ELSE, CREATE and ALTER
// DATABASE, CREATE TABLE, CREATE [CLUSTERED] INDEX, EXEC ('…') of CREATE PROCEDURE, EXEC of a stored
// procedure with named arguments, SELECT, INSERT, UPDATE and DELETE, and the sys.databases, sys.tables,
// sys.indexes and sys.objects catalogs, OBJECT_ID, DATABASEPROPERTYEX(…, 'RECOVERY'), DATEDIFF and GETDATE.
// N'…' literals, [names], + on strings and datetime columns behave as in SQL Server; names and text compare
// without regard to case (SQL_Latin1_General_CP1_CI_AS). Anything else is answered with an error.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

class SqlError : Exception
{
    public SqlError(int number, int severity, string message) : base(message) { Number = number; Severity = severity; }
    public int Number { get; }
    public int Severity { get; }
}

/// <summary>What one statement gave back: rows with their column names, or only a count of rows affected.</summary>
class StatementResult
{
    public List<string> Columns;
    public List<object[]> Rows;
    public long Count;
}

enum TokenKind { Word, Name, String, Number, Parameter, Symbol }

record Token(TokenKind Kind, string Text)
{
    public bool Is(string word) => (Kind == TokenKind.Word || Kind == TokenKind.Symbol) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
}

class Engine
{
    readonly string m_DataFolder;

    public Engine(string dataFolder)
    {
        m_DataFolder = dataFolder;
        Directory.CreateDirectory(dataFolder);
        using SqliteConnection master = OpenFile(FileOf("master"));
        Run(master, "CREATE TABLE IF NOT EXISTS __databases (name TEXT COLLATE NOCASE PRIMARY KEY, database_id INTEGER, recovery_model_desc TEXT)");
        Run(master, "INSERT OR IGNORE INTO __databases VALUES ('master', 1, 'SIMPLE'), ('tempdb', 2, 'SIMPLE'), ('model', 3, 'FULL'), ('msdb', 4, 'SIMPLE')");
    }

    string FileOf(string database) => Path.Combine(m_DataFolder, database.ToLowerInvariant() + ".db");

    static SqliteConnection OpenFile(string file)
    {
        SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, DefaultTimeout = 30, Pooling = false }.ToString());
        connection.Open();
        Run(connection, "PRAGMA busy_timeout = 30000");
        Run(connection, "CREATE TABLE IF NOT EXISTS __procedures (name TEXT COLLATE NOCASE PRIMARY KEY, parameters TEXT, body TEXT)");
        return connection;
    }

    static void Run(SqliteConnection connection, string sql)
    {
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    public bool DatabaseExists(string name)
    {
        using SqliteConnection master = OpenFile(FileOf("master"));
        using SqliteCommand command = master.CreateCommand();
        command.CommandText = "SELECT count(*) FROM __databases WHERE name = $name";
        command.Parameters.AddWithValue("$name", name);
        return (long)command.ExecuteScalar() > 0;
    }

    /// <summary>A connection to one database, with the catalogs and functions of SQL Server that the statements use.</summary>
    public SqliteConnection Open(string database)
    {
        if (!DatabaseExists(database))
            throw new SqlError(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
        SqliteConnection connection = OpenFile(FileOf(database));
        string file = FileOf(database);
        connection.CreateFunction("tsql_datetime", (object value) => ToDateTime(value));
        connection.CreateFunction("getdate", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture));
        connection.CreateFunction("datediff", (string part, object from, object to) => DateDiff(part, from, to));
        connection.CreateFunction("object_id", (string name) => ObjectId(file, name));
        connection.CreateFunction("databasepropertyex", (string name, string property) => DatabaseProperty(name, property));
        Run(connection, "CREATE TEMP VIEW sys_tables AS SELECT name COLLATE NOCASE AS name, object_id(name) AS object_id FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE '\\_\\_%' ESCAPE '\\'");
        Run(connection, "CREATE TEMP VIEW sys_indexes AS SELECT name COLLATE NOCASE AS name, object_id(tbl_name) AS object_id FROM main.sqlite_master WHERE type = 'index' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\'");
        Run(connection, "CREATE TEMP VIEW sys_objects AS SELECT name COLLATE NOCASE AS name, object_id(name) AS object_id, 'U' AS type FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE '\\_\\_%' ESCAPE '\\' UNION ALL SELECT name, object_id(name), 'P' FROM main.__procedures");
        if (database.Equals("master", StringComparison.OrdinalIgnoreCase))
            Run(connection, "CREATE TEMP VIEW sys_databases AS SELECT name, database_id, recovery_model_desc FROM main.__databases");
        else
        {
            Run(connection, $"ATTACH DATABASE '{FileOf("master").Replace("'", "''")}' AS server");
            Run(connection, "CREATE TEMP VIEW sys_databases AS SELECT name, database_id, recovery_model_desc FROM server.__databases");
        }
        return connection;
    }

    // ---- functions ----

    const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

    static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd",
        "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff" };

    /// <summary>A value as a datetime column holds it; text that is no date is SQL Server's conversion error.</summary>
    static string ToDateTime(object value)
    {
        if (value == null || value is DBNull)
            return null;
        string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime date)
            || DateTime.TryParse(text, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.AllowWhiteSpaces, out date))
        {
            if (date.Year < 1753)
                throw new InvalidOperationException("TSQL241");
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        }
        throw new InvalidOperationException("TSQL241");
    }

    static long? DateDiff(string part, object from, object to)
    {
        string a = ToDateTime(from), b = ToDateTime(to);
        if (a == null || b == null)
            return null;
        DateTime start = DateTime.Parse(a, CultureInfo.InvariantCulture), end = DateTime.Parse(b, CultureInfo.InvariantCulture);
        return part.ToUpperInvariant() switch
        {
            "DAY" or "DD" or "D" => (long)(end.Date - start.Date).TotalDays,
            "HOUR" or "HH" => (long)(new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0) - new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0)).TotalHours,
            "MINUTE" or "MI" or "N" => (long)(end.AddSeconds(-end.Second).AddMilliseconds(-end.Millisecond) - start.AddSeconds(-start.Second).AddMilliseconds(-start.Millisecond)).TotalMinutes,
            "MONTH" or "MM" or "M" => (end.Year - start.Year) * 12 + end.Month - start.Month,
            "YEAR" or "YY" or "YYYY" => end.Year - start.Year,
            _ => throw new InvalidOperationException("TSQL155 " + part),
        };
    }

    static string StripSchema(string name) => name.Contains('.') ? name[(name.LastIndexOf('.') + 1)..].Trim('[', ']') : name.Trim('[', ']');

    static long? ObjectId(string file, string name)
    {
        if (name == null)
            return null;
        string bare = StripSchema(name);
        using SqliteConnection connection = OpenFile(file);
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = "SELECT count(*) FROM (SELECT name FROM sqlite_master WHERE name = $n COLLATE NOCASE UNION ALL SELECT name FROM __procedures WHERE name = $n)";
        command.Parameters.AddWithValue("$n", bare);
        if ((long)command.ExecuteScalar() == 0)
            return null;
        long hash = 17;
        foreach (char c in bare.ToLowerInvariant())
            hash = (hash * 31 + c) % 2147483629;
        return hash;
    }

    string DatabaseProperty(string name, string property)
    {
        if (!string.Equals(property, "RECOVERY", StringComparison.OrdinalIgnoreCase))
            return null;
        using SqliteConnection master = OpenFile(FileOf("master"));
        using SqliteCommand command = master.CreateCommand();
        command.CommandText = "SELECT recovery_model_desc FROM __databases WHERE name = $name";
        command.Parameters.AddWithValue("$name", name ?? "");
        return command.ExecuteScalar() as string;
    }

    // ---- tokens ----

    public static List<Token> Tokenize(string sql)
    {
        List<Token> tokens = new List<Token>();
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                continue;
            }
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
            {
                int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? sql.Length : end + 2;
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
            {
                int j = c == '\'' ? i + 1 : i + 2;
                StringBuilder text = new StringBuilder();
                while (true)
                {
                    if (j >= sql.Length)
                        throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + text + "'.");
                    if (sql[j] == '\'')
                    {
                        if (j + 1 < sql.Length && sql[j + 1] == '\'') { text.Append('\''); j += 2; continue; }
                        break;
                    }
                    text.Append(sql[j++]);
                }
                tokens.Add(new Token(TokenKind.String, text.ToString()));
                i = j + 1;
                continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                int j = i + 1;
                StringBuilder text = new StringBuilder();
                while (j < sql.Length && !(sql[j] == close && !(j + 1 < sql.Length && sql[j + 1] == close)))
                {
                    if (sql[j] == close) j++;
                    text.Append(sql[j++]);
                }
                tokens.Add(new Token(TokenKind.Name, text.ToString()));
                i = j + 1;
                continue;
            }
            if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                int j = i + 1;
                while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '@' || sql[j] == '#' || sql[j] == '$')) j++;
                string word = sql[i..j];
                tokens.Add(new Token(c == '@' ? TokenKind.Parameter : TokenKind.Word, c == '@' ? word.ToLowerInvariant() : word));
                i = j;
                continue;
            }
            if (char.IsDigit(c))
            {
                int j = i + 1;
                while (j < sql.Length && (char.IsDigit(sql[j]) || sql[j] == '.')) j++;
                tokens.Add(new Token(TokenKind.Number, sql[i..j]));
                i = j;
                continue;
            }
            string two = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>")
            {
                tokens.Add(new Token(TokenKind.Symbol, two));
                i += 2;
                continue;
            }
            if ("(),;.=<>+-*/%".IndexOf(c) >= 0)
            {
                tokens.Add(new Token(TokenKind.Symbol, c.ToString()));
                i++;
                continue;
            }
            throw new SqlError(102, 15, $"Incorrect syntax near '{c}'.");
        }
        return tokens;
    }

    // ---- batches ----

    static readonly HashSet<string> StatementWords = new(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "EXEC", "EXECUTE", "CREATE", "ALTER", "DROP" };

    /// <summary>Runs a batch on a connection with the given parameters; the database is switched by nothing here.</summary>
    public List<StatementResult> Execute(SqliteConnection connection, string sql, Dictionary<string, object> parameters)
    {
        Batch batch = new Batch(this, connection, Tokenize(sql), parameters);
        while (batch.Position < batch.Tokens.Count)
            batch.Statement(true);
        return batch.Results;
    }

    class Batch
    {
        readonly Engine m_Engine;
        readonly SqliteConnection m_Connection;
        readonly Dictionary<string, object> m_Parameters;
        public readonly List<Token> Tokens;
        public readonly List<StatementResult> Results = new List<StatementResult>();
        public int Position;

        public Batch(Engine engine, SqliteConnection connection, List<Token> tokens, Dictionary<string, object> parameters)
        {
            m_Engine = engine;
            m_Connection = connection;
            Tokens = tokens;
            m_Parameters = parameters ?? new Dictionary<string, object>();
        }

        Token Peek(int ahead = 0) => Position + ahead < Tokens.Count ? Tokens[Position + ahead] : null;

        Token Next()
        {
            if (Position >= Tokens.Count)
                throw new SqlError(102, 15, "Incorrect syntax near the end of the batch.");
            return Tokens[Position++];
        }

        void Expect(string word)
        {
            Token token = Next();
            if (!token.Is(word))
                throw new SqlError(102, 15, $"Incorrect syntax near '{token.Text}'.");
        }

        /// <summary>Tokens from here to where the next statement starts (or a ';'), outside parentheses.</summary>
        List<Token> Until(Func<Token, bool> stop)
        {
            List<Token> taken = new List<Token>();
            int depth = 0;
            while (Position < Tokens.Count)
            {
                Token token = Tokens[Position];
                if (depth == 0 && (token.Is(";") || stop(token)))
                    break;
                if (token.Is("(")) depth++;
                if (token.Is(")")) depth--;
                taken.Add(token);
                Position++;
            }
            return taken;
        }

        static bool StartsStatement(Token token) => token.Kind == TokenKind.Word && StatementWords.Contains(token.Text);

        public void Statement(bool run)
        {
            while (Peek() != null && Peek().Is(";"))
                Position++;
            Token first = Peek();
            if (first == null)
                return;
            if (first.Is("IF"))
            {
                Position++;
                List<Token> condition = Until(StartsStatement);
                bool holds = run && m_Engine.Condition(m_Connection, condition, m_Parameters);
                Statement(run && holds);
                while (Peek() != null && Peek().Is(";"))
                    Position++;
                if (Peek() != null && Peek().Is("ELSE"))
                {
                    Position++;
                    Statement(run && !holds);
                }
                return;
            }
            if (first.Is("BEGIN"))
            {
                Position++;
                while (Peek() != null && !Peek().Is("END"))
                    Statement(run);
                Expect("END");
                return;
            }
            if (first.Is("EXEC") || first.Is("EXECUTE"))
            {
                Position++;
                if (Peek() != null && Peek().Is("("))
                {
                    Position++;
                    Token text = Next();
                    if (text.Kind != TokenKind.String)
                        throw new SqlError(102, 15, $"Incorrect syntax near '{text.Text}'.");
                    Expect(")");
                    if (run)
                        Results.AddRange(m_Engine.Execute(m_Connection, text.Text, null));
                    return;
                }
                string name = ObjectName();
                Dictionary<string, object> arguments = new Dictionary<string, object>();
                while (Peek() != null && Peek().Kind == TokenKind.Parameter && Peek(1) != null && Peek(1).Is("="))
                {
                    string parameter = Next().Text;
                    Position++;
                    arguments[parameter] = Value(Next());
                    if (Peek() != null && Peek().Is(","))
                        Position++;
                }
                if (run)
                    Results.AddRange(m_Engine.Procedure(m_Connection, name, arguments));
                return;
            }
            if (first.Is("CREATE") && Peek(1) != null && (Peek(1).Is("PROCEDURE") || Peek(1).Is("PROC")))
            {
                Position += 2;
                string name = ObjectName();
                List<Token> declaration = Until(t => t.Is("AS"));
                Expect("AS");
                List<Token> body = Tokens.Skip(Position).ToList();
                Position = Tokens.Count;
                if (run)
                    m_Engine.CreateProcedure(m_Connection, name, declaration.Where(t => t.Kind == TokenKind.Parameter).Select(t => t.Text), body);
                return;
            }
            if (first.Is("ELSE") || first.Is("END"))
                throw new SqlError(156, 15, $"Incorrect syntax near the keyword '{first.Text}'.");
            Position++;
            List<Token> statement = new List<Token> { first };
            statement.AddRange(Until(StartsStatement));
            if (run)
                Results.Add(m_Engine.Simple(m_Connection, statement, m_Parameters));
        }

        string ObjectName()
        {
            string name = Next().Text;
            while (Peek() != null && Peek().Is("."))
            {
                Position++;
                name = Next().Text;
            }
            return name;
        }

        object Value(Token token) => token.Kind switch
        {
            TokenKind.String => token.Text,
            TokenKind.Number => token.Text.Contains('.') ? double.Parse(token.Text, CultureInfo.InvariantCulture) : long.Parse(token.Text),
            TokenKind.Parameter => m_Parameters.TryGetValue(token.Text, out object value) ? value
                : throw new SqlError(137, 15, $"Must declare the scalar variable \"{token.Text}\"."),
            _ when token.Is("NULL") => null,
            _ => throw new SqlError(102, 15, $"Incorrect syntax near '{token.Text}'."),
        };
    }

    // ---- statements ----

    bool Condition(SqliteConnection connection, List<Token> condition, Dictionary<string, object> parameters)
    {
        StatementResult result = Query(connection, "SELECT CASE WHEN " + Translate(connection, condition) + " THEN 1 ELSE 0 END", parameters);
        return Convert.ToInt64(result.Rows[0][0]) == 1;
    }

    StatementResult Simple(SqliteConnection connection, List<Token> statement, Dictionary<string, object> parameters)
    {
        string verb = statement[0].Text.ToUpperInvariant();
        if (verb == "CREATE" && statement.Count > 2 && statement[1].Is("DATABASE"))
            return CreateDatabase(statement[2].Text);
        if (verb == "ALTER" && statement.Count > 2 && statement[1].Is("DATABASE"))
            return AlterDatabase(statement);
        if (verb == "CREATE" && statement.Count > 2 && statement[1].Is("TABLE"))
            return CreateTable(connection, statement);
        if (verb == "CREATE" && statement.Any(t => t.Is("INDEX")))
            return CreateIndex(connection, statement);
        if (verb is "SELECT" or "INSERT" or "UPDATE" or "DELETE")
            return Query(connection, Translate(connection, statement), parameters);
        throw new SqlError(102, 15, $"Incorrect syntax near '{statement[0].Text}': the SQL Server stand-in does not run this statement.");
    }

    StatementResult CreateDatabase(string name)
    {
        if (DatabaseExists(name))
            throw new SqlError(1801, 16, $"Database '{name}' already exists. Choose a different database name.");
        using (SqliteConnection master = OpenFile(FileOf("master")))
        using (SqliteCommand command = master.CreateCommand())
        {
            command.CommandText = "INSERT INTO __databases SELECT $name, max(database_id) + 1, 'FULL' FROM __databases";
            command.Parameters.AddWithValue("$name", name);
            command.ExecuteNonQuery();
        }
        using (OpenFile(FileOf(name))) { }
        return new StatementResult();
    }

    StatementResult AlterDatabase(List<Token> statement)
    {
        string name = statement[2].Text;
        int set = statement.FindIndex(t => t.Is("SET"));
        if (set < 0 || set + 2 >= statement.Count || !statement[set + 1].Is("RECOVERY"))
            throw new SqlError(102, 15, "Incorrect syntax near 'ALTER DATABASE': the SQL Server stand-in only sets RECOVERY.");
        if (!DatabaseExists(name))
            throw new SqlError(5011, 14, $"User does not have permission to alter database '{name}', the database does not exist, or the database is not in a state that allows access checks.");
        using SqliteConnection master = OpenFile(FileOf("master"));
        using SqliteCommand command = master.CreateCommand();
        command.CommandText = "UPDATE __databases SET recovery_model_desc = $model WHERE name = $name";
        command.Parameters.AddWithValue("$model", statement[set + 2].Text.ToUpperInvariant());
        command.Parameters.AddWithValue("$name", name);
        command.ExecuteNonQuery();
        return new StatementResult();
    }

    static bool TableExists(SqliteConnection connection, string name)
    {
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = "SELECT count(*) FROM main.sqlite_master WHERE name = $n COLLATE NOCASE";
        command.Parameters.AddWithValue("$n", name);
        return (long)command.ExecuteScalar() > 0;
    }

    StatementResult CreateTable(SqliteConnection connection, List<Token> statement)
    {
        int open = statement.FindIndex(t => t.Is("("));
        string name = statement[open - 1].Text;
        if (TableExists(connection, name))
            throw new SqlError(2714, 16, $"There is already an object named '{name}' in the database.");
        List<string> columns = new List<string>();
        foreach (List<Token> column in SplitTopLevel(statement.GetRange(open + 1, statement.Count - open - 2)))
        {
            string type = column[1].Text.ToLowerInvariant() switch
            {
                "nvarchar" or "varchar" or "nchar" or "char" or "ntext" or "text" or "sysname" => "TEXT COLLATE NOCASE",
                "int" or "bigint" or "smallint" or "tinyint" or "bit" => "INTEGER",
                "datetime" or "datetime2" or "smalldatetime" or "date" => "DATETIME",
                "float" or "real" or "decimal" or "numeric" or "money" => "REAL",
                _ => throw new SqlError(2715, 16, $"Column, parameter, or variable #{columns.Count + 1}: Cannot find data type {column[1].Text}."),
            };
            columns.Add(Quote(column[0].Text) + " " + type);
        }
        Run(connection, $"CREATE TABLE {Quote(name)} ({string.Join(", ", columns)})");
        return new StatementResult();
    }

    StatementResult CreateIndex(SqliteConnection connection, List<Token> statement)
    {
        int index = statement.FindIndex(t => t.Is("INDEX")), on = statement.FindIndex(t => t.Is("ON"));
        int open = statement.FindIndex(on, t => t.Is("(")), close = statement.FindIndex(open, t => t.Is(")"));
        string name = statement[index + 1].Text, table = statement[open - 1].Text;
        if (!TableExists(connection, table))
            throw new SqlError(1088, 16, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
        if (TableExists(connection, name))
            throw new SqlError(1913, 16, $"The operation failed because an index or statistics with name '{name}' already exists on table '{table}'.");
        IEnumerable<string> columns = SplitTopLevel(statement.GetRange(open + 1, close - open - 1))
            .Select(c => Quote(c[0].Text) + (c.Count > 1 && c[1].Is("DESC") ? " DESC" : ""));
        Run(connection, $"CREATE INDEX {Quote(name)} ON {Quote(table)} ({string.Join(", ", columns)})");
        return new StatementResult();
    }

    void CreateProcedure(SqliteConnection connection, string name, IEnumerable<string> parameters, List<Token> body)
    {
        if (ObjectId(connection.DataSource, name) != null)
            throw new SqlError(2714, 16, $"There is already an object named '{name}' in the database.");
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = "INSERT INTO __procedures VALUES ($name, $parameters, $body)";
        command.Parameters.AddWithValue("$name", name);
        command.Parameters.AddWithValue("$parameters", string.Join(",", parameters));
        command.Parameters.AddWithValue("$body", string.Join(" ", body.Select(Source)));
        command.ExecuteNonQuery();
    }

    List<StatementResult> Procedure(SqliteConnection connection, string name, Dictionary<string, object> arguments)
    {
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = "SELECT parameters, body FROM __procedures WHERE name = $name";
        command.Parameters.AddWithValue("$name", name);
        using SqliteDataReader reader = command.ExecuteReader();
        if (!reader.Read())
            throw new SqlError(2812, 16, $"Could not find stored procedure '{name}'.");
        foreach (string parameter in reader.GetString(0).Split(',', StringSplitOptions.RemoveEmptyEntries))
            if (!arguments.ContainsKey(parameter))
                throw new SqlError(201, 16, $"Procedure or function '{name}' expects parameter '{parameter}', which was not supplied.");
        string body = reader.GetString(1);
        reader.Close();
        return Execute(connection, body, arguments);
    }

    /// <summary>A token written back as T-SQL, for a procedure's stored body.</summary>
    static string Source(Token token) => token.Kind switch
    {
        TokenKind.String => "N'" + token.Text.Replace("'", "''") + "'",
        TokenKind.Name => "[" + token.Text.Replace("]", "]]") + "]",
        _ => token.Text,
    };

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    static List<List<Token>> SplitTopLevel(List<Token> tokens)
    {
        List<List<Token>> parts = new List<List<Token>> { new List<Token>() };
        int depth = 0;
        foreach (Token token in tokens)
        {
            if (token.Is("(")) depth++;
            if (token.Is(")")) depth--;
            if (depth == 0 && token.Is(","))
                parts.Add(new List<Token>());
            else
                parts[^1].Add(token);
        }
        return parts.Where(p => p.Count > 0).ToList();
    }

    // ---- translation to SQLite ----

    static HashSet<string> DateTimeColumns(SqliteConnection connection, string table = null)
    {
        HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = "SELECT p.name FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND upper(p.type) = 'DATETIME'"
            + (table == null ? "" : " AND m.name = $t COLLATE NOCASE");
        if (table != null)
            command.Parameters.AddWithValue("$t", table);
        using SqliteDataReader reader = command.ExecuteReader();
        while (reader.Read())
            columns.Add(reader.GetString(0));
        return columns;
    }

    static readonly HashSet<string> Comparisons = new() { "=", "<>", "!=", "<", ">", "<=", ">=" };

    static List<Token> AsDateTime(IEnumerable<Token> value) =>
        new[] { new Token(TokenKind.Word, "tsql_datetime"), new Token(TokenKind.Symbol, "(") }.Concat(value).Append(new Token(TokenKind.Symbol, ")")).ToList();

    /// <summary>T-SQL tokens as SQLite text: names, strings, +, catalogs and datetime conversion as SQL Server has them.</summary>
    string Translate(SqliteConnection connection, List<Token> tokens)
    {
        tokens = new List<Token>(tokens);
        // the values of an INSERT's datetime columns become datetimes
        int insert = tokens.FindIndex(t => t.Is("INSERT"));
        if (insert >= 0)
        {
            int open = tokens.FindIndex(insert, t => t.Is("("));
            int values = tokens.FindIndex(insert, t => t.Is("VALUES"));
            if (open > 0 && values > open)
            {
                HashSet<string> dates = DateTimeColumns(connection, tokens[open - 1].Text);
                List<List<Token>> columns = SplitTopLevel(tokens.GetRange(open + 1, tokens.FindIndex(open, t => t.Is(")")) - open - 1));
                int valuesOpen = values + 1;
                List<List<Token>> items = SplitTopLevel(tokens.GetRange(valuesOpen + 1, tokens.Count - valuesOpen - 2));
                if (columns.Count != items.Count)
                    throw new SqlError(109, 15, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                List<Token> rewritten = new List<Token>();
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) rewritten.Add(new Token(TokenKind.Symbol, ","));
                    rewritten.AddRange(dates.Contains(columns[i][0].Text) ? AsDateTime(items[i]) : items[i]);
                }
                tokens = tokens.Take(valuesOpen + 1).Concat(rewritten).Append(new Token(TokenKind.Symbol, ")")).ToList();
            }
        }
        // a value compared with (or set into) a datetime column becomes a datetime
        HashSet<string> dateColumns = DateTimeColumns(connection);
        for (int i = 0; i + 2 < tokens.Count; i++)
            if ((tokens[i].Kind == TokenKind.Word || tokens[i].Kind == TokenKind.Name) && dateColumns.Contains(tokens[i].Text)
                && tokens[i + 1].Kind == TokenKind.Symbol && Comparisons.Contains(tokens[i + 1].Text)
                && tokens[i + 2].Kind is TokenKind.Parameter or TokenKind.String)
            {
                tokens.InsertRange(i + 2, AsDateTime(new[] { tokens[i + 2] }));
                tokens.RemoveAt(i + 2 + 4);
            }

        StringBuilder sql = new StringBuilder();
        for (int i = 0; i < tokens.Count; i++)
        {
            Token token = tokens[i];
            Token next = i + 1 < tokens.Count ? tokens[i + 1] : null;
            if ((token.Is("dbo") || token.Is("sys")) && next != null && next.Is("."))
            {
                if (token.Is("sys"))
                    sql.Append("sys_").Append(tokens[i + 2].Text.ToLowerInvariant()).Append(' ');
                i += token.Is("sys") ? 2 : 1;
                continue;
            }
            if (token.Is("DATEDIFF") && next != null && next.Is("(") && i + 2 < tokens.Count)
            {
                sql.Append("datediff('").Append(tokens[i + 2].Text).Append("' ");
                i += 2;
                continue;
            }
            if (token.Is("+") && (IsText(tokens, i - 1) || IsText(tokens, i + 1)))
            {
                sql.Append("|| ");
                continue;
            }
            sql.Append(token.Kind switch
            {
                TokenKind.String => "'" + token.Text.Replace("'", "''") + "'",
                TokenKind.Name => Quote(token.Text),
                TokenKind.Parameter => token.Text,
                _ => token.Text,
            }).Append(' ');
        }
        return sql.ToString();

        bool IsText(List<Token> list, int at) => at >= 0 && at < list.Count && (list[at].Kind == TokenKind.String);
    }

    static StatementResult Query(SqliteConnection connection, string sql, Dictionary<string, object> parameters)
    {
        using SqliteCommand command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var parameter in parameters ?? new Dictionary<string, object>())
            if (sql.Contains(parameter.Key, StringComparison.OrdinalIgnoreCase))
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
        try
        {
            using SqliteDataReader reader = command.ExecuteReader();
            StatementResult result = new StatementResult();
            if (reader.FieldCount > 0)
            {
                result.Columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                result.Rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    result.Rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
                result.Count = result.Rows.Count;
            }
            else
                result.Count = reader.RecordsAffected;
            return result;
        }
        catch (SqliteException e)
        {
            throw Translated(e);
        }
    }

    static SqlError Translated(SqliteException e)
    {
        string message = e.Message;
        if (message.Contains("TSQL241"))
            return new SqlError(241, 16, "Conversion failed when converting date and/or time from character string.");
        if (message.Contains("TSQL155"))
            return new SqlError(155, 15, "'" + message[(message.IndexOf("TSQL155") + 8)..].Split('\'')[0] + "' is not a recognized datediff option.");
        if (message.Contains("no such table: "))
            return new SqlError(208, 16, $"Invalid object name '{message[(message.IndexOf("no such table: ") + 15)..].Trim('\'', '.')}'.");
        if (message.Contains("no such column: "))
            return new SqlError(207, 16, $"Invalid column name '{message[(message.IndexOf("no such column: ") + 16)..].Trim('\'', '.')}'.");
        if (message.Contains("has no column named "))
            return new SqlError(207, 16, $"Invalid column name '{message[(message.IndexOf("has no column named ") + 20)..].Trim('\'', '.')}'.");
        return new SqlError(102, 15, "The SQL Server stand-in could not run this statement: " + message);
    }
}
