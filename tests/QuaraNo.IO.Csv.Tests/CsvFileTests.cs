/*
 * Runs CsvFile against small files written to fresh temporary paths by Open, and checks what each
 * pass over the file yields. The checks cover header and generated field names, the guessed
 * separator, encoding detection through MimetypeDetectionHelper, enumerator reset, Limit, strict
 * width checks and line counts. Read gives each row as an array of values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuaraNo.Common;
using QuaraNo.Common.Mimetypes;
using QuaraNo.Orm;
using Xunit;

namespace QuaraNo.IO.Csv.Tests
{
    public class CsvFileTests
    {
        private static CsvFile Open(string content, Encoding encoding = null)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // UTF8Encoding(false) writes no byte order mark, so by default the encoding has to be
            // found from the bytes alone.
            File.WriteAllText(path, content, encoding ?? new UTF8Encoding(false));
            var file = new CsvFile(new MimetypeDetectionHelper());
            file.Filename = path;
            return file;
        }

        /// <summary>Reads all records, copying the values since the one record object is refilled per row.</summary>
        private static List<object[]> Read(CsvFile file)
        {
            var rows = new List<object[]>();
            foreach (SimpleRecordCache record in file)
            {
                var values = new object[record.Count];
                for (var i = 0; i < record.Count; i++)
                {
                    values[i] = record[i];
                }
                // The record read n-th, counting from 0, must carry RecordNr n, with no gaps.
                Assert.Equal(rows.Count, record.RecordNr);
                rows.Add(values);
            }
            return rows;
        }

        [Fact]
        public void HeaderRow_NamesFieldsAndRowsAreReadByNameAndIndex()
        {
            // HeaderRow counts from 1, so 2 skips the junk line. "First Name" becomes First_Name
            // and "e-mail" becomes e_mail. The quoted "Smith; Jr" stays one field despite its
            // semicolon.
            var file = Open("junk\nFirst Name;e-mail;Age\nAnna;a@x.org;31\n\"Smith; Jr\";s@x.org;45\n");
            file.HeaderRow = 2;
            var names = new List<string>();
            foreach (SimpleRecordCache record in file)
            {
                names.Add((string)record["First_Name"]);
                // The index and the cleaned name must reach the same value.
                Assert.Equal(record[0], record["First_Name"]);
                Assert.Equal(new[] { "First_Name", "e_mail", "Age" }, record.Fields.ConvertAll(field => field.Name));
            }
            Assert.Equal(new[] { "Anna", "Smith; Jr" }, names);
            Assert.Equal(';', file.Seperator);
        }

        [Fact]
        public void WithoutHeader_ColumnsGetGeneratedNames()
        {
            // With no header the first line is data, and fields are named from FieldPrefix plus
            // the column index. The default prefix gives col_0, and "f" gives f0 with no
            // underscore added.
            var file = Open("1,2\n3,4\n");
            foreach (SimpleRecordCache record in file)
            {
                Assert.Equal(new[] { "col_0", "col_1" }, record.Fields.ConvertAll(field => field.Name));
            }
            file.FieldPrefix = "f";
            foreach (SimpleRecordCache record in file)
            {
                Assert.Equal(new[] { "f0", "f1" }, record.Fields.ConvertAll(field => field.Name));
            }
        }

        [Fact]
        public void Seperator_IsGuessedAndStoredUntilClear()
        {
            var file = Open("a|b|c\n1|2|3\n");
            // Without a header, row 0 is a|b|c and row 1 holds "1", "2", "3" as strings.
            Assert.Equal(new object[] { "1", "2", "3" }, Read(file)[1]);
            Assert.Equal('|', file.Seperator);
            // Clear resets the stored separator to null, so the next read has to guess it again.
            file.Clear();
            Assert.Null(file.Seperator);
            var tabs = Open("a b\n");
            Read(tabs);
            Assert.Equal('\t', tabs.Seperator);
        }

        [Fact]
        public void Encoding_IsDetectedAndStored()
        {
            // Encoding.Unicode writes the FF FE byte order mark, which selects UTF-16 LE.
            var utf16 = Open("naïve;ok\n", Encoding.Unicode);
            Assert.Equal("naïve", Read(utf16)[0][0]);
            Assert.Equal(Encoding.Unicode, utf16.Encoding);
            // In Latin-1, é is the single byte E9 and the next byte is ';', which is not a valid
            // UTF-8 sequence. Detection therefore falls back to Latin-1.
            var latin1 = Open("café;crème\n", Encoding.Latin1);
            Assert.Equal(new object[] { "café", "crème" }, Read(latin1)[0]);
            Assert.Equal(Encoding.Latin1, latin1.Encoding);
            // A CsvFile built without a detection helper is still expected to read the Latin-1
            // file correctly.
            var plain = new CsvFile();
            plain.Filename = latin1.Filename;
            Assert.Equal(new object[] { "café", "crème" }, Read(plain)[0]);
            // UTF-8 without a mark decodes strictly without error, so it is read as UTF-8.
            var utf8 = Open("café;crème\n");
            Assert.Equal(new object[] { "café", "crème" }, Read(utf8)[0]);
        }

        [Fact]
        public void Enumerator_MoveNextAloneAndResetSkipTheHeaderOncePerPass()
        {
            // Of the six lines, the junk line and the header are skipped, which leaves four
            // records.
            var file = Open("junk line\nid,v\n1,a\n2,b\n3,c\n4,d\n");
            file.HeaderRow = 2;
            var enumerator = file.GetEnumerator();
            var count = 0;
            while (enumerator.MoveNext())
            {
                count++;
            }
            Assert.Equal(4, count);
            // After Reset the header must be skipped again and RecordNr must start again at 0.
            enumerator.Reset();
            Assert.True(enumerator.MoveNext());
            var record = (SimpleRecordCache)enumerator.Current;
            Assert.Equal("1", record["id"]);
            Assert.Equal(0, record.RecordNr);
        }

        [Fact]
        public void Limit_SkipsStartRowsAndStopsAtMaxRows()
        {
            // With no header, StartRow 2 skips both "skip" lines. MaxRows 2 then stops after
            // "2;b", so "3;c" is never returned.
            var file = Open("skip\nskip\n1;a\n2;b\n3;c\n");
            file.Limit = new Limit { StartRow = 2, MaxRows = 2 };
            var rows = Read(file);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "1", "a" }, rows[0]);
            Assert.Equal(new object[] { "2", "b" }, rows[1]);
        }

        [Fact]
        public void Strict_ThrowsOnOtherWidthElseRowsAreFitted()
        {
            // The first line sets the width to three. The short row is padded with null and the
            // long row is cut to its first three values.
            var file = Open("a;b;c\n1;2\n1;2;3;4\n");
            var rows = Read(file);
            Assert.Equal(new object[] { "1", "2", null }, rows[1]);
            Assert.Equal(new object[] { "1", "2", "3" }, rows[2]);
            file.Strict = true;
            var error = Assert.ThrowsAny<Exception>(() => Read(file));
            Assert.Equal("InvalidNumberOfFieldsException", error.GetType().Name);
            Assert.Contains("row number 2", error.Message);
        }

        [Fact]
        public void Count_CountsLinesAndMissingFileThrows()
        {
            // Count counts every line, header included, and reads the newly set Filename again.
            var file = Open("h1;h2\n1;2\n3;4\n");
            file.HeaderRow = 1;
            Assert.Equal(3, file.Count);
            file.Filename = Open("1\n2\n3\n4\n5\n6\n").Filename;
            Assert.Equal(6, file.Count);
            var missing = new CsvFile(new MimetypeDetectionHelper());
            missing.Filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // Both Count and GetEnumerator must throw as soon as they are called.
            Assert.Throws<FileNotFoundException>(() => missing.Count);
            Assert.Throws<FileNotFoundException>(() => missing.GetEnumerator());
        }
    }
}
