/*
 * Each test writes W3C logs into a fresh temporary folder through Tool, runs SNIChecker.exe in
 * that folder as a separate process, and checks the combined console output, or the trace file,
 * for lines of the report. Relative arguments such as -logfile:a.log resolve against that folder
 * because it is the process's working directory. No IIS configuration is installed for these
 * tests, so -site is expected to stop the run.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SNIChecker.Tests
{
    /// <summary>
    /// One test a job, each running SNIChecker.exe as a process on a machine without IIS.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void HelpPrintsTheBannerAndUsageOnly()
        {
            string folder = Tool.NewFolder();
            // Running with no arguments and running with -help must give the same banner and
            // usage, and no "Total requests" line, because neither reads any log.
            foreach (string output in new[] { Tool.Run(folder), Tool.Run(folder, "-help") })
            {
                Assert.Contains("SNI Readiness Tool v1.0", output);
                Assert.Contains("Usage: SNIChecker [-site:<sitename>] [-logfile:<log_files_path>] [-recurse] [-skipstatic] [-help]", output);
                Assert.DoesNotContain("Total requests", output);
            }
        }

        [Fact]
        public void LogFileListReportsAMissingFileAndCountsTheOthers()
        {
            string folder = Tool.NewFolder();
            Tool.Log(Path.Combine(folder, "a.log"), Tool.Row(Tool.IE9), Tool.Row(Tool.Firefox));
            Tool.Log(Path.Combine(folder, "d", "b.log"), Tool.Row(Tool.IE6), Tool.Row(Tool.IE8OnXP));

            // The list mixes a file, a directory and a missing name; the directory d is read
            // without -recurse because b.log sits directly inside it.
            string output = Tool.Run(folder, "-logfile:a.log,d,missing.log");

            Assert.Contains("Cannot find file missing.log", output);
            // Worked numbers: of 4 rows, IE9 and Firefox are SNI compatible (2 = 50%), split into
            // IE9 as IE and Firefox as Non-IE (25% each); IE6 is below IE7 and IE8 on Windows NT
            // 5.1 is IE on XP (25% each).
            Assert.Contains("Total requests from SNI compatible clients   : 2 (50%)", output);
            Assert.Contains("  IE : 1 (25%)", output);
            Assert.Contains("Non-IE : 1 (25%)", output);
            Assert.Contains("Total requests from < IE7 browsers           : 1 (25%)", output);
            Assert.Contains("Total requests from >= IE7 browsers on XP    : 1 (25%)", output);
            Assert.Contains(Tool.Total(4), output);
        }

        [Fact]
        public void DirectoryAndWildcardReachSubFoldersOnlyWithRecurse()
        {
            string folder = Tool.NewFolder();
            Tool.Log(Path.Combine(folder, "logs", "x.log"), Tool.Row(Tool.IE9));
            Tool.Log(Path.Combine(folder, "logs", "sub", "y.log"), Tool.Row(Tool.IE9), Tool.Row(Tool.IE9));

            // A directory or wildcard alone reads only logs/x.log (1 row); -recurse adds the two
            // rows of logs/sub/y.log for 3. The backslash path relies on MONO_IOMAP, which Execute
            // sets.
            Assert.Contains(Tool.Total(1), Tool.Run(folder, "-logfile:logs"));
            Assert.Contains(Tool.Total(3), Tool.Run(folder, "-logfile:logs", "-recurse"));
            Assert.Contains(Tool.Total(1), Tool.Run(folder, @"-logfile:logs\*.log"));
            Assert.Contains(Tool.Total(3), Tool.Run(folder, @"-logfile:logs\*.log", "-recurse"));
        }

        [Fact]
        public void SkipStaticLeavesStaticFilesOutOfThePercentages()
        {
            string folder = Tool.NewFolder();
            Tool.Log(Path.Combine(folder, "a.log"), Tool.Row(Tool.IE6, "/a.png"), Tool.Row(Tool.IE6, "/b.GIF"), Tool.Row(Tool.IE6, "/c.jpg"),
                Tool.Row(Tool.IE6, "/d.js"), Tool.Row(Tool.IE6, "/e.css"), Tool.Row(Tool.IE6, "/page.aspx"), Tool.Row(Tool.IE9));

            // Worked numbers: the five IE6 rows for png, GIF (upper case), jpg, js and css are
            // counted as non-deterministic, leaving page.aspx (IE6) and IE9 as a base of 2, so
            // each takes 50%; the total still counts all 7 rows.
            string output = Tool.Run(folder, "-logfile:a.log", "-skipstatic");

            Assert.Contains("Total requests from SNI compatible clients   : 1 (50%)", output);
            Assert.Contains("Total requests from < IE7 browsers           : 1 (50%)", output);
            Assert.Contains(Tool.Total(7), output);
            Assert.Contains("Total requests with non-deterministic user-agent : 5", output);
        }

        [Fact]
        public void WithoutLogFileOrSiteTheCurrentFolderIsRead()
        {
            string folder = Tool.NewFolder();
            Tool.Log(Path.Combine(folder, "a.log"), Tool.Row(Tool.IE9));
            Tool.Log(Path.Combine(folder, "sub", "b.log"), Tool.Row(Tool.Firefox));

            // With no -logfile or -site, the working folder is read, and -recurse reaches
            // sub/b.log, for 2 rows.
            Assert.Contains(Tool.Total(2), Tool.Run(folder, "-recurse"));
        }

        [Fact]
        public void SiteWithoutIisEndsTheRun()
        {
            // The expected message names -sites even though the argument passed is -site.
            Assert.Contains("You could use -sites parameter only when you run the tool on IIS server.", Tool.Run(Tool.NewFolder(), "-site:Main"));
        }

        [Fact]
        public void ProgressIsPrintedEvery500Rows()
        {
            string folder = Tool.NewFolder();
            // 501 rows pass the 500 mark once, so one progress line appears while the total still
            // reports every row.
            Tool.Log(Path.Combine(folder, "a.log"), Enumerable.Repeat(Tool.Row(Tool.IE9), 501).ToArray());

            string output = Tool.Run(folder, "-logfile:a.log");

            Assert.Contains("Log records processed: 500", output);
            Assert.Contains(Tool.Total(501), output);
        }

        [Fact]
        public void UnparseableUserAgentIsWrittenToTheTraceFile()
        {
            string folder = Tool.NewFolder();
            // The MSIE version in this agent can't be parsed; the error goes to SNIChecker.trace
            // in the working folder rather than to the console.
            string agent = "Mozilla/4.0+(compatible;+MSIE+99999999999.0;+Windows+NT+6.1)";
            Tool.Log(Path.Combine(folder, "a.log"), Tool.Row(agent));

            Tool.Run(folder, "-logfile:a.log");

            Assert.Contains("Error: Unable to parse user-agent : " + agent, File.ReadAllText(Path.Combine(folder, "SNIChecker.trace")));
        }
    }
}
