using System.Diagnostics;

namespace Devart.Data.Oracle.ReportingServices
{
	/// <summary>
	/// Writes the version of the provider that the data extension runs on to the report server's trace.
	/// </summary>
	internal class ProviderVersionInformation
	{
		public ProviderVersionInformation()
		{
			System.Reflection.AssemblyName provider = typeof(OracleConnection).Assembly.GetName();
			Trace.WriteLine(provider.Name + " " + provider.Version, "ReportingServices");
		}
	}
}
