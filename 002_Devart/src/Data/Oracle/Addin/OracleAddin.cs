using System.Windows.Forms;
using Devart.Common.Addin;
using Devart.Common.Vs;
using EnvDTE;

namespace Devart.Data.Oracle.Addin
{
  /// <summary>The About and Send Feedback commands of the provider.</summary>
  internal class OracleAddin : AddinHelperBase
  {
    public const string FeedbackAddress = "mailto:support@vendor.example?subject=" + OracleDesignTimeLoader.ProductName + "%20feedback";

    public OracleAddin(DTE dte) : base(dte) { }

    /// <summary>Shows the product and the version of the provider it runs on.</summary>
    public void DoAbout()
    {
      MessageBox.Show(OracleDesignTimeLoader.ProductName + "\r\nProvider version " + typeof(OracleConnection).Assembly.GetName().Version,
        "About " + OracleDesignTimeLoader.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>Opens a feedback mail to the support address in the IDE.</summary>
    public void DoSendFeedback()
    {
      Dte.ItemOperations.Navigate(FeedbackAddress);
    }
  }
}
