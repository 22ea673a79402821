/*
 * Example in the host program's place: sets BENQMonitor's cache file, calls each named public
 * static command with its value in one process, and prints the command, its return value and the
 * cache file's text after each.
 */
using System;
using System.IO;
using System.Reflection;

class BENQMonitorExample
{
    static int Main(string[] args)
    {
        if (args.Length < 3 || args.Length % 2 == 0)
        {
            Console.WriteLine("usage: BENQMonitorExample <cacheFile> <command> <value> [<command> <value> ...]");
            return 1;
        }
        BENQMonitor.BENQMonitor.setCacheFilePath(args[0]);
        for (int i = 1; i < args.Length; i += 2)
        {
            MethodInfo command = typeof(BENQMonitor.BENQMonitor).GetMethod(args[i], BindingFlags.Public | BindingFlags.Static);
            if (command == null)
            {
                Console.WriteLine(args[i] + ": unknown command");
                return 1;
            }
            object result = command.Invoke(null, new object[] { args[i + 1] });
            Console.WriteLine(args[i] + " -> " + result);
            Console.WriteLine(File.Exists(args[0]) ? File.ReadAllText(args[0]) : "");
        }
        return 0;
    }
}
