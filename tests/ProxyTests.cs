/*
 * Runs the host under mono in a fresh temporary folder and checks the output it prints for its
 * four calls, which depends on a proxy DLL built from the copied template. The cases show when
 * that proxy is rebuilt: on the first run, and later only when the template was written after the
 * proxy. A missing template leaves the existing proxy in use. A template that won't compile gives
 * a nonzero exit and no proxy file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ProxyTests
{
    /// <summary>
    /// Each expected output line is a call name followed by this suffix, in the order the host
    /// makes the calls.
    /// </summary>
    const string GeneratedFrom = " UpstandKerbTypeB_D11 0de4cb36594144ffa20b2cbed0793d29 13.4.1358.0";
    const string Calls = "GetLogicalNames" + GeneratedFrom + "\nGetInputParameters" + GeneratedFrom
        + "\nGetOutputParameters" + GeneratedFrom + "\nDraw" + GeneratedFrom + "\n";

    // The static constructor runs once per process, so each case runs the host in a folder of its own.
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    string Template => Path.Combine(dir, "ProxyDllTemplate.tpl");
    string ProxyDll => Path.Combine(dir, "0de4cb36594144ffa20b2cbed0793d29_Proxy.dll");

    public ProxyTests()
    {
        Directory.CreateDirectory(dir);
        foreach (string file in new[] { "Host.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
    }

    (int exitCode, string output) RunHost()
    {
        var start = new ProcessStartInfo("mono", "Host.exe")
        {
            WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (Process host = Process.Start(start))
        {
            // Reading stderr asynchronously while stdout is read keeps either full pipe from
            // blocking the child.
            var error = host.StandardError.ReadToEndAsync();
            string output = host.StandardOutput.ReadToEnd() + error.Result;
            host.WaitForExit();
            // Removing carriage returns lets the output compare equal whatever line endings the
            // host writes.
            return (host.ExitCode, output.Replace("\r", ""));
        }
    }

    [Fact]
    public void HostCallsReachFreshlyGeneratedProxy()
    {
        Assert.Equal((0, Calls), RunHost());
        Assert.True(File.Exists(ProxyDll));
    }

    [Fact]
    public void ProxyIsRebuiltOnlyWhenOlderThanTemplate()
    {
        RunHost();
        // Renaming "Draw" in the template makes a rebuild visible as "Drawn" in the output.
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("\"Draw\"", "\"Drawn\""));
        DateTime built = File.GetLastWriteTime(ProxyDll);

        // An hour older than the proxy, the edited template is ignored and the output stays
        // unchanged.
        File.SetLastWriteTime(Template, built.AddHours(-1));
        Assert.Equal((0, Calls), RunHost());

        File.SetLastWriteTime(Template, built.AddHours(1));
        Assert.Equal((0, Calls.Replace("\nDraw ", "\nDrawn ")), RunHost());

        File.Delete(Template);
        Assert.Equal((0, Calls.Replace("\nDraw ", "\nDrawn ")), RunHost());
    }

    [Fact]
    public void BrokenTemplateFails()
    {
        RunHost();
        File.WriteAllText(Template, "not C#");
        File.SetLastWriteTime(Template, File.GetLastWriteTime(ProxyDll).AddHours(1));
        (int exitCode, string output) = RunHost();
        Assert.NotEqual(0, exitCode);
        Assert.Contains("Failed to compile assembly from source!", output);
        // After the failed build, no proxy file is left in the folder.
        Assert.False(File.Exists(ProxyDll));
    }
}
