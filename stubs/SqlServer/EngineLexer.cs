// SQL Server stand-in: splits T-SQL text into tokens for the engine's parser (EngineParse.cs) and translator.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServer
{
    enum TokenKind { Word, Quoted, String, Number, Binary, Variable, Symbol }

    /// <summary>One token: a word (keyword, name, #temp), a [quoted] or "quoted" name, a string literal (N'..' too,
    /// Text is its value), a number, a 0x binary literal, an @variable or @@function, or a symbol.</summary>
    class Token
    {
        public TokenKind Kind;
        public string Text;
        public bool Unicode;

        public bool Is(string word)
        {
            return Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSymbol(string symbol)
        {
            return Kind == TokenKind.Symbol && Text == symbol;
        }

        /// <summary>A name: a word or a quoted name.</summary>
        public bool IsName
        {
            get { return Kind == TokenKind.Word || Kind == TokenKind.Quoted; }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    static class Lexer
    {
        /// <summary>
        /// SQL Server also has the compound operators %=, &amp;=, ^= and |=. None of them is listed
        /// here, so each is split into two symbols.
        /// </summary>
        static readonly string[] TwoCharSymbols = { "<=", ">=", "<>", "!=", "!<", "!>", "+=", "-=", "*=", "/=" };

        public static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    // A block comment that is never closed simply runs to the end of the text
                    // here, with no error, whereas SQL Server reports a missing end comment mark.
                    int depth = 0;
                    do
                    {
                        if (sql[i] == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (sql[i] == '*' && i + 1 < sql.Length && sql[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    }
                    while (depth > 0 && i < sql.Length);
                    continue;
                }
                Token token = new Token();
                if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'')
                {
                    token.Unicode = true;
                    i++;
                    c = '\'';
                }
                if (c == '\'')
                {
                    token.Kind = TokenKind.String;
                    token.Text = Quoted(sql, ref i, '\'', '\'');
                }
                else if (c == '[')
                {
                    token.Kind = TokenKind.Quoted;
                    token.Text = Quoted(sql, ref i, '[', ']');
                }
                else if (c == '"')
                {
                    // Double-quoted text is always a name in this stub, whereas SQL Server reads
                    // it as a string literal when QUOTED_IDENTIFIER is OFF.
                    token.Kind = TokenKind.Quoted;
                    token.Text = Quoted(sql, ref i, '"', '"');
                }
                else if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    int start = i += 2;
                    while (i < sql.Length && Uri.IsHexDigit(sql[i])) i++;
                    token.Kind = TokenKind.Binary;
                    token.Text = sql.Substring(start, i - start);
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    int start = i;
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < sql.Length
                        && (char.IsDigit(sql[i + 1]) || ((sql[i + 1] == '-' || sql[i + 1] == '+') && i + 2 < sql.Length && char.IsDigit(sql[i + 2]))))
                    {
                        i += 2;
                        while (i < sql.Length && char.IsDigit(sql[i])) i++;
                    }
                    token.Kind = TokenKind.Number;
                    token.Text = sql.Substring(start, i - start);
                }
                else if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
                {
                    int start = i;
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    token.Kind = c == '@' ? TokenKind.Variable : TokenKind.Word;
                    token.Text = sql.Substring(start, i - start);
                }
                else
                {
                    token.Kind = TokenKind.Symbol;
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                    token.Text = Array.IndexOf(TwoCharSymbols, two) >= 0 ? two : c.ToString();
                    i += token.Text.Length;
                }
                tokens.Add(token);
            }
            return tokens;
        }

        static string Quoted(string sql, ref int i, char open, char close)
        {
            StringBuilder text = new StringBuilder();
            i++;
            while (true)
            {
                if (i >= sql.Length)
                {
                    throw new SqlServerError(105, "Unclosed quotation mark after the character string '" + text + "'.", 15);
                }
                if (sql[i] == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close)
                    {
                        text.Append(close);
                        i += 2;
                        continue;
                    }
                    i++;
                    return text.ToString();
                }
                text.Append(sql[i++]);
            }
        }
    }
}
