/*
 * Lets the user pick Oracle object types, and attributes of each, from the wizard's connection,
 * then hands the picks to the connection form. On activation the page opens the connection, fills
 * the owner list, reads the current user, clears the per-owner cache and fills the tree.
 * FillObjectsList queries the data dictionary only when the cache list it is given is empty:
 * ObjectsHash holds one owner's types and KnownTypes those of all owners. Expanding a type node
 * loads its attributes, and checking a node pushes its state down to its children and recomputes
 * the parent's three-way state through native tree-view messages. On leaving, checked types with
 * their checked attribute names go to ConnectionForm.SetSelectedTooles.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Devart.Common.Design;
using Devart.Common.Design.WizardBase;
using Devart.Data.Oracle;
using System.Runtime.InteropServices;

namespace Devart.Data.Oracle.Wizards
{
	/// <summary>
	/// Wizard page for choosing Oracle object types and their attributes from the database connection
	/// </summary>
	internal class ObjectsWizardPage : InteriorPage
	{

		/// <summary>
		/// Image index 0 marks a type node and 1 an attribute node in the tree image list.
		/// </summary>
		private const int ObjectImageIndex = 0;
		private const int AttributeImageIndex = 1;

    private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.RadioButton rbAll;
		private System.Windows.Forms.RadioButton rbUser;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Taken from the wizard on each activation and shared by the type and attribute queries.
		/// </summary>
		private OracleConnection connection;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TreeView tvObjects;
		private System.Windows.Forms.ComboBox cbUsers;
		private System.Windows.Forms.ImageList ilState;
		private System.Windows.Forms.ImageList ilTree;
		/// <summary>
		/// Result of SELECT USER FROM DUAL; it becomes the default owner in the combo box.
		/// </summary>
		private string currentUser = "";


		public ObjectsWizardPage(Wizard wizard) : base(wizard)
		{
			Initialize();
			// Sent after Initialize has created tvObjects; reading its Handle creates the native
			// control if needed. ilState then supplies the images behind the native check states.
			ObjectsWizardPage.TreeViewMessages.SetImageList(tvObjects, ilState);			
		}

		protected override void Dispose( bool Disposing )
		{
			if( Disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( Disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Walks only the top-level type nodes. Each checked one is added under its ToString key,
		/// and its QualifiedObjectName's Dependencies is refilled with the texts of its checked
		/// attribute nodes. For example, a checked type whose STREET is checked and CITY unchecked
		/// ends with Dependencies holding just STREET, while a type never expanded has no attribute
		/// nodes and gets an empty list. The Tag objects are the cached entries, so the change is
		/// made in place.
		/// </summary>
		private System.Collections.SortedList GetSelectedTooles()
		{
			System.Collections.SortedList toRet = new System.Collections.SortedList();
			for (int i = 0; i < tvObjects.Nodes.Count; i++) 
			{
				System.Windows.Forms.TreeNode node = tvObjects.Nodes[i];
				if(node.Checked)
				{
					QualifiedObjectName ent = (QualifiedObjectName)node.Tag;
					// SortedList.Add throws on a key already present; OnDeactivate catches that.
					toRet.Add(ent.ToString(),node.Tag);
					if(ent.Dependencies == null) ent.Dependencies = new ArrayList();
					ent.Dependencies.Clear();
					for(int j = 0; j < node.Nodes.Count; j++) if(node.Nodes[j].Checked)
					{
						ent.Dependencies.Add(node.Nodes[j].Text);
					}
				}
			}
			return toRet;
		}
    /// <summary>
    /// Any failure while building or handing over the selection is shown, and false is returned in
    /// place of the base result.
    /// </summary>
    protected override bool OnDeactivate(bool forward)
    {
      try
      {
        ConnectionStringForm form = ((ConnectionHelper)Wizard).ConnectionForm;
        form.SetSelectedTooles(GetSelectedTooles());
      }
      catch(Exception ex)
      {
        Wizard.ShowErrorMessage(ex.Message);
        return false;
      }

      return base.OnDeactivate (forward);
    }

    /// <summary>
    /// Rebuilds the tree from objectsList, first filling that list from sqlCommand when it is
    /// empty. A non-empty list is reused untouched, so callers clear it to force a new query. Only
    /// a fresh query updates the wizard's UserName and DBName.
    /// </summary>
    private void FillObjectsList(string sqlCommand, SortedList objectsList, string owner)
    {
      Cursor.Current = Cursors.WaitCursor;

      try
      {					
        tvObjects.Nodes.Clear();

        if (objectsList.Count == 0)
        {					
          ((ConnectionHelper)Wizard).UserName = connection.UserId;
          ((ConnectionHelper)Wizard).DBName = connection.Server;					

          // The all-owners query has no :OWNER placeholder, so the parameter is added only when
          // owner is given.
          OracleCommand cmd = new OracleCommand(sqlCommand, connection) ;
          if (owner != null)
            cmd.Parameters.Add(new OracleParameter("OWNER", owner));
          using OracleDataReader myReader = cmd.ExecuteReader();

          objectsList.Clear();
          QualifiedObjectName newEntry = null;

          while (myReader.Read())
          {
            // Both columns are quoted where needed, so keys and node texts carry the quoted forms,
            // which AddChildren unquotes again for its query.
            string user  = OracleUtils.QuoteIfNeed(myReader.GetString(0));
            string name  = OracleUtils.QuoteIfNeed(myReader.GetString(1));
            string key;

            // An empty owner gives a key of just the name; otherwise owner SCOTT and type ADDR
            // give SCOTT.ADDR. SortedList keeps the keys in order, and the nodes are added below
            // in that order.
            if ((user == null) || (user == ""))					
              key = name; 
            else 
              key = user + "." + name;

            newEntry = new QualifiedObjectName();
            newEntry.Schema = user;
            newEntry.Name = name;

            objectsList.Add(key, newEntry);					
          }				
        }

        foreach (DictionaryEntry s in objectsList)
        {
          QualifiedObjectName entry = (QualifiedObjectName)s.Value;
          TreeNode node = new TreeNode(entry.ToString(),ObjectImageIndex,ObjectImageIndex);
          node.Tag = entry;
          tvObjects.Nodes.Add(node);
          // Every type node is marked as having children before any are loaded, so it shows an
          // expand button. AddChildren fills it on first expand and clears the mark when no
          // attributes come back.
          TreeViewMessages.SetNodeHasChildren(node, true);
        }

        // An empty result leaves no node selected.
        if (tvObjects.Nodes.Count > 0)
          tvObjects.SelectedNode = tvObjects.Nodes[0];
      }
      catch (Exception exception)
      {
        // A list that failed partway is not kept, so the next fill queries again.
        objectsList.Clear();
        Wizard.ShowErrorMessage(exception.Message);
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

		private void Initialize()
		{
			// ilState and ilTree are created inside components, so Dispose releases them with it.
			components = new Container();
			ResourceManager resources = new ResourceManager(typeof(ObjectsWizardPage));
      label2 = new Label();
      label3 = new Label();
			rbAll = new RadioButton();
			rbUser = new RadioButton();
			pictureBox1 = new PictureBox();
			tvObjects = new TreeView();
			cbUsers = new ComboBox();
			ilState = new ImageList(components);
			ilTree = new ImageList(components);
			pnHeader.SuspendLayout();
			pnPage.SuspendLayout();
			SuspendLayout();
			// 
			// pnHeader
			// 
			pnHeader.Controls.AddRange(new Control[] {
																																	 pictureBox1});
			// 
			// pnPage
			// 
			pnPage.Controls.AddRange(new Control[] {
                                             cbUsers,
                                             tvObjects,
                                             label3,
                                             label2,
                                             rbAll,
                                             rbUser});
			// 
			// lbHeaderTitle
			// 
			lbHeaderTitle.Size = new System.Drawing.Size(114, 14);
			lbHeaderTitle.Text = "Choose Oracle type";
			// 
			// lbHeaderSubtitle
			// 
			lbHeaderSubtitle.Text = "From list below choose Oracle types to create wrapper class for.";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(16, 8);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(95, 13);
			label2.TabIndex = 3;
			label2.Text = "&Available Objects:";
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(204)));
			label3.Location = new System.Drawing.Point(288, 24);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(164, 14);
			label3.TabIndex = 5;
			label3.Text = "What Oracle types to show?";
			// 
			// rbAll
			// 
			rbAll.Location = new System.Drawing.Point(291, 49);
			rbAll.Name = "rbAll";
			rbAll.TabIndex = 7;
			rbAll.Text = "&All";
			rbAll.CheckedChanged += new System.EventHandler(rbAll_CheckedChanged);
			// 
			// rbUser
			// 
			rbUser.Checked = true;
			rbUser.Location = new System.Drawing.Point(291, 71);
			rbUser.Name = "rbUser";
			rbUser.TabIndex = 6;
			rbUser.TabStop = true;
			rbUser.Text = "&User";
			rbUser.CheckedChanged += new System.EventHandler(rbUser_CheckedChanged);
			// 
			// pictureBox1
			// 
			pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			pictureBox1.Location = new System.Drawing.Point(404, 3);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.TabIndex = 3;
			pictureBox1.TabStop = false;
			// 
			// tvObjects
			// 
			tvObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			// With check boxes on, each node's check state lives in the state image bits that
			// TreeViewMessages reads and writes.
			tvObjects.CheckBoxes = true;
			tvObjects.HideSelection = false;
			tvObjects.ImageList = ilTree;
			tvObjects.Location = new System.Drawing.Point(16, 24);
			tvObjects.Name = "tvObjects";
			tvObjects.Size = new System.Drawing.Size(264, 224);
			tvObjects.TabIndex = 6;
			tvObjects.MouseDown += new MouseEventHandler(tvObjects_MouseDown);
			tvObjects.Click += new System.EventHandler(tvObjects_Click);
			tvObjects.AfterCheck += new TreeViewEventHandler(tvObjects_AfterCheck);
			tvObjects.BeforeCheck += new TreeViewCancelEventHandler(tvObjects_BeforeCheck);
			tvObjects.BeforeExpand += new TreeViewCancelEventHandler(tvObjects_BeforeExpand);
			// 
			// cbUsers
			// 
			cbUsers.DropDownStyle = ComboBoxStyle.DropDownList;
			cbUsers.Location = new System.Drawing.Point(303, 93);
			cbUsers.Name = "cbUsers";
			cbUsers.Size = new System.Drawing.Size(121, 21);
			cbUsers.TabIndex = 8;
			cbUsers.SelectionChangeCommitted += new System.EventHandler(cbUsers_SelectionChangeCommitted);
			// 
			// ilState
			// 
			ilState.ColorDepth = ColorDepth.Depth8Bit;
			ilState.ImageSize = new System.Drawing.Size(16, 16);
			ilState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilState.ImageStream")));
			ilState.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ilTree
			// 
			ilTree.ColorDepth = ColorDepth.Depth8Bit;
			ilTree.ImageSize = new System.Drawing.Size(16, 16);
			ilTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTree.ImageStream")));
			ilTree.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// ObjectsWizStep2Page
			// 
			Controls.AddRange(new Control[] {
																pnPage,
																pnHeader});
			Name = "ObjectsWizStep2Page";
			pnHeader.ResumeLayout(false);
			pnPage.ResumeLayout(false);
			ResumeLayout(false);
		}


		#endregion


		#region Activate/Deactivate
		protected override bool OnActivate(bool forward)
		{
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					connection = ((ConnectionHelper)Wizard).Connection;
					// Opened only if needed and left open for the attribute queries in
					// AddChildren.
					if (connection.State != ConnectionState.Open)
						connection.Open();

					// The first column of each row of the "users" schema collection becomes one
					// owner choice.
					DataTable users = connection.GetSchema("users");
					cbUsers.Items.Clear();
          int i;
					for (i = 0; i < users.Rows.Count; i++)
					{
						cbUsers.Items.Add(users.Rows[i][0]);
					}

					OracleCommand cmd = new OracleCommand("SELECT USER FROM DUAL", connection);
					currentUser = (string)cmd.ExecuteScalar();
					cbUsers.Text = currentUser;
					// The cached list may be another owner's, picked before the page was left.
					((ConnectionHelper)Wizard).ObjectsHash.Clear();

					// Called directly because no CheckedChanged fires here. It refills the tree
					// only while User is selected; otherwise the tree keeps what it showed before.
					rbUser_CheckedChanged(rbUser, new EventArgs());
				}
				catch (Exception ex)
				{
					Wizard.ShowErrorMessage(ex.Message);
					return false;
				}
				finally
				{
					Cursor.Current = Cursors.Default;
				}
      return base.OnActivate(forward);
    }
		#endregion

		#region EventHandler
		/// <summary>
		/// CheckedChanged also fires on the button being unchecked, so each handler queries only
		/// when its own button is the checked one. Here the types of the owner shown in cbUsers are
		/// loaded through the ObjectsHash cache.
		/// </summary>
		private void rbUser_CheckedChanged(object sender, System.EventArgs e)
		{
			cbUsers.Enabled = true;
			if(rbUser.Checked)
			{
				// Returns distinct owner and type-name pairs from ALL_TYPES, limited to OBJECT
				// types not marked incomplete and ordered by owner, then name.
				string sql =
          "SELECT DISTINCT o.OWNER owner, o.type_name FROM sys.ALL_TYPES o\r\n" +
          "          WHERE o.TYPECODE = 'OBJECT' AND INCOMPLETE <> 'YES' AND o.OWNER = :OWNER\r\n" +
          "ORDER BY 1,2";
				FillObjectsList(sql, ((ConnectionHelper)Wizard).ObjectsHash, cbUsers.Text);
			}
		}

		private void rbAll_CheckedChanged(object sender, System.EventArgs e)
		{
			cbUsers.Enabled = false;
			if(rbAll.Checked)
			{
        string sql = 
          "SELECT DISTINCT o.OWNER owner, o.type_name attr FROM sys.ALL_TYPES o\r\n" +
          "          WHERE o.TYPECODE = 'OBJECT' AND INCOMPLETE <> 'YES'\r\n" +
          "ORDER BY 1,2";
				// KnownTypes is not cleared on this page, so after its first successful fill the
				// all-owners tree is rebuilt from it without a new query.
				FillObjectsList(sql, ((ConnectionHelper)Wizard).KnownTypes, null);
			}
		}

		private void tvObjects_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
		}

		private void tvObjects_MouseDown(object sender, MouseEventArgs e)
		{
			// Selects the node under the pointer on any button press; a press on empty space
			// leaves the selection as it was.
			TreeNode node = tvObjects.GetNodeAt(e.X, e.Y);
			if(node != null)
			{
				tvObjects.SelectedNode = node;
			}
		}

		/// <summary>
		/// Sets the parent's native check image from its children: all checked gives Checked, none
		/// gives Unchecked, and a mix gives Partial. For example, two of three attributes checked
		/// makes the type Partial. A top-level node has no parent, so nothing happens.
		/// </summary>
		private static void CheckParentState(TreeNode tn)
		{
			TreeNode parent = tn.Parent;
			if(parent == null) return;

      bool allAreChecked = true;
      bool allAreUnchecked = true;

      foreach (TreeNode node in parent.Nodes)
      {
        if(node.Checked == true)
          allAreUnchecked = false;
        else
          allAreChecked = false;
      }


      if(allAreChecked)
        TreeViewMessages.SetNodeCheckState(parent, TreeViewMessages.NodeCheckState.Checked);
      else  if(allAreUnchecked)
        TreeViewMessages.SetNodeCheckState(parent, TreeViewMessages.NodeCheckState.Unchecked);
      else  
        TreeViewMessages.SetNodeCheckState(parent, TreeViewMessages.NodeCheckState.Partial);
		}

		/// <summary>
		/// The node's new state is copied to the native check image of each child, then the parent
		/// is recomputed. Checking a type marks all its loaded attributes, and checking one
		/// attribute updates its type.
		/// </summary>
		private void tvObjects_AfterCheck(object sender, TreeViewEventArgs e)
		{
				foreach(TreeNode node in e.Node.Nodes)

        {
				if(e.Node.Checked)
					TreeViewMessages.SetNodeCheckState(node, TreeViewMessages.NodeCheckState.Checked);
				else
					TreeViewMessages.SetNodeCheckState(node, TreeViewMessages.NodeCheckState.Unchecked);
			}


			CheckParentState(e.Node);

		}

		private void AddChildren(TreeNode node)
		{
			// Attributes are loaded only while the node has no children, so each node is queried
			// at most once per tree fill.
			if(node.Nodes == null || node.Nodes.Count > 0) return;
			// Attribute names are appended to entry.Children without clearing it first.
			QualifiedObjectName entry = (QualifiedObjectName)node.Tag;
			if(entry.Children == null)
				entry.Children = new ArrayList();

			// New attribute nodes start in the type's current state, checked or unchecked, both in
			// TreeNode.Checked and in the native image.
			TreeViewMessages.NodeCheckState nodeState = 
        node.Checked ? TreeViewMessages.NodeCheckState.Checked : 
             TreeViewMessages.NodeCheckState.Unchecked;
      
      string sql = 
        "SELECT DISTINCT a.ATTR_NAME attr FROM SYS.ALL_TYPE_ATTRS a\r\n" +
        "          WHERE a.TYPE_NAME = :TYPE_name AND a.OWNER = :OWNER\r\n" +
        "ORDER BY 1";
			OracleCommand cmd = new OracleCommand(sql,connection);

			OracleCommandBuilder.DeriveParameters(cmd);
			// Parameters 0 and 1 follow the order of :TYPE_name and :OWNER in the text. The stored
			// names are the quoted forms from FillObjectsList, so they are unquoted to match the
			// dictionary values.
			cmd.Parameters[0].Value = OracleUtils.UnQuote(entry.Name);
			cmd.Parameters[1].Value = OracleUtils.UnQuote(entry.Schema);
			using (OracleDataReader myReader = cmd.ExecuteReader())
			while(myReader.Read())
			{
				string fieldName = OracleUtils.QuoteIfNeed((string)myReader.GetValue(0));
				entry.Children.Add(fieldName);
				TreeNode newTN = new TreeNode(fieldName,AttributeImageIndex,AttributeImageIndex);
				// Attribute nodes share their type's QualifiedObjectName as Tag; the attribute
				// itself is known only by the node text, which GetSelectedTooles reads.
				newTN.Tag = entry;
				newTN.Checked = node.Checked;
				node.Nodes.Add(newTN);

        TreeViewMessages.SetNodeCheckState(newTN, nodeState);
        TreeViewMessages.SetNodeHasChildren(newTN, false);
        
			}
      // A type with no attributes loses its expand button.
      if(node.Nodes.Count == 0)  
         TreeViewMessages.SetNodeHasChildren(node, false);
		}
		
		private void tvObjects_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			try
			{
				// Only top-level type nodes load children. An error from the query is shown, and
				// the expand goes on.
				if(e.Node.Parent == null)
					AddChildren(e.Node);
			}
			catch (Exception ex)
			{
				Wizard.ShowErrorMessage(ex.Message);
			}
		}

		private void tvObjects_Click(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// Clearing the cached list makes the refill query for the newly chosen owner.
		/// </summary>
		private void cbUsers_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			((ConnectionHelper)Wizard).ObjectsHash.Clear();
			rbUser_CheckedChanged(rbUser, new EventArgs());
		}
		#endregion
    /// <summary>
    /// Static helpers that talk to the native tree view through SendMessage to set the state image
    /// list, a node's check image and its expand button; the private constructor prevents
    /// instances.
    /// </summary>
    private sealed class TreeViewMessages
    {
      /// <summary>
      /// Tree-view message codes, written as offsets from the common 0x1100 base; TVM_GETITEM and
      /// TVM_SETITEM exchange a TVITEM with the control.
      /// </summary>
      private const int TVM_SETIMAGELIST = 0x1100 + 9;
      private const int TVM_GETITEM = 0x1100 + 12;
      private const int TVM_SETITEM = 0x1100 + 13;

      private const UInt32 TVIF_STATE = 0x0008;
      private const UInt32 TVIF_HANDLE = 0x0010;
      private const UInt32 TVIF_CHILDREN = 0x0040;

      /// <summary>
      /// 40 matches ten four-byte fields, which holds when pointers are four bytes wide.
      /// </summary>
      private const int itemStructSize = 40;	//	Size of the TreeViewItem structure

      private const UInt32 TVSIL_STATE = 2;
      /// <summary>
      /// The state image index sits in bits 12 to 15 of an item's state; this mask confines reads
      /// and writes to those bits.
      /// </summary>
      private const UInt32 TVIS_STATEIMAGEMASK = 0xF000;

      [DllImport("user32.DLL", EntryPoint = "SendMessage")]
      private static extern IntPtr SendMessage(IntPtr hWnd,int nWndMsg, UInt32 nMsg, UInt32 lParam);

      private TreeViewMessages()
      {
      }

      /// <summary>
      /// The values are the state image indexes written into those bits: Unchecked 1, Checked 2,
      /// Partial 3.
      /// </summary>
      public enum NodeCheckState{None,Unchecked,Checked,Partial};

      [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
      private struct TreeViewItem
      {
        /// <summary>
        /// This layout follows the native TVITEM.
        /// </summary>
        public UInt32	Mask;
        public IntPtr	ItemHandle;
        public UInt32	State;
        public UInt32	StateMask;
        [MarshalAs(UnmanagedType.LPStr)] public String	Text;
        public int		TextMax;
        public int		ImageIndex;
        public int		SelectedImageIndex;
        public int		Children;
        public int		ItemParam;
      };

      /// <summary>
      /// Sets the item's child count to 1 or 0, which shows or hides its expand button without
      /// adding nodes. It returns early when the node has no native item yet.
      /// </summary>
      public static void SetNodeHasChildren(TreeNode tvn, bool populated)
      {
        if(tvn == null || tvn.Handle == IntPtr.Zero) return;
      
        TreeViewItem item = new TreeViewItem();
        item.Mask = TreeViewMessages.TVIF_CHILDREN;
        item.ItemHandle = tvn.Handle;
        item.Children = populated ? 1 : 0;
        item.TextMax = 0;
        item.ImageIndex = 0;
        item.SelectedImageIndex = 0;
        item.ItemParam = 0;
        item.Text = "";
        item.State = 0;
        item.StateMask = 0;
        IntPtr ptrItem = Marshal.AllocHGlobal(TreeViewMessages.itemStructSize);
				//	Marshal the managed structure to unmanaged memory
        Marshal.StructureToPtr(item, ptrItem, false);

        try
        {
          TreeViewMessages.SendMessage(tvn.TreeView.Handle, TVM_SETITEM, 0, (UInt32)(ptrItem.ToInt32()));
        }
        finally
        {
          // DestroyStructure frees the unmanaged string that StructureToPtr allocated for Text,
          // before the block itself is freed.
          Marshal.DestroyStructure(ptrItem, typeof(TreeViewItem));
          Marshal.FreeHGlobal(ptrItem);
        }
      }
      public static void SetNodeCheckState(TreeNode tvn, NodeCheckState state)
      {
        TreeViewItem item = new TreeViewItem();
        item.Mask = TreeViewMessages.TVIF_STATE | TreeViewMessages.TVIF_HANDLE;
        item.ItemHandle = tvn.Handle;
        item.Children = 0;
        item.TextMax = 0;
        item.ImageIndex = 0;
        item.SelectedImageIndex = 0;
        item.ItemParam = 0;
        item.Text = "";
				//	Set the node state by setting the state bitmask
        item.State = (UInt32)((int)state << 12);
        item.StateMask = TreeViewMessages.TVIS_STATEIMAGEMASK;
        
				//	allocate memory for the unmanaged structure
        IntPtr ptrItem = Marshal.AllocHGlobal(TreeViewMessages.itemStructSize);
				//	Marshal the managed structure to unmanaged memory
        Marshal.StructureToPtr(item, ptrItem, false);

        try
        {
          TreeViewMessages.SendMessage(tvn.TreeView.Handle, TVM_SETITEM, 0, (UInt32)(ptrItem.ToInt32()));
        }
        finally
        {
          Marshal.DestroyStructure(ptrItem, typeof(TreeViewItem));
          Marshal.FreeHGlobal(ptrItem);
        }
      }
      /// <summary>
      /// Reads the item back with TVM_GETITEM and shifts the state down 12 bits, so 0x3000 becomes
      /// 3, which is Partial.
      /// </summary>
      public static NodeCheckState GetNodeCheckState(TreeNode tvn)
      {
        TreeViewItem item = new TreeViewItem();
        item.Mask = TreeViewMessages.TVIF_STATE | TreeViewMessages.TVIF_HANDLE;
        item.ItemHandle = tvn.Handle;
        item.Children = 0;
        item.TextMax = 0;
        item.ImageIndex = 0;
        item.SelectedImageIndex = 0;
        item.ItemParam = 0;
        item.Text = "";
        item.State = 0;
        item.StateMask = TreeViewMessages.TVIS_STATEIMAGEMASK;

        //	Get the unmanaged pointer
        IntPtr ptrItem = Marshal.AllocHGlobal(TreeViewMessages.itemStructSize);
        //	Marshal the structure into unmanaged memory
        Marshal.StructureToPtr(item, ptrItem, false);

        try
        {
          //	Get the structure by sending msg to the control
          TreeViewMessages.SendMessage(tvn.TreeView.Handle, TVM_GETITEM, 0, (UInt32)(ptrItem.ToInt32()));

          //	Copy the structure back into managed memory
          item = (TreeViewItem)Marshal.PtrToStructure(ptrItem, typeof(TreeViewItem));
          return(NodeCheckState)((int)(item.State >> 12));
        }
        finally
        {
          //	Always free unmanaged memory
          Marshal.DestroyStructure(ptrItem, typeof(TreeViewItem));
          Marshal.FreeHGlobal(ptrItem);
        }
      }
      /// <summary>
      /// TVSIL_STATE makes this the control's state image list, whose indexes NodeCheckState uses.
      /// </summary>
      public static void SetImageList(TreeView thisTreeView, ImageList imageList)
      {
				//	Set the control's state image list
        TreeViewMessages.SendMessage(thisTreeView.Handle, TVM_SETIMAGELIST, TVSIL_STATE, (UInt32)(int)imageList.Handle);
      }
    }
	}
}
