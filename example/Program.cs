using System;
using QuaraNo.Common.Mimetypes;
using QuaraNo.Orm;

namespace QuaraNo.IO.Csv.Example
{
    /// <summary>
    /// Reads the CSV file named on the command line, with its field names on line 1, and prints its records.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var csvFile = new CsvFile(new MimetypeDetectionHelper());
            csvFile.Filename = args[0];
            csvFile.HeaderRow = 1;
            foreach (SimpleRecordCache record in csvFile)
            {
                Console.WriteLine("Record {0}:", record.RecordNr);
                for (var i = 0; i < record.Count; i++)
                {
                    Console.WriteLine("  {0} = {1}", record.Fields[i].Name, record[i]);
                }
            }
            Console.WriteLine("Separator: {0}", csvFile.Seperator == '\t' ? "\\t" : csvFile.Seperator.ToString());
            Console.WriteLine("Encoding: {0}", csvFile.Encoding.WebName);
            Console.WriteLine("Lines: {0}", csvFile.Count);
        }
    }
}
