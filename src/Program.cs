/*
 * Prints the banner, writing any exception message instead of stopping, and opens a trace file in
 * the current directory. It then reads the command line and either prints usage, or parses all
 * logs and prints the totals before closing the trace.
 */
using System;

namespace SNIChecker
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                ConsoleOutput.PrintBanner();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            TraceListener.TraceFileName = "SNIChecker.trace";
            TraceListener.AddTraceListener();

            SNIChecker.ProcessArguments(args);

            if (SNIChecker.HelpOnly) { ConsoleOutput.PrintHelp(); }
            else
            {
                LogParser.ParseAll();
                Console.SetCursorPosition(ConsoleOutput.BaseColumn, ConsoleOutput.BaseRow);
                ConsoleOutput.PrintTotals();
                TraceListener.RemoveTraceListener();
            }
        }
    }
}
