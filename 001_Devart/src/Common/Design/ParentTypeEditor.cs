/*
 * Drop-down property editor for picking, creating or clearing a reference to a component.
 * EditValue collects the designer host's components that are instances of parentComponentType. It
 * fills the reusable TreeViewControl with them, marking the current value, and shows the tree
 * through the editor service. The picked node's Tag is then mapped back to a result: NoneTag gives
 * null, NewTag creates a component through the host, and any other tag is the component itself. A
 * subclass has to set parentComponentType before editing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Devart.Common.Design
{
  /// <summary>
  /// Edits a property that refers to a component of parentComponentType (such as an adapter's
  /// select command) with a drop-down tree: (none), (new) when the tree allows it, and the
  /// components of that type on the designer.
  /// </summary>
  public class ParentTypeEditor : UITypeEditor
  {
    protected Type parentComponentType;
    /// <summary>
    /// One tree is reused for every edit; Fill clears it each time.
    /// </summary>
    private readonly TreeViewControl tree;

    public ParentTypeEditor(TreeViewControl tree)
    {
      this.tree = tree;
    }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
      IDesignerHost host = provider == null ? null : (IDesignerHost)provider.GetService(typeof(IDesignerHost));
      if (service == null || host == null)
        return value;
      ArrayList components = new ArrayList();
      foreach (IComponent component in host.Container.Components)
        if (parentComponentType.IsInstanceOfType(component))
          components.Add(component);
      tree.Fill(components, value);
      tree.Service = service;
      service.DropDownControl(tree);
      TreeNode chosen = tree.SelectedNode;
      // Closing without a click, or picking the current value again, leaves the property as it
      // was.
      if (chosen == null || chosen.Tag == value)
        return value;
      if (chosen.Tag == TreeViewControl.NewTag)
        return host.CreateComponent(parentComponentType);
      return chosen.Tag == TreeViewControl.NoneTag ? null : chosen.Tag;
    }
  }

  /// <summary>The tree of a ParentTypeEditor; a click picks a node.</summary>
  public class TreeViewControl : TreeView
  {
    /// <summary>
    /// Plain objects compared by reference, so no component can be mistaken for either of them.
    /// </summary>
    internal static readonly object NoneTag = new object();
    internal static readonly object NewTag = new object();
    private readonly bool allowNew;
    internal IWindowsFormsEditorService Service;

    public TreeViewControl(bool allowNew)
    {
      this.allowNew = allowNew;
      BorderStyle = BorderStyle.None;
      Height = 150;
      NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
      {
        // The Existing header has no Tag, so clicking it neither picks anything nor closes the
        // drop-down.
        if (e.Node.Tag == null)
          return;
        SelectedNode = e.Node;
        Service.CloseDropDown();
      };
    }

    internal void Fill(IList components, object current)
    {
      Nodes.Clear();
      SelectedNode = null;
      Nodes.Add(new TreeNode("(none)") { Tag = NoneTag });
      if (allowNew)
        Nodes.Add(new TreeNode("(new)") { Tag = NewTag });
      TreeNode existing = Nodes.Add("Existing");
      foreach (IComponent component in components)
      {
        // Sited components are listed by their designer name, and other components by ToString.
        TreeNode node = existing.Nodes.Add(component.Site != null ? component.Site.Name : component.ToString());
        node.Tag = component;
        // The current value is found by reference. A null current value matches no node, so
        // nothing is preselected in that case.
        if (component == current)
          SelectedNode = node;
      }
      existing.Expand();
    }
  }
}
