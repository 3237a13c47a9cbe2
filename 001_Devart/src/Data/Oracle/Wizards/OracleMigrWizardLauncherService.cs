/*
 * Creates a MigrationWizard for the given application object and shows it for the designer host,
 * project and document name passed in.
 */
using Devart.Data.Oracle;
using Devart.Common;
using Devart.Common.Design;
using System.ComponentModel.Design;

namespace Devart.Data.Oracle.Wizards
{
  public class OracleMigrWizardLauncherService
  {
    public static void ActivateMigrationWizard(object application, IDesignerHost designerHost, IIdeProject project, string documentName)
    {
      MigrationWizard wiz = new MigrationWizard(application);
      wiz.ShowWizard(designerHost, project, documentName);
    }
  }
}
