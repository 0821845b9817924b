/*
 * Streams Row objects from each file in turn, reading one line at a time so no whole file is held
 * in memory. The most recent #Fields header is parsed into a field list and passed to every data
 * row after it. Because that state lives outside the file loop, a header carries over into later
 * files until a different one appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SNIChecker
{
    public class RowEnumerator : IEnumerable<Row>
    {
        private const int BufferSize = 32768;
        readonly IEnumerable<string> _files;

        public RowEnumerator(IEnumerable<string> files)
        {
            _files = files;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return null;
        }

        IEnumerator<Row> IEnumerable<Row>.GetEnumerator()
        {
            List<string> fields = null;
            string fieldLine = null;

            foreach (string fileName in _files)
            {
                // FileShare.ReadWrite lets the file open while another process still has it open
                // for writing.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, BufferSize, FileOptions.SequentialScan))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        int lineNumber = 0;
                        string line = sr.ReadLine();

                        while (line != null)
                        {
                            // Counts every line, including skipped and header lines, so LineNumber
                            // matches the line's position in its own file. The count restarts for
                            // each file.
                            lineNumber++;

                            // Skip short lines
                            if (line.Length < 9)
                            {
                                line = sr.ReadLine();
                                continue;
                            }

                            if (line[0] == '#')
                            {
                                // Only parse the header line when it has changed
                                if (line.StartsWith("#Fields:", StringComparison.Ordinal) && !string.Equals(fieldLine, line, StringComparison.Ordinal))
                                {
                                    // A new list is built rather than refilled, so rows already
                                    // handed out keep the fields they were read with.
                                    fields = ParseFields(line);
                                    fieldLine = line;
                                }
                            }
                            else
                            {
                                // Note that the yield return statement cannot be inside a try - catch block
                                yield return new Row(fileName, lineNumber, fields, line);
                            }

                            line = sr.ReadLine();
                        }
                    }
                }
            }
        }

        static List<string> ParseFields(string line)
        {
            List<string> fields = new List<string>();

            // Nine skips "#Fields:" and the space after it, so "#Fields: date time" gives date and
            // time. Two spaces in a row give an empty name.
            int startField = 9;

            for (int i = startField; i < line.Length; i++)
            {
                if (line[i] == ' ')
                {
                    string field = line.Substring(startField, i - startField);
                    fields.Add(field);
                    startField = i + 1;
                }
            }

            fields.Add(line.Substring(startField));

            return fields;
        }
    }
}
