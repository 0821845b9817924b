using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace SNIChecker
{
    /// <summary>
    /// This is the LogParser class. It uses the RowEnumerator to iterate over the rows in the logs
    /// </summary>
    public static class LogParser
    {
        #region Public members
        /// <summary>
        /// Main function that controls the logic of parsing the logs to determine compatibility
        /// </summary>
        public static void ParseAll()
        {
            // Counts how many times progress has been printed; it is passed to PrintLogsProcessed
            // and goes up by one every 500 rows.
            Int32 rotatorIndex = 0;
            List<String> filesToParse = BuildFilesList();

            if (filesToParse.Count == 0)
                return;

            // The handler is attached only after a non-empty file list is built, so an empty run
            // returns without touching the console handlers.
            Console.CancelKeyPress +=
               new ConsoleCancelEventHandler(ConsoleOutput.OnCtrlCPressed);


            foreach (Row row in Parse(filesToParse))
            {
                // Each row is counted and classified inside StopLock, so the Ctrl+C handler can
                // take the same lock and never sees a row half counted.
                lock (ConsoleOutput.StopLock)
                {

                    LogCounter.Logs++;
                    if (SNIChecker.SkipStatic && IsStaticFile(row.Url))
                    {
                        LogCounter.Skipped++;
                        continue;
                    }
                    // This might be a custom log format, which will not yield
                    // the UserAgent information. In that case we skip it, but
                    // indicate that we may need to "enhance" our parser.
                    if (String.IsNullOrEmpty(row.UserAgent))
                    {
                        LogCounter.Skipped++;
                        continue;
                    }
                    // A dash user agent with status 200 on a one-character URL is counted as
                    // skipped; row.Url is assumed non-null here and in IsStaticFile.
                    if (row.UserAgent[0] == '-' && row.Status == 200 && row.Url.Length == 1)
                    {
                        // This entry is due to heartbeat from SSL load balancers
                        LogCounter.Skipped++;
                    }
                    else
                    {
                        // A failure on one user agent is reported and the loop carries on with the
                        // next row, so one bad entry never ends the scan.
                        try
                        {
                            ParseUserAgent(row.UserAgent);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception in ParseUserAgent while parsing " + row.UserAgent);
                            Console.WriteLine("Exception Text : " + ex.ToString());
                        }
                    }
                    //Print progress in a digestible way. Printing it for every row is too frequent
                    //and as the log count grows large, it impacts performance.
                    if (LogCounter.Logs % 500 == 0)
                    {
                        ConsoleOutput.PrintLogsProcessed(rotatorIndex);
                        rotatorIndex++;
                    }
                } //lock (stopLock)
            }

        }

        /// <summary>
        /// Matches the URL suffix only, ignoring case, so a query string after the extension stops
        /// a match and the row is classified.
        /// </summary>
        private static bool IsStaticFile(string url)
        {
            return (url.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || url.EndsWith(".gif", StringComparison.OrdinalIgnoreCase)
                    || url.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || url.EndsWith(".js", StringComparison.OrdinalIgnoreCase)
                    || url.EndsWith(".css", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// This function parses the log file collection using enumerator
        /// </summary>
        public static IEnumerable<Row> Parse(IEnumerable<string> files)
        {
            // Rows are produced lazily as the caller enumerates, so files are opened only when the
            // foreach in ParseAll reaches them.
            return new RowEnumerator(files);
        }

        /// <summary>
        /// Get all the log files and add them to list of files to be parsed.
        /// </summary>
        public static List<string> BuildFilesList()
        {
            // create a list of files to parse
            List<string> filesToParse = new List<string>();

            // With neither sites nor files given, the logs of every IIS site are used; without
            // IIS, Files is set to the current directory and handled by the last block below.
            if (SNIChecker.Sites == null && SNIChecker.Files == null)
            {
                //No command line parameters. If IIS is Installed, traverse the site paths.
                //Else, default to the current directory.
                if (ConfigurationUtilities.IsIISInstalled())
                {
                    List<string> pathCollection = ConfigurationUtilities.GetSiteLogPaths(null);
                    // log search specification
                    SearchOption searchOption = SearchOption.AllDirectories;

                    // start building a list of log files
                    foreach (string logFolderPath in pathCollection)
                    {
                        // if the log folder doesn't exist, just jump to the
                        // next log
                        if (!Directory.Exists(logFolderPath))
                            continue;
                        foreach (string filePath in DirectoryUtilities.GetFiles(logFolderPath, "*.log", searchOption))
                        {
                            filesToParse.Add(filePath);
                        }
                    }
                }
                else
                {
                    // Setting Files here makes the block further down scan the current directory
                    // for *.log at the top level unless Recurse is on.
                    SNIChecker.Files =
                    new String[] { Directory.GetCurrentDirectory() };
                }
            }

            else if (SNIChecker.Sites != null)
            {
                if (!ConfigurationUtilities.IsIISInstalled())
                {
                    // Site names can only be resolved through IIS configuration, so asking for
                    // sites without IIS stops the whole run.
                    throw new ApplicationException("You could use -sites parameter only when you run the tool on IIS server.");
                }
                else
                {
                    foreach (string siteName in SNIChecker.Sites)
                    {
                        List<string> pathCollection = ConfigurationUtilities.GetSiteLogPaths(siteName);
                        // log search specification
                        SearchOption searchOption = SearchOption.AllDirectories;

                        // start building a list of log files
                        foreach (string logFolderPath in pathCollection)
                        {
                            // if the log folder doesn't exist, just jump to the
                            // next log
                            if (!Directory.Exists(logFolderPath))
                                continue;
                            foreach (string filePath in DirectoryUtilities.GetFiles(logFolderPath, "*.log", searchOption))
                            {
                                filesToParse.Add(filePath);
                            }
                        }
                    }
                }
            }
            else if (SNIChecker.Files == null)
            {
                SNIChecker.Files =
                new String[] { Directory.GetCurrentDirectory() };
            }


            // Sites take priority: when sites were given, any Files value is ignored.
            if (SNIChecker.Sites == null && SNIChecker.Files != null)
            {
                // start building a list of log files, note we don't need IIS isntalled to
                // visit this code path.
                foreach (string path in SNIChecker.Files)
                {
                    SearchOption searchOption =
                        SNIChecker.Recurse ?
                        SearchOption.AllDirectories :
                        SearchOption.TopDirectoryOnly;
                    if (Directory.Exists(path))
                    {
                        foreach (string filePath in DirectoryUtilities.GetFiles(path, "*.log", searchOption))
                        {
                            filesToParse.Add(filePath);
                        }
                    }
                    else if (path.IndexOfAny(new char[] { '*', '?' }) != -1)
                    {
                        string directoryName = string.Empty;
                        string pattern = string.Empty;
                        // do an lastIndexOf, because the directory may have *, and then
                        // file *.foo
                        int patternIndex = path.LastIndexOf('\\');
                        // No backslash means the whole text is a pattern in the current directory.
                        if (patternIndex == -1)
                        {
                            directoryName = Directory.GetCurrentDirectory();
                            pattern = path;
                        }
                        else
                        {
                            directoryName = path.Substring(0, patternIndex);
                            pattern = path.Substring(patternIndex + 1);
                        }

                        try
                        {
                            IEnumerable<string> files =
                                DirectoryUtilities.GetFiles(
                                    directoryName,
                                    pattern, searchOption);

                            foreach (var file in files)
                            {
                                filesToParse.Add(file);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad wildcard path prints the error and the other paths are still
                            // scanned.
                            System.Console.WriteLine(ex.Message);
                        }
                    }
                    else
                    {
                        if (File.Exists(path))
                        {
                            filesToParse.Add(path);
                        }
                        else
                        {
                            // A missing file is reported and skipped rather than ending the run.
                            Console.WriteLine("Cannot find file {0}", path);
                        }
                    }
                }
            }
            return filesToParse;
        }

        /// <summary>
        /// Check the user-agent passed in to see if the browser or platform is compatible
        /// </summary>

        public static void ParseUserAgent(string userAgent)
        {
            // Lower-cased once so every following search can use ordinal matching on lower-case
            // keys.
            string agent = userAgent.ToLower();
            // Snapshot of Compatible, compared at the end to tell whether any browser name
            // matched.
            Int64 compatibilityValue = LogCounter.Compatible;
            //First determine and parse IE user-agents
            int msiePosition = agent.IndexOf("msie", StringComparison.Ordinal);
            if (msiePosition != -1)
            {
                // go past msie
                msiePosition += "msie".Length;
                // An agent ending right after the token gives no version and is counted in no
                // bucket.
                if (msiePosition == agent.Length)
                    return;
                // go past space and '/'
                if ((agent[msiePosition] == ' ') || (agent[msiePosition] == '/') || (agent[msiePosition] == '+'))
                    msiePosition++;
                // The dot is unescaped, so any character between the two digit runs matches; only
                // the first run is parsed as the version.
                Regex re = new Regex(@"([\d]+).([\d]+)");
                Match resultset = re.Match(agent, msiePosition);

                if (resultset.Success)
                {
                    string versionString = resultset.Groups[0].Value;
                    string[] versions = versionString.Split('.');

                    uint versionNumber = 0;

                    if (!uint.TryParse(versions[0], out versionNumber))
                    {
                        System.Diagnostics.Trace.WriteLine("Error: Unable to parse user-agent : " + userAgent);
                        return;
                    }

                    // IE 7 and later can be compatible depending on Windows; anything lower goes
                    // to NoSNIIE.
                    if (versionNumber >= 7)
                    {
                        //Check for Windows String
                        msiePosition = agent.IndexOf("windows", msiePosition, (agent.Length - msiePosition), StringComparison.Ordinal);
                        if (msiePosition != -1)
                        {
                            // go past windows
                            msiePosition += "windows".Length;
                            if (msiePosition == agent.Length)
                                return;
                            // go past space and '/'
                            if ((agent[msiePosition] == ' ') || (agent[msiePosition] == '/') || (agent[msiePosition] == '+'))
                                msiePosition++;
                            // go past 'n' for NT
                            if (msiePosition == agent.Length)
                                return;
                            // Only a Windows NT token is read; other Windows forms return without
                            // counting the row.
                            if (agent[msiePosition] == 'n')
                                msiePosition++;
                            else
                                return;
                            // No length check guards this read, so an agent ending right after the
                            // n would index past its end.
                            if (agent[msiePosition] == 't')
                                msiePosition++;
                            else
                                return;
                            // go past space and '/'
                            if (msiePosition == agent.Length)
                                return;
                            if ((agent[msiePosition] == ' ') || (agent[msiePosition] == '/') || (agent[msiePosition] == '+'))
                                msiePosition++;

                            if (msiePosition == agent.Length)
                                return;

                            resultset = re.Match(agent, msiePosition);
                            if (resultset.Success)
                            {
                                versionString = resultset.Groups[0].Value;
                                versions = versionString.Split('.');
                                if (!uint.TryParse(versions[0], out versionNumber))
                                {
                                    System.Diagnostics.Trace.WriteLine("Error: Unable to parse user-agent : " + userAgent);
                                    return;
                                }
                                // NT 6 and above counts as compatible, lower NT versions as IE on
                                // XP; for example Windows NT 5.1 gives 5 and goes to SNIIEOnXP.
                                if (versionNumber >= 6)
                                {
                                    //IE7/8 on Vista or Longhorn don't have a problem, IE7/8 on XP does
                                    LogCounter.Compatible++;
                                }
                                else
                                {
                                    LogCounter.SNIIEOnXP++;
                                }
                            }
                        } // windows string found
                    } // Version >= 7
                    else
                    {
                        LogCounter.NoSNIIE++;

                    }
                } //version match
                else
                    LogCounter.CantTell++;

            } // msie string found

            //All browsers except IE. This is overly-conservative. Browsers like Chrome, and Firefox may be
            // installed on XP as well, but there is no way on the server side of determining this.
            else
            {
                // Order matters only for the break; any single match counts the row once as both
                // Compatible and SNINonIE.
                String[] browsers = new String[] { "firefox", "opera", "chrome", "safari", "gecko" };
                foreach (String browser in browsers)
                {
                    if (-1 != agent.IndexOf(browser, StringComparison.Ordinal))
                    {
                        LogCounter.Compatible++;
                        LogCounter.SNINonIE++;
                        break;
                    }
                }
                // Compatible unchanged means no known browser name was found.
                if (compatibilityValue == LogCounter.Compatible)
                    LogCounter.CantTell++;
            }
        }

        #endregion
    }
}
