using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.Serialization;

namespace Devart.Data.Oracle.Design
{
  /// <summary>The toolbox item of OraclePackage: dropping it asks, through the package chooser, which package to place.</summary>
  [Serializable]
  public class OraclePackageToolboxItem : ToolboxItem
  {
    public OraclePackageToolboxItem() : base(typeof(OraclePackage)) { }

    protected OraclePackageToolboxItem(SerializationInfo info, StreamingContext context)
    {
      Deserialize(info, context);
    }

    protected override IComponent[] CreateComponentsCore(IDesignerHost host)
    {
      IComponent component = OraclePackageChooserForm.RunWizard(host);
      return component == null ? new IComponent[0] : new IComponent[] { component };
    }
  }
}
