// Stand-in for the provider runtime's OracleException: the error that the server replacement
// reports, with Oracle's error number in Code.
using System;
using System.Data.Common;

namespace Devart.Data.Oracle
{
  public class OracleException : DbException
  {
    public OracleException(int code, string message) : this(code, message, null) { }

    public OracleException(int code, string message, Exception innerException)
      : base(message, innerException)
    {
      Code = code;
    }

    public int Code { get; private set; }

    public override int ErrorCode { get { return Code; } }
  }
}
