using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace dNav.Tests.Support
{
    /// <summary>
    /// Runs the phone stand-in as the README does, in a process of its own with the given data
    /// folder, types the commands and returns the screens it printed.
    /// </summary>
    public static class PhoneProcess
    {
        public const string DeadServer = "http://127.0.0.1:9/";

        public static string Run(string home, string commands, string registryUrl = DeadServer + "registry/")
        {
            var start = new ProcessStartInfo("dotnet", $"\"{StandIn("Phone")}\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            start.Environment["HOME"] = home;
            start.Environment["DOTNET_CLI_HOME"] = Path.GetTempPath();
            start.Environment["DNAV_GLOBAL_REGISTRY"] = registryUrl;
            using Process process = Process.Start(start);
            var errors = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(180000)) process.Kill(true);
            return output.Result + errors.Result;
        }

        /// <summary>The built program of a stand-in: tests/bin/CONFIG/TFM -> stubs/NAME/bin/CONFIG/TFM/NAME.dll.</summary>
        public static string StandIn(string name)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            string root = bin.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(root, "stubs", name, "bin", bin.Parent.Name, bin.Name, name + ".dll");
        }
    }
}
