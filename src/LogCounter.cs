/*
 * Holds running request totals as static counters, which ConsoleOutput reads for the report. Any
 * counter can be turned into a percentage of the requests whose user agent could be judged.
 */
using System;

namespace SNIChecker
{
    public static class LogCounter
    {
        static long _logs;
        static long _skipped;
        static long _cantTell;
        static long _compatible;
        static long _sniNonIE;
        static long _noSNIIE;
        static long _sniIEOnXP;

        public static long Compatible
        { 
            get { return _compatible; } 
            set { _compatible = value; } 
        }
        
        public static long Logs 
        { 
            get { return _logs; } 
            set { _logs = value; } 
        }
        
        public static long Skipped
        {
            get { return _skipped; }
            set { _skipped = value; }
        }

        public static long CantTell
        {
            get { return _cantTell; }
            set { _cantTell = value; }
        }

        public static long SNINonIE
        {
            get { return _sniNonIE; }
            set { _sniNonIE = value; }
        }

        public static long NoSNIIE
        {
            get { return _noSNIIE; }
            set { _noSNIIE = value; }
        }

        public static long SNIIEOnXP
        {
            get { return _sniIEOnXP; }
            set { _sniIEOnXP = value; }
        }

        public static long ActualLogCount
        {
            get
            {
                // Recomputed on every read, so a percentage taken after the counters have grown
                // uses the new base.
                return _logs - _skipped - _cantTell;
            }
        }

        public static double GetLogPercentage(long metric)
        {
            // Divides in single precision by Logs minus Skipped minus CantTell, scales to percent
            // and rounds to two places. For example, 25 with Logs 120, Skipped 10 and CantTell 10
            // gives 25 / 100, which is 25.
            return Math.Round((Convert.ToSingle(metric) / Convert.ToSingle(ActualLogCount)) * 100d, 2);
        }
    }
}
