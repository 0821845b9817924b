/*
 * Reads the command line into static settings that other classes query. With no arguments, only
 * help is requested. Otherwise each argument is matched against a dash, a name of letters, an
 * optional colon and a value. Recognized names set a field, and a later repeat replaces an earlier
 * one.
 */
using System;
using System.Text.RegularExpressions;

namespace SNIChecker {
    public static class SNIChecker {
        static string[] _sites;
        static string[] _files;
        static bool _recurse;
        static bool _skipStatic;
        static bool _helpOnly;

        public static string[] Sites
        {
            get { return _sites; }
            set { _sites = value; }
        }

        public static string[] Files
        {
            get { return _files; }
            set { _files = value; }
        }

        public static bool Recurse
        {
            get { return _recurse; }
        }

        public static bool SkipStatic
        {
            get { return _skipStatic; }
        }

        public static bool HelpOnly
        {
            get { return _helpOnly; }
        }


        public static void ProcessArguments(string[] args)
        {
            if (args.Length == 0)
            {
                _helpOnly = true;
            }
            else
            {
                // The match is not anchored, so it may begin at a dash inside the argument, and
                // arguments without a dash are ignored. For example, "-recurse" gives the name
                // recurse and an empty value.
                string pattern = @"\-([a-zA-Z]*):?(.*)";

                Regex re = new Regex(pattern);

                for (int i = 0; i < args.Length; i++)
                {
                    Match m = re.Match(args[i]);

                    if (m.Success)
                    {
                        string param = m.Groups[1].ToString();
                        string paramValue = m.Groups[2].ToString();

                        // Names compare case-insensitively, and unknown names are ignored.
                        if (param.Equals("logFile", StringComparison.OrdinalIgnoreCase))
                        {
                            // Splits the value on commas, so "-logFile:a.log,b.log" gives two
                            // paths, and an empty value gives one empty string.
                            _files = paramValue.Split(',');
                        }
                        else if (param.Equals("site", StringComparison.OrdinalIgnoreCase))
                        {
                            _sites = paramValue.Split(',');
                        }
                        else if (param.Equals("recurse", StringComparison.OrdinalIgnoreCase))
                        {
                            _recurse = true;
                        }
                        else if(param.Equals("skipstatic", StringComparison.OrdinalIgnoreCase))
                        {
                            _skipStatic = true;
                        }
                        else if (param.Equals("help", StringComparison.OrdinalIgnoreCase))
                        {
                            _helpOnly = true;
                        }
                    }
                }
            }
        }
    }
}
