using System;
using System.IO;
using Xunit;

namespace SNIChecker.Tests
{
    /// <summary>
    /// Installs the IIS stand-in with three sites before the tests of a class, and removes it after them.
    /// </summary>
    public sealed class IisStandIn : IDisposable
    {
        readonly string _script;

        public IisStandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            _script = Path.Combine(root, "stubs", "Microsoft.Web.Administration", "iis-standin.sh");

            // The log directories name a variable, which SNIChecker expands.
            string logs = Tool.NewFolder();
            Environment.SetEnvironmentVariable("SNICHECKER_TEST_LOGS", logs);
            Tool.Log(Path.Combine(logs, "main", "W3SVC1", "u_ex1.log"), Tool.Row(Tool.IE9));
            Tool.Log(Path.Combine(logs, "all", "W3SVC2", "sub", "u_ex2.log"), Tool.Row(Tool.IE9), Tool.Row(Tool.IE9));
            Tool.Log(Path.Combine(logs, "all", "W3SVC3", "u_ex3.log"), Tool.Row(Tool.IE9), Tool.Row(Tool.IE9), Tool.Row(Tool.IE9));
            string config = Path.Combine(logs, "applicationHost.config");
            File.WriteAllText(config, @"<configuration><system.applicationHost><sites>
  <site name=""Main"" id=""1""><logFile directory=""%SNICHECKER_TEST_LOGS%\main"" /></site>
  <site name=""Shop"" id=""2"" />
  <site name=""Blog"" id=""3"" />
  <siteDefaults><logFile directory=""%SNICHECKER_TEST_LOGS%\all"" /></siteDefaults>
</sites></system.applicationHost></configuration>");

            Tool.Execute(logs, "bash", new[] { _script, "install", config });
        }

        public void Dispose()
        {
            Tool.Execute(Path.GetTempPath(), "bash", new[] { _script, "remove" });
        }
    }

    /// <summary>
    /// The jobs that read IIS's configuration, on the stand-in.
    /// </summary>
    public class IisTests : IClassFixture<IisStandIn>
    {
        [Fact]
        public void SiteReadsTheLogsOfTheNamedSitesOnly()
        {
            Assert.Contains(Tool.Total(3), Tool.Run(Tool.NewFolder(), "-site:main,Shop"));
            // A name that matches no site, or an empty one, adds no logs.
            Assert.Contains(Tool.Total(3), Tool.Run(Tool.NewFolder(), "-site:main,Nosuch,,Shop"));
        }

        [Fact]
        public void WithoutLogFileOrSiteEverySiteIsRead()
        {
            string folder = Tool.NewFolder();
            Tool.Log(Path.Combine(folder, "a.log"), Tool.Row(Tool.IE9));

            Assert.Contains(Tool.Total(6), Tool.Run(folder, "-recurse"));
        }
    }
}
