namespace QuaraNo.Common
{
    /// <summary>
    /// Limits which rows of a file are read.
    /// </summary>
    public class Limit
    {
        /// <summary>The number of rows to skip before the first row that is read.</summary>
        public int StartRow { get; set; }

        /// <summary>The most rows that are read. Zero means no maximum.</summary>
        public int MaxRows { get; set; }
    }
}
