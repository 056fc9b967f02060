using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

// The programs share Mono's fixed common application data folder (/usr/share) and in-process tests set
// the process's environment: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run's own machine: a fresh folder with Mono's registry (HKLM, HKCR, HKU under "registry",
/// HKCU under "home"), TEMP, ProgramData, LOCALAPPDATA, APPDATA, the browser stand-in's log,
/// and the built programs started in it under Mono.
/// </summary>
public sealed class TestEnv : IDisposable
{
    public static readonly string RepoRoot = FindRoot();
    public readonly string Root = Path.Combine(Path.GetTempPath(), "apptests-" + Guid.NewGuid().ToString("N"));
    public readonly Dictionary<string, string> Vars = new Dictionary<string, string>();

    public TestEnv()
    {
        foreach (var d in new[] { "registry", "home", "temp", "programdata", "localappdata", "appdata", "programfiles" })
            Directory.CreateDirectory(Dir(d));
        Vars["MONO_REGISTRY_PATH"] = Dir("registry");
        Vars["HOME"] = Dir("home");
        Vars["TEMP"] = Vars["TMP"] = Vars["TMPDIR"] = Dir("temp");
        Vars["ProgramData"] = Vars["ALLUSERSPROFILE"] = Dir("programdata");
        Vars["LOCALAPPDATA"] = Dir("localappdata");
        Vars["APPDATA"] = Dir("appdata");
        Vars["ProgramFiles"] = Vars["ProgramFiles(x86)"] = Dir("programfiles");
        Vars["STANDIN_BROWSER_LOG"] = Dir("browser.log");
        Vars["STANDIN_MACHINE"] = Path.Combine(RepoRoot, "stubs", "machine.xml");
        Vars["MONO_IOMAP"] = "all";
        Vars["LD_PRELOAD"] = Path.Combine(RepoRoot, "stubs", "bin", "libshellexec.so");
        Vars["PATH"] = Path.Combine(RepoRoot, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
    }

    public string Dir(string name) { return Path.Combine(Root, name); }

    /// <summary>The built program of a part, e.g. Program("003_comhpbtbcee", "HPCEE.exe").</summary>
    public static string Program(string part, string exe)
    {
        return Path.Combine(RepoRoot, part, "bin", "Debug", "net48", exe);
    }

    /// <summary>Runs a program under Mono in this environment; returns its exit code and output.</summary>
    public int Run(string exe, out string output, params string[] args)
    {
        var psi = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + string.Join(" ", args.Select(Quote)))
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(exe)
        };
        foreach (var v in Vars) psi.EnvironmentVariables[v.Key] = v.Value;
        using (var p = Process.Start(psi))
        {
            var err = p.StandardError.ReadToEndAsync();
            output = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(exe); }
            output += err.Result;
            return p.ExitCode;
        }
    }

    static string Quote(string a) { return "\"" + a.Replace("\"", "\\\"") + "\""; }

    /// <summary>The URLs the browser stand-in was asked to open.</summary>
    public string[] BrowserUrls()
    {
        var log = Vars["STANDIN_BROWSER_LOG"];
        return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
    }

    // Mono keeps each registry key as a folder (lower case) with a values.xml.
    string KeyFolder(string key)
    {
        var parts = key.Split('\\');
        string hive;
        switch (parts[0].ToUpperInvariant())
        {
            case "HKEY_LOCAL_MACHINE": case "HKLM": hive = Path.Combine(Dir("registry"), "LocalMachine"); break;
            case "HKEY_CURRENT_USER": case "HKCU": hive = Path.Combine(Dir("home"), ".mono", "registry", "CurrentUser"); break;
            case "HKEY_CLASSES_ROOT": case "HKCR": hive = Path.Combine(Dir("registry"), "ClassesRoot"); break;
            case "HKEY_USERS": case "HKU": hive = Path.Combine(Dir("registry"), "Users"); break;
            default: throw new ArgumentException(key);
        }
        return parts.Skip(1).Where(p => p.Length > 0).Aggregate(hive, (f, p) => Path.Combine(f, p.ToLowerInvariant()));
    }

    public bool KeyExists(string key) { return Directory.Exists(KeyFolder(key)); }

    /// <summary>Writes a value as the program's registry will read it (string, int, long, string[]).</summary>
    public void SetValue(string key, string name, object value)
    {
        var folder = KeyFolder(key);
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, "values.xml");
        var doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
        doc.Root.Elements("value").Where(e => (string)e.Attribute("name") == name).Remove();
        XElement v;
        if (value is int) v = new XElement("value", new XAttribute("name", name), new XAttribute("type", "int"), value);
        else if (value is long) v = new XElement("value", new XAttribute("name", name), new XAttribute("type", "qword"), value);
        else if (value is string[]) v = new XElement("value", new XAttribute("name", name), new XAttribute("type", "string-array"),
            ((string[])value).Select(s => new XElement("string", s)));
        else v = new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value.ToString());
        doc.Root.Add(v);
        doc.Save(file);
    }

    /// <summary>Reads a value the program wrote; null when the key or value is missing.</summary>
    public object GetValue(string key, string name)
    {
        var file = Path.Combine(KeyFolder(key), "values.xml");
        if (!File.Exists(file)) return null;
        var v = XDocument.Load(file).Root.Elements("value").FirstOrDefault(e => (string)e.Attribute("name") == name);
        if (v == null) return null;
        switch ((string)v.Attribute("type"))
        {
            case "int": return int.Parse(v.Value);
            case "qword": return long.Parse(v.Value);
            case "string-array": return v.Elements("string").Select(e => e.Value).ToArray();
            case "bytearray": return Convert.FromBase64String(v.Value);
            default: return v.Value;
        }
    }

    public void Dispose()
    {
        try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    static string FindRoot()
    {
        var d = AppDomain.CurrentDomain.BaseDirectory;
        while (d != null && !File.Exists(Path.Combine(d, "Apps.sln"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
        return d;
    }
}
