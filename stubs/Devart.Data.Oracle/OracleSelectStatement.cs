// Stand-in for the provider runtime's OracleSelectStatement: parses the ORDER BY clause of a
// select text, so that it can be replaced, and writes the text back.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Devart.Common;

namespace Devart.Data.Oracle
{
  public class OracleSelectStatement
  {
    string body;

    OracleSelectStatement() { }

    public OrderByList OrderBy { get; } = new OrderByList();

    /// <summary>Splits the text at its last ORDER BY outside parentheses and quotes.</summary>
    public static OracleSelectStatement Parse(string text, ParserBehavior behavior)
    {
      OracleSelectStatement statement = new OracleSelectStatement();
      int depth = 0, orderBy = -1;
      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];
        if (c == '\'' || c == '"')
          i = Math.Max(i, text.IndexOf(c, i + 1) < 0 ? text.Length : text.IndexOf(c, i + 1));
        else if (c == '(')
          depth++;
        else if (c == ')')
          depth--;
        else if (depth == 0 && Regex.IsMatch(text.Substring(i), @"^ORDER\s+BY\b", RegexOptions.IgnoreCase) && (i == 0 || !char.IsLetterOrDigit(text[i - 1]) && text[i - 1] != '_'))
          orderBy = i;
      }
      statement.body = (orderBy < 0 ? text : text.Substring(0, orderBy)).TrimEnd();
      if (orderBy >= 0)
        foreach (string item in SplitTopLevel(Regex.Replace(text.Substring(orderBy), @"^ORDER\s+BY\s*", "", RegexOptions.IgnoreCase)))
          statement.OrderBy.Add(item, false);
      return statement;
    }

    static IEnumerable<string> SplitTopLevel(string list)
    {
      int depth = 0, start = 0;
      for (int i = 0; i <= list.Length; i++)
        if (i == list.Length || (list[i] == ',' && depth == 0))
        {
          yield return list.Substring(start, i - start).Trim();
          start = i + 1;
        }
        else if (list[i] == '(')
          depth++;
        else if (list[i] == ')')
          depth--;
    }

    public override string ToString()
    {
      return OrderBy.Count == 0 ? body : body + " ORDER BY " + string.Join(", ", OrderBy);
    }

    public class OrderByList : List<string>
    {
      /// <summary>Adds an ORDER BY item; descending adds DESC to it.</summary>
      public void Add(string expression, bool descending)
      {
        Add(descending ? expression + " DESC" : expression);
      }
    }
  }
}
