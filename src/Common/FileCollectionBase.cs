using System.Collections;

namespace QuaraNo.Common
{
    /// <summary>
    /// A collection whose items are read from one file of a given mime type.
    /// </summary>
    public abstract class FileCollectionBase : IEnumerable
    {
        private readonly string _mimetype;
        private string _filename;

        /// <summary>Create a collection for files of the given mime type.</summary>
        protected FileCollectionBase(string mimetype)
        {
            _mimetype = mimetype;
        }

        /// <summary>The mime type of the files this collection reads.</summary>
        public string Mimetype
        {
            get { return _mimetype; }
        }

        /// <summary>The path of the file that is read.</summary>
        public virtual string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        /// <summary>Which rows are read. Null means all of them.</summary>
        public Limit Limit { get; set; }

        /// <summary>Gets the number of items in the file.</summary>
        public abstract int Count { get; }

        /// <summary>Resets the settings of the collection.</summary>
        public abstract void Clear();

        /// <summary>Returns an enumerator over the items in the file.</summary>
        public abstract IEnumerator GetEnumerator();
    }
}
