/*
 * Builds a CodeDOM namespace for a typed DataSet from a live DataSet and optional adapters, then
 * renders it as source text through any CodeDomProvider. GenerateCode wraps the namespace from
 * Generate in a compile unit. Generate emits the DataSet class and, for each table, a typed
 * property and a table class from GenerateTable. It also emits an adapter class from
 * GenerateAdapter when an adapter is registered under the table's name. Subclasses supply the base
 * table and adapter type names and may add statements for each parameter. Those names are written
 * as strings, so they must resolve wherever the output is compiled.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Devart.Common.Design
{
  /// <summary>
  /// Generates the code of a typed DataSet: a DataSet class, a table class per table that derives
  /// from the provider's table type (GetTableFullName), and a table adapter per table that fills it
  /// through the provider's adapter type (GetAdapterFullName) with the adapter's select command and
  /// parameters. The provider adjusts each parameter's statements in HandleParameter.
  /// </summary>
  public abstract class DataSetGenerator
  {
    /// <summary>
    /// The generated code writes this name as the adapter field's type, calls its parameterless
    /// constructor, sets its SelectCommand and calls Fill(table) for an int result, so the named
    /// type needs all of these.
    /// </summary>
    protected abstract string GetAdapterFullName();

    /// <summary>
    /// This name becomes the base type of each generated table class. The generated constructor
    /// passes the table name to the base constructor and calls Columns.Add(name, type), so the base
    /// type needs both.
    /// </summary>
    protected abstract string GetTableFullName();

    /// <summary>
    /// Runs once for each select-command parameter, after the standard statements that declare the
    /// parameter, set its name, DbType and Direction, and add it to Parameters. Anything an
    /// override appends to resultStatements is copied into the adapter constructor in that order.
    /// The default adds nothing.
    /// </summary>
    protected virtual void HandleParameter(DbParameter param, CodeStatementCollection resultStatements) { }

    /// <summary>The code of dataSet's schema, with an adapter for each table that adapters names.</summary>
    public string GenerateCode(DataSet dataSet, string namespaceName, IDictionary<string, DbDataAdapter> adapters, CodeDomProvider provider)
    {
      CodeCompileUnit unit = new CodeCompileUnit();
      unit.Namespaces.Add(Generate(dataSet, namespaceName, adapters));
      using (StringWriter writer = new StringWriter())
      {
        // Default generator options are used, so brace and indent style come from the provider.
        provider.GenerateCodeFromCompileUnit(unit, writer, new CodeGeneratorOptions());
        return writer.ToString();
      }
    }

    public CodeNamespace Generate(DataSet dataSet, string namespaceName, IDictionary<string, DbDataAdapter> adapters)
    {
      CodeNamespace ns = new CodeNamespace(namespaceName);
      // DataSetName becomes the class name as it stands, so it needs to be a valid identifier in
      // the target language.
      CodeTypeDeclaration dataSetClass = new CodeTypeDeclaration(dataSet.DataSetName);
      dataSetClass.BaseTypes.Add(typeof(DataSet));
      CodeConstructor dataSetConstructor = new CodeConstructor { Attributes = MemberAttributes.Public };
      // The generated constructor sets DataSetName at runtime to the name the source DataSet had.
      dataSetConstructor.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "DataSetName"), new CodePrimitiveExpression(dataSet.DataSetName)));
      dataSetClass.Members.Add(dataSetConstructor);
      ns.Types.Add(dataSetClass);
      // Each table adds up to four things: a Tables.Add call in the DataSet constructor, a typed
      // property, a table class and possibly an adapter class. For a table Orders this gives class
      // OrdersDataTable and property Orders, which returns (OrdersDataTable)this.Tables["Orders"].
      foreach (DataTable table in dataSet.Tables)
      {
        string tableClass = table.TableName + "DataTable";
        // dataSetConstructor is already a member of the class, so adding statements to it here
        // extends the generated constructor. Tables are created and added in the order of
        // dataSet.Tables.
        dataSetConstructor.Statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Tables"), "Add",
          new CodeObjectCreateExpression(tableClass)));
        CodeMemberProperty tableProperty = new CodeMemberProperty { Name = table.TableName, Type = new CodeTypeReference(tableClass), Attributes = MemberAttributes.Public | MemberAttributes.Final };
        // The cast holds because the constructor added an instance of exactly this class under the
        // table's name.
        tableProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeCastExpression(tableClass,
          new CodeIndexerExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Tables"), new CodePrimitiveExpression(table.TableName)))));
        dataSetClass.Members.Add(tableProperty);
        ns.Types.Add(GenerateTable(table, tableClass));
        DbDataAdapter adapter;
        // Adapters are matched by table name using the dictionary's comparer. A null dictionary,
        // or a table with no entry, gets no adapter class.
        if (adapters != null && adapters.TryGetValue(table.TableName, out adapter))
          ns.Types.Add(GenerateAdapter(table.TableName, tableClass, adapter));
      }
      return ns;
    }

    private CodeTypeDeclaration GenerateTable(DataTable table, string tableClass)
    {
      CodeTypeDeclaration type = new CodeTypeDeclaration(tableClass);
      type.BaseTypes.Add(GetTableFullName());
      CodeConstructor constructor = new CodeConstructor { Attributes = MemberAttributes.Public };
      // The table name goes to the base constructor, so the runtime TableName matches the key the
      // DataSet property indexes with.
      constructor.BaseConstructorArgs.Add(new CodePrimitiveExpression(table.TableName));
      // Only each column's name and type are reproduced, in column order. No other column setting
      // is emitted.
      foreach (DataColumn column in table.Columns)
        constructor.Statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Columns"), "Add",
          new CodePrimitiveExpression(column.ColumnName), new CodeTypeOfExpression(column.DataType)));
      type.Members.Add(constructor);
      return type;
    }

    private CodeTypeDeclaration GenerateAdapter(string tableName, string tableClass, DbDataAdapter adapter)
    {
      // The design-time select command supplies the text, command type and parameters. Its
      // concrete runtime classes are written into the generated code.
      DbCommand select = adapter.SelectCommand;
      CodeTypeDeclaration type = new CodeTypeDeclaration(tableName + "TableAdapter");
      type.Members.Add(new CodeMemberField(GetAdapterFullName(), "adapter"));
      // The connection field takes the select command's connection class when one is set, and
      // DbConnection otherwise.
      CodeTypeReference connectionType = new CodeTypeReference(select.Connection == null ? typeof(DbConnection) : select.Connection.GetType());
      type.Members.Add(new CodeMemberField(connectionType, "connection"));
      CodeFieldReferenceExpression connection = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "connection");
      CodeMemberProperty connectionProperty = new CodeMemberProperty { Name = "Connection", Type = connectionType, Attributes = MemberAttributes.Public | MemberAttributes.Final };
      connectionProperty.GetStatements.Add(new CodeMethodReturnStatement(connection));
      // The setter only stores the value in the field; the command receives it in Fill.
      connectionProperty.SetStatements.Add(new CodeAssignStatement(connection, new CodePropertySetValueReferenceExpression()));
      type.Members.Add(connectionProperty);

      CodeConstructor constructor = new CodeConstructor { Attributes = MemberAttributes.Public };
      CodeFieldReferenceExpression adapterField = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "adapter");
      CodePropertyReferenceExpression command = new CodePropertyReferenceExpression(adapterField, "SelectCommand");
      constructor.Statements.Add(new CodeAssignStatement(adapterField, new CodeObjectCreateExpression(GetAdapterFullName())));
      // The command is created as the same concrete class as the design-time select command, so
      // that class needs a parameterless constructor.
      constructor.Statements.Add(new CodeAssignStatement(command, new CodeObjectCreateExpression(select.GetType())));
      constructor.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(command, "CommandText"), new CodePrimitiveExpression(select.CommandText)));
      // Enum values are written as references to a member by name, for example CommandType.Text.
      constructor.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(command, "CommandType"),
        new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(CommandType)), select.CommandType.ToString())));
      // Each parameter's statements are built in their own collection, so HandleParameter sees and
      // extends only that parameter's block before it joins the constructor.
      foreach (DbParameter parameter in select.Parameters)
      {
        // The local variable is named "parameter" followed by the parameter name, so p1 gives
        // parameterp1.
        string variable = "parameter" + parameter.ParameterName;
        CodeVariableReferenceExpression reference = new CodeVariableReferenceExpression(variable);
        CodeStatementCollection statements = new CodeStatementCollection();
        statements.Add(new CodeVariableDeclarationStatement(parameter.GetType(), variable, new CodeObjectCreateExpression(parameter.GetType())));
        statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(reference, "ParameterName"), new CodePrimitiveExpression(parameter.ParameterName)));
        statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(reference, "DbType"),
          new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(DbType)), parameter.DbType.ToString())));
        statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(reference, "Direction"),
          new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(ParameterDirection)), parameter.Direction.ToString())));
        // The parameter is added to the command before HandleParameter runs, so any statements it
        // appends set properties after the add.
        statements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(command, "Parameters"), "Add", reference));
        HandleParameter(parameter, statements);
        constructor.Statements.AddRange(statements);
      }
      type.Members.Add(constructor);

      CodeMemberMethod fill = new CodeMemberMethod { Name = "Fill", ReturnType = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public | MemberAttributes.Final };
      fill.Parameters.Add(new CodeParameterDeclarationExpression(tableClass, "table"));
      // Every Fill call assigns the Connection property's current value to the command, so a
      // connection changed between calls takes effect. If Connection was never set, the command
      // gets null.
      fill.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(command, "Connection"), connection));
      // Fill returns whatever the adapter's Fill(table) returns.
      fill.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(adapterField, "Fill", new CodeArgumentReferenceExpression("table"))));
      type.Members.Add(fill);
      return type;
    }
  }
}
