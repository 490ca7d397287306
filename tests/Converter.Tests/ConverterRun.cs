using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The runs share the executable's Converter.log, so they go one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Converter.Tests
{
    /// <summary>Runs the built Converter executable, which finds its templates beside itself.</summary>
    static class ConverterRun
    {
        public static string ExeDir => AppContext.BaseDirectory;

        public static string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(ExeDir, OperatingSystem.IsWindows() ? "Converter.exe" : "Converter"))
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "converter-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Copies a file of examples/ into a new folder and returns the copy's path.</summary>
        public static string CopyExample(string name)
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "examples"))) root = Path.GetDirectoryName(root);
            string copy = Path.Combine(TempDir(), name);
            File.Copy(Path.Combine(root, "examples", name), copy);
            return copy;
        }
    }
}
