using System.IO;
using System.Linq;
using Xunit;

namespace SNIChecker.Tests
{
    /// <summary>
    /// The rules the report rests on, run in this process: LogCounter's counters are static and
    /// never reset, so each test compares them before and after.
    /// </summary>
    public class RuleTests
    {
        static long[] Counters()
        {
            return new[] { LogCounter.Compatible, LogCounter.SNINonIE, LogCounter.NoSNIIE, LogCounter.SNIIEOnXP, LogCounter.CantTell, LogCounter.Skipped };
        }

        static string Growth(long[] before)
        {
            return string.Join(",", Counters().Select((value, i) => value - before[i]));
        }

        // Growth of Compatible, SNINonIE, NoSNIIE, SNIIEOnXP, CantTell and Skipped.
        [Theory]
        [InlineData(Tool.IE6, "0,0,1,0,0,0")]
        [InlineData(Tool.IE8OnXP, "0,0,0,1,0,0")]
        [InlineData(Tool.IE9, "1,0,0,0,0,0")]
        [InlineData(Tool.Firefox, "1,1,0,0,0,0")]
        [InlineData("curl/8.5.0", "0,0,0,0,1,0")]
        [InlineData("Mozilla/4.0+(compatible;+MSIE)", "0,0,0,0,1,0")]
        public void UserAgentGoesToItsBucket(string agent, string growth)
        {
            long[] before = Counters();
            LogParser.ParseUserAgent(agent);
            Assert.Equal(growth, Growth(before));
        }

        [Fact]
        public void LoadBalancerHeartbeatIsSkipped()
        {
            string log = Path.Combine(Tool.NewFolder(), "a.log");
            // Only the first row is a heartbeat: a dash agent, status 200 and a one-character URL.
            Tool.Log(log, Tool.Row("-", "/"), Tool.Row("-", "/", 500), Tool.Row("-", "/a"));
            SNIChecker.Sites = null;
            SNIChecker.Files = new[] { log };

            long[] before = Counters();
            LogParser.ParseAll();

            Assert.Equal("0,0,0,0,2,1", Growth(before));
        }

        [Fact]
        public void PercentageTakenAfterTheCountersGrewUsesTheNewBase()
        {
            LogCounter.Logs += 10;
            long count = LogCounter.Logs - LogCounter.Skipped - LogCounter.CantTell;
            Assert.Equal(100d, LogCounter.GetLogPercentage(count));

            LogCounter.Logs += count;

            Assert.Equal(50d, LogCounter.GetLogPercentage(count));
        }

        [Fact]
        public void RowsAreReadByTheLatestFieldsHeader()
        {
            string folder = Tool.NewFolder();
            string first = Path.Combine(folder, "a.log"), second = Path.Combine(folder, "b.log");
            File.WriteAllLines(first, new[] {
                "#Fields: cs-uri-stem sc-status cs(User-Agent)", "/first 200 agent-one",
                "#Fields: cs(User-Agent) cs-uri-stem sc-status", "agent-two /second 404" });
            // The header carries over into the next file; a line shorter than 9 characters is no row.
            File.WriteAllLines(second, new[] { "agent-three /third 500", "short" });

            var rows = LogParser.Parse(new[] { first, second }).ToList();

            Assert.Equal(new[] { "/first", "/second", "/third" }, rows.Select(r => r.Url));
            Assert.Equal(new[] { "agent-one", "agent-two", "agent-three" }, rows.Select(r => r.UserAgent));
            Assert.Equal(new[] { 200, 404, 500 }, rows.Select(r => r.Status));

            // A row with fewer values than the header has no value for the fields it lacks.
            File.WriteAllLines(first, new[] { "#Fields: cs-uri-stem sc-status cs(User-Agent)", "/short 200" });
            Assert.Equal("", LogParser.Parse(new[] { first }).Single().UserAgent);
        }
    }
}
