// Stand-in for the provider runtime's Utils: small helpers the design-time code calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace Devart.Common
{
  public static class Utils
  {
    /// <summary>Set while the components run inside a designer.</summary>
    public static bool DesignMode { get; set; }

    public static bool IsNull(object value)
    {
      return value == null || value is DBNull;
    }

    public static bool IsEmpty(string value)
    {
      return string.IsNullOrEmpty(value);
    }

    /// <summary>The number the text holds, or 0 when it holds none.</summary>
    public static int ParseIntWith0(string value)
    {
      int result;
      return int.TryParse(value, out result) ? result : 0;
    }
  }

  /// <summary>Splits a dotted identifier into its parts; a double-quoted part keeps its dots and loses its quotes.</summary>
  public static class IdentifierSplitter
  {
    public static string[] SplitIdentifier(string identifier)
    {
      List<string> parts = new List<string>();
      StringBuilder part = new StringBuilder();
      bool quoted = false;
      for (int i = 0; i < (identifier ?? "").Length; i++)
      {
        char c = identifier[i];
        if (c == '"' && quoted && i + 1 < identifier.Length && identifier[i + 1] == '"')
          part.Append(identifier[++i]);
        else if (c == '"')
          quoted = !quoted;
        else if (c == '.' && !quoted)
        {
          parts.Add(part.ToString());
          part.Length = 0;
        }
        else
          part.Append(c);
      }
      if (part.Length > 0 || parts.Count > 0)
        parts.Add(part.ToString());
      return parts.ToArray();
    }
  }

  /// <summary>The base of the provider's commands.</summary>
  public abstract class DbCommandBase : System.Data.Common.DbCommand
  {
  }
}
