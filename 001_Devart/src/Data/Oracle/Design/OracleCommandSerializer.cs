using System;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
	/// <summary>
	/// The serializer for OracleCommand.
	/// </summary>
	public class OracleCommandSerializer : DbCommandSerializer
	{
		/// <summary>
		/// Overrides the provider specific command serializer procedure to serialize its code with OracleCommand.
		/// </summary>
		/// <returns>The provider specific <code>OracleCommand</code> type.</returns>
		protected override Type GetSerializedType()
		{
			// Serialized code is generated against OracleCommand rather than the base command
			// type.
			return typeof(OracleCommand);
		}
	}
}
