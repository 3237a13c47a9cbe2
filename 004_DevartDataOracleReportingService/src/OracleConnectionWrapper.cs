using Microsoft.ReportingServices.Diagnostics;
using Microsoft.ReportingServices.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;
using Devart.Common;

namespace Devart.Data.Oracle.ReportingServices
{
	// this attribute tells RS the real class name (including namespace) to use 
	// for the extension's About dialog
	// the resource ID for the localized string returned by LocalizedName is also specified
	[ExtensionLocalizedName(typeof(OracleConnectionWrapper), "OracleProviderLocalizedName")]
	public class OracleConnectionWrapper : ConnectionWrapper, IDbConnectionExtension
	{
		public OracleConnectionWrapper()
			: base(new OracleConnection())
		{
			new ProviderVersionInformation();
		}

		/// <summary>
		/// Also named as the localized-string resource ID in the attribute above.
		/// </summary>
		public static string OracleProviderLocalizedName
		{
			get { return "Devart.Data.Oracle"; }
		}

		// this identifies the extension type within the designer dialog, 
		// such that localization can be done easily by the implementer
		public override string LocalizedName
		{
			get { return OracleConnectionWrapper.OracleProviderLocalizedName; }
		}

		public new string Impersonate
		{
			set
			{
				// Windows integrated security is not supported
			}
		}

		/// <summary>
		/// Declared with new, so this hides the base member; a caller holding a ConnectionWrapper
		/// reference reaches the base version instead.
		/// </summary>
		public new bool IntegratedSecurity
		{
			// Always false, and the setter discards any value.
			get { return false; }
			set
			{
				// Windows integrated security is not supported
			}
		}

		public new string Password
		{
			// The cast holds because the constructor always passes an OracleConnection to the
			// base, so UnderlyingConnection is that instance.
			set { ((Devart.Data.Oracle.OracleConnection)UnderlyingConnection).Password = value; }
		}

		public new string UserName
		{
			// Maps the report's user name onto the Oracle connection's UserId.
			set { ((Devart.Data.Oracle.OracleConnection)UnderlyingConnection).UserId = value; }
		}
	}
}
