// Stand-in for the provider runtime's identifier helpers: Oracle names are upper case unless quoted.
using System.Text.RegularExpressions;

namespace Devart.Data.Oracle
{
  public static class OracleUtils
  {
    static readonly Regex Plain = new Regex(@"^[A-Z%][A-Z0-9_$#%]*$");

    /// <summary>A name needs quotes unless it is an upper-case plain identifier, or a LIKE pattern (%) of one.</summary>
    public static bool NeedQuote(string name)
    {
      return !string.IsNullOrEmpty(name) && !Plain.IsMatch(name);
    }

    public static string QuoteIfNeed(string name)
    {
      return NeedQuote(name) ? "\"" + name.Replace("\"", "\"\"") + "\"" : name;
    }

    /// <summary>A quoted name loses its quotes; an unquoted one is upper-cased, as Oracle reads it.</summary>
    public static string UnQuote(string name)
    {
      if (name != null && name.Length > 1 && name[0] == '"' && name[name.Length - 1] == '"')
        return name.Substring(1, name.Length - 2).Replace("\"\"", "\"");
      return name == null ? null : name.ToUpperInvariant();
    }
  }

  public static class OracleIdentifierQuoter
  {
    /// <summary>The name as written without quotes: plain upper-case names in lower case, others quoted.</summary>
    public static string ToUnquotedOracleName(string name)
    {
      return OracleUtils.NeedQuote(name) ? OracleUtils.QuoteIfNeed(name) : name.ToLowerInvariant();
    }
  }

  public static class OracleIdentifierRules
  {
    /// <summary>True when the name cannot be written unquoted (lower case letters, spaces and other characters).</summary>
    public static bool HasOracleTrickyCharacters(string name)
    {
      return OracleUtils.NeedQuote(name);
    }
  }
}
