using System.Collections.Generic;

namespace QuaraNo.Orm
{
    /// <summary>
    /// One record: the values of a fixed list of fields, filled again for every row that is read.
    /// </summary>
    public class SimpleRecordCache
    {
        private readonly List<iMetaDataField> _fields;
        private object[] _values;

        public SimpleRecordCache(List<iMetaDataField> fields)
        {
            _fields = fields;
            _values = new object[fields.Count];
        }

        /// <summary>The fields of the record.</summary>
        public List<iMetaDataField> Fields
        {
            get { return _fields; }
        }

        /// <summary>The number of fields.</summary>
        public int Count
        {
            get { return _fields.Count; }
        }

        /// <summary>The number of the record in its collection, starting at 0.</summary>
        public int RecordNr { get; set; }

        /// <summary>Replaces the values, one for each field in order.</summary>
        public void Fill(object[] values)
        {
            _values = values;
        }

        /// <summary>The value of the field at the given index.</summary>
        public object this[int index]
        {
            get { return _values[index]; }
        }

        /// <summary>The value of the field with the given name.</summary>
        public object this[string name]
        {
            get
            {
                var index = _fields.FindIndex(field => field.Name == name);
                if (index < 0)
                {
                    throw new KeyNotFoundException(name);
                }
                return _values[index];
            }
        }
    }
}
