// Stand-in for the provider runtime's ParserBehavior: what the SQL statement parser accepts.
using System;

namespace Devart.Common
{
  [Flags]
  public enum ParserBehavior
  {
    Default = 0,
    SupportAll = -1
  }
}
