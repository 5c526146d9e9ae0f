// SQL Server stand-in: splits a T-SQL batch into its statements (T-SQL needs no semicolons) and builds the
// control flow (BEGIN ... END, IF / ELSE, WHILE) that Session runs.
using System;
using System.Collections.Generic;

namespace SqlServer
{
    /// <summary>A statement: a block (Body), an IF (Condition, Then, Else), a WHILE (Condition, Then), or a simple
    /// statement (Tokens, run by Session according to its first word).</summary>
    class Statement
    {
        public string Kind;
        public List<Token> Tokens;
        public List<Statement> Body;
        public Statement Then;
        public Statement Else;
    }

    class Parser
    {
        static readonly HashSet<string> StartWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "DECLARE", "SET", "EXEC", "EXECUTE",
            "WHILE", "CREATE", "DROP", "ALTER", "USE", "PRINT", "RETURN", "GRANT", "DENY", "REVOKE", "TRUNCATE",
            "COMMIT", "ROLLBACK", "BREAK", "CONTINUE", "RAISERROR", "GO", "MERGE", "WAITFOR", "GOTO", "SAVE"
        };

        readonly List<Token> tokens;
        int position;

        public Parser(List<Token> tokens)
        {
            this.tokens = tokens;
        }

        public static SqlServerError Syntax(Token near)
        {
            return near == null
                ? new SqlServerError(102, "Incorrect syntax near the end of the batch.", 15)
                : new SqlServerError(near.Kind == TokenKind.Word && StartWords.Contains(near.Text) ? 156 : 102,
                    (near.Kind == TokenKind.Word && StartWords.Contains(near.Text) ? "Incorrect syntax near the keyword '" : "Incorrect syntax near '") + near.Text + "'.", 15);
        }

        public List<Statement> ParseBatch()
        {
            List<Statement> statements = new List<Statement>();
            while (true)
            {
                SkipSemicolons();
                if (position >= tokens.Count)
                {
                    return statements;
                }
                statements.Add(ParseStatement());
            }
        }

        void SkipSemicolons()
        {
            while (position < tokens.Count && (tokens[position].IsSymbol(";") || tokens[position].Is("GO")))
            {
                position++;
            }
        }

        Token At(int index)
        {
            return index < tokens.Count ? tokens[index] : null;
        }

        Statement ParseStatement()
        {
            SkipSemicolons();
            Token first = At(position);
            if (first == null)
            {
                throw Syntax(null);
            }
            if (first.Is("BEGIN") && At(position + 1) != null && !At(position + 1).Is("TRAN") && !At(position + 1).Is("TRANSACTION"))
            {
                if (At(position + 1).Is("TRY") || At(position + 1).Is("DISTRIBUTED"))
                {
                    throw Syntax(At(position + 1));
                }
                position++;
                Statement block = new Statement { Kind = "BLOCK", Body = new List<Statement>() };
                while (true)
                {
                    SkipSemicolons();
                    if (At(position) == null)
                    {
                        throw Syntax(null);
                    }
                    if (At(position).Is("END"))
                    {
                        position++;
                        return block;
                    }
                    block.Body.Add(ParseStatement());
                }
            }
            if (first.Is("IF") || first.Is("WHILE"))
            {
                int end = StatementEnd(position);
                if (end == position + 1)
                {
                    throw Syntax(At(end));
                }
                Statement statement = new Statement { Kind = first.Text.ToUpperInvariant(), Tokens = tokens.GetRange(position + 1, end - position - 1) };
                position = end;
                statement.Then = ParseStatement();
                int next = position;
                while (At(next) != null && At(next).IsSymbol(";")) next++;
                if (first.Is("IF") && At(next) != null && At(next).Is("ELSE"))
                {
                    position = next + 1;
                    statement.Else = ParseStatement();
                }
                return statement;
            }
            if (first.Is("ELSE") || first.Is("END"))
            {
                throw Syntax(first);
            }
            int stop = StatementEnd(position);
            Statement simple = new Statement { Kind = "SIMPLE", Tokens = tokens.GetRange(position, stop - position) };
            position = stop;
            return simple;
        }

        /// <summary>Where the statement that starts at start ends: at a semicolon or at the next word that starts a
        /// statement outside parentheses and CASE, save where that word belongs to this statement.</summary>
        int StatementEnd(int start)
        {
            Token head = tokens[start];
            Token second = At(start + 1);
            if ((head.Is("CREATE") || head.Is("ALTER")) && second != null
                && (second.Is("PROCEDURE") || second.Is("PROC") || second.Is("VIEW") || second.Is("FUNCTION") || second.Is("TRIGGER")))
            {
                return tokens.Count;
            }
            if (head.Is("GRANT") || head.Is("DENY") || head.Is("REVOKE"))
            {
                return GrantEnd(start);
            }
            if (head.Is("BEGIN") || head.Is("COMMIT") || head.Is("ROLLBACK") || head.Is("SAVE"))
            {
                int end = start + 1;
                if (At(end) != null && (At(end).Is("TRAN") || At(end).Is("TRANSACTION") || At(end).Is("WORK"))) end++;
                if (At(end) != null && (At(end).Kind == TokenKind.Word || At(end).Kind == TokenKind.Variable) && !StartWords.Contains(At(end).Text)) end++;
                return end;
            }
            int depth = 0, caseDepth = 0;
            bool selectTaken = false, setTaken = false;
            for (int i = start + 1; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                if (token.IsSymbol("("))
                {
                    depth++;
                    continue;
                }
                if (token.IsSymbol(")"))
                {
                    depth--;
                    continue;
                }
                if (depth > 0)
                {
                    continue;
                }
                if (token.IsSymbol(";"))
                {
                    return i;
                }
                if (token.Is("CASE"))
                {
                    caseDepth++;
                    continue;
                }
                if (token.Is("END") && caseDepth > 0)
                {
                    caseDepth--;
                    continue;
                }
                if (token.Is("VALUES") || token.Is("DEFAULT"))
                {
                    selectTaken = true;
                }
                if (caseDepth > 0 || token.Kind != TokenKind.Word || !StartWords.Contains(token.Text))
                {
                    continue;
                }
                Token previous = tokens[i - 1];
                if ((previous.Is("ON") && (token.Is("DELETE") || token.Is("UPDATE"))) || (previous.Is("WITH") && token.Is("ROLLBACK")))
                {
                    continue;
                }
                if (token.Is("SELECT") && (previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT")))
                {
                    continue;
                }
                if ((token.Is("SELECT") || token.Is("EXEC") || token.Is("EXECUTE")) && head.Is("INSERT") && !selectTaken)
                {
                    selectTaken = true;
                    continue;
                }
                if (token.Is("SET") && ((head.Is("UPDATE") && !setTaken) || head.Is("ALTER")))
                {
                    setTaken = true;
                    continue;
                }
                if (token.Is("ALTER") && head.Is("ALTER") && At(i + 1) != null && At(i + 1).Is("COLUMN"))
                {
                    continue;
                }
                return i;
            }
            return tokens.Count;
        }

        /// <summary>GRANT / DENY / REVOKE: rights [ON object] TO|FROM principal [, principal] [WITH GRANT OPTION].</summary>
        int GrantEnd(int start)
        {
            int i = start + 1;
            while (i < tokens.Count && !tokens[i].Is("TO") && !tokens[i].Is("FROM")) i++;
            if (i >= tokens.Count)
            {
                throw Syntax(null);
            }
            i += 2;
            while (i + 1 < tokens.Count && tokens[i].IsSymbol(",")) i += 2;
            if (At(i) != null && At(i).Is("WITH") && At(i + 1) != null && At(i + 1).Is("GRANT")) i += 3;
            return Math.Min(i, tokens.Count);
        }
    }
}
