/*
 * Checks the lists that the drop-down property editors of Oracle components offer, filled from the
 * server's data dictionary through the component's connection. DropDown installs an OnDropDown
 * handler on the Designer, opens the property's editor and captures the items of the control that
 * drops down. If that control holds a check box, the box is first set from allSchemas, which
 * switches between the current user's objects and those of all schemas.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Devart.Data.Oracle;
using Xunit;

[Collection("UI")]
public class DropDownEditorsTest
{
  /// <summary>
  /// Returns null if the editor never drops a control, because items is assigned only inside the
  /// handler.
  /// </summary>
  static List<string> DropDown(Designer designer, object instance, string property, bool allSchemas = false)
  {
    List<string> items = null;
    designer.OnDropDown = control =>
    {
      CheckBox all = Designer.Find<CheckBox>(control);
      if (all != null)
        all.Checked = allSchemas;
      items = Designer.Items(control);
    };
    designer.Edit(instance, property);
    return items;
  }

  [Fact]
  public void PackageNamesComeFromTheDictionary()
  {
    Designer designer = new Designer();
    OraclePackage package = designer.Add<OraclePackage>("oraclePackage1");
    // With no connection yet, the list is simply empty.
    Assert.Empty(DropDown(designer, package, "PackageName"));
    package.Connection = ConnectionEditorsTest.Connection(designer);
    // Packages outside the user's schema keep their owner prefix, and an invalid package carries a
    // marker, as the expected strings show.
    Assert.Equal(new[] { "HR.JOB_PKG (INVALID)", "SCOTT.EMP_PKG" }, DropDown(designer, package, "PackageName"));
    // A connection that is open already is used as it is.
    package.Connection.Open();
    Assert.Equal(new[] { "HR.JOB_PKG (INVALID)", "SCOTT.EMP_PKG" }, DropDown(designer, package, "PackageName"));
  }

  [Fact]
  public void LoaderTablesAreTheConnectionsTables()
  {
    Designer designer = new Designer();
    OracleLoader loader = designer.Add<OracleLoader>("oracleLoader1");
    loader.Connection = ConnectionEditorsTest.Connection(designer);
    // The table from another schema is owner-qualified, while the user's own tables are not.
    Assert.Equal(new[] { "HR.JOBS", "DEPT", "EMP" }, DropDown(designer, loader, "TableName"));
  }

  [Fact]
  public void QueueDropDownsListTheUsersOrAllQueueObjects()
  {
    Designer designer = new Designer();
    OracleConnection connection = ConnectionEditorsTest.Connection(designer);
    OracleQueueTable queueTable = designer.Add<OracleQueueTable>("oracleQueueTable1");
    // Without a connection each editor raises one message box, yet PayloadTypeName still offers
    // RAW.
    List<string> messages = MessageBoxes.During(() =>
    {
      Assert.Empty(DropDown(designer, queueTable, "Name"));
      Assert.Equal(new[] { "RAW" }, DropDown(designer, queueTable.Options, "PayloadTypeName"));
    });
    Assert.Equal(2, messages.Count);
    Assert.StartsWith("Can't retrieve queue table names from the server.\r\nConnection property has not been initialized.", messages[0]);

    queueTable.Connection = connection;
    Assert.Equal(new[] { "events_qt", "orders_qt" }, DropDown(designer, queueTable, "Name"));
    // With allSchemas the check box is ticked, and the names come back owner-qualified in lower
    // case.
    Assert.Equal(new[] { "hr.jobs_qt", "scott.events_qt", "scott.orders_qt" }, DropDown(designer, queueTable, "Name", true));
    // The options find their connection through the queue table that owns them: the user's types
    // and the LOB types, which have no owner; RAW comes last.
    Assert.Equal(new[] { "clob", "address_t", "phone_t", "RAW" }, DropDown(designer, queueTable.Options, "PayloadTypeName"));

    OracleQueue queue = designer.Add<OracleQueue>("oracleQueue1");
    queue.Connection = connection;
    Assert.Equal(new[] { "address_list", "phone_list", "text_list" }, DropDown(designer, queue, "PayloadArrayTypeName"));
    Assert.Equal(new[] { "events_q", "orders_exceptions", "orders_q" }, DropDown(designer, queue, "QueueName"));
    // Setting QueueTableName narrows the list to that table's queues, and the names then come back
    // in upper case.
    queue.QueueTableName = "ORDERS_QT";
    Assert.Equal(new[] { "ORDERS_EXCEPTIONS", "ORDERS_Q" }, DropDown(designer, queue, "QueueName"));
  }
}
