/*
 * Finds the wizard launcher service type in a design assembly whose version matches this
 * assembly's file version, and exposes the Oracle data set and data table types.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Reflection;

using System.Data.Common;

using System.Security.Cryptography;
using System.Security.Permissions;
using Microsoft.Win32;

using Devart.Data.Oracle;

namespace Devart.Common.Vs
{  
  internal class OracleDesignTimeLoader
  {
    public const string ProductName = "dotConnect for Oracle";

    public static Type LoadWizardLauncherServiceType()
    {
      object[] objAttributes = typeof(OracleDesignTimeLoader).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
      // Used only when the assembly has no file version attribute.
      string sVersion = "5.0.16.0";
      if (objAttributes.Length > 0) 
      {
        sVersion = ((System.Reflection.AssemblyFileVersionAttribute)objAttributes[0]).Version;
      }
      // The version must match exactly, and Assembly.Load throws if the assembly is not found.
      Assembly designAssembly = Assembly.Load("Devart.Data.Oracle.Design ,Version=" + sVersion + ", Culture=neutral, PublicKeyToken=09af7300eec23701");
      // GetType returns null if the named type is absent.
      if (designAssembly != null)
        return designAssembly.GetType("Devart.Data.Oracle.Wizards.OraclePackWizardLauncherService");
      else
        throw new TypeLoadException();
    }

    public static Type DataSetType = typeof(OracleDataSet);

    public static Type DataTableType = typeof(OracleDataTable);
  }
}
