/*
 * Draws the tool's console output: a banner and usage line, a spinner with the running record
 * count, the final totals read from LogCounter, and an interactive pause when Ctrl+C is pressed.
 * The buffers and spinner characters are created on first read and then reused. OnCtrlCPressed
 * prints interim totals inside StopLock. It then either cancels the interrupt, so work resumes and
 * the text it printed is blanked, or lets the interrupt end the process.
 */
using System;

namespace SNIChecker
{
    public class ConsoleOutput
    {         
        static object _stoplock;
        static string _clearBuffer;
        static string _lineBuffer;
        static char[] _rotator;

        /// <summary>
        /// Both read the live cursor position on every access rather than a saved value, so setting
        /// the cursor to (BaseColumn, BaseRow) leaves it where it already is.
        /// </summary>
        public static int BaseColumn { get { return Console.CursorLeft; } }
        public static int BaseRow { get { return Console.CursorTop; } }

        public static object StopLock 
        {
            get 
            {
                if (_stoplock == null) 
                {
                    _stoplock = new object();
                }
                
                return _stoplock;
            }
        }

        public static string ClearBuffer
        {
            get
            {
                if (_clearBuffer == null)
                {
                    // The width is captured on first read only, so a window resized later still
                    // gets a string of the original width.
                    _clearBuffer = new string(' ', Console.WindowWidth);
                }

                return _clearBuffer;
            }
        }

        public static string LineBuffer
        {
            get
            {
                if (_lineBuffer == null)
                {
                    _lineBuffer = new string('-', Console.WindowWidth);
                }

                return _lineBuffer;
            }
        }

        public static char[] Rotator
        {
            get
            {
                if (_rotator == null)
                {
                    _rotator = new char[] { '|', '/', '-', '\\' };
                }

                return _rotator;
            }
        }

        public static void PrintBanner()
        {
            Console.WriteLine("SNI Readiness Tool v1.0");
            Console.WriteLine("");
        }

        public static void PrintHelp()
        {
            Console.WriteLine("Usage: SNIChecker [-site:<sitename>] [-logfile:<log_files_path>] [-recurse] [-skipstatic] [-help]");
        }

        public static void PrintTotals()
        {            
            Console.WriteLine("");
            Console.WriteLine("SNI capable:                                               ");
            // Each percentage is guarded so a zero count prints 0 without calling
            // GetLogPercentage. Percentages are of LogCounter.ActualLogCount, not of the total
            // printed further down.
            Console.WriteLine("  Total requests from SNI compatible clients   : {0} ({1}%)", LogCounter.Compatible, LogCounter.Compatible > 0 ? LogCounter.GetLogPercentage(LogCounter.Compatible) : 0);
            // This count is derived as Compatible minus SNINonIE, so 80 compatible with 30 in
            // SNINonIE prints 50.
            Console.WriteLine("                     IE : {0} ({1}%)", (LogCounter.Compatible - LogCounter.SNINonIE), (LogCounter.Compatible - LogCounter.SNINonIE) > 0 ? LogCounter.GetLogPercentage(LogCounter.Compatible - LogCounter.SNINonIE) : 0 );
            Console.WriteLine("                 Non-IE : {0} ({1}%)", LogCounter.SNINonIE, LogCounter.SNINonIE > 0 ? LogCounter.GetLogPercentage(LogCounter.SNINonIE) : 0 );
            Console.WriteLine("");
            Console.WriteLine("Not SNI capable:");
            Console.WriteLine("  Total requests from < IE7 browsers           : {0} ({1}%)", LogCounter.NoSNIIE, LogCounter.NoSNIIE > 0 ? LogCounter.GetLogPercentage(LogCounter.NoSNIIE) : 0);            
            Console.WriteLine("  Total requests from >= IE7 browsers on XP    : {0} ({1}%)", LogCounter.SNIIEOnXP, LogCounter.SNIIEOnXP > 0 ? LogCounter.GetLogPercentage(LogCounter.SNIIEOnXP) : 0);
            Console.WriteLine("");
            Console.WriteLine("Total requests in log(s)                       : {0}", LogCounter.Logs);
            // These are the same two counters that are subtracted from Logs to form the percentage
            // base.
            Console.WriteLine("Total requests with non-deterministic user-agent : {0}", LogCounter.Skipped + LogCounter.CantTell);
        }

        public static void PrintLogsProcessed(int rotatorIndex)
        {
            // Clearing the screen puts the cursor at the top left, so BaseColumn and BaseRow read
            // 0 below, and the spinner and count are redrawn at the top on each call.
            Console.Clear();

            Console.SetCursorPosition(BaseColumn, BaseRow);
            // The index wraps modulo 4, so for example 6 selects '-'.
            Console.Write(Rotator[rotatorIndex % 4]);

            Console.SetCursorPosition(BaseColumn + 5, BaseRow);
            Console.Write("Log records processed: {0}", LogCounter.Logs);
        }

        public static void OnCtrlCPressed(object sender, ConsoleCancelEventArgs eventArguments)
        {
            // The lock is held for the whole prompt, including the wait for a key.
            lock (StopLock)
            {
                // The row the report starts on, kept before drawing moves the cursor.
                int baseRow = BaseRow;
                Console.SetCursorPosition(BaseColumn, BaseRow);
                PrintTotals();
                Console.Write(LineBuffer);
                Console.WriteLine("Program execution stopped by user.");
                Console.WriteLine("Please press Enter to continue, Ctrl+C to stop.");
                // With this set, a second Ctrl+C arrives as a key read by ReadKey below instead of
                // raising this handler again.
                Console.TreatControlCAsInput = true;

                while (true)
                {
                    ConsoleKeyInfo input = Console.ReadKey(true);
                    if (input.Key == ConsoleKey.Enter)
                    {
                        // Cancelling the interrupt keeps the process running, so work resumes
                        // after the handler returns.
                        eventArguments.Cancel = true;

                        // Clear our "stop" message.
                        int lineCount = Console.CursorTop;
                        // Blanks every row from where the report began up to, but not including,
                        // the row the cursor reached.
                        for (int i = baseRow; i < lineCount; i++)
                        {
                            Console.SetCursorPosition(0, i);
                            Console.Write(ClearBuffer);
                        }
                        break;
                    }

                    if ((input.Modifiers & ConsoleModifiers.Control) != 0 && input.Key == ConsoleKey.C)
                    {
                        // We're exiting the process, so Cancel = false.
                        eventArguments.Cancel = false;
                        break;
                    }
                } // while (true)

                // Restored so that a later Ctrl+C raises this handler again.
                Console.TreatControlCAsInput = false;
            } // lock 
        }
    }
} // SNIChecker namespace
