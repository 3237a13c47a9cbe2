using System.ComponentModel.Design;

namespace Devart.Common.Design
{
  /// <summary>The designer of command builder components.</summary>
  public class CommandBuilderDesigner : ComponentDesigner
  {
  }

  /// <summary>The designer of monitor components.</summary>
  public class DbMonitorDesigner : ComponentDesigner
  {
  }
}
