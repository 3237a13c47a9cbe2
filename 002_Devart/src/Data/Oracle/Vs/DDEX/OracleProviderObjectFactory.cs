/*
 * Hands out Oracle-specific connection UI, properties and support objects when asked for those
 * three base types, and passes every other type request to the ADO.NET factory.
 */
using System;
using System.Data.Common;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Microsoft.VisualStudio.Data;

namespace Devart.Data.Oracle.Vs.DDEX
{
  [Guid("E9E1B6A3-544F-49D2-9D15-A29B0B2BD6F5")]
  class OracleProviderObjectFactory : AdoDotNetProviderObjectFactory
  {
    public OracleProviderObjectFactory()
    {
    }

    public override object CreateObject(Type objType)
    {
      if (objType == typeof(DataConnectionUIControl))
      {
        return new OracleConnectionUIControl();
      }
      else if (objType == typeof(DataConnectionProperties))
      {
        return new OracleConnectionProperties();
      }
      else if (objType == typeof(DataConnectionSupport))
      {
        return new OracleConnectionSupport();
      }

      // Types are compared exactly, so a request for a subclass of these bases also lands here.
      return base.CreateObject(objType);
    }
  }
}
