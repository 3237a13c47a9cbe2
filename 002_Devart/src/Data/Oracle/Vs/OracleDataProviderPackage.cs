using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;
using Devart.Data.Oracle.Vs.DDEX;
using Devart.Common.Vs;
using Devart.Common;
using Devart.Data.Oracle.Addin;
using Devart.Common.Addin;

namespace Devart.Data.Oracle.Vs
{
  /// <summary>
  /// This is the class that implements the package exposed by this assembly.
  /// </summary>
  ///
  /// <remarks>
  /// The minimum requirement for a class to be considered a valid package for
  /// Visual Studio is to implement the IVsPackage interface and register
  /// itself with the shell. In addition, some types of menus need the ability
  /// to communicate between the menu and the package. This can be done by
  /// using the Package class
  /// </remarks>
  [Guid ("7A24CFC5-F408-4574-8B07-078DFE413305")]
  [ComVisible (true)]
  [DefaultRegistryRoot ("Microsoft\\VisualStudio\\8.0")]
  [PackageRegistration (UseManagedResourcesOnly = true)]
  [ProvideMenuResource (1000, 1)]
  [ProvideLoadKey ("Standard", "5.00", "dotConnect for Oracle", "Devart", 1006)]
  [ProvideService (typeof (OracleProviderObjectFactory),
    ServiceName = "dotConnect for Oracle Provider Object Factory")]
  internal class OracleDataProviderPackage : ShellPackage
  {
    #region Init

    /// <summary>
    /// Default constructor of the package.
    /// Inside this method you can place any initialization code that does not
    /// require any Visual Studio service because at this point the package object 
    /// is created but not sited yet inside Visual Studio environment. The place
    /// to do all the other initialization is the Initialize method.
    /// </summary>
    public OracleDataProviderPackage()
    {
    }

    /// <summary>
    /// The factory service and the helper are set up before base.Initialize, so both exist when the
    /// base class starts its own setup.
    /// </summary>
    protected override void Initialize()
    {
      ((IServiceContainer)this).AddService(typeof (OracleProviderObjectFactory), CreateService, true);
      // This may be null if the automation object isn't available yet; the AddinHelper getter
      // retries.
      DTE = (DTE)GetService(typeof (DTE));
      CAddinHelper = new OracleAddin(DTE);
      base.Initialize();

      OleMenuCommandService mcs =
        GetService(typeof (IMenuCommandService)) as OleMenuCommandService;
      // Without a command service the package still loads, but neither About nor Feedback is
      // registered.
      if (null != mcs)
        {
          // Each id must match its entry in the menu resource under the same command-set GUID, or
          // the menu item never reaches this handler.
          MenuCommand menuItem = new MenuCommand(OnAbout,
                                                 new CommandID(GuidVsPackageCmdSet,
                                                    40976));
          mcs.AddCommand(menuItem);

          menuItem = new MenuCommand(MenuItemCallback,
                                                 new CommandID(GuidVsPackageCmdSet,
                                                           40992));

          mcs.AddCommand(menuItem);
        }

    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs when the service is first requested; any other type yields null.
    /// </summary>
    private object CreateService(IServiceContainer container, Type serviceType)
    {
      if (serviceType == typeof (OracleProviderObjectFactory))
        return new OracleProviderObjectFactory();

      return null;
    }

    private void OnAbout(object sender, EventArgs arguments)
    {
      ((OracleAddin)CAddinHelper).DoAbout();
    }

    private void MenuItemCallback(object sender, EventArgs arguments)
    {
      ((OracleAddin) CAddinHelper).DoSendFeedback();
    }

    #endregion

    #region Properties

    protected override AddinHelperBase AddinHelper
    {
      get
      {
        // Rebuilds the helper once a DTE can be obtained; while none is available, each read
        // creates a new helper.
        if (CAddinHelper.Dte == null)
          {
            DTE = (DTE)GetService(typeof (DTE));
            CAddinHelper = new OracleAddin(DTE);
          }
        return CAddinHelper;
      }
    }

    protected override string ProviderName
    {
      get
      {
        return "Devart dotConnect for Oracle";
      }
    }

    protected override string ProviderDetails
    {
      get
      {
        return "Devart dotConnect for Oracle\r\n" +
          "Copyright 2002 - 2008 Devart. All rights reserved.\r\n" +
          "Web: www.vendor.example/dotconnect/oracle\r\n" +
          "Support: support@vendor.example";
      }
    }

    protected override string ProviderID
    {
      get
      {
        // This is a version string, not a GUID.
        return "5.0.16.0";
      }
    }

    protected override Guid GuidVsPackageCmdSet
    {
      get
      {
        return new Guid("96F2727F-B6AC-24EA-1D4D-FEAA14DE530B");
      }
    }

    #endregion
  }
}
