/*
 * Tests the connection string dialog and the Home and Server drop-downs through the Designer
 * helper's OnDialog and OnDropDown callbacks. It also provides the connection that the other test
 * classes bind their components to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Devart.Common.Design;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;
using Xunit;

[Collection("UI")]
public class ConnectionEditorsTest
{
  /// <summary>
  /// Built once, when the class is first used, from StandIn.Create with the server name DESIGN and
  /// the text of the sample script, and shared by every connection that Connection makes.
  /// </summary>
  internal static readonly string ConnectionString = StandIn.Create("DESIGN", File.ReadAllText(Path.Combine(StandIn.Root, "examples/DesignHost/sample.sql")));

  internal static OracleConnection Connection(Designer designer)
  {
    OracleConnection connection = designer.Add<OracleConnection>("oracleConnection1");
    connection.ConnectionString = ConnectionString;
    return connection;
  }

  [Fact]
  public void ConnectionStringEditorTestsAndStoresTheSettings()
  {
    Designer designer = new Designer();
    OracleConnection connection = designer.Add<OracleConnection>("oracleConnection1");
    connection.ConnectionString = "Server=DESIGN;User Id=scott";
    designer.OnDialog = form =>
    {
      ConnectionStringForm editor = (ConnectionStringForm)form;
      // The rows of the property grid: each setting has one row, and what is edited there is what the connection gets.
      object settings = Designer.Find<PropertyGrid>(form).SelectedObject;
      // Only browsable properties count as rows, and spaces are stripped from the display name so
      // the check holds whether the row reads User Id or UserId.
      List<PropertyDescriptor> rows = TypeDescriptor.GetProperties(settings).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable).ToList();
      Assert.Equal("scott", rows.Single(p => p.DisplayName.Replace(" ", "") == "UserId").GetValue(settings));
      Action<string, string> set = (name, value) => rows.Single(p => p.DisplayName == name).SetValue(settings, value);
      set("User Id", "hr");
      set("Password", "wrong");
      // With the wrong password the check reports failure and the status starts with the Oracle
      // logon error code.
      Assert.False(editor.TestConnection());
      Assert.StartsWith("ORA-01017", editor.lbStatus.Text);
      set("Password", "hr");
      Assert.True(editor.TestConnection());
      form.AcceptButton.PerformClick();
    };
    designer.Edit(connection, "ConnectionString");
    Assert.Equal("DESIGN", connection.Server);
    Assert.Equal("hr", connection.UserId);
    // Database is expected to read HR, in upper case, although the user id was entered as hr.
    connection.Open();
    Assert.Equal("HR", connection.Database);
  }

  [Fact]
  public void HomeDropDownStartsWithDefaultAndStoresItAsEmpty()
  {
    StandIn.Create("HOMEDB", "", "CLIENT1");
    Designer designer = new Designer();
    OracleConnection connection = designer.Add<OracleConnection>("oracleConnection1");
    connection.Home = "CLIENT1";
    List<string> items = null;
    // The items are read inside the callback: the first is (Default), and choosing it stores an
    // empty Home rather than the text (Default).
    designer.OnDropDown = control => { items = Designer.Items(control); ((ListBox)control).SelectedIndex = 0; };
    designer.Edit(connection, "Home");
    Assert.Equal("(Default)", items[0]);
    Assert.Contains("CLIENT1", items);
    Assert.Equal("", connection.Home);

    connection.Direct = true;
    // The edit style follows each instance's Direct: the connection with Direct on gets no editor
    // for Home, while a fresh builder that never had Direct set still gets the drop-down.
    Assert.Equal(UITypeEditorEditStyle.None, designer.Style(connection, "Home"));
    Assert.Equal(UITypeEditorEditStyle.DropDown, designer.Style(new OracleConnectionStringBuilder(), "Home"));
  }

  [Fact]
  public void ServerDropDownListsTheHomesServers()
  {
    StandIn.Create("HOMEDB", "", "CLIENT1");
    Designer designer = new Designer();
    OracleConnection connection = designer.Add<OracleConnection>("oracleConnection1");
    connection.Home = "CLIENT1";
    designer.OnDropDown = control => { Assert.Equal(new[] { "HOMEDB" }, Designer.Items(control)); ((ListBox)control).SelectedIndex = 0; };
    designer.Edit(connection, "Server");
    Assert.Equal("HOMEDB", connection.Server);

    connection.Direct = true;
    Assert.Equal(UITypeEditorEditStyle.None, designer.Style(connection, "Server"));
    // With Direct on, this callback runs only if Edit still opens a drop-down, and then the list
    // must be empty.
    designer.OnDropDown = control => Assert.Empty(Designer.Items(control));
    designer.Edit(connection, "Server");
  }
}
