// Stand-in for the provider runtime's Utils: small helpers the design-time code calls.
using System;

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
  }
}
