// SQL Server stand-in for tests/dev (not the real server): T-SQL subset lexer, parser and executor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// An error that reaches the client with SQL Server's message number and severity.
/// </summary>
class SqlError : Exception
{
    public readonly int Number;
    public readonly byte Class;
    public int Line;

    public SqlError(int number, string message, byte errorClass = 16) : base(message)
    {
        Number = number;
        Class = errorClass;
    }

    public static SqlError NotFound(string what) => new SqlError(15151, $"Cannot {what}, because it does not exist or you do not have permission.");
}

/// <summary>
/// The client's connection, to which statements send their results.
/// </summary>
interface IResultSink
{
    void SendRows(string[] names, ColumnType[] types, List<object[]> rows);
    void SendDatabaseChange(string database, string oldDatabase);
    void SendDone(long rowCount); // -1 for a statement without rows
}

class Session
{
    public string Database = "master";
    public string LoginDatabase = "master"; // where a reset connection goes back to
}

class QueryContext
{
    public Catalog Catalog;
    public Session Session;
    public IResultSink Output;
    public Dictionary<string, object> Parameters = new(StringComparer.OrdinalIgnoreCase);

    public Database CurrentDatabase => Catalog.FindDatabase(Session.Database);
}

/// <summary>
/// A parsed statement; running it returns the number of rows it selected, or -1.
/// </summary>
delegate long Statement(QueryContext context);

/// <summary>
/// A compiled expression: its value for a combined row (one row of each source table).
/// </summary>
delegate object RowValue(object[][] row);

enum TokenKind
{
    Identifier,
    QuotedIdentifier,
    String,
    Number,
    Variable,
    Operator,
    End
}

class Token
{
    public TokenKind Kind;
    public string Text;
    public int Line;
    public object Value; // of a string or a number
}

enum ExpressionKind
{
    Literal,
    Parameter,
    Column,
    Function,
    Cast,
    Binary,
    In,
    Star
}

class Expression
{
    public ExpressionKind Kind;
    public string Name; // of a parameter, column or function, or the operator
    public string Qualifier; // the table or alias in front of a column or a star
    public object Value;
    public string CastType;
    public int CastLength;
    public List<Expression> Arguments = new();
}

class SelectItem
{
    public Expression Expression;
    public string Alias;
}

class TableReference
{
    public List<string> Name;
    public string Alias;
    public Expression JoinCondition; // null for the first table
}

class Source
{
    public string Alias;
    public Table Table;
}

class Lexer
{
    readonly string text;
    int position;
    int line = 1;

    Lexer(string text) => this.text = text;

    public static List<Token> Tokenize(string text) => new Lexer(text).ReadTokens();

    // '\0' past the end.
    char Peek(int offset = 0) => position + offset < text.Length ? text[position + offset] : '\0';

    List<Token> ReadTokens()
    {
        var tokens = new List<Token>();
        while (true)
        {
            SkipSpaceAndComments();
            var token = new Token { Line = line };
            tokens.Add(token);
            if (position >= text.Length)
            {
                token.Kind = TokenKind.End;
                token.Text = "";
                return tokens;
            }
            int start = position;
            char first = Peek();
            // 'abc' and N'abc' both lex as the same String token and later type as nvarchar, while
            // in SQL Server a literal without the N prefix is varchar.
            if ((first is 'N' or 'n') && Peek(1) == '\'')
            {
                position++;
                first = '\'';
            }
            if (first is '\'' or '[' or '"')
            {
                token.Kind = first == '\'' ? TokenKind.String : TokenKind.QuotedIdentifier;
                token.Text = ReadQuoted(first == '[' ? ']' : first);
                token.Value = token.Kind == TokenKind.String ? token.Text : null;
                continue;
            }
            if (char.IsDigit(first))
            {
                while (char.IsDigit(Peek()) || Peek() == '.')
                    position++;
                token.Kind = TokenKind.Number;
                token.Value = ParseNumber(text.Substring(start, position - start));
            }
            else if (first is '@' or '_' or '#' || char.IsLetter(first))
            {
                position++;
                while (char.IsLetterOrDigit(Peek()) || "_@#$".IndexOf(Peek()) >= 0)
                    position++;
                token.Kind = first == '@' ? TokenKind.Variable : TokenKind.Identifier;
            }
            else
            {
                string pair = first.ToString() + Peek(1);
                position += pair == "<>" || pair == "::" ? 2 : 1;
                token.Kind = TokenKind.Operator;
            }
            token.Text = text.Substring(start, position - start);
        }
    }

    void SkipSpaceAndComments()
    {
        while (position < text.Length)
        {
            if (Peek() == '-' && Peek(1) == '-')
            {
                while (position < text.Length && Peek() != '\n')
                    position++;
            }
            else if (char.IsWhiteSpace(Peek()))
            {
                if (Peek() == '\n')
                    line++;
                position++;
            }
            else
            {
                return;
            }
        }
    }

    // 'string', [name] or "name"; a doubled closing character stands for itself.
    string ReadQuoted(char close)
    {
        var value = new StringBuilder();
        position++;
        while (true)
        {
            if (position >= text.Length)
                throw new SqlError(105, $"Unclosed quotation mark after the character string '{value}'.");
            char next = text[position++];
            if (next == close)
            {
                if (Peek() != close)
                    return value.ToString();
                position++;
            }
            else if (next == '\n')
            {
                line++;
            }
            value.Append(next);
        }
    }

    static object ParseNumber(string text)
    {
        if (text.IndexOf('.') >= 0)
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        // An integer literal above int's range stays a long here, while SQL Server types such a
        // constant as decimal.
        if (long.TryParse(text, out long value) && value <= int.MaxValue)
            return (int)value;
        return value;
    }
}

class Parser
{
    static readonly HashSet<string> ReservedWords = new(
        ("SELECT FROM WHERE JOIN INNER LEFT RIGHT FULL CROSS OUTER ON AND OR NOT IN IS AS ORDER GROUP BY HAVING UNION LIKE "
        + "DISTINCT TOP NULL ASC DESC USE CREATE ALTER EXEC EXECUTE GRANT DENY REVOKE SET GO").Split(' '),
        StringComparer.OrdinalIgnoreCase);
    readonly List<Token> tokens;
    int position;

    public Parser(List<Token> tokens) => this.tokens = tokens;

    public int CurrentLine => Current.Line;

    Token Current => tokens[position];

    bool AtName => At(TokenKind.QuotedIdentifier) || At(TokenKind.Identifier) && !ReservedWords.Contains(Current.Text);

    public bool AtEndOfBatch()
    {
        while (Is(";"))
            position++;
        return At(TokenKind.End);
    }

    public Statement ParseStatement()
    {
        if (Is("SELECT"))
            return ParseSelect().Execute;
        Action<QueryContext> command = ParseCommand();
        return context =>
        {
            command(context);
            return -1;
        };
    }

    Action<QueryContext> ParseCommand()
    {
        if (Accept("USE"))
        {
            string database = ParseName();
            return context => Sql.Use(context, database);
        }
        if (Accept("EXEC") || Accept("EXECUTE"))
            return ParseExecute();
        if (Accept("CREATE"))
            return ParseCreate();
        if (Accept("ALTER"))
            return ParseAlter();
        if (Is("GRANT") || Is("DENY"))
            return ParseGrant();
        throw SyntaxError();
    }

    bool At(TokenKind kind) => Current.Kind == kind;

    string TextAhead(int offset) => position + offset < tokens.Count ? tokens[position + offset].Text : "";

    string Take() => tokens[position++].Text;

    bool Is(string word) => (Current.Kind is TokenKind.Identifier or TokenKind.Operator) && string.Equals(Current.Text, word, StringComparison.OrdinalIgnoreCase);

    bool Accept(string word)
    {
        if (!Is(word))
            return false;
        position++;
        return true;
    }

    void Expect(string word)
    {
        if (!Accept(word))
            throw SyntaxError();
    }

    SqlError SyntaxError()
    {
        Token near = At(TokenKind.End) && position > 0 ? tokens[position - 1] : Current;
        return new SqlError(102, $"Incorrect syntax near '{near.Text}'.");
    }

    string ParseName()
    {
        if (!AtName)
            throw SyntaxError();
        return Take();
    }

    // A part left out, as in master..sysdatabases, is "".
    List<string> ParseNameParts()
    {
        var parts = new List<string> { ParseName() };
        while (Accept("."))
            parts.Add(Is(".") ? "" : ParseName());
        return parts;
    }

    List<T> ParseList<T>(Func<T> parseItem)
    {
        var items = new List<T> { parseItem() };
        while (Accept(","))
            items.Add(parseItem());
        return items;
    }

    // EXEC procedure [argument, ...]; a named argument (@name = value) counts by position.
    Action<QueryContext> ParseExecute()
    {
        string procedure = ParseNameParts().Last();
        var arguments = new List<Expression>();
        if (Current.Kind is TokenKind.String or TokenKind.Number or TokenKind.Variable)
        {
            arguments = ParseList(() =>
            {
                // The @name = part is skipped, so the value binds by position. SQL Server binds a
                // named argument to the parameter of that name.
                if (At(TokenKind.Variable) && TextAhead(1) == "=")
                    position += 2;
                return ParsePrimary();
            });
        }
        return context => Sql.RunProcedure(context, procedure, arguments.Select(argument => Evaluator.Evaluate(context, argument)).ToList());
    }

    Action<QueryContext> ParseCreate()
    {
        if (Accept("DATABASE"))
        {
            string name = ParseName();
            return context => context.Catalog.CreateDatabase(name);
        }
        if (Accept("LOGIN"))
            return ParseCreateLogin();
        if (Accept("USER"))
        {
            string user = ParseName();
            string login = user;
            if (Accept("FOR") || Accept("FROM"))
            {
                Expect("LOGIN");
                login = ParseName();
            }
            Dictionary<string, Expression> options = ParseOptions();
            return context => context.Catalog.CreateUser(context.CurrentDatabase, user, login, Sql.OptionText(context, options, "DEFAULT_SCHEMA"));
        }
        bool role = Accept("ROLE");
        if (role || Accept("SCHEMA"))
        {
            string name = ParseName();
            string owner = Accept("AUTHORIZATION") ? ParseName() : null;
            if (role)
                return context => context.CurrentDatabase.CreateRole(name, owner);
            return context => context.CurrentDatabase.CreateSchema(name, owner);
        }
        Expect("TABLE");
        List<string> table = ParseNameParts();
        // The catalog keeps only the table's name, not its columns.
        if (!Is("("))
            throw SyntaxError();
        int depth = 0;
        do
        {
            if (At(TokenKind.End))
                throw SyntaxError();
            if (Is("("))
                depth++;
            else if (Is(")"))
                depth--;
            position++;
        } while (depth > 0);
        return context => context.Catalog.CreateTable(context.CurrentDatabase, table);
    }

    Action<QueryContext> ParseCreateLogin()
    {
        string name = ParseName();
        bool windows = Accept("FROM");
        if (windows)
            Expect("WINDOWS");
        Dictionary<string, Expression> options = ParseOptions();
        if (!windows && !options.ContainsKey("PASSWORD"))
            throw SyntaxError();
        return context =>
        {
            string password = windows ? null : Sql.OptionText(context, options, "PASSWORD");
            string defaultDatabase = Sql.OptionText(context, options, "DEFAULT_DATABASE");
            context.Catalog.CreateLogin(name, windows ? "U" : "S", password, defaultDatabase);
        };
    }

    // [WITH name = value [HASHED] [MUST_CHANGE], ...]
    Dictionary<string, Expression> ParseOptions()
    {
        var options = new Dictionary<string, Expression>(StringComparer.OrdinalIgnoreCase);
        if (!Accept("WITH"))
            return options;
        do
        {
            string name = ParseName();
            Expect("=");
            options[name] = ParsePrimary();
            // HASHED and MUST_CHANGE are accepted and ignored, so the password is stored as
            // written. In SQL Server, HASHED marks the value as an already hashed password.
            Accept("HASHED");
            Accept("MUST_CHANGE");
        } while (Accept(","));
        return options;
    }

    Action<QueryContext> ParseAlter()
    {
        if (Accept("LOGIN"))
        {
            string name = ParseName();
            bool disable = !Accept("ENABLE");
            if (disable)
                Expect("DISABLE");
            return context => context.Catalog.AlterLogin(name, disable);
        }
        Expect("AUTHORIZATION");
        Expect("ON");
        Expect("SCHEMA");
        Expect("::");
        string schema = ParseName();
        Expect("TO");
        string principal = ParseName();
        return context => context.CurrentDatabase.AlterSchemaOwner(schema, principal);
    }

    // GRANT|DENY permission, ... [ON [class::]securable] TO principal, ... [WITH GRANT OPTION]
    // [CASCADE] [AS principal]
    Action<QueryContext> ParseGrant()
    {
        bool deny = Accept("DENY");
        if (!deny)
            Expect("GRANT");
        List<string> permissions = ParseList(() =>
        {
            var words = new List<string>();
            while (At(TokenKind.Identifier) && !Is("ON") && !Is("TO"))
                words.Add(Take().ToUpperInvariant());
            if (words.Count == 0)
                throw SyntaxError();
            return string.Join(" ", words);
        });
        string securableClass = null;
        List<string> securable = null;
        if (Accept("ON"))
        {
            securableClass = "OBJECT";
            if (TextAhead(1) == "::")
            {
                securableClass = ParseName().ToUpperInvariant();
                position++;
                if (securableClass is not ("OBJECT" or "SCHEMA" or "DATABASE"))
                    throw new SqlError(102, $"Incorrect syntax near '{securableClass}'.");
            }
            securable = ParseNameParts();
        }
        Expect("TO");
        List<string> principals = ParseList(ParseName);
        bool withGrantOption = Accept("WITH");
        if (withGrantOption)
        {
            Expect("GRANT");
            Expect("OPTION");
        }
        Accept("CASCADE");
        // The AS principal is read and dropped here, while SQL Server performs the grant under
        // that principal's rights.
        if (Accept("AS"))
            ParseName();
        return context =>
        {
            foreach (string principal in principals)
            {
                foreach (string permission in permissions)
                    context.Catalog.Grant(context.CurrentDatabase, permission, securableClass, securable, principal, deny, withGrantOption);
            }
        };
    }

    // SELECT item, ... [FROM table [alias] [[INNER] JOIN table [alias] ON condition] ...] [WHERE condition]
    SelectStatement ParseSelect()
    {
        Expect("SELECT");
        var select = new SelectStatement();
        select.Items.AddRange(ParseList(ParseSelectItem));
        // Only the item list, FROM with inner joins, and WHERE are accepted. DISTINCT, TOP, outer
        // and cross joins, GROUP BY and ORDER BY, all of which SQL Server accepts, fail here as
        // syntax errors or unbound names.
        if (Accept("FROM"))
        {
            do
            {
                var table = new TableReference { Name = ParseNameParts() };
                Accept("AS");
                table.Alias = AtName ? Take() : null;
                if (select.From.Count > 0)
                {
                    Expect("ON");
                    table.JoinCondition = ParseExpression();
                }
                select.From.Add(table);
            } while (AcceptJoin());
        }
        if (Accept("WHERE"))
            select.Where = ParseExpression();
        return select;
    }

    SelectItem ParseSelectItem()
    {
        if (Accept("*"))
            return new SelectItem { Expression = new Expression { Kind = ExpressionKind.Star } };
        if ((Current.Kind is TokenKind.Identifier or TokenKind.QuotedIdentifier) && TextAhead(1) == "." && TextAhead(2) == "*")
        {
            var star = new Expression { Kind = ExpressionKind.Star, Qualifier = Take() };
            position += 2;
            return new SelectItem { Expression = star };
        }
        var item = new SelectItem { Expression = ParseExpression() };
        if (Accept("AS") || At(TokenKind.String) || AtName)
        {
            if (!At(TokenKind.String) && !AtName)
                throw SyntaxError();
            item.Alias = Take();
        }
        return item;
    }

    bool AcceptJoin()
    {
        if (!Accept("INNER"))
            return Accept("JOIN");
        Expect("JOIN");
        return true;
    }

    static Expression Binary(string operation, Expression left, Expression right) => new() { Kind = ExpressionKind.Binary, Name = operation, Arguments = { left, right } };

    Expression ParseExpression()
    {
        Expression left = ParseAnd();
        while (Accept("OR"))
            left = Binary("OR", left, ParseAnd());
        return left;
    }

    Expression ParseAnd()
    {
        Expression left = ParseComparison();
        while (Accept("AND"))
            left = Binary("AND", left, ParseComparison());
        return left;
    }

    Expression ParseComparison()
    {
        Expression left = ParsePrimary();
        // Only = and <> compare here. SQL Server also has <, >, <=, >=, LIKE, IS NULL, NOT and
        // arithmetic operators.
        if (At(TokenKind.Operator) && (Current.Text == "=" || Current.Text == "<>"))
            return Binary(Take(), left, ParsePrimary());
        if (!Accept("IN"))
            return left;
        Expect("(");
        var test = new Expression { Kind = ExpressionKind.In, Arguments = { left } };
        test.Arguments.AddRange(ParseList(ParsePrimary));
        Expect(")");
        return test;
    }

    Expression ParsePrimary()
    {
        if (Current.Kind is TokenKind.String or TokenKind.Number)
            return new Expression { Kind = ExpressionKind.Literal, Value = tokens[position++].Value };
        if (At(TokenKind.Variable))
            return new Expression { Kind = ExpressionKind.Parameter, Name = Take() };
        if (Accept("NULL"))
            return new Expression { Kind = ExpressionKind.Literal };
        if (Accept("("))
        {
            Expression inner = ParseExpression();
            Expect(")");
            return inner;
        }
        if (Accept("CAST"))
            return ParseCast();
        if (At(TokenKind.Identifier) && TextAhead(1) == "(")
        {
            var function = new Expression { Kind = ExpressionKind.Function, Name = Take().ToUpperInvariant() };
            Expect("(");
            if (!Is(")"))
                function.Arguments.AddRange(ParseList(ParseExpression));
            Expect(")");
            return function;
        }
        List<string> parts = ParseNameParts();
        if (parts.Count > 2)
            throw SyntaxError();
        return new Expression { Kind = ExpressionKind.Column, Name = parts.Last(), Qualifier = parts.Count > 1 ? parts[0] : null };
    }

    // CAST(expression AS type[(length|max)]); the length is 30 by default.
    Expression ParseCast()
    {
        Expect("(");
        var cast = new Expression { Kind = ExpressionKind.Cast, CastLength = 30, Arguments = { ParseExpression() } };
        Expect("AS");
        cast.CastType = ParseName().ToLowerInvariant();
        if (Accept("("))
        {
            if (Accept("max"))
                cast.CastLength = int.MaxValue;
            else if (At(TokenKind.Number))
                cast.CastLength = Convert.ToInt32(tokens[position++].Value);
            else
                throw SyntaxError();
            Expect(")");
        }
        Expect(")");
        return cast;
    }
}

class SelectStatement
{
    public readonly List<SelectItem> Items = new();
    public readonly List<TableReference> From = new();
    public Expression Where;

    public long Execute(QueryContext context)
    {
        var sources = new List<Source>();
        var evaluator = new Evaluator(context, sources);
        // Each combined row holds one row of every table joined so far.
        var rows = new List<object[][]> { new object[0][] };
        foreach (TableReference reference in From)
        {
            Table table = context.Catalog.FindView(reference.Name, context.Session.Database) ?? throw new SqlError(208, $"Invalid object name '{string.Join(".", reference.Name)}'.");
            sources.Add(new Source { Alias = reference.Alias ?? reference.Name.Last(), Table = table });
            RowValue condition = reference.JoinCondition == null ? null : evaluator.Compile(reference.JoinCondition, out _);
            rows = rows.SelectMany(combined => table.Rows.Select(row => combined.Concat(new[] { row }).ToArray()))
                .Where(combined => condition == null || condition(combined) is true)
                .ToList();
        }
        if (Where != null)
        {
            RowValue where = evaluator.Compile(Where, out _);
            rows = rows.Where(combined => where(combined) is true).ToList();
        }
        var names = new List<string>();
        var types = new List<ColumnType>();
        var values = new List<RowValue>();
        foreach (SelectItem item in Items)
        {
            Expression expression = item.Expression;
            if (expression.Kind != ExpressionKind.Star)
            {
                values.Add(evaluator.Compile(expression, out ColumnType type));
                types.Add(type);
                names.Add(item.Alias ?? (expression.Kind == ExpressionKind.Column ? expression.Name : ""));
                continue;
            }
            int before = values.Count;
            for (int sourceIndex = 0; sourceIndex < sources.Count; sourceIndex++)
            {
                Table table = sources[sourceIndex].Table;
                if (expression.Qualifier != null && !SqlValue.Equal(sources[sourceIndex].Alias, expression.Qualifier))
                    continue;
                for (int columnIndex = 0; columnIndex < table.Columns.Length; columnIndex++)
                {
                    names.Add(table.Columns[columnIndex]);
                    types.Add(table.Types[columnIndex]);
                    values.Add(Evaluator.ReadColumn(sourceIndex, columnIndex));
                }
            }
            if (values.Count == before)
                throw new SqlError(4104, $"The multi-part identifier \"{expression.Qualifier}\" could not be bound.");
        }
        List<object[]> result = rows.Select(combined => values.Select(value => value(combined)).ToArray()).ToList();
        context.Output?.SendRows(names.ToArray(), types.ToArray(), result);
        return result.Count;
    }
}

/// <summary>
/// Compiles expressions over a query's sources; a comparison with NULL is neither true nor false.
/// </summary>
class Evaluator
{
    readonly QueryContext context;
    readonly List<Source> sources;

    public Evaluator(QueryContext context, List<Source> sources)
    {
        this.context = context;
        this.sources = sources;
    }

    public static object Evaluate(QueryContext context, Expression expression) => new Evaluator(context, new List<Source>()).Compile(expression, out _)(new object[0][]);

    public RowValue Compile(Expression expression, out ColumnType type)
    {
        type = ColumnType.Bit; // of IN, AND, OR and comparisons
        switch (expression.Kind)
        {
            case ExpressionKind.Literal:
                object literal = expression.Value;
                type = SqlValue.TypeOf(literal);
                return row => literal;
            case ExpressionKind.Parameter:
                if (!context.Parameters.TryGetValue(expression.Name, out object parameter))
                    throw new SqlError(137, $"Must declare the scalar variable \"{expression.Name}\".");
                type = SqlValue.TypeOf(parameter);
                return row => parameter;
            case ExpressionKind.Column:
                return CompileColumn(expression, out type);
        }
        RowValue[] arguments = expression.Arguments.Select(argument => Compile(argument, out _)).ToArray();
        switch (expression.Kind)
        {
            case ExpressionKind.Function:
                return CompileFunction(expression, arguments, out type);
            case ExpressionKind.Cast:
                return CompileCast(expression, arguments[0], out type);
            case ExpressionKind.In:
                return row =>
                {
                    object value = arguments[0](row);
                    if (value == null)
                        return null;
                    return arguments.Skip(1).Any(argument => SqlValue.Compare(value, argument(row)) == 0);
                };
        }
        return CompileBinary(expression.Name, arguments[0], arguments[1]);
    }

    public static RowValue ReadColumn(int sourceIndex, int columnIndex) => row => row[sourceIndex][columnIndex];

    RowValue CompileColumn(Expression column, out ColumnType type)
    {
        string qualifier = column.Qualifier;
        if (qualifier != null && !sources.Any(source => SqlValue.Equal(source.Alias, qualifier)))
            throw new SqlError(4104, $"The multi-part identifier \"{qualifier}.{column.Name}\" could not be bound.");
        int sourceIndex = -1;
        int columnIndex = -1;
        for (int k = 0; k < sources.Count; k++)
        {
            if (qualifier != null && !SqlValue.Equal(sources[k].Alias, qualifier))
                continue;
            int found = Array.FindIndex(sources[k].Table.Columns, name => SqlValue.Equal(name, column.Name));
            if (found < 0)
                continue;
            if (sourceIndex >= 0)
                throw new SqlError(209, $"Ambiguous column name '{column.Name}'.");
            sourceIndex = k;
            columnIndex = found;
        }
        if (sourceIndex < 0)
            throw new SqlError(207, $"Invalid column name '{column.Name}'.");
        type = sources[sourceIndex].Table.Types[columnIndex];
        return ReadColumn(sourceIndex, columnIndex);
    }

    // AND, OR, = or <>; both sides are always evaluated.
    static RowValue CompileBinary(string operation, RowValue left, RowValue right)
    {
        if (operation == "AND")
            return row => And(left(row), right(row));
        if (operation == "OR")
            return row => Or(left(row), right(row));
        bool equal = operation == "=";
        return row =>
        {
            int? comparison = SqlValue.Compare(left(row), right(row));
            if (comparison == null)
                return null;
            return (comparison == 0) == equal;
        };
    }

    static object And(object left, object right)
    {
        if (left is false || right is false)
            return false;
        if (left is true && right is true)
            return true;
        return null;
    }

    static object Or(object left, object right)
    {
        if (left is true || right is true)
            return true;
        if (left is false && right is false)
            return false;
        return null;
    }

    static RowValue UnlessNull(RowValue operand, Func<object, object> convert) => row =>
    {
        object value = operand(row);
        return value == null ? null : convert(value);
    };

    static RowValue CompileCast(Expression cast, RowValue operand, out ColumnType type)
    {
        string typeName = cast.CastType;
        int length = cast.CastLength;
        // Only character types, bit and names ending in int convert here. Other SQL Server types,
        // such as decimal, datetime or varbinary, give error 243.
        if (typeName.Contains("char") || typeName == "sysname")
        {
            type = ColumnType.NVarChar;
            return UnlessNull(operand, value =>
            {
                string text = SqlValue.ToText(value);
                return text.Length > length ? text.Substring(0, length) : text;
            });
        }
        if (typeName == "bit")
        {
            type = ColumnType.Bit;
            // A string such as 'true' fails here with error 245, while SQL Server converts 'TRUE'
            // and 'FALSE' to bit.
            return UnlessNull(operand, value => SqlValue.ToNumber(value) != 0);
        }
        if (!typeName.EndsWith("int"))
            throw new SqlError(243, $"Type {typeName} is not a defined system type.");
        // Every name ending in int other than bigint yields an int here. So tinyint and smallint
        // neither narrow the type nor raise the overflow error SQL Server gives for out-of-range
        // values.
        bool bigint = typeName == "bigint";
        type = bigint ? ColumnType.BigInt : ColumnType.Int;
        return UnlessNull(operand, value => bigint ? (object)(long)SqlValue.ToNumber(value) : (int)SqlValue.ToNumber(value));
    }

    RowValue CompileFunction(Expression function, RowValue[] arguments, out ColumnType type)
    {
        type = ColumnType.NVarChar;
        if (function.Name == "LEFT")
        {
            RequireArguments(function, 2);
            return row =>
            {
                string text = SqlValue.ToText(arguments[0](row));
                object length = arguments[1](row);
                if (text == null || length == null)
                    return null;
                return text.Substring(0, Math.Min(text.Length, (int)SqlValue.ToNumber(length)));
            };
        }
        if (function.Name != "SERVERPROPERTY")
            throw new SqlError(195, $"'{function.Name}' is not a recognized built-in function name.");
        RequireArguments(function, 1);
        if (function.Arguments[0].Kind is not (ExpressionKind.Literal or ExpressionKind.Parameter))
            throw new SqlError(8116, "Argument data type is invalid for argument 1 of serverproperty function.");
        // These are fixed answers. SQL Server reports the version, edition and level actually
        // installed.
        object property = SqlValue.ToText(arguments[0](null))?.ToLowerInvariant() switch
        {
            "productversion" => context.Catalog.Version,
            "engineedition" => 3,
            "edition" => "Developer Edition (64-bit)",
            "productlevel" => "RTM",
            "servername" or "machinename" => Environment.MachineName,
            _ => null
        };
        type = SqlValue.TypeOf(property);
        return row => property;
    }

    static void RequireArguments(Expression function, int count)
    {
        if (function.Arguments.Count != count)
            throw new SqlError(174, $"The {function.Name.ToLowerInvariant()} function requires {count} argument(s).");
    }
}

/// <summary>
/// How values convert and compare: text without case or trailing spaces, the rest as numbers.
/// </summary>
static class SqlValue
{
    public static ColumnType TypeOf(object value) => value switch
    {
        int or short or byte => ColumnType.Int,
        long => ColumnType.BigInt,
        bool => ColumnType.Bit,
        byte[] => ColumnType.VarBinary,
        _ => ColumnType.NVarChar // text, decimals and NULL
    };

    public static string ToText(object value) => value switch
    {
        null => null,
        string text => text,
        bool flag => flag ? "1" : "0",
        byte[] bytes => "0x" + string.Concat(bytes.Select(b => b.ToString("X2"))),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)
    };

    public static decimal ToNumber(object value)
    {
        if (value is byte[])
            throw new SqlError(206, "Operand type clash: varbinary is incompatible with int");
        if (value is not string text)
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        if (decimal.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number))
            return number;
        throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{text}' to data type int.");
    }

    // null if either side is NULL.
    public static int? Compare(object left, object right)
    {
        if (left == null || right == null)
            return null;
        // Text always compares case-insensitively and ordinally here. SQL Server compares by the
        // collation in effect, which may be case- or accent-sensitive.
        if (left is string leftText && right is string rightText)
            return string.Compare(leftText.TrimEnd(), rightText.TrimEnd(), StringComparison.OrdinalIgnoreCase);
        if (left is byte[] leftBytes && right is byte[] rightBytes)
        {
            int difference = leftBytes.Zip(rightBytes, (a, b) => a - b).FirstOrDefault(d => d != 0);
            return difference != 0 ? difference : leftBytes.Length - rightBytes.Length;
        }
        return ToNumber(left).CompareTo(ToNumber(right));
    }

    public static bool Equal(object left, object right) => Compare(left, right) == 0;
}

/// <summary>
/// Runs batches and procedures.
/// </summary>
static class Sql
{
    /// <summary>
    /// Parses the whole batch first, so a syntax error runs none of it. An error gets the line of the
    /// statement it comes from.
    /// </summary>
    public static void Run(QueryContext context, string batch)
    {
        int line = 1;
        try
        {
            var parser = new Parser(Lexer.Tokenize(batch));
            var statements = new List<(int Line, Statement Statement)>();
            while (!parser.AtEndOfBatch())
            {
                line = parser.CurrentLine;
                statements.Add((line, parser.ParseStatement()));
            }
            foreach ((int statementLine, Statement statement) in statements)
            {
                line = statementLine;
                long rowCount = statement(context);
                context.Output?.SendDone(rowCount);
            }
        }
        catch (SqlError error)
        {
            if (error.Line == 0)
                error.Line = line;
            throw;
        }
    }

    public static void RunProcedure(QueryContext context, string name, List<object> arguments)
    {
        string Argument(int index)
        {
            if (index >= arguments.Count)
                throw new SqlError(201, $"Procedure or function '{name}' expects parameter {index + 1}, which was not supplied.");
            return SqlValue.ToText(arguments[index]);
        }

        // Only these two system procedures exist here. Every other name, which SQL Server would
        // run, gives error 2812.
        switch (name.ToLowerInvariant())
        {
            case "sp_addsrvrolemember":
                context.Catalog.AddServerRoleMember(Argument(0), Argument(1));
                break;
            case "sp_addrolemember":
                context.CurrentDatabase.AddRoleMember(Argument(0), Argument(1));
                break;
            default:
                throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        }
    }

    // A bare name, as in DEFAULT_DATABASE = [Sales], stands for itself.
    public static string OptionText(QueryContext context, Dictionary<string, Expression> options, string name)
    {
        if (!options.TryGetValue(name, out Expression option))
            return null;
        return option.Kind == ExpressionKind.Column ? option.Name : SqlValue.ToText(Evaluator.Evaluate(context, option));
    }

    public static void Use(QueryContext context, string name)
    {
        Database database = context.Catalog.FindDatabase(name) ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        string oldDatabase = context.Session.Database;
        context.Session.Database = database.Name;
        context.Output?.SendDatabaseChange(database.Name, oldDatabase);
    }
}
