using System;

namespace QuaraNo.Orm
{
    /// <summary>
    /// Describes one field of a record.
    /// </summary>
    public interface iMetaDataField
    {
        /// <summary>The name of the field.</summary>
        string Name { get; }

        /// <summary>The type of the field's values.</summary>
        Type Type { get; }
    }
}
