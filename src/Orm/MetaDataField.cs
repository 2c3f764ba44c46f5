using System;
using System.Text;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Describes one field of a record by its name and type.
    /// </summary>
    public class MetaDataField : iMetaDataField
    {
        private readonly string _name;
        private readonly Type _type;

        public MetaDataField(string name, Type type)
        {
            _name = name;
            _type = type;
        }

        /// <summary>The name of the field.</summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>The type of the field's values.</summary>
        public Type Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Makes a field name from any text: trimmed, and every character that is not a letter, digit or
        /// underscore replaced by an underscore. "First Name" gives First_Name.
        /// </summary>
        public static string SafeFieldName(string name)
        {
            var result = new StringBuilder(name.Trim());
            for (var i = 0; i < result.Length; i++)
            {
                if (!char.IsLetterOrDigit(result[i]) && result[i] != '_')
                {
                    result[i] = '_';
                }
            }
            return result.ToString();
        }
    }
}
