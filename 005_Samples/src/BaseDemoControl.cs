using System.Windows.Forms;

namespace Samples
{
  /// <summary>
  /// The control a demo shows in the sample browser; it fills the demo area.
  /// </summary>
  public class BaseDemoControl : UserControl
  {
    public BaseDemoControl() {
      Dock = DockStyle.Fill;
    }
  }

}
