/*
 * Waits for shell broadcast messages until the package can supply the EnvDTE automation object,
 * then calls package.OnDteAvailable once and stops looking.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace Devart.Common.Vs
{
	class ShellBroadcastListener: IVsBroadcastMessageEvents
	{
		private ShellPackage package;
		private bool initialized;
		private object syncRoot = new object();

		public ShellBroadcastListener(ShellPackage package)
		{
			this.package = package;
		}

		#region IVsBroadcastMessageEvents Members

		public int OnBroadcastMessage(uint msg,  IntPtr wParam,  IntPtr lParam)
		{
			// The unlocked check lets later messages skip the service lookup once setup has run.
			if (!initialized)
			{
				IServiceProvider lServiceProvider = package;
				if (lServiceProvider != null)
				{
					EnvDTE.DTE lDTE = lServiceProvider.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE;
					if (lDTE != null)
					{
						// Setup waits until the automation object exists; the second check under
						// the lock ensures package.OnDteAvailable runs at most once.
						lock(syncRoot)
						{
							if (!initialized)
							{
								initialized = true;
								package.OnDteAvailable();
							}
						}
					}
				}
			}

			// Every message gets S_OK, including those that arrive before the automation object
			// exists.
			return VSConstants.S_OK;
		}
	#endregion
  }
}
