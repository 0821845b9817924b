using System;
using System.Diagnostics;

namespace SNIChecker
{
    public static class TraceListener
    {
        static string _traceFileName;              

        public static string TraceFileName
        {
            get { return _traceFileName; }
            set { _traceFileName = value; }
        }

        public static void AddTraceListener()
        {            
            // The trace file path is built from the working directory when the listener is added,
            // not from the executable's location.
            Trace.Listeners.Add(new TextWriterTraceListener(String.Concat(Environment.CurrentDirectory, "\\", _traceFileName)));
            Trace.AutoFlush = true;
            Trace.Indent();
        }

        public static void RemoveTraceListener()
        {            
            // Closes the trace file, then clears every listener, including the default one, and not
            // only the one added above.
            Trace.Close();
            Trace.Listeners.Clear();            
        }
    }
}
