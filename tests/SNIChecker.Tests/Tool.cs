/*
 * Tool supplies fixed user-agent strings, writes W3C logs whose single #Fields header matches the
 * rows built by Row, and creates uniquely named temporary folders. Run starts the built
 * SNIChecker.exe under mono through Execute, which returns standard output followed by standard
 * error and sets the working folder so relative paths in arguments resolve there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// LogCounter's counters are static, and some tests install or remove the IIS stand-in: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SNIChecker.Tests
{
    /// <summary>
    /// Writes small W3C logs and runs the built SNIChecker.exe under mono, as a user would.
    /// </summary>
    static class Tool
    {
        public const string IE9 = "Mozilla/5.0+(compatible;+MSIE+9.0;+Windows+NT+6.1;+Trident/5.0)";
        public const string IE8OnXP = "Mozilla/4.0+(compatible;+MSIE+8.0;+Windows+NT+5.1)";
        public const string IE6 = "Mozilla/4.0+(compatible;+MSIE+6.0;+Windows+NT+5.1)";
        public const string Firefox = "Mozilla/5.0+(X11;+Linux+x86_64;+rv:120.0)+Gecko/20100101+Firefox/120.0";

        public static string Row(string agent, string url = "/index.html", int status = 200)
        {
            // The 14 values line up with the 14 fields in Log's header, placing url as
            // cs-uri-stem, agent as cs(User-Agent) and status as sc-status; the agents use + for
            // spaces so each stays one field.
            return String.Format("2026-01-01 00:00:00 127.0.0.1 GET {0} - 443 - 127.0.0.1 {1} {2} 0 0 15", url, agent, status);
        }

        public static void Log(string path, params string[] rows)
        {
            // Creates any parent folders, so callers can pass nested paths such as d/b.log.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, new[] { "#Fields: date time s-ip cs-method cs-uri-stem cs-uri-query s-port cs-username c-ip cs(User-Agent) sc-status sc-substatus sc-win32-status time-taken" }.Concat(rows));
        }

        public static string NewFolder()
        {
            // The GUID in "N" format gives each test its own folder, so files from different tests
            // never mix.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "snichecker-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static string Total(int count)
        {
            return "Total requests in log(s)                       : " + count;
        }

        /// <summary>Standard output and error of one run of SNIChecker.exe in the given folder.</summary>
        public static string Run(string folder, params string[] args)
        {
            return Execute(folder, "mono", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SNIChecker.exe") }.Concat(args));
        }

        public static string Execute(string folder, string program, IEnumerable<string> args)
        {
            // Each argument is wrapped in double quotes and joined with spaces into one command
            // line.
            var start = new ProcessStartInfo(program, String.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes mono map the backslash paths the tests pass, such as
            // logs\*.log, onto Linux paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read, so a
                // full error pipe can't block the child before it exits.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }
    }
}
