// Stands in for StrmServer.exe, the DistanTV streaming server (an outside program): "-start" serves the files of the
// DocRoot folder beside it over HTTP on the [HTTPD] Port of StrmServer.ini (beside it, else in the common application
// data, as InstallPath.StreamingServerIni) until "-stop" removes its StrmServer.pid; it streams nothing. Off Windows
// the build bundles it (mkbundle) into a native StrmServer.exe, so that its process has the name the manager looks for.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

static class StrmServer
{
    static int Main(string[] args)
    {
        string dir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), pidFile = Path.Combine(dir, "StrmServer.pid");
        if (Array.IndexOf(args, "-stop") >= 0)
        {
            File.Delete(pidFile);
            return 0;
        }
        if (File.Exists(pidFile) && Running(File.ReadAllText(pidFile)))
            return 1;
        string ini = Path.Combine(dir, "StrmServer.ini");
        if (!File.Exists(ini))
            ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELTETIX Systems", "StreamingServer", "StrmServer.ini");
        Match port = Regex.Match(File.Exists(ini) ? File.ReadAllText(ini) : "", @"^\[HTTPD\][^\[]*?^\s*Port\s*=\s*(\d+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://*:" + (port.Success ? port.Groups[1].Value : "8000") + "/");
        listener.Start();
        File.WriteAllText(pidFile, Process.GetCurrentProcess().Id.ToString());
        string root = Path.GetFullPath(Path.Combine(dir, "DocRoot"));
        IAsyncResult next = listener.BeginGetContext(null, null);
        while (File.Exists(pidFile))
        {
            if (!next.AsyncWaitHandle.WaitOne(200))
                continue;
            HttpListenerContext c = listener.EndGetContext(next);
            next = listener.BeginGetContext(null, null);
            string file = Path.GetFullPath(root + Uri.UnescapeDataString(c.Request.Url.AbsolutePath));
            if (file.StartsWith(root) && File.Exists(file))
                using (Stream s = File.OpenRead(file)) s.CopyTo(c.Response.OutputStream);
            else
                c.Response.StatusCode = 404;
            c.Response.Close();
        }
        listener.Close();
        return 0;
    }

    static bool Running(string pid)
    {
        try { return !Process.GetProcessById(int.Parse(pid)).HasExited; }
        catch (Exception) { return false; }
    }
}
