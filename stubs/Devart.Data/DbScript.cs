// Stand-in for the provider runtime's DbScript: a script component that splits its text into
// statements and runs them in order on its connection.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;

namespace Devart.Common
{
  public abstract class DbScript : Component
  {
    static readonly Regex Block = new Regex(@"^\s*(BEGIN|DECLARE|CREATE\s+(OR\s+REPLACE\s+)?(PROCEDURE|FUNCTION|PACKAGE|TRIGGER|TYPE))\b", RegexOptions.IgnoreCase);

    [DefaultValue("")]
    public string ScriptText { get; set; } = "";

    public DbConnection Connection { get; set; }

    /// <summary>Raised for a statement that fails; unless Ignore is set, Execute stops with the error.</summary>
    public event EventHandler<ScriptErrorEventArgs> Error;

    protected abstract DbCommand CreateCommand(string text);

    /// <summary>
    /// The statements of the text: each ends with ';', or, for a PL/SQL block (which holds ';'
    /// itself), with a line that holds only '/'. Quoted text is not split.
    /// </summary>
    public static IList<string> Split(string text)
    {
      List<string> statements = new List<string>();
      StringBuilder current = new StringBuilder();
      char quote = '\0';
      foreach (string line in (text ?? "").Replace("\r\n", "\n").Split('\n'))
      {
        if (line.Trim() == "/" && quote == '\0')
        {
          Add(statements, current);
          continue;
        }
        bool block = Block.IsMatch(current.ToString() + line);
        foreach (char c in line)
        {
          if (quote != '\0')
            quote = c == quote ? '\0' : quote;
          else if (c == '\'' || c == '"')
            quote = c;
          else if (c == ';' && !block)
          {
            Add(statements, current);
            continue;
          }
          current.Append(c);
        }
        current.Append('\n');
      }
      Add(statements, current);
      return statements;
    }

    static void Add(List<string> statements, StringBuilder current)
    {
      string statement = current.ToString().Trim();
      if (statement.Length > 0)
        statements.Add(statement);
      current.Length = 0;
    }

    public void Execute()
    {
      foreach (string statement in Split(ScriptText))
      {
        try
        {
          using (DbCommand command = CreateCommand(statement))
            command.ExecuteNonQuery();
        }
        catch (DbException ex)
        {
          ScriptErrorEventArgs args = new ScriptErrorEventArgs(ex);
          if (Error != null)
            Error(this, args);
          if (!args.Ignore)
            throw;
        }
      }
    }
  }

  public class ScriptErrorEventArgs : EventArgs
  {
    public ScriptErrorEventArgs(Exception exception)
    {
      Exception = exception;
    }

    public Exception Exception { get; private set; }
    public bool Ignore { get; set; }
  }
}
