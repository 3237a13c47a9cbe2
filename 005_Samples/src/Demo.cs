using System.Data;
using System.Drawing;
using System.IO;

namespace Samples
{
  /// <summary>
  /// A demo of the sample browser: its name and descriptions, an optional image resource, the SQL
  /// that makes and drops its database objects, and the control that shows it.
  /// </summary>
  public abstract class Demo
  {
    #region Constructors

    protected Demo(string name, string descriptionShort, string descriptionFull) : this(name, descriptionShort, descriptionFull, null) { }

    protected Demo(string name, string descriptionShort, string descriptionFull, string imageName) {
      Name = name;
      DescriptionShort = descriptionShort;
      DescriptionFull = descriptionFull;
      ImageName = imageName;
    }

    #endregion


    #region Properties

    public string Name { get; private set; }

    public string DescriptionShort { get; private set; }

    public string DescriptionFull { get; private set; }

    public string ImageName { get; private set; }

    /// <summary>
    /// The image resource of the demo's assembly, or null when the demo names none.
    /// </summary>
    public Image Image {
      get {
        Stream stream = ImageName == null ? null : GetType().Assembly.GetManifestResourceStream(ImageName);
        return stream == null ? null : new Bitmap(stream);
      }
    }

    /// <summary>
    /// The script that makes the demo's objects; null when it needs none.
    /// </summary>
    public virtual string CreateSql {
      get { return null; }
    }

    /// <summary>
    /// The script that drops the demo's objects; null when it needs none.
    /// </summary>
    public virtual string DropSql {
      get { return null; }
    }

    #endregion


    #region Methods

    protected abstract BaseDemoControl CreateDemoControl(IDbConnection connection);

    public BaseDemoControl CreateControl(IDbConnection connection) {
      return CreateDemoControl(connection);
    }

    public override string ToString() {
      return Name;
    }

    #endregion

  }

}
