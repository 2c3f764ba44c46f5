/*
 * Splits one delimited text line into its field strings; CsvFile uses it both to guess the
 * separator and to read each row. It walks the line once, building each field in a StringBuilder
 * and closing it at a separator. A leading double quote opens a quoted field, where separators
 * stay as text until a quote followed by a separator or the line end closes it. When ignoreQuotes
 * is true, quotes are plain text and every separator ends a field.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace QuaraNo.IO.Csv
{
    public class Strings
    {
        public static string[] SplitCsvLine(char seperator, string line, bool ignoreQuotes)
        {
            List<string> result = new List<string>();

            //Flags
            bool end_qualified = false; //end delimiter met before newline (for fault tolerance)
            // True while the current field has no characters yet, so a separator here gives an
            // empty field and a quote here opens a quoted field.
            bool first = true;
            bool qualified = false;
            StringBuilder rslt = new StringBuilder();


            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (c == seperator && first)
                {
                    result.Add(string.Empty);
                    rslt.Clear();
                    qualified = false;
                    first = true;
                    continue;
                }

                if (c == '"' && first && !ignoreQuotes)
                {
                    qualified = true;
                    first = false;
                    continue;
                }

                // Inside a quoted field, a quote ends the field only when a separator or the line
                // end follows; any other quote is kept as text.
                if (c == '"' && qualified && !ignoreQuotes)
                {
                    if (i + 1 < line.Length && line[i + 1] == seperator)
                    {
                        result.Add(rslt.ToString());
                        rslt.Clear();
                        qualified = false;
                        first = true;
                        i++; //Skip the seperator
                        continue;
                    }

                    if (i + 1 >= line.Length)
                    {
                        result.Add(rslt.ToString());
                        rslt.Clear();
                        qualified = false;
                        first = true;
                        end_qualified = true;
                        continue;
                    }

                    // If the next character isn't a seperator then we're not at the end of the column.
                    // So retain the quote and continue processing.
                    first = false;
                    rslt.Append(c);
                    continue;
                }

                // Outside quotes a separator ends the field; inside quotes it falls through and is
                // appended.
                if (c == seperator && !ignoreQuotes && !qualified)
                {
                    result.Add(rslt.ToString());
                    rslt.Clear();
                    qualified = false;
                    first = true;
                    continue;
                }

                if (c == seperator && ignoreQuotes)
                {
                    result.Add(rslt.ToString());
                    rslt.Clear();
                    qualified = false;
                    first = true;
                    continue;                    
                }

                rslt.Append(c);
                first = false;
            }

            // Example: a,"b,c", gives a, b,c and a trailing empty field. An empty line gives one
            // empty field, while a closing quote at the line end adds nothing more.
            if (rslt.Length > 0)
            {
                result.Add(rslt.ToString());
            }
            else if (!end_qualified && first && rslt.Length == 0)
            {
                result.Add(string.Empty);
            }

            return result.ToArray();
        }

    }
}
