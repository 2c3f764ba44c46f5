using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuaraNo.Common;
using QuaraNo.Common.Mimetypes;
using QuaraNo.Orm;

#nullable enable
namespace QuaraNo.IO.Csv
{

    public class CsvFile : FileCollectionBase
    {        
        public readonly MimetypeDetectionHelper MimetypeDetectionHelper;
        
        protected string _FieldPrefix;
        protected bool _IgnoreQuotes;
        protected bool _strict;
        private int _fileRowCount = -1;
        protected Encoding _encoding;
        protected int _HeaderRow;

        /// <summary>
        /// Create a new CSV file instance, but don't assign an actual file yet.
        /// </summary>
        /// <param name="mimetypeDetectionHelper">The testing object used for content type, and csv file detection.</param>
        public CsvFile(MimetypeDetectionHelper mimetypeDetectionHelper)
        : base(Text.Csv)
        {
            MimetypeDetectionHelper = mimetypeDetectionHelper;
        }

        /// <summary>
        /// Create a new CSV file instance, but don't assign an actual file yet.
        /// </summary>
        public CsvFile()
        : base(Text.Csv)
        {
            MimetypeDetectionHelper = new MimetypeDetectionHelper();
        }

        /// <summary>When new fields are discovered in a file, they are prefixed with this string.</summary>
        public virtual string FieldPrefix
        {
            get { return _FieldPrefix; }
            set { _FieldPrefix = value; }
        }

        /// <summary>The encoding used when reading. If this is not set, it will be auto detected.</summary>
        public virtual Encoding Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        public override string Filename
        {
            get { return base.Filename; }
            set
            {
                base.Filename = value;
                _fileRowCount = -1;
            }
        }

        /// <summary>When true, seperator char inside string qualifiers will be ignored (no support for escaped string qualifiers yet) </summary>
        public virtual bool IgnoreQuotes
        {
            get { return _IgnoreQuotes; }
            set { _IgnoreQuotes = value; }
        }

        /// <summary>
        /// When the strict flag is set, the file will only contain lines that have exactly the same fields as the header. 
        /// If there was no header, the first line read will be used, and reading a line with a different number of fields throws an exception.
        /// </summary>
        public virtual bool Strict
        {
            get { return _strict; }
            set { _strict = value; }
        }

        /// <summary>The seperator between the fields. If this is not set, it is auto detected.</summary>
        public virtual char? Seperator { get; set; }

        /// <summary>
        /// Which row (if any) contains the field names.
        /// </summary>
        public virtual int HeaderRow
        {
            get { return _HeaderRow; }
            set { _HeaderRow = value; }
        }

        /// <summary>Gets the number of rows in the file.</summary>
        public override int Count
        {
            get
            {
                // Counted once and cached until Filename is set. Double-checked locking keeps
                // concurrent callers from counting twice. Lines are read with the reader's default
                // encoding, and header rows and limits are included in the count.
                if (_fileRowCount == -1)
                {
                    lock (this)
                    {
                        if (_fileRowCount == -1)
                        {
                            _fileRowCount = CountLines();
                        }
                    }
                }
                return _fileRowCount;
            }
        }

        protected int CountLines()
        {
            var finfo = new FileInfo(Filename);
            if (!finfo.Exists)
            {
                throw new FileNotFoundException(Filename);
            }
            var result = 0;
            using (var fs = new FileStream(finfo.FullName, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(fs))
            {
                while (!reader.EndOfStream)
                {
                    reader.ReadLine();
                    result++;
                }
            }
            return result;
        }

        public override void Clear()
        {
            Seperator = null;
            FieldPrefix = null;
        }


        public override IEnumerator GetEnumerator()
        {
            return new CsvCollectionEnumerator(this);
        }


        public static char[] KnownSeperators = new char[] { '\t', ';', ',', '|', '~' };

        private class CsvCollectionEnumerator : IEnumerator, IDisposable
        {
            private FileInfo _file;
            private Encoding _encoding;
            private char? _seperator;
            private string _fieldPrefix;
            private bool _ignoreQuotes;
            private bool _strict;
            private int _position = -1;
            private int _fileRow = -1;
            private string? _buffer;
            private FileStream? fileStream;
            private StreamReader? _reader;
            private SimpleRecordCache? _record;
            private int _HeaderRow;
            private string? _headerRowBuffer;
            private int _startRow;
            private int _maxRows;

            public CsvCollectionEnumerator(CsvFile file)
            {
                _file = new FileInfo(file.Filename);
                if (!_file.Exists)
                {
                    throw new FileNotFoundException(file.Filename);
                }
                if (file.Encoding != null)
                {
                    _encoding = file.Encoding;
                }
                else
                {
                    // Detection runs only when no encoding is set, and the result is stored back
                    // on the file so later enumerators do not detect again.
                    _encoding = file.MimetypeDetectionHelper.DetectEncoding(_file);
                    file.Encoding = _encoding;
                }
                _ignoreQuotes = file.IgnoreQuotes;
                _strict = file.Strict;
                _fieldPrefix = file.FieldPrefix;
                _HeaderRow = file.HeaderRow;
                if (file.Limit != null)
                {
                    if (file.Limit.StartRow > 0)
                    {
                        _startRow = file.Limit.StartRow;
                    }
                    if (file.Limit.MaxRows > 0)
                    {
                        _maxRows = file.Limit.MaxRows;
                    }
                }
                // A guessed separator is also stored on the file. Clear resets it to null so the
                // next enumerator guesses again.
                _seperator = file.Seperator;
                if (_seperator == null)
                {
                    _seperator = GuessFieldSeperator(_file, _encoding, _startRow);
                    file.Seperator = _seperator;
                }
                Reset();
            }

            ~CsvCollectionEnumerator()
            {
                Close();
            }

            private char GuessFieldSeperator(FileInfo file, Encoding encoding, int startRow)
            {
                var lines = new List<string>();
                // A StartRow below 1 becomes -1, meaning no leading rows have to be read past.
                var maxRowToRead = (startRow<1? -1 : startRow);
                // The header row also has to be inside the sample, so the read range is widened to
                // reach it.
                if(_HeaderRow>-1 && _HeaderRow>maxRowToRead){
                    maxRowToRead = _HeaderRow;
                }
                // Sample ten lines beyond the skipped rows. With StartRow 3 and no header, 13
                // lines are read and lines 3 to 12 are scored.
                var readRows = 10;
                if (maxRowToRead > 0)
                {
                    readRows = readRows + maxRowToRead;
                }
                using (var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                using (var reader = new StreamReader(fs, encoding))
                {                    
                    for (var i = 0; (!reader.EndOfStream && i<readRows); i++)
                    {
                        var buffer = reader.ReadLine();
                        // Lines before startRow are read but not scored, so leading junk cannot
                        // sway the guess.
                        if(i >= startRow)
                        {
                            lines.Add(buffer);
                        }
                    }
                }
                var maxFields = 0;
                char result = CsvFile.KnownSeperators[0];
                // Each candidate separator is scored by the widest line it produces. Only a
                // strictly higher score replaces the earlier one, so ties go to the candidate
                // listed first, and tab wins when nothing splits.
                foreach (var fieldSep in CsvFile.KnownSeperators)
                {
                    var maxFieldsFound = 0;
                    foreach (var line in lines)
                    {
                        var lineFieldCount = Strings.SplitCsvLine(fieldSep, line, _ignoreQuotes).Length;
                        if (lineFieldCount > maxFieldsFound)
                        {
                            maxFieldsFound = lineFieldCount;
                        }                        
                    }
                    if (maxFieldsFound > maxFields)
                    {
                        maxFields = maxFieldsFound;
                        result = fieldSep;
                    }
                }
                return result;
            }

            /// <summary>Close the stream.</summary>
            public void Close()
            {
                if (_reader != null)
                {
                    _reader.Dispose();
                    _reader = null;
                }
                if (fileStream != null)
                {
                    fileStream.Dispose();
                    fileStream = null;
                }
            }

                
            public void Dispose()
            {
                Close();
            }

            public bool MoveNext()
            {
                if (_seperator == null)
                {
                    // Only reached when the separator was set to null on the file after
                    // construction, since the constructor always fills it in by guessing.
                    throw new NoSeperatorSetException();
                }
                if(_fileRow==-1){
                    // Skip the lines before the data once per pass, on the first call, while no
                    // line has been read yet. HeaderRow is one-based here, so HeaderRow 1 means the
                    // first line holds the names.
                    if(_HeaderRow>0||_startRow>0){
                        // Skip up to whichever is further, the header row or StartRow. With
                        // HeaderRow 3 and StartRow 1, three lines are skipped and data starts at
                        // line four.
                        var startRow = ((_HeaderRow>0&&_startRow<_HeaderRow)? _HeaderRow : _startRow);
                        while(startRow>0&&!_reader.EndOfStream&&(_buffer = _reader.ReadLine()) != null){
                            _fileRow++;
                            startRow--;
                            // _fileRow is zero-based, so the header is the line where _fileRow
                            // equals HeaderRow minus one. It is saved for Current to build the
                            // field names from.
                            if(_HeaderRow>0&&_fileRow == _HeaderRow-1){
                                _headerRowBuffer = _buffer;
                            }
                        }
                    }
                }
                if (!_reader.EndOfStream)
                {
                    if ((_buffer = _reader.ReadLine()) != null)
                    {
                        _fileRow++;
                        _position++;
                        // The row is read and counted before the cap is tested. With MaxRows 5,
                        // positions 0 to 4 are returned and the sixth read ends the enumeration.
                        if(_maxRows>0&&_position>=_maxRows){
                            return false;
                        }
                        return true;
                    }
                }   
                return false;
            }

            public void Reset()
            {
                _position = -1;
                _fileRow = -1;
                // Reset reopens the file, so the next MoveNext reads from the top again.
                Close();
                fileStream = new FileStream(_file.FullName, FileMode.Open, FileAccess.Read);
                _reader = new StreamReader(fileStream, _encoding);
            }

            public object Current
            {
                get
                {
                    // The line is split again on every read of Current, so repeated reads cost a
                    // fresh split each time.
                    string[] fields = Strings.SplitCsvLine(_seperator.Value, _buffer, _ignoreQuotes);
                    // The field layout is fixed from the first data row. Without a header row,
                    // that row's field count sets the column count for the whole file.
                    if (_record == null)
                    {
                        var meta = new List<iMetaDataField>();
                        if (!string.IsNullOrEmpty(_headerRowBuffer))
                        {
                            foreach (var header in Strings.SplitCsvLine(_seperator.Value, _headerRowBuffer, _ignoreQuotes))
                            {
                                meta.Add(new MetaDataField(MetaDataField.SafeFieldName(header), typeof(string)));
                            }
                        }
                        else
                        {
                            for (var col = 0; col < fields.Length; col++)
                            {
                                // With no prefix set, columns are named col_0, col_1 and so on.
                                // The prefix "f" gives f0, f1.
                                meta.Add(new MetaDataField(string.Format("{0}{1}", (string.IsNullOrEmpty(_fieldPrefix)?"col_":_fieldPrefix),col), typeof(string)));
                            }
                        }
                        _record = new SimpleRecordCache(meta);
                    }
                    // Strict mode rejects any row whose count differs from the layout. The row
                    // number in the message is one-based.
                    if (_strict && fields.Length != _record.Count)
                    {
                        throw new InvalidNumberOfFieldsException(_record.Count, fields.Length, _fileRow + 1);
                    }
                    // In non-strict mode, short rows leave the missing values null and extra
                    // fields are dropped.
                    object[] values = new object[_record.Count];
                    for (var i = 0; i < ((fields.Length > _record.Count) ? _record.Count : fields.Length); i++)
                    {
                        values[i] = fields[i];
                    }
                    // The same record object is filled again for every row, so a caller that keeps
                    // a reference sees it change on the next read.
                    _record.Fill(values);
                    _record.RecordNr = _position;
                    return _record;
                }
            }

            public class NoSeperatorSetException : Exception { }

            public class InvalidNumberOfFieldsException : Exception 
            {
                public InvalidNumberOfFieldsException(int expected,int found,int rowNr)
                :base(string.Format("Found {1} fields, instead of {0} on row number {2}", expected, found, rowNr))
                {}
            }

        }

    }
}
