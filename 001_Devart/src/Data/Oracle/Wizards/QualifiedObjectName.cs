/*
 * Schema-qualified object name with lists of related objects. The constructor creates Children
 * only, so Dependencies stays null until assigned.
 */
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using Devart.Common;
using Devart.Data.Oracle;

namespace Devart.Data.Oracle.Wizards
{
  internal class QualifiedObjectName
  {
    public string Schema;
    public string Name;
    public ArrayList Children;
    public ArrayList Dependencies;

    public QualifiedObjectName()
    {
      Children = new ArrayList();
    }

    /// <summary>
    /// A null or empty Schema yields Name alone. Schema "HR" with Name "EMP" yields "HR.EMP".
    /// </summary>
    public override string ToString()
    {
      if (Schema == null || Schema == "")
        return Name;

      return Schema + "." + Name;
    }
  }
}
