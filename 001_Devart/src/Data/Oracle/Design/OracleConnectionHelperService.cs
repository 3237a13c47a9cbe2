using System;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
  /// <summary>Finds the OracleConnection components that a command or script can use.</summary>
  internal class OracleConnectionHelperService : ConnectionHelperService
  {
    public OracleConnectionHelperService(IServiceProvider provider, IIdeProject project) : base(provider, project) { }

    protected override Type ConnectionType
    {
      get { return typeof(OracleConnection); }
    }
  }

  /// <summary>Identifies this provider to the IDE's data tools.</summary>
  internal class OracleDbToolsProviderHelper
  {
    public static readonly OracleDbToolsProviderHelper Instance = new OracleDbToolsProviderHelper();

    /// <summary>The GUID under which the data tools find the provider's object factory.</summary>
    public string DbToolsProviderGuid
    {
      get { return "{E9E1B6A3-544F-49D2-9D15-A29B0B2BD6F5}"; }
    }
  }
}
