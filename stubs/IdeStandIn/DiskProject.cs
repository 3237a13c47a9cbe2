// Stand-in for the IDE's automation objects that a host hands to design-time code: the EnvDTE
// and VSLangProj interfaces, implemented over a project folder on disk. Each object is a proxy
// that forwards the members the code calls to a plain class below; a member no caller uses
// throws NotImplementedException. Building compiles the project's files with the CodeDom
// compiler, and the code model is read from the files.
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;

namespace IdeStandIn
{
  /// <summary>Forwards the calls made on an interface to the same-named members of a target object.</summary>
  class Automation : RealProxy, IRemotingTypeInfo
  {
    readonly object target;

    Automation(Type type, object target) : base(typeof(MarshalByRefObject))
    {
      this.target = target;
      TypeName = type.FullName;
    }

    public static T Create<T>(object target)
    {
      return (T)new Automation(typeof(T), target).GetTransparentProxy();
    }

    public string TypeName { get; set; }

    public bool CanCastTo(Type fromType, object o)
    {
      return fromType.IsInterface;
    }

    public override IMessage Invoke(IMessage message)
    {
      IMethodCallMessage call = (IMethodCallMessage)message;
      string name = call.MethodName.StartsWith("get_") || call.MethodName.StartsWith("set_") ? call.MethodName.Substring(4) : call.MethodName;
      PropertyInfo property = call.MethodName.Length > name.Length ? target.GetType().GetProperty(name) : null;
      MethodInfo method = property != null ? (call.MethodName.StartsWith("get_") ? property.GetGetMethod() : property.GetSetMethod())
        : target.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == call.ArgCount);
      if (method == null)
        return new ReturnMessage(new NotImplementedException(call.MethodName + " is not part of the IDE stand-in."), call);
      try
      {
        return new ReturnMessage(method.Invoke(target, call.Args), null, 0, call.LogicalCallContext, call);
      }
      catch (TargetInvocationException ex)
      {
        return new ReturnMessage(ex.InnerException, call);
      }
    }
  }

  /// <summary>A C# or VB project: its folder, files, references and last build.</summary>
  public class DiskProject
  {
    const string CSharp = "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}", VisualBasic = "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}";
    readonly List<string> files = new List<string>();
    readonly List<string> references = new List<string>();

    public DiskProject(string folder, string name, string rootNamespace, bool visualBasic = false)
    {
      Directory.CreateDirectory(folder);
      Folder = Path.GetFullPath(folder);
      Name = name;
      RootNamespace = rootNamespace;
      Language = visualBasic ? VisualBasic : CSharp;
      Dte = Automation.Create<EnvDTE._DTE>(new DteTarget(this));
      Project = Automation.Create<EnvDTE.Project>(new ProjectTarget(this));
    }

    public string Folder { get; private set; }
    public string Name { get; private set; }
    public string RootNamespace { get; private set; }
    public string Language { get; private set; }
    public EnvDTE.Project Project { get; private set; }
    public EnvDTE._DTE Dte { get; private set; }
    public IList<string> References { get { return references; } }
    /// <summary>The designer of the document that is open in the IDE.</summary>
    public IDesignerHost ActiveDesigner { get; set; }
    public int LastBuildInfo { get; private set; }
    public Assembly BuiltAssembly { get; private set; }
    /// <summary>The addresses that the IDE's browser was asked to open.</summary>
    public List<string> Navigated { get; } = new List<string>();

    /// <summary>The item of a file of the project, such as the document being designed.</summary>
    public EnvDTE.ProjectItem Item(string fileName)
    {
      string path = Path.Combine(Folder, fileName);
      if (!files.Contains(path))
        files.Add(path);
      return Automation.Create<EnvDTE.ProjectItem>(new ProjectItemTarget(this, path));
    }

    /// <summary>Compiles the project's files; LastBuildInfo counts the projects that failed.</summary>
    public void Build()
    {
      CodeDomProvider provider = Language == CSharp ? (CodeDomProvider)new Microsoft.CSharp.CSharpCodeProvider() : new Microsoft.VisualBasic.VBCodeProvider();
      CompilerParameters options = new CompilerParameters { OutputAssembly = Path.Combine(Folder, "bin", Name + "." + DateTime.Now.Ticks + ".dll") };
      Directory.CreateDirectory(Path.Combine(Folder, "bin"));
      options.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Data.dll", "System.Xml.dll" });
      foreach (string reference in references)
      {
        Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == reference);
        options.ReferencedAssemblies.Add(loaded != null ? loaded.Location : reference + ".dll");
      }
      CompilerResults results = provider.CompileAssemblyFromFile(options, files.Where(f => f.EndsWith(Language == CSharp ? ".cs" : ".vb") && File.Exists(f)).ToArray());
      LastBuildInfo = results.Errors.HasErrors ? 1 : 0;
      if (LastBuildInfo == 0)
        BuiltAssembly = Assembly.LoadFrom(options.OutputAssembly);
    }

    /// <summary>A type of the last build, as the IDE's type resolution finds it.</summary>
    public Type GetType(string name)
    {
      return BuiltAssembly == null ? null : BuiltAssembly.GetType(name);
    }

    /// <summary>The classes of the project's C# files, by namespace, with their bases resolved through the files' using directives.</summary>
    internal IEnumerable<EnvDTE.CodeElement> CodeElements()
    {
      // Read with regular expressions, not a parser: only C# files, only classes with at most one
      // base, and no members, unlike the IDE's code model, which also reads VB files and class
      // members.
      List<EnvDTE.CodeElement> namespaces = new List<EnvDTE.CodeElement>();
      foreach (string file in files.Where(f => f.EndsWith(".cs") && File.Exists(f)))
      {
        string code = File.ReadAllText(file);
        string[] usings = Regex.Matches(code, @"^\s*using\s+([\w.]+)\s*;", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        foreach (Match ns in Regex.Matches(code, @"namespace\s+([\w.]+)"))
        {
          List<EnvDTE.CodeElement> classes = new List<EnvDTE.CodeElement>();
          foreach (Match c in Regex.Matches(code.Substring(ns.Index), @"class\s+(\w+)\s*(?::\s*([\w.]+))?"))
          {
            string baseName = c.Groups[2].Success ? c.Groups[2].Value : "System.Object";
            string resolved = usings.Select(u => u + "." + baseName).Concat(new[] { baseName })
              .FirstOrDefault(n => AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetType(n) != null)) ?? baseName;
            CodeElementTarget baseClass = new CodeElementTarget(EnvDTE.vsCMElement.vsCMElementClass, resolved, new EnvDTE.CodeElement[0]);
            CodeElementTarget target = new CodeElementTarget(EnvDTE.vsCMElement.vsCMElementClass, ns.Groups[1].Value + "." + c.Groups[1].Value, new EnvDTE.CodeElement[0]);
            target.Bases = Automation.Create<EnvDTE.CodeElements>(new CodeElementsTarget(new[] { Automation.Create<EnvDTE.CodeElement>(baseClass) }));
            classes.Add(Automation.Create<EnvDTE.CodeElement>(target));
          }
          namespaces.Add(Automation.Create<EnvDTE.CodeElement>(new CodeElementTarget(EnvDTE.vsCMElement.vsCMElementNamespace, ns.Groups[1].Value, classes)));
        }
      }
      return namespaces;
    }
  }

  class DteTarget
  {
    readonly DiskProject project;

    public DteTarget(DiskProject project)
    {
      this.project = project;
    }

    public EnvDTE.Solution Solution { get { return Automation.Create<EnvDTE.Solution>(new SolutionTarget(project)); } }
    public EnvDTE.ItemOperations ItemOperations { get { return Automation.Create<EnvDTE.ItemOperations>(this); } }

    /// <summary>
    /// Opens nothing: the address is only added to Navigated, the options are ignored, and the
    /// returned window's Object is null, unlike the IDE, which shows the page in its browser.
    /// </summary>
    public EnvDTE.Window Navigate(string url, EnvDTE.vsNavigateOptions options)
    {
      project.Navigated.Add(url);
      return Automation.Create<EnvDTE.Window>(new WindowTarget(null));
    }
    public EnvDTE.Windows Windows { get { return Automation.Create<EnvDTE.Windows>(new WindowsTarget()); } }

    public EnvDTE.Document ActiveDocument
    {
      get { return project.ActiveDesigner == null ? null : Automation.Create<EnvDTE.Document>(new DocumentTarget(project)); }
    }
  }

  class SolutionTarget
  {
    readonly DiskProject project;

    public SolutionTarget(DiskProject project)
    {
      this.project = project;
    }

    public EnvDTE.SolutionBuild SolutionBuild { get { return Automation.Create<EnvDTE.SolutionBuild>(this); } }
    public int LastBuildInfo { get { return project.LastBuildInfo; } }

    /// <summary>
    /// The argument is ignored and the build always finishes before this returns, unlike the IDE,
    /// which with false starts the build and returns at once.
    /// </summary>
    public void Build(bool waitForBuildToFinish)
    {
      project.Build();
    }
  }

  class WindowsTarget
  {
    /// <summary>
    /// Any index gives a new window whose Object is null, unlike the IDE, which gives the window
    /// that the index names.
    /// </summary>
    public EnvDTE.Window Item(object index)
    {
      return Automation.Create<EnvDTE.Window>(new WindowTarget(null));
    }
  }

  class WindowTarget
  {
    public WindowTarget(object content)
    {
      Object = content;
    }

    public object Object { get; private set; }

    /// <summary>
    /// The body is empty, so activating a window does nothing here, unlike the IDE, which brings
    /// the window to the front.
    /// </summary>
    public void Activate() { }
  }

  class DocumentTarget
  {
    readonly DiskProject project;

    public DocumentTarget(DiskProject project)
    {
      this.project = project;
    }

    public EnvDTE.Window ActiveWindow { get { return Automation.Create<EnvDTE.Window>(new WindowTarget(project.ActiveDesigner)); } }
  }

  class ProjectTarget
  {
    readonly DiskProject project;

    public ProjectTarget(DiskProject project)
    {
      this.project = project;
    }

    public string Name { get { return project.Name; } }
    public EnvDTE.DTE DTE { get { return (EnvDTE.DTE)project.Dte; } }
    public EnvDTE.Properties Properties { get { return Automation.Create<EnvDTE.Properties>(this); } }
    public EnvDTE.CodeModel CodeModel { get { return Automation.Create<EnvDTE.CodeModel>(this); } }
    public EnvDTE.ProjectItems ProjectItems { get { return Automation.Create<EnvDTE.ProjectItems>(this); } }
    public object Object { get { return Automation.Create<VSLangProj.VSProject>(this); } }
    public VSLangProj.References References { get { return Automation.Create<VSLangProj.References>(this); } }
    public string Language { get { return project.Language; } }
    public EnvDTE.CodeElements CodeElements { get { return Automation.Create<EnvDTE.CodeElements>(new CodeElementsTarget(project.CodeElements().ToList())); } }

    /// <summary>Properties.Item: the project's RootNamespace, DefaultNamespace and FullPath (with a closing separator).</summary>
    public EnvDTE.Property Item(object index)
    {
      switch (index.ToString())
      {
        case "RootNamespace": case "DefaultNamespace": return Automation.Create<EnvDTE.Property>(new PropertyTarget(project.RootNamespace));
        case "FullPath": return Automation.Create<EnvDTE.Property>(new PropertyTarget(project.Folder + Path.DirectorySeparatorChar));
        default: throw new ArgumentException("The IDE stand-in has no project property " + index + ".");
      }
    }

    public EnvDTE.ProjectItem AddFromFile(string fileName)
    {
      return project.Item(fileName);
    }

    /// <summary>
    /// Returns null rather than the new Reference that VSLangProj returns, and the string is only
    /// recorded once in References.
    /// </summary>
    public VSLangProj.Reference Add(string bstrPath)
    {
      if (!project.References.Contains(bstrPath))
        project.References.Add(bstrPath);
      return null;
    }
  }

  class PropertyTarget
  {
    public PropertyTarget(object value)
    {
      Value = value;
    }

    public object Value { get; set; }
  }

  class ProjectItemTarget
  {
    readonly DiskProject project;

    public ProjectItemTarget(DiskProject project, string path)
    {
      this.project = project;
      Name = Path.GetFileName(path);
    }

    public string Name { get; private set; }
    public EnvDTE.DTE DTE { get { return (EnvDTE.DTE)project.Dte; } }
    public EnvDTE.Project ContainingProject { get { return project.Project; } }

    /// <summary>
    /// Ignores viewKind and opens nothing, and the window's Object is null, unlike the IDE, which
    /// opens the item in the view asked for.
    /// </summary>
    public EnvDTE.Window Open(string viewKind)
    {
      return Automation.Create<EnvDTE.Window>(new WindowTarget(null));
    }
  }

  class CodeElementsTarget
  {
    readonly IList<EnvDTE.CodeElement> elements;

    public CodeElementsTarget(IList<EnvDTE.CodeElement> elements)
    {
      this.elements = elements;
    }

    public int Count { get { return elements.Count; } }

    /// <summary>
    /// Only a 1-based number is taken here: a name, which the IDE's CodeElements.Item also accepts,
    /// fails in the conversion.
    /// </summary>
    public EnvDTE.CodeElement Item(object index)
    {
      return elements[Convert.ToInt32(index) - 1];
    }
  }

  class CodeElementTarget
  {
    public CodeElementTarget(EnvDTE.vsCMElement kind, string fullName, IList<EnvDTE.CodeElement> members)
    {
      Kind = kind;
      FullName = fullName;
      Members = Automation.Create<EnvDTE.CodeElements>(new CodeElementsTarget(members));
    }

    public EnvDTE.vsCMElement Kind { get; private set; }
    public string FullName { get; private set; }
    public EnvDTE.CodeElements Members { get; private set; }
    public EnvDTE.CodeElements Bases { get; set; }
  }
}
