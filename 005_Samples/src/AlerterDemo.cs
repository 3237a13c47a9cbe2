/*
 * Describes the OracleAlerter sample to the Demo base class, giving its name, its short and full
 * text, and an embedded bitmap resource name. It builds the sample's control by casting the
 * supplied connection to OracleConnection, so any other connection type makes that cast throw
 * InvalidCastException.
 */
using System.Windows.Forms;
using Devart.Data.Oracle;
using Samples;


namespace Samples
{
  public class AlerterDemo : Demo
  {
    #region Fields

    const string descriptionShort = @"This sample shows how to transfer messages between connections or client applications with the OracleAlerter component.";
    const string descriptionFull = @"This sample shows how to transfer messages between connections or client applications with the OracleAlerter component.";

    #endregion


    #region Constructors

    public AlerterDemo() : base("Alerter", descriptionShort, descriptionFull, "Samples.Alerter.Alerter.bmp") { }

    #endregion


    #region Methods

    protected override BaseDemoControl CreateDemoControl(System.Data.IDbConnection connection) {
      return new AlerterDemoControl((OracleConnection)connection);
    }

    #endregion

  }

}
