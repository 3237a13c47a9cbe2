using System;
using Devart.Common.Addin;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.Common.Vs
{
  /// <summary>
  /// The provider's IDE package: it describes the provider, and once the IDE's automation object
  /// exists (the first shell broadcast after it does), runs the setup OnDteAvailable once.
  /// </summary>
  public abstract class ShellPackage : Package
  {
    /// <summary>The IDE's automation object, once the setup has run.</summary>
    public static object ApplicationObject;

    protected AddinHelperBase CAddinHelper;
    protected DTE DTE;
    private uint broadcastCookie;

    protected abstract AddinHelperBase AddinHelper { get; }
    protected abstract string ProviderName { get; }
    protected abstract string ProviderDetails { get; }
    protected abstract string ProviderID { get; }
    protected abstract Guid GuidVsPackageCmdSet { get; }

    protected override void Initialize()
    {
      base.Initialize();
      IVsShell shell = GetService(typeof(SVsShell)) as IVsShell;
      if (shell != null)
        shell.AdviseBroadcastMessages(new ShellBroadcastListener(this), out broadcastCookie);
    }

    /// <summary>The setup that needs the automation object: it is kept in ApplicationObject and the add-in helper is made for it.</summary>
    internal void OnDteAvailable()
    {
      ApplicationObject = ((IServiceProvider)this).GetService(typeof(DTE));
      AddinHelperBase helper = AddinHelper;
    }
  }
}
