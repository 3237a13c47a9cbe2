// Plays the web server for the example site (examples/web): hosts ASP.NET in-process, requests
// the pages named on the command line one after another with the session cookie kept between
// them, and prints what they return.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

public class Program : MarshalByRefObject
{
  static int Main(string[] args)
  {
    string site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web"));
    // ASP.NET loads the host type from the site's bin folder: deploy this program's assemblies there.
    Directory.CreateDirectory(Path.Combine(site, "bin"));
    foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
      if (file.EndsWith(".dll") || file.EndsWith(".exe"))
        File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)), true);
    Program host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
    if (args.Length == 0)
      args = new[] { "grid.aspx", "grid.aspx?sort=name&desc=1", "setup.aspx", "check.aspx" };
    foreach (string page in args)
    {
      Console.WriteLine("== " + page);
      Console.WriteLine(host.Request(page));
    }
    return 0;
  }

  string cookie;

  /// <summary>Runs one request in the site's domain; the page's text comes back without its markup.</summary>
  public string Request(string page)
  {
    StringWriter writer = new StringWriter();
    int query = page.IndexOf('?');
    HttpRuntime.ProcessRequest(new CookieRequest(this, query < 0 ? page : page.Substring(0, query), query < 0 ? "" : page.Substring(query + 1), writer));
    string text = Regex.Replace(writer.ToString(), @"<(script|style)[^>]*>.*?</\1>|<input[^>]*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    text = Regex.Replace(Regex.Replace(text, "<[^>]+>", " "), @"[ \t]+", " ");
    return Regex.Replace(text, @"\s*\n\s*", "\n").Trim();
  }

  /// <summary>A request that sends the session cookie that an earlier response set.</summary>
  class CookieRequest : SimpleWorkerRequest
  {
    readonly Program host;

    public CookieRequest(Program host, string page, string query, TextWriter output) : base(page, query, output)
    {
      this.host = host;
    }

    public override string GetKnownRequestHeader(int index)
    {
      return index == HeaderCookie ? host.cookie : base.GetKnownRequestHeader(index);
    }

    public override void SendUnknownResponseHeader(string name, string value)
    {
      if (name == "Set-Cookie")
        host.cookie = value.Split(';')[0];
      base.SendUnknownResponseHeader(name, value);
    }

    public override void SendKnownResponseHeader(int index, string value)
    {
      if (index == HeaderSetCookie)
        host.cookie = value.Split(';')[0];
      base.SendKnownResponseHeader(index, value);
    }
  }
}
