/*
 * Supplies design-time editors and designers for Oracle components in the Visual Studio property
 * grid. The modal editors build a form bound to the edited component (connection, command or
 * script), and GetValue reads the edited property back from that form's Component. The pop-up
 * editors fill drop-down lists: Oracle home names, server names for the chosen home, package names
 * queried from all_objects, and loader table names. The home and server lists are offered only
 * when the connection or connection string builder is not in Direct mode.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Data.Common;
using EnvDTE;
using Devart.Common;
using Devart.Common.Design;
using Devart.Data.Oracle.Design;

namespace Devart.Data.Oracle.Design {
    /// <summary>
    /// Provides editing of the ConnectionString property of the Connection object.
    /// </summary>
    public class OracleConnectionStringEditor : ModalEditor {
        private OracleConnection connection;

        /// <summary>
        /// The value passed in is the OracleConnection itself, not its string. The form receives
        /// both the component and a DesignConnection built from the current connection string, with
        /// the connection's Name used for both configuration name arguments.
        /// </summary>
        protected override Form CreateForm(object value) {
            ConnectionStringForm editor = new ConnectionStringForm(this.provider);
            
            editor.Component = (OracleConnection)value;
            // From OracleConnection
            string configurationName = ((OracleConnection)value).Name;
            DesignConnection connection = new DesignConnection(((OracleConnection)value).ConnectionString, configurationName, configurationName,
                SourceType.ConnectionComponent, (OracleConnection)value, null);
            editor.DesignConnection = connection;

            IDesignerHost host = (IDesignerHost)provider.GetService(typeof(IDesignerHost));
            ConnectionDesigner designer = (ConnectionDesigner)host.GetDesigner((OracleConnection) value);
            return editor; 
        }

		/// <summary>
		/// The result is read from the component held by the form, so the form must write its edits
		/// back to that component's ConnectionString.
		/// </summary>
		protected override object GetValue() {
            return ((OracleConnection)((ConnectionStringForm)form).Component).ConnectionString;
        }
    }

    /// <summary>
    /// Lists a "(Default)" entry followed by the name of each Oracle home, and stores the choice as
    /// the Home value.
    /// </summary>
    public class OracleConnectionHomeEditor: PopUpEditor {
        private const string defaultHomeText = "(Default)";

        protected override ArrayList GetValueList(object component) {
            ArrayList list = new ArrayList();
            // The placeholder goes first, so it heads the drop-down. ApplyEditedValue turns it
            // back into an empty string.
            list.Add(defaultHomeText);
            foreach (OracleHome oracleHome in OracleConnection.Homes) {
                list.Add(oracleHome.Name);
            }
            return list;
        }

        /// <summary>
        /// Choosing "(Default)" stores string.Empty. Any other entry, such as a listed home name,
        /// is stored unchanged.
        /// </summary>
        protected override void ApplyEditedValue(ITypeDescriptorContext context, object value, ref object result) {
            if ((string)value == defaultHomeText) {
                result = string.Empty;
                return;
            }
            result = value;
        }

        /// <summary>
        /// Returns DropDown only for an OracleConnection or OracleConnectionStringBuilder whose
        /// Direct is false. A Direct instance, a null context or any other instance type gets None,
        /// so no list is shown.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            if (context == null || context.Instance == null)
                return UITypeEditorEditStyle.None;
            OracleConnection connection = context.Instance as OracleConnection;
            if (connection != null) {
                if (!connection.Direct)
                    return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
            }
            else {
                OracleConnectionStringBuilder cb = context.Instance as OracleConnectionStringBuilder;
                if (cb != null) {
                    if (!cb.Direct)
                        return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
                }
            }
            return System.Drawing.Design.UITypeEditorEditStyle.None;
        }
    }

    public class OracleConnectionServerEditor: PopUpEditor {
        protected override ArrayList GetValueList(object instance) {
            // The connection comes from the editor's component rather than the argument. When it
            // is null, the lookup below uses an empty home string.
            OracleConnection connection = component as OracleConnection;

            ArrayList list = new ArrayList();
            // A Direct connection returns an empty list before DynamicValueList is set, so that
            // flag is changed only on the non-Direct path.
            if (connection != null && connection.Direct)
                return list;

            DynamicValueList = true;
            string[] serverList = OracleConnection.GetServerList(connection == null ? "" : connection.Home);
            for (int i = 0; i < serverList.Length; i++) {
                list.Add(serverList[i]);
            }
            return list;
        }

        /// <summary>
        /// Uses the same Direct rules as the home editor, so the server list is shown exactly when
        /// the home list is.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            if (context == null || context.Instance == null)
                return UITypeEditorEditStyle.None;
            OracleConnection connection = context.Instance as OracleConnection;
            if (connection != null) {
                if (!connection.Direct)
                    return UITypeEditorEditStyle.DropDown;
            }
            else {
                OracleConnectionStringBuilder cb = context.Instance as OracleConnectionStringBuilder;
                if (cb != null) {
                    if (!cb.Direct)
                        return UITypeEditorEditStyle.DropDown;
                }
            }
            return UITypeEditorEditStyle.None;
        }
    }

    public class OracleCommandBuilderDesigner: CommandBuilderDesigner {
        /// <summary>
        /// The conflict option is set before the base initialization runs on a newly created
        /// builder.
        /// </summary>
        public override void InitializeNewComponent(IDictionary defaultValues) {
            ((OracleCommandBuilder)Component).ConflictOption = ConflictOption.OverwriteChanges;
            base.InitializeNewComponent(defaultValues);
        }
    }

    public class OracleCommandTextEditor: ModalEditor {
        /// <summary>
        /// The text and parameters editors share CommandEditorForm. They differ only in the tab
        /// selected here and in the property GetValue returns.
        /// </summary>
        protected override Form CreateForm(object value) {
            CommandEditorForm result = new CommandEditorForm();
            result.Component = (OracleCommand)value;
            result.SelectTextTab();
            return result;
        }

		protected override object GetValue() {
            return ((OracleCommand)(((CommandEditorForm)form).Component)).CommandText;
        }
    }

    public class OracleCommandParametersEditor: ModalEditor {
        protected override Form CreateForm(object value) {
            CommandEditorForm result = new CommandEditorForm();
            result.Component = (OracleCommand) value;
            result.SelectParametersTab();
            return result;
        }

		/// <summary>
		/// Returns the Parameters collection of the command held by the form, not a copy taken when
		/// the form opened.
		/// </summary>
		protected override object GetValue() {
            return ((OracleCommand)((CommandEditorForm)form).Component).Parameters;
        }
    }

    public class OracleScriptTextEditor: ModalEditor {
        protected override Form CreateForm(object value) {
            // The service provider is passed on so that the form can create its connection helper
            // later.
            OracleScriptEditorForm result = new OracleScriptEditorForm(provider);
            result.Component = (OracleScript) value;
            return result;
        }

		protected override object GetValue() {
            return ((OracleScript)((OracleScriptEditorForm)form).Component).ScriptText;
        }
    }

    /// <summary>
    /// Adds the Oracle-specific parts of the base script editor: script creation, script copying,
    /// the connection helper and the DbTools provider GUID.
    /// </summary>
    class OracleScriptEditorForm : Devart.Common.Design.ScriptEditorForm {
        private IContainer components;
        private System.IServiceProvider vsServiceProvider;

        /// <summary>
        /// The provider is stored before InitializeComponent runs, and GetConnectionHelper reads it
        /// later.
        /// </summary>
        public OracleScriptEditorForm(System.IServiceProvider vsServiceProvider) {
            this.vsServiceProvider = vsServiceProvider;
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent, then lets the base form release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        protected override Devart.Common.DbScript CreateScript() {
            return new OracleScript();
        }

        /// <summary>
        /// Copies the text and the Connection reference. Both casts throw InvalidCastException
        /// unless source and target are both OracleScript.
        /// </summary>
        protected override void CopyScript(DbScript source, DbScript target) {
            target.ScriptText = source.ScriptText;
            ((OracleScript)target).Connection = ((OracleScript)source).Connection;
        }

        /// <summary>
        /// Shows the inherited OK and Cancel buttons and sets no AcceptButton, so pressing Enter
        /// clicks no button. It also sets the size and caption.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OracleScriptEditorForm));
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Visible = true;

            // 
            // btOK
            // 
            this.btOK.Visible = true;

            // 
            // OracleScriptEditorForm
            // 
            this.AcceptButton = null;

            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(504, 305);
            this.Text = "OracleScript Editor";
            this.ResumeLayout(false);

        }

        #region Service Provider

        /// <summary>
        /// The helper is built from the stored Visual Studio provider, with no project passed.
        /// </summary>
        protected override ConnectionHelperService GetConnectionHelper() {
            return new OracleConnectionHelperService(this.vsServiceProvider, (IIdeProject)null);
        }

        protected override string GetDbToolsProviderGuid() {
            return OracleDbToolsProviderHelper.Instance.DbToolsProviderGuid;
        }

        #endregion Service Provider
    }

    public class OraclePackageNameEditor: PopUpEditor {
        protected override ArrayList GetValueList(object component) {
            ArrayList list = new ArrayList();
            DynamicValueList = true;
            // The cast requires an OraclePackage component. With no connection, the method returns
            // an empty list without querying.
            OracleConnection conn = ((OraclePackage)component).Connection;
            if (conn != null) {
                // Opens the connection before querying all_objects, unless it is open already; a
                // connection opened here is closed again afterwards.
                bool opened = conn.State != ConnectionState.Open;
                if (opened)
                    conn.Open();

                // Each row is owner.object_name, with " (INVALID)" appended when the package
                // status is INVALID. For example, APP.UTILS in an invalid state is listed as
                // "APP.UTILS (INVALID)". Rows are sorted by this combined text.
                const string objectsQuery =
                    "SELECT owner || '.' || object_name || Decode(status, 'INVALID', ' (INVALID)', '') package_name " +
                    "FROM all_objects " +
                    "WHERE object_type = 'PACKAGE' " +
                    "ORDER BY 1";

                using (OracleCommand command = new OracleCommand(objectsQuery, conn))
                using (OracleDataReader reader = command.ExecuteReader())
                while (reader.Read()) {
                    list.Add(reader.GetString(0));
                }
                // Closes only a connection this method opened, so a connection that was already
                // open stays open for its owner.
                if (opened)
                    conn.Close();
            }
            return list;
        }
    }

    public class OracleLoaderTableNameEditor : PopUpEditor {
        protected override ArrayList GetValueList(object component) {
            DynamicValueList = true;
            // The table list comes from TableNameLoader for the loader's connection. The cast
            // requires that call to return an ArrayList.
            return (ArrayList)TableNameLoader.GetDBObjectList(((OracleLoader)component).Connection, true);
        }
    }

    /// <summary>
    /// Adds nothing to DbMonitorDesigner. Design-time behaviour for the monitor comes entirely from
    /// the base class.
    /// </summary>
    public class OracleMonitorDesigner: DbMonitorDesigner {
    }
}
