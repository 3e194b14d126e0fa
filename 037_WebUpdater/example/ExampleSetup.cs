// Example installer payload for the WebUpdater example run: pretends to install for two seconds.
using System;
using System.IO;
using System.Threading;

static class ExampleSetup
{
    static void Main()
    {
        Thread.Sleep(2000);
        string log = Path.Combine(Path.GetTempPath(), "ExampleSetup.log");
        File.AppendAllText(log, DateTime.Now.ToString("s") + " example update installed\n");
        Console.WriteLine("example update installed, see " + log);
    }
}
