/*
 * Designer for OracleAlerter components: after base initialization it registers a
 * ComponentEventMonitor for the alerter's public Connection property and turns on the shared
 * Utils.DesignMode flag.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Devart.Common;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
  public class OracleAlerterDesigner : CRComponentDesigner
  {
    ComponentEventMonitor cm;

    public override void Initialize(IComponent component)
    {
      base.Initialize(component);

      // DeclaredOnly finds Connection only if OracleAlerter itself declares it; an inherited
      // property would yield null.
      cm = ComponentEventMonitor.RegisterEvent(ccs, typeof(OracleAlerter), false, 
            typeof(OracleAlerter).GetProperty("Connection", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly));

      Common.Utils.DesignMode = true;
    }
  }
}
