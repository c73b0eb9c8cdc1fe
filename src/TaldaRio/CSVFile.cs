/*
 * Holds a table of string cells, made of one header row and data rows, that is either parsed from
 * text lines or built by hand, and can write it back to a file. The static Read methods pass lines
 * to the private constructor. It tries each candidate delimiter in turn: it rebuilds the field
 * regex, parses the first line as the header and each later line as a row, and keeps the first
 * delimiter for which every row's field count matches the header. The string overloads of
 * AddHeader and AddRow need InitRegex called first. A header can only be replaced while no rows
 * exist. Columns can be fetched by index or by exact header name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class CSVFileReadException : Exception
    {
        public CSVFileReadException(string msg) : base(msg)
        {
        }
    }

    public class CSVFile
    {
        private Regex regex;

        public CSVFile()
        {
            Header = new List<string>();
            Rows = new List<List<string>>();
        }

        /// <summary>
        /// With no delimiters given, comma is tried first and semicolon second, so a file that
        /// parses cleanly with commas never reaches the semicolon attempt.
        /// </summary>
        private CSVFile(IList<string> lines, string[] delimiters = null)
        {
            if (delimiters == null)
            {
                delimiters = new string[2] {",", ";"};
            }

            // With no lines, the result is an empty table whose regex uses the first delimiter, so
            // string rows can still be added later.
            if (lines.Count == 0)
            {
                InitRegex(delimiters[0]);
                Header = new List<string>();
                Rows = new List<List<string>>();

                return;
            }

            var success = false;

            // Each attempt starts from a fresh Header and Rows because the list AddHeader overload
            // refuses a new header once a failed attempt has left rows behind. Success only means
            // equal field counts: lines "a;b" and "1;2" read with a comma give one column named
            // "a;b", and the semicolon is never tried.
            foreach (var d in delimiters)
            {
                Header = new List<string>();
                Rows = new List<List<string>>();
                InitRegex(d);
                try
                {
                    AddHeader(lines[0]);

                    for (var i = 1; i < lines.Count; i++)
                        AddRow(lines[i]);

                    success = true;
                }
                catch (CSVFileReadException ex)
                {
                    // Only a column-count or header error from this attempt is swallowed here; it
                    // is logged as a warning and the next delimiter is tried.
                    PSLog.W(CommonLogCategories.Core)($"Failed to read CSVFile({d}) with error: {ex}");
                    continue;
                }

                break;
            }

            // Reached when every delimiter failed; exceptions other than CSVFileReadException were
            // never caught and have already propagated.
            if (!success)
                throw new CSVFileReadException($"Faild to read CSVFile using provided delimiters.");
        }

        public List<string> Header { get; private set; }
        public List<List<string>> Rows { get; private set; }

        public void InitRegex(string delimiter)
        {
            // A field is a quoted run, where a doubled quote stays inside the field, or else a run
            // of non-delimiter characters, and must start at line start or right after a
            // delimiter. The delimiter text goes into the pattern as is, both in the lookbehind
            // and inside the character class. Example with comma: a,"b,c", gives fields a, "b,c"
            // and an empty last field.
            regex = new Regex(string.Format("(?<=^|{0})(\"(?:[^\"]|\"\")*\"|[^{0}]*)", delimiter));
        }

        private List<string> ParseCSV(string line)
        {
            // Trim removes every leading and trailing quote character, so "b,c" becomes b,c, while
            // doubled quotes inside a field are left doubled.
            return regex.Matches(line).Cast<Match>().Select(match => match.Value.Trim('"')).ToList();
        }

        public void AddHeader(string header)
        {
            if (regex == null)
            {
                throw new CSVFileReadException("To add a sring header please init the regex using InitRegex");
            }

            AddHeader(ParseCSV(header));
        }

        public void AddHeader(List<string> header)
        {
            // The header may only change while the table has no rows, because every row's length
            // was checked against the old header.
            if (Rows != null && Rows.Count > 0)
            {
                throw new CSVFileReadException("Can not change header with active rows!");
            }

            // The given list is stored as is, not copied.
            Header = header;
        }

        public void AddRow(string row)
        {
            if (regex == null)
            {
                throw new CSVFileReadException("To add a sring row please init the regex using InitRegex");
            }

            AddRow(ParseCSV(row));
        }

        public void AddRow(List<string> row)
        {
            // Every row must have exactly as many cells as the header, so a header is needed
            // first; with an empty header only empty rows are accepted. This check is what makes
            // the delimiter attempts in the constructor fail.
            if (Header.Count != row.Count)
            {
                throw new CSVFileReadException(string.Format("Row count ({0}) does not match header count ({1})",
                    row.Count, Header.Count));
            }

            Rows.Add(row);
        }

        public void WriteToFile(string path, string delimiter = ",")
        {
            // Without a header nothing is written and no file is created.
            if (Header == null) return;

            var sb = new StringBuilder();

            //save header
            sb.AppendLine(Header.ToCSV(delimiter));

            //save rows
            if (Rows != null && Rows.Count > 0)
            {
                for (var i = 0; i < Rows.Count; i++)
                {
                    var row = Rows[i];
                    for (var j = 0; j < row.Count; j++)
                    {
                        // Newlines become a literal backslash-n so each row stays on one line. The
                        // stored cells are changed in place, so Rows keeps the escaped text after
                        // writing, and header cells are not escaped.
                        row[j] = row[j].Replace("\n", "\\n");
                    }

                    sb.AppendLine(row.ToCSV(delimiter));
                }
            }

            Utils.WriteToFile(path, sb.ToString(), false);
        }

        public Pair<string, List<string>> GetColumn(int index)
        {
            if (!Header.InRange(index))
            {
                throw new CSVFileReadException(string.Format("Column index {0} out of range", index));
            }

            // Indexing row[index] relies on AddRow having made all rows as long as the header.
            return new Pair<string, List<string>>(Header[index], Rows.Select(row => row[index]).ToList());
        }

        public Pair<string, List<string>> GetColumnByName(string name)
        {
            // Matching is exact and case-sensitive, and with duplicate names the first column
            // wins. An unknown name gives -1, which is passed to GetColumn.
            return GetColumn(Header.FindIndex(h => h.Equals(name)));
        }

        public bool HasColumnByName(string name)
        {
            return Header.FindIndex(h => h.Equals(name)) != -1;
        }

        /// <summary>
        /// A missing file and a file with no lines both throw instead of returning an empty table.
        /// </summary>
        public static CSVFile Read(string path, string[] delimiters = null)
        {
            if (!File.Exists(path))
            {
                throw new CSVFileReadException(string.Format("CSVFile does not exists: {0}", path));
            }

            var fileText = Utils.ReadLinesFromFile(path);
            if (fileText.Count > 0)
            {
                return new CSVFile(fileText, delimiters);
            }

            throw new CSVFileReadException(string.Format("CSVFile empty: {0}", path));
        }

        public static CSVFile Read(IList<string> lines, string[] delimiters = null)
        {
            if (lines.Count > 0)
            {
                return new CSVFile(lines, delimiters);
            }

            throw new CSVFileReadException("CSVFile empty");
        }
    }
}
