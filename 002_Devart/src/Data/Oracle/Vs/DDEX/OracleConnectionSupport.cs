using System;
using System.Windows.Forms;
using Devart.Common.Vs.DDEX;
using Microsoft.VisualStudio.Data;

namespace Devart.Data.Oracle.Vs.DDEX
{
  /// <summary>Connects the IDE's data tools to Oracle, and gives them the provider's enumerator, identifier converter and resolver.</summary>
  internal class OracleConnectionSupport : DbConnectionSupport
  {
    public OracleConnectionSupport() : base(new OracleConnection()) { }

    public override object GetService(Type serviceType, DataConnection connection)
    {
      if (serviceType == typeof(DataObjectEnumerator))
        return new OracleDataObjectEnumerator { Connection = connection };
      if (serviceType == typeof(DataObjectIdentifierConverter))
        return new OracleDataObjectIdentifierConverter(connection);
      if (serviceType == typeof(DataObjectIdentifierResolver))
        return new OracleDataObjectIdentifierResolver(connection);
      return base.GetService(serviceType, connection);
    }
  }

  /// <summary>The connection settings that the IDE's connection dialog edits.</summary>
  internal class OracleConnectionProperties : DataConnectionProperties
  {
    public OracleConnectionStringBuilder ConnectionStringBuilder { get; } = new OracleConnectionStringBuilder();

    public override string ToFullString()
    {
      return ConnectionStringBuilder.ConnectionString;
    }

    /// <summary>Complete once a user and a server (in Direct mode, a SID) are given.</summary>
    public override bool IsComplete
    {
      get { return ConnectionStringBuilder.UserId.Length > 0 && (ConnectionStringBuilder.Direct ? ConnectionStringBuilder.Sid : ConnectionStringBuilder.Server).Length > 0; }
    }
  }

  /// <summary>The Oracle page of the IDE's connection dialog: server, user and password.</summary>
  internal class OracleConnectionUIControl : DataConnectionUIControl
  {
    internal readonly ComboBox cbServer = new ComboBox();
    internal readonly TextBox edUser = new TextBox();
    internal readonly TextBox edPassword = new TextBox { UseSystemPasswordChar = true };

    public OracleConnectionUIControl()
    {
      Control[] labels = { new Label { Text = "Server" }, new Label { Text = "User Id" }, new Label { Text = "Password" } };
      Control[] editors = { cbServer, edUser, edPassword };
      for (int i = 0; i < 3; i++)
      {
        labels[i].SetBounds(8, 12 + i * 28, 80, 20);
        editors[i].SetBounds(96, 8 + i * 28, 200, 21);
        Controls.Add(labels[i]);
        Controls.Add(editors[i]);
      }
      Size = new System.Drawing.Size(310, 96);
      cbServer.TextChanged += delegate { Builder.Server = cbServer.Text; };
      edUser.TextChanged += delegate { Builder.UserId = edUser.Text; };
      edPassword.TextChanged += delegate { Builder.Password = edPassword.Text; };
    }

    private OracleConnectionStringBuilder Builder
    {
      get { return ((OracleConnectionProperties)ConnectionProperties).ConnectionStringBuilder; }
    }

    /// <summary>Shows the properties' settings, with the servers of the properties' home to choose from.</summary>
    public override void LoadProperties()
    {
      OracleConnectionStringBuilder builder = Builder;
      cbServer.Items.Clear();
      cbServer.Items.AddRange(OracleConnection.GetServerList(builder.Home));
      string server = builder.Server, user = builder.UserId, password = builder.Password;
      cbServer.Text = server;
      edUser.Text = user;
      edPassword.Text = password;
    }
  }
}
