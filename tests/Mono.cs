/*
 * Locates the solution root and the built programs, then runs one under mono in a directory and
 * environment the caller chooses, returning what it printed to standard output. Test classes
 * resolve their Exe once, then give each test a NewDirectory before calling Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Starts a built program under mono, as its users do, in a working directory of the test's own.
    /// </summary>
    static class Mono
    {
        // bin/<Configuration>/net10.0/ of this project: the programs are built in the same configuration.
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        public static readonly string Root = FindRoot();

        /// <summary>
        /// Walks up from the test's output folder until a folder holds APP.slnx; if none lies
        /// above, Parent reaches null and the loop throws.
        /// </summary>
        static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "APP.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static string Exe(string part, string name)
        {
            // Under a Debug build, Exe("002_APPTEMPLATEDOC", "APP_TEMPLATE_DOC") gives
            // Root/002_APPTEMPLATEDOC/src/APP_TEMPLATE_DOC/bin/Debug/net48/APP_TEMPLATE_DOC.exe.
            return Path.Combine(Root, part, "src", name, "bin", Configuration, "net48", name + ".exe");
        }

        public static string NewDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string exe, string workDir, IDictionary<string, string> env, params string[] args)
        {
            // Only standard output is captured, so anything the program writes to standard error
            // is not returned.
            ProcessStartInfo start = new ProcessStartInfo("mono") { WorkingDirectory = workDir, RedirectStandardOutput = true };
            start.ArgumentList.Add(exe);
            foreach (string a in args) start.ArgumentList.Add(a);
            if (env != null) foreach (KeyValuePair<string, string> e in env) start.Environment[e.Key] = e.Value;
            using (Process p = Process.Start(start))
            {
                // Reading to the end before WaitForExit keeps a full pipe from blocking the child
                // while the parent waits for it.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
