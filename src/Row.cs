/*
 * Wraps one log line together with the field names from its header, and exposes the fields by
 * name. Every property calls GetValue, which splits the line at spaces on first use, then cuts out
 * and caches each requested value. Text fields become an empty string when the column is absent,
 * and Date and Time fall back to fixed values. The integer fields pass the raw text to int.Parse,
 * which throws when the column is absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SNIChecker
{
    public class Row
    {
        readonly IList<string> _fields;

        readonly string _logFileName;
        readonly int _lineNumber;
        readonly string _line;
        readonly string[] _values;

        int[] _indexes;

        /// <summary>
        /// The field list is kept by reference, not copied. _values gets one slot per field name,
        /// so a value that is found once is cut only once.
        /// </summary>
        public Row(string logFileName, int lineNumber, IList<string> fields, string line)
        {
            _logFileName = logFileName;
            _lineNumber = lineNumber;
            _fields = fields;
            _line = line;
            _values = new string[fields.Count];
        }

        public DateTime Date
        {
            get
            {
                string val = GetValue("date");

                if (val != null)
                {
                    // Only the yyyy-MM-dd form is accepted: a date column present in another form
                    // throws, while a missing column yields the current local time.
                    return DateTime.ParseExact(val, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }

                return DateTime.Now;
            }
        }

        public int LineNumber { get { return _lineNumber; } }
        public string LogFileName { get { return _logFileName; } }

        public string Method
        {
            get
            {
                string val = GetValue("cs-method");

                if (val != null)
                {
                    return val;
                }

                return string.Empty;
            }
        }

        public int Status
        {
            get
            {
                string val = GetValue("sc-status");
                // Throws when sc-status is absent, since GetValue then returns null.
                return int.Parse(val);
            }
        }

        public string Referer
        {
            get
            {
                string val = GetValue("cs(Referer)");

                if (val != null)
                {
                    return val;
                }

                return string.Empty;
            }
        }

        public int SubStatus
        {
            get
            {
                string val = GetValue("sc-substatus");
                return int.Parse(val);
            }
        }

        public DateTime Time
        {
            get
            {
                string val = GetValue("time");

                if (val != null)
                {
                    // Parsed with the current culture, unlike Date. With no date part in the text,
                    // the result carries today's date.
                    return DateTime.Parse(val);
                }

                return DateTime.MinValue;
            }
        }

        public int TimeTaken
        {
            get
            {
                string val = GetValue("time-taken");

                if (val != null)
                {
                    return int.Parse(val, CultureInfo.InvariantCulture);
                }

                return 0;
            }
        }

        public string Url
        {
            get
            {
                string val = GetValue("cs-uri-stem");

                if (val != null)
                {
                    return val;
                }

                return string.Empty;
            }
        }

        public string UserAgent
        {
            get
            {
                string val = GetValue("cs(User-Agent)");

                if (val != null)
                {
                    return val;
                }

                return string.Empty;
            }
        }

        public string Site
        {
            get
            {
                string val = GetValue("s-sitename");

                if (val == null)
                {
                    val = string.Empty;
                }

                return val;
            }
        }

        public string Host
        {
            get
            {
                string val = GetValue("cs-host");

                if (val == null)
                {
                    val = string.Empty;
                }

                return val;
            }
        }

        public string Module
        {
            get
            {
                string val = GetValue("cs-uri-query");
                // Extracts the Module parameter from the query string, or null when it has none.
                return GetValueInsideQuery(val, "Module");
            }
        }

        public string Cookie
        {
            get
            {
                string val = GetValue("cs(Cookie)");

                if (val == null)
                {
                    val = string.Empty;
                }

                return val;
            }
        }

        public string RemoteMethod
        {
            get
            {
                string val = GetValue("cs-method");

                if (val == null)
                {
                    return string.Empty;
                }

                return val;
            }
        }

        public string UserName
        {
            get
            {
                string val = GetValue("cs-username");

                if (val != null)
                {
                    return val;
                }

                return string.Empty;
            }
        }

        public string ClientIP
        {
            get
            {
                string val = GetValue("c-ip");

                if (val != null)
                {
                    return val;
                }

                return string.Empty;
            }
        }

        public string ServerIP
        {
            get
            {
                string val = GetValue("s-ip");

                if (val != null)
                {
                    return val;
                }

                return string.Empty;
            }
        }

        public string Query
        {
            get
            {
                return GetValue("cs-uri-query");
            }
        }

        public int Port
        {
            get
            {
                string val = GetValue("s-port");
                return int.Parse(val);
            }
        }

        public int Win32Status
        {
            get
            {
                string val = GetValue("sc-win32-status");
                return int.Parse(val);
            }
        }

        public int Bytes
        {
            get 
            {
                string val = GetValue("sc-bytes");
                return int.Parse(val);
            }
        }

        public int CsBytes
        {
            get
            {
                string val = GetValue("cs-bytes");
                return int.Parse(val);
            }
        }

        string GetValue(string name)
        {
            // The name's position in the header decides which space-separated column to read.
            int pos = _fields.IndexOf(name);

            if (pos == -1) { return null; }

            // Lazily generate a lookup table indicating where each feild begins
            if (_indexes == null)
            {
                // Entry 0 stays 0, the start of the line. Each space fills the next entry with the
                // position after it, and the loop stops once every field has a start. For the line
                // "a bb c" with three fields, the table is 0, 2, 5.
                _indexes = new int[_fields.Count];

                for (int i = 1, j = 0; j < _line.Length && i < _indexes.Length; j++)
                {
                    if (_line[j] == ' ')
                    {
                        _indexes[i++] = j + 1;
                    }
                }
            }

            // Initialize the _values array with the value of the requested field
            if (_values[pos] == null)
            {
                // With the table 0, 2, 5, field 1 runs from 2 for 5 - 2 - 1 = 2 characters, giving
                // "bb" without the trailing space.
                if (pos < _indexes.Length - 1)
                {
                    int index = _indexes[pos];
                    int next = _indexes[pos + 1];

                    // An entry left at 0 because the line had too few spaces makes next not
                    // greater than index, so the value counts as missing. This null is not cached
                    // and is recomputed on the next call.
                    if (next > index)
                    {
                        _values[pos] = _line.Substring(index, next - index - 1);
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (pos == 0 || _indexes[pos] > 0)
                {
                    // The last field runs to the end of the line, so with the table 0, 2, 5, field
                    // 2 gives "c". A zero start is accepted only for field 0, which really begins
                    // at 0.
                    _values[pos] = _line.Substring(_indexes[pos]);
                }
                else
                {
                    // The line ran out of spaces before the last field, so its value is missing.
                    return null;
                }
            }

            return _values[pos];
        }

        public string GetValueInsideQuery(string query, string parameter)
        {
            // Splits on '&' and takes the first piece whose name before the first '=' matches
            // case-insensitively; pieces with no name, such as "=x" or "flag", are skipped. For
            // "Module=Foo&x=1" and "module" the result is "Foo", and asking for "a" in "a=b=c"
            // gives "b=c".
            var parameters = query.Split('&');
            foreach (var p in parameters)
            {
                var pos = p.IndexOf('=');
                if (pos <= 0) { continue; }
                    
                var key = p.Substring(0, pos);
                if (String.Compare(parameter, key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return p.Substring(pos + 1);
                }
            }

            return null;
        }

        public override string ToString()
        {
            // Returns the raw line, unsplit.
            return _line;
        }
    }
}
