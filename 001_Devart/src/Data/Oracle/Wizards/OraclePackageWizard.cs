/*
 * Generates a source file that wraps one Oracle package. It lists the package's procedures from
 * the data dictionary, derives each one's parameters over a live connection, and uses CodeDOM to
 * emit, in the project's C# or VB language, a class derived from OraclePackage with one method per
 * procedure. The caller sets Connection, Schema, PackageName (which seeds ClassName) and the
 * naming and nullable options. It then calls GenerateFile, and only after that returns true does
 * it call InsertComponent, which reads the file path and full type name that GenerateFile stored.
 * InsertComponent adds the file to the project and then either opens it in the code editor or
 * builds the solution and places an instance on a designer surface. CorrectName turns database
 * identifiers into member names, and GetClrType maps Oracle parameter types to the CLR types used
 * both in signatures and in defaults.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using VSLangProj;

namespace Devart.Data.Oracle.Wizards
{
  /// <summary>
  /// Keeps the settings and two values computed during generation in instance fields, so one
  /// instance describes one package at a time.
  /// </summary>
  internal class OraclePackageWizard
  {
    /// <summary>
    /// Initializes a new instance of the OraclePackageWizard class.
    /// </summary>
    public OraclePackageWizard()
    {
      // With these defaults, PascalCase and underscores removed, a name such as EMP_PKG becomes
      // EmpPkg.
      _caseMode = CaseStyle.PascalCase;
      _removeUnderscores = true;
    }

    #region Properties

    public OracleConnection Connection
    {
      get
      {
        return _connection;
      }
      set
      {
        _connection = value;
      }
    }

    public string Schema
    {
      get
      {
        return _schema;
      }
      set
      {
        _schema = value;
      }
    }

    public string PackageName
    {
      get
      {
        return _package;
      }
      set
      {
        _package = value;
        // Derives the class name only while none is set, so an explicit ClassName survives later
        // package changes. Because _className starts as "", the first package set always seeds it.
        // The conversion uses the CaseMode and RemoveUnderscores values current at this moment, so
        // set those first.
        if (_className == null || _className.Length == 0)
          _className = CorrectName(value, true);
      }
    }

    public string NamespaceName
    {
      get
      {
        return _namespace;
      }
      set
      {
        _namespace = value;
      }
    }

    public string ClassName
    {
      get
      {
        return _className;
      }
      set
      {
        _className = value;
      }
    }

    public CaseStyle CaseMode
    {
      get
      {
        return _caseMode;
      }
      set
      {
        _caseMode = value;
      }
    }

    public bool RemoveUnderscores
    {
      get
      {
        return _removeUnderscores;
      }
      set
      {
        _removeUnderscores = value;
      }
    }

    public bool AddToDesigner
    {
      get
      {
        return _addToDesigner;
      }
      set
      {
        _addToDesigner = value;
      }
    }

    /// <summary>
    /// When true, numeric, date, interval and boolean parameters become Nullable&lt;T&gt; types.
    /// Inputs without a value are sent as DBNull, and DBNull results give null instead of a typed
    /// default.
    /// </summary>
    public bool NullableTypes
    {
      get
      {
        return _nullableTypes;
      }
      set
      {
        _nullableTypes = value;
      }
    }
    
    /// <summary>
    /// Surface on which InsertComponent creates the component; when null, InsertComponent borrows
    /// the active document's designer for that one call.
    /// </summary>
    public IDesignerHost DesignerHost
    {
      get
      {
        return _designerHost;
      }
      set
      {
        _designerHost = value;
      }
    }
    #endregion

    #region CodeGeneration methods
    public bool GenerateFile(Project project)
    {
      CodeDomProvider provider;

      string projectNamespace = (string)project.Properties.Item("RootNamespace").Value;

      if (project.CodeModel.Language == CodeModelLanguageConstants.vsCMLanguageCSharp)
      {
        provider = new Microsoft.CSharp.CSharpCodeProvider();
        // The file is placed in the project folder and named after the class. The path is also
        // stored in _fileName because InsertComponent adds exactly this file to the project.
        _fileName = (string)project.Properties.Item("FullPath").Value + _className + ".cs";
        
        // An empty namespace falls back to the project's root namespace, and the full type name is
        // namespace plus class, e.g. App.EmpPkg.
        if (Common.Utils.IsEmpty(NamespaceName))
          NamespaceName = projectNamespace;
        _fullClassName = NamespaceName + "." + ClassName;
      }
      else if (project.CodeModel.Language == CodeModelLanguageConstants.vsCMLanguageVB)
      {
        provider = new Microsoft.VisualBasic.VBCodeProvider();
        _fileName = (string)project.Properties.Item("FullPath").Value + _className + ".vb";
        
        // VB prefixes the project's root namespace to the file's namespaces, so a namespace equal
        // to the root is cleared to keep it from appearing twice. The full name used later to
        // resolve the type puts the root in front, e.g. root App with namespace Data gives
        // App.Data.EmpPkg.
        if (NamespaceName == projectNamespace)
          NamespaceName = "";
        if (Common.Utils.IsEmpty(NamespaceName))
          _fullClassName = projectNamespace + "." + ClassName;
        else
          _fullClassName = projectNamespace + "." + NamespaceName + "." + ClassName;
      }
      else
      {
        // Thrown before any file is created or checked.
        throw new Exception("Language is not supported.");
      }

      bool fileExists = File.Exists(_fileName);
      // If the user declines the overwrite, the method returns false without writing and leaves
      // the existing file as it was; the message asks the user to rename the class instead.
      if (fileExists && MessageBox.Show(string.Format(Message_file_already_exists_overwrite,
        Path.GetFileName(_fileName)), "dotConnect for Oracle",
        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
        return false;

      CodeGeneratorOptions options = new CodeGeneratorOptions();
      options.BlankLinesBetweenMembers = true;
      options.IndentString = "  ";

      // The whole compile unit, which queries the database for every procedure, is generated while
      // the writer is open, so a failure partway through can leave a partial file on disk; the
      // writer is closed either way.
      using StreamWriter sw = new StreamWriter(_fileName);
      // Any exception from generation, including the abort after a failed describe, propagates, so
      // GenerateFile returns true only after the whole unit has been written.
      provider.GenerateCodeFromCompileUnit(this.GenerateCodeCompileUnit(), sw, options);
      sw.Flush();
      sw.Close();

      return true;
    }

    /// <summary>
    /// Must follow a successful GenerateFile, because it uses the _fileName and _fullClassName
    /// stored there. data supplies the connection that is attached to the created component.
    /// </summary>
    public void InsertComponent(OracleWizard data, Project project)
    {
      ProjectItem projectItem = project.ProjectItems.AddFromFile(_fileName);

      ((VSProject)project.Object).References.Add("Devart.Data");
      ((VSProject)project.Object).References.Add("Devart.Data.Oracle");

      if (_addToDesigner)
      {
        // The designer can resolve the generated class by name only after it is compiled, so the
        // whole solution is built synchronously first. LastBuildInfo counts the projects that
        // failed, so any nonzero value stops here with an error.
        projectItem.DTE.Solution.SolutionBuild.Build(true);
        if (projectItem.DTE.Solution.SolutionBuild.LastBuildInfo > 0)
        {
          MessageBox.Show("Cannot create component instance. Failed to build solution.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
          // Activates the window with this fixed identifier and returns without creating any
          // component.
          projectItem.DTE.Windows.Item("{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}").Activate();
          return;
        }

        bool activeWindowUsedForAdding = false;

        // When the caller gave no host, the active document's window is used if its object is a
        // designer host. The flag records this so the borrowed host is dropped afterwards and is
        // not reused on a later call for another document.
        if (_designerHost == null && projectItem.DTE.ActiveDocument != null)
        {
          Window activeWindow = projectItem.DTE.ActiveDocument.ActiveWindow;
          if (activeWindow != null)
          {
            if (activeWindow.Object is IDesignerHost)
            {
              _designerHost = (IDesignerHost)activeWindow.Object;
              activeWindowUsedForAdding = true;
            }
          }
        }

        if (_designerHost != null)
        {
          // Resolves the newly built type through the host by its full name and creates it on the
          // surface. The cast holds because GeneratePackageType always makes OraclePackage the
          // base class.
          OraclePackage component = (OraclePackage)_designerHost.CreateComponent(_designerHost.GetType(_fullClassName));
          if (data.Connection != null)
          {
            component.Connection = data.Connection;
          }
          else
          {
            // With no existing connection component, a new one is added to the surface and given
            // the wizard connection's string, with the password copied as its own property.
            OracleConnection conn = (OracleConnection)_designerHost.CreateComponent(typeof(OracleConnection));
            conn.ConnectionString = data.OracleConnection.ConnectionString;
            conn.Password = data.OracleConnection.Password;

            component.Connection = conn;
          }

          if (activeWindowUsedForAdding)
            _designerHost = null;
        }
      }
      else
      {
        // Without designer insertion, the new file is simply opened in the code view.
        projectItem.Open(Constants.vsViewKindCode).Activate();
      }
    }

    /// <summary>
    /// Builds the tree of compile unit, one namespace and one class. The class step runs every
    /// database query, so this is where generation can fail.
    /// </summary>
    private CodeCompileUnit GenerateCodeCompileUnit()
    {
      CodeCompileUnit compileUnit = new CodeCompileUnit();

      // Add references.
      compileUnit.ReferencedAssemblies.Add("System");
      compileUnit.ReferencedAssemblies.Add("Devart.Data");
      compileUnit.ReferencedAssemblies.Add("Devart.Data.Oracle");

      //Add namespace
      compileUnit.Namespaces.Add(GenerateNamespace());

      return compileUnit;
    }

    private System.CodeDom.CodeNamespace GenerateNamespace()
    {
      System.CodeDom.CodeNamespace nspace = new System.CodeDom.CodeNamespace();
      // An empty _namespace produces a global-namespace declaration, which the VB path relies on
      // when the namespace matched the root.
      nspace.Name = _namespace;

      //Add imports
      nspace.Imports.Add(new CodeNamespaceImport("System"));
      nspace.Imports.Add(new CodeNamespaceImport("Devart.Data.Oracle"));

      //Add type
      nspace.Types.Add(GeneratePackageType());

      return nspace;
    }

    private CodeTypeDeclaration GeneratePackageType()
    {
      CodeTypeDeclaration packageType = new CodeTypeDeclaration();
      packageType.IsClass = true;

      packageType.Name = _className;
      packageType.BaseTypes.Add(typeof(OraclePackage));
      packageType.Members.Add(GeneratePackageConstructor());

      // Names come back with an overload suffix where the dictionary reports one, e.g. GET_EMP:2.
      string[] names = GetNamesOfPackageMethods();
      string methodName;
      int currentIndex = 0;

      // One command is reused for every procedure; only its text and parameter list change on each
      // pass.
      OracleCommand cmd = new OracleCommand("", _connection);
      cmd.CommandType = CommandType.StoredProcedure;
      foreach (string name in names)
      {
        cmd.CommandText = _schema + "." + _package + "." + name;
        try
        {
          // Clearing first keeps the previous procedure's parameters from piling up under the next
          // one.
          cmd.Parameters.Clear();
          OracleCommandBuilder.DeriveParameters(cmd);
        }
        catch
        {
          // On a describe failure the user can skip the procedure, which then gets no method, or
          // abort, which throws out of GenerateFile.
          if (MessageBox.Show(String.Format("Failed to describe stored procedure {0}.{1}.{2}.\nDo you want to skip it and continue?", _schema, _package, name), "dotConnect for Oracle Package Wizard",
            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            continue;
          else
            throw new Exception("Package wrapper calss generation failed.");
        }
        
        // CorrectName stops at ':', so GET_EMP:1 and GET_EMP:2 both become GetEmp. The untouched
        // name, suffix included, is passed on as the real name to execute.
        methodName = CorrectName(name, true);
        if (methodName == string.Empty) 
        {
          // A name with no usable letters, e.g. "$$", becomes Method1, Method2 and so on, counted
          // only over such names.
          currentIndex++;
          methodName = "Method" + currentIndex;
        }
        // GeneratePackageMethod reads the parameters that DeriveParameters just filled in, before
        // the next pass clears them.
        packageType.Members.Add(GeneratePackageMethod(methodName, name, cmd));
      }

      packageType.Members.Add(GeneratePackageName());

      return packageType;
    }

    private CodeConstructor GeneratePackageConstructor()
    {
      CodeConstructor constructror = new CodeConstructor();
      constructror.Attributes = MemberAttributes.Public;

      // The generated constructor sets the base PackageName to "SCHEMA.PACKAGE", e.g. HR.EMP_PKG,
      // which names the package on the server.
      CodeStatement statement = new CodeAssignStatement(
        new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "PackageName"),
        new CodePrimitiveExpression(_schema + "." + _package));
      constructror.Statements.Add(statement);

      return constructror;
    }

    /// <summary>
    /// Emits one wrapper method from the derived parameters. The signature comes from the
    /// non-return parameters and the return value. The body rebuilds the same parameters in
    /// this.Parameters, assigns input values, calls ExecuteProcedure with realName, and copies OUT,
    /// IN OUT and return values back. The loops over command.Parameters and method.Parameters rely
    /// on both holding the non-return parameters in the same order.
    /// </summary>
    private CodeMemberMethod GeneratePackageMethod(string methodName, string realName, OracleCommand command)
    {
      CodeMemberMethod method = new CodeMemberMethod();
      method.Name = methodName;
      method.Attributes = MemberAttributes.Final | MemberAttributes.Public;

      //correcting parameter names
      int currentIndex = 0;

      //retrieving return value
      OracleParameter retVal = null;
      // Only the first ReturnValue parameter counts; without one the method stays void.
      foreach (OracleParameter parameter in command.Parameters)
      {
        if (parameter.Direction == ParameterDirection.ReturnValue)
        {
          retVal = parameter;
          break;
        }
      }

      //defining return type
      if (retVal != null)
        method.ReturnType = new CodeTypeReference(GetClrType(retVal, _connection, NullableTypes));

      //defining parameters
      foreach (OracleParameter parameter in command.Parameters)
      {
        if (parameter.Direction != ParameterDirection.ReturnValue)
        {
          currentIndex++;
          // firstSymbolIsCapital is false here, so under PascalCase P_EMP_ID becomes pEmpId. A
          // name with no letters gets param plus its position among the non-return parameters,
          // e.g. param3.
          string ParameterCorrectName = CorrectName(parameter.ParameterName, false);
          if (ParameterCorrectName == string.Empty)
            ParameterCorrectName = "param" + currentIndex;

          CodeParameterDeclarationExpression correctedParam = new CodeParameterDeclarationExpression(GetClrType(parameter, _connection, NullableTypes), ParameterCorrectName);
          // The database name and CLR type are kept in UserData because the copy-back loop needs
          // them after the argument has been renamed.
          correctedParam.UserData.Add("OriginalName", parameter.ParameterName);
          correctedParam.UserData.Add("OriginalType", GetClrType(parameter, _connection, NullableTypes));

          // IN becomes a plain argument, IN OUT becomes ref, and the remaining case, OUT, becomes
          // out.
          if (parameter.Direction == ParameterDirection.Input)
            correctedParam.Direction = FieldDirection.In;
          else if (parameter.Direction == ParameterDirection.InputOutput)
            correctedParam.Direction = FieldDirection.Ref;
          else
            correctedParam.Direction = FieldDirection.Out;

          method.Parameters.Add(correctedParam);
        }
      }

      //filling parameter values and filling OUT parameters
      if (command.Parameters.Count > 0)
      {
        // The generated body aliases this.Parameters and clears it, so each call starts from an
        // empty collection.
        method.Statements.Add(new CodeVariableDeclarationStatement("OracleParameterCollection", "parameters"));
        CodeAssignStatement statement = new CodeAssignStatement(
          new CodeVariableReferenceExpression("parameters"),
          new CodePropertyReferenceExpression(
          new CodeThisReferenceExpression(),
          "Parameters"));
        method.Statements.Add(statement);
        method.Statements.Add(new CodeMethodInvokeExpression(
          new CodeVariableReferenceExpression("parameters"),
          "Clear"));

        //filling parameters
        method.Statements.Add(new CodeVariableDeclarationStatement("OracleParameter", "parameter"));
        currentIndex = 0;
        string dbType;
        string direction;
        foreach (OracleParameter parameter in command.Parameters)
        {
          // One OracleParameter is emitted per derived parameter, the return value included, with
          // its name in upper case and its OracleDbType member referenced by name.
          dbType = parameter.OracleDbType.ToString();
          statement = new CodeAssignStatement(
            new CodeVariableReferenceExpression("parameter"),
            new CodeObjectCreateExpression("OracleParameter", new CodePrimitiveExpression(parameter.ParameterName.ToUpper(CultureInfo.InvariantCulture)), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(OracleDbType)), dbType)));
          method.Statements.Add(statement);

          direction = parameter.Direction.ToString();
          statement = new CodeAssignStatement(
            new CodePropertyReferenceExpression(
            new CodeVariableReferenceExpression("parameter"),
            "Direction"),
            new CodePropertyReferenceExpression(
            new CodeTypeReferenceExpression(typeof(ParameterDirection)), direction));
          method.Statements.Add(statement);

          // Size is emitted only when nonzero and not for Number. Precision, Scale,
          // ObjectTypeName, IsNullable and SourceColumn are likewise emitted only when they differ
          // from zero, null, false or empty.
          if (parameter.Size != 0 && parameter.OracleDbType != OracleDbType.Number)
          {
            statement = new CodeAssignStatement(
              new CodePropertyReferenceExpression(
              new CodeVariableReferenceExpression("parameter"),
              "Size"),
              new CodePrimitiveExpression(parameter.Size));
            method.Statements.Add(statement);
          }

          if (parameter.Precision != 0)
          {
            statement = new CodeAssignStatement(
              new CodePropertyReferenceExpression(
              new CodeVariableReferenceExpression("parameter"),
              "Precision"),
              new CodePrimitiveExpression(parameter.Precision));
            method.Statements.Add(statement);
          }

          if (parameter.Scale != 0)
          {
            statement = new CodeAssignStatement(
              new CodePropertyReferenceExpression(
              new CodeVariableReferenceExpression("parameter"),
              "Scale"),
              new CodePrimitiveExpression(parameter.Scale));
            method.Statements.Add(statement);
          }

          if (parameter.ObjectTypeName != null)
          {
            statement = new CodeAssignStatement(
              new CodePropertyReferenceExpression(
              new CodeVariableReferenceExpression("parameter"),
              "ObjectTypeName"),
              new CodePrimitiveExpression(parameter.ObjectTypeName));
            method.Statements.Add(statement);
          }

          if (parameter.IsNullable)
          {
            statement = new CodeAssignStatement(
              new CodePropertyReferenceExpression(
              new CodeVariableReferenceExpression("parameter"),
              "IsNullable"),
              new CodePrimitiveExpression(parameter.IsNullable));
            method.Statements.Add(statement);
          }

          if (parameter.SourceColumn != "")
          {
            statement = new CodeAssignStatement(
              new CodePropertyReferenceExpression(
              new CodeVariableReferenceExpression("parameter"),
              "SourceColumn"),
              new CodePrimitiveExpression(parameter.SourceColumn));
            method.Statements.Add(statement);
          }

          // currentIndex walks method.Parameters. It advances for every non-return parameter, OUT
          // ones included, so it stays aligned even though OUT parameters get no input value.
          if (parameter.Direction != ParameterDirection.ReturnValue)
          {
            if (parameter.Direction != ParameterDirection.Output)
            {
              string ParameterCorrectName = method.Parameters[currentIndex].Name;
              // The non-nullable CLR type is tested so that only value types, whose arguments are
              // Nullable<T> in this mode, get a HasValue check. Strings and byte arrays are
              // assigned directly. A decimal? argument without a value sends DBNull.Value.
              if (NullableTypes && GetClrType(parameter, _connection, false).IsValueType)
              {
                CodeExpression left = new CodePropertyReferenceExpression(
                  new CodeArgumentReferenceExpression(ParameterCorrectName),
                  "HasValue");
                CodeExpression leftValue = new CodePropertyReferenceExpression(
                  new CodeVariableReferenceExpression("parameter"),
                  "Value");

                CodeConditionStatement condStmt = new CodeConditionStatement();
                condStmt.Condition = left;
                condStmt.TrueStatements.Add(
                  new CodeAssignStatement(leftValue,
                  new CodeArgumentReferenceExpression(ParameterCorrectName)));
                condStmt.FalseStatements.Add(
                  new CodeAssignStatement(leftValue,
                  new CodePropertyReferenceExpression(
                  new CodeTypeReferenceExpression(typeof(DBNull)),
                  "Value")));

                method.Statements.Add(condStmt);
              }
              else
              {
                statement = new CodeAssignStatement(
                  new CodePropertyReferenceExpression(
                  new CodeVariableReferenceExpression("parameter"),
                  "Value"),
                  new CodeArgumentReferenceExpression(ParameterCorrectName));

                method.Statements.Add(statement);
              }
            }
            currentIndex++;
          }

          // The parameter is added only after all its properties and its value have been set.
          method.Statements.Add(
            new CodeMethodInvokeExpression(
            new CodeVariableReferenceExpression("parameters"),
            "Add",
            new CodeVariableReferenceExpression("parameter")));
        }
      }

      // ExecuteProcedure gets the real database name and, only when the procedure has parameters,
      // the filled collection.
      CodeExpression[] parms = new CodeExpression[command.Parameters.Count > 0 ? 2 : 1];
      parms[0] = new CodePrimitiveExpression(realName);
      if (command.Parameters.Count > 0)
        parms[1] = new CodeVariableReferenceExpression("parameters");

      CodeMethodInvokeExpression exec = new CodeMethodInvokeExpression(null,
        "ExecuteProcedure",
        parms);
      method.Statements.Add(exec);

      //retrieve out parameters
      string resultName;
      for (int i = 0; i < method.Parameters.Count; i++)
      {
        string ParameterCorrectName = method.Parameters[i].Name;
        // Every OUT and IN OUT argument is copied back; method.Parameters holds no return value.
        if (method.Parameters[i].Direction != FieldDirection.In)
        {
          // The value is read back under the original database name stored in UserData, not under
          // the generated argument name.
          resultName = (string)method.Parameters[i].UserData["OriginalName"];
          CodeIndexerExpression result = new CodeIndexerExpression(
            new CodePropertyReferenceExpression(
            null, "Parameters"),
            new CodePrimitiveExpression(resultName));
          CodeExpression left = new CodePropertyReferenceExpression(result, "Value");
          CodeExpression right = new CodePropertyReferenceExpression(
            new CodeTypeReferenceExpression(typeof(DBNull)),
            "Value");
          // A DBNull result assigns GetDefaultTypeValue of the argument's type, e.g. decimal.Zero
          // for a non-nullable decimal; any other value is cast to the argument's type.
          CodeExpression condExp = new CodeBinaryOperatorExpression(left, CodeBinaryOperatorType.IdentityEquality, right);

          CodeConditionStatement condStmt = new CodeConditionStatement();
          condStmt.Condition = condExp;
          condStmt.TrueStatements.Add(
            new CodeAssignStatement(
            new CodeArgumentReferenceExpression(ParameterCorrectName),
            GetDefaultTypeValue((Type)method.Parameters[i].UserData["OriginalType"])));
          condStmt.FalseStatements.Add(
            new CodeAssignStatement(new CodeArgumentReferenceExpression(ParameterCorrectName),
            new CodeCastExpression(method.Parameters[i].Type, left)));

          method.Statements.Add(condStmt);
        }
      }
      // The return value is looked up by name, as Result in the generated code and as RESULT among
      // the derived parameters, not through retVal. DBNull returns the type's default; otherwise
      // the value is cast to the return type.
      if (retVal != null)
      {
        CodeIndexerExpression result = new CodeIndexerExpression(
          new CodePropertyReferenceExpression(
          null, "Parameters"),
          new CodePrimitiveExpression("Result"));
        CodeExpression left = new CodePropertyReferenceExpression(result, "Value");
        CodeExpression right = new CodePropertyReferenceExpression(
          new CodeTypeReferenceExpression(typeof(DBNull)),
          "Value");
        CodeExpression condExp = new CodeBinaryOperatorExpression(left, CodeBinaryOperatorType.IdentityEquality, right);

        CodeConditionStatement condStmt = new CodeConditionStatement();
        condStmt.Condition = condExp;
        condStmt.TrueStatements.Add(
          new CodeMethodReturnStatement(GetDefaultTypeValue(GetClrType(command.Parameters["RESULT"], _connection, NullableTypes))));
        condStmt.FalseStatements.Add(
          new CodeMethodReturnStatement(new CodeCastExpression(method.ReturnType, left)));

        method.Statements.Add(condStmt);
      }

      return method;
    }

    /// <summary>
    /// Emits a PackageName that hides the base property with new and returns the base value, marked
    /// ReadOnly so a property grid shows it without allowing edits. The generated constructor sets
    /// it through base.
    /// </summary>
    private CodeMemberProperty GeneratePackageName()
    {
      CodeMemberProperty name = new CodeMemberProperty();
      name.Name = "PackageName";
      name.Type = new CodeTypeReference(typeof(string));
      name.Attributes = MemberAttributes.Public | MemberAttributes.New | MemberAttributes.Final;
      name.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.ReadOnlyAttribute",
        new CodeAttributeArgument(new CodePrimitiveExpression(true))));

      name.GetStatements.Add(new CodeMethodReturnStatement(
        new CodePropertyReferenceExpression(
        new CodeBaseReferenceExpression(), "PackageName")));
      return name;
    }

    /// <summary>
    /// Defaults for DBNull results: "" for string; with NullableTypes off, decimal.Zero,
    /// TimeSpan.Zero, 0, new DateTime(0) and false for those types; null for everything else,
    /// including byte arrays, cursors and object types.
    /// </summary>
    private CodeExpression GetDefaultTypeValue(Type type)
    {
      if (type == typeof(string))
        return new CodePrimitiveExpression("");
      else if ((type == typeof(decimal) || type == typeof(TimeSpan)) && !NullableTypes)
        return new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(type), "Zero");
      else if ((type == typeof(long)) && !NullableTypes)
        return new CodePrimitiveExpression(0);
      else if ((type == typeof(DateTime)) && !NullableTypes)
        return new CodeObjectCreateExpression(typeof(DateTime), new CodePrimitiveExpression(0));
      else if ((type == typeof(bool)) && !NullableTypes)
        return new CodePrimitiveExpression(false);
      else
        return new CodePrimitiveExpression(null);
    }

    /// <summary>
    /// ALL_ARGUMENTS holds one row per argument, so DISTINCT leaves one row per routine and
    /// overload, ordered by name. NVL turns a null overload into 0, so non-overloaded routines keep
    /// the bare name while overloads get a suffix, e.g. GET_EMP:1 and GET_EMP:2.
    /// </summary>
    private string[] GetNamesOfPackageMethods()
    {
      // Both names are checked up front; they are bound here and also form each command text in
      // GeneratePackageType.
      if (Common.Utils.IsEmpty(_schema) || Common.Utils.IsEmpty(_package))
        throw new ArgumentException(Message_schemapackage_empty);

      string commandText = "SELECT DISTINCT object_name, NVL(overload, 0) overload FROM sys.all_arguments " +
        "WHERE owner = :ownerName AND package_name = :packageName ORDER BY 1";
      OracleCommand cmd = new OracleCommand(commandText, _connection);
      cmd.Parameters.Add(new OracleParameter("ownerName", _schema));
      cmd.Parameters.Add(new OracleParameter("packageName", _package));
      OracleDataReader reader = cmd.ExecuteReader();
      ArrayList names = new ArrayList();

      while (reader.Read())
      {
        int overload = reader.GetInt32(1);
        string name = reader.GetString(0);

        if (overload > 0)
          name = name + ":" + overload.ToString();
        names.Add(name);
      }
      reader.Close();
      string[] result = new string[names.Count];
      names.CopyTo(result);
      return result;
    }

    /// <summary>
    /// Builds an identifier from ASCII letters, digits and underscores, skips every other
    /// character, and stops at ':' so the overload suffix is dropped. The output is never longer
    /// than the input, which is why the buffer has the input's length.
    /// </summary>
    private string CorrectName(string name, bool firstSymbolIsCapital)
    {
      if (name != null && name.Length > 0)
      {
        char[] correctedName = new char[name.Length];
        int curIndex = 0;
        int keptUnderscores = 0;
        // Starting at -2 keeps the right-after-an-underscore test, lastUnderscore == i - 1, false
        // at index 0.
        int lastUnderscore = -2;
        for (int i = 0; i < name.Length; i++)
        {
          if (name[i] == '_')
          {
            lastUnderscore = i;
            // A removed underscore still updates lastUnderscore, so under PascalCase the next
            // letter is capitalized.
            if (RemoveUnderscores)
              continue;
            correctedName[curIndex] = name[i];
            keptUnderscores++;
          }
          else
          {
            if ((name[i] >= 'A' && name[i] <= 'Z') || (name[i] >= 'a' && name[i] <= 'z'))
            {
              switch (CaseMode)
              {
                case CaseStyle.PascalCase:
                  // Reads as (first output character and capital wanted) or right after an
                  // underscore. So get_emp_name gives GetEmpName, or Get_Emp_Name with underscores
                  // kept, and a letter after an underscore is capitalized even when
                  // firstSymbolIsCapital is false.
                  if ((curIndex == 0 || keptUnderscores == i + 1) && firstSymbolIsCapital || lastUnderscore == i - 1)
                    correctedName[curIndex] = char.ToUpper(name[i], CultureInfo.InvariantCulture);
                  else
                    correctedName[curIndex] = char.ToLower(name[i], CultureInfo.InvariantCulture);

                  break;
                case CaseStyle.CamelCase:
                  // CamelCase here lowercases every letter, so GET_EMP gives getemp.
                  correctedName[curIndex] = char.ToLower(name[i], CultureInfo.InvariantCulture);
                  break;
                case CaseStyle.UpperCase:
                  correctedName[curIndex] = char.ToUpper(name[i], CultureInfo.InvariantCulture);
                  break;
                case CaseStyle.AsIs:
                  correctedName[curIndex] = name[i];
                  break;
              }
            }
            else if (char.IsDigit(name[i]))
            {
              // Digits are dropped while nothing has been output yet, so 1ST_ROW becomes StRow;
              // later digits are kept.
              if (curIndex == 0 || keptUnderscores == i + 1)
                continue;
              else
                correctedName[curIndex] = name[i];
            }
            else if (name[i] == ':')
            {
              // Everything from ':' on is ignored, so GET_EMP:2 gives GetEmp.
              break;
            }
            else
              continue;
          }
          curIndex++;
        }

        // Blank string is returned in case incorrect symbols data in name
        return new string(correctedName, 0, curIndex);
      }
      else
        return string.Empty;
    }

    /// <summary>
    /// Maps a derived parameter to the CLR type used in signatures and defaults. For Object, the
    /// declared type is looked up on the connection and its DbType used instead, so an object
    /// parameter whose type is a collection maps to the array or table types. Unlisted types throw
    /// NotSupportedException, which is raised outside the describe prompt and aborts the whole
    /// generation.
    /// </summary>
    internal static Type GetClrType(OracleParameter parameter, OracleConnection conn, bool nullableTypes)
    {
      OracleDbType oracleDbType = parameter.OracleDbType;

      if (oracleDbType == OracleDbType.Object)
      {
        string typeName = parameter.ObjectTypeName;
        if (typeName != null && typeName != "")
        {
          OracleType type = OracleType.GetObjectType(typeName, conn);
          oracleDbType = type.DbType;
        }
      }

      switch (oracleDbType)
      {
        case OracleDbType.Char:
        case OracleDbType.Clob:
        case OracleDbType.Long:
        case OracleDbType.NChar:
        case OracleDbType.NClob:
        case OracleDbType.NVarChar:
        case OracleDbType.RowId:
        case OracleDbType.VarChar:
          return typeof(string);
        case OracleDbType.Double:
        // Double, Integer and Number all map to decimal, or decimal? with nullable types.
        case OracleDbType.Integer:
        case OracleDbType.Number:
          if (nullableTypes) return typeof(decimal?);
          else return typeof(decimal);
        case OracleDbType.Date:
        case OracleDbType.TimeStamp:
        case OracleDbType.TimeStampLTZ:
        case OracleDbType.TimeStampTZ:
          if (nullableTypes) return typeof(DateTime?);
          else return typeof(DateTime);
        case OracleDbType.BFile:
        case OracleDbType.Blob:
        case OracleDbType.LongRaw:
        case OracleDbType.Raw:
          return typeof(byte[]);
        case OracleDbType.IntervalDS:
            if(nullableTypes) return typeof (TimeSpan?);
            else return typeof (TimeSpan);
        case OracleDbType.IntervalYM:
            // IntervalYM maps to long, or long? with nullable types.
            if (nullableTypes) return typeof (long?);
            else return typeof (long);
        case OracleDbType.Boolean:
            if (nullableTypes) return typeof (bool?);
            else return typeof (bool);
        case OracleDbType.Cursor:
          return typeof(OracleCursor);
        case OracleDbType.Object:
          return typeof(NativeOracleObject);
        case OracleDbType.Array:
          return typeof(NativeOracleArray);
        case OracleDbType.Table:
          return typeof(OracleArrayDataReader);
        case OracleDbType.Ref:
          return typeof(OracleRef);
        default:
          throw new NotSupportedException();
      }
    }
    #endregion

    #region Fields

    private const string Message_schemapackage_empty = "Schema and package names cannot be empty.";
    private const string Message_file_already_exists_overwrite = "File {0} already exists in the project folder.\r\nPress 'Yes' to overwrite it.\r\nPress 'No' to rename OraclePackage.";

    private OracleConnection _connection;
    private string _schema = "";
    private string _package = "";
    private string _namespace = "";
    private string _className = "";
    private CaseStyle _caseMode;
    private bool _removeUnderscores;
    private bool _addToDesigner;
    private bool _nullableTypes;
    private IDesignerHost _designerHost;
    /// <summary>
    /// _fileName and _fullClassName are set by GenerateFile and read by InsertComponent; both stay
    /// null until GenerateFile has passed the language check.
    /// </summary>
    private string _fileName;
    private string _fullClassName;

    #endregion
  }
}
