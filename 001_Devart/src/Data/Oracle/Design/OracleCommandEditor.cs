using System.Windows.Forms;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
	/// <summary>
	/// Command editor for OracleCommand.
	/// </summary>
	public class OracleCommandEditor : ParentTypeEditor
	{
		/// <summary>
		/// Constructs a new OracleCommandEditor instance.
		/// </summary>
		public OracleCommandEditor() : base(new TreeViewControl(true))
		{
			// The base editor works with OracleCommand as the parent component type.
			parentComponentType = typeof(OracleCommand);
		}
	}
}
