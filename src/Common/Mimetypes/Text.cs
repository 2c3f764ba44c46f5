namespace QuaraNo.Common.Mimetypes
{
    /// <summary>
    /// Mime types of text files.
    /// </summary>
    public static class Text
    {
        /// <summary>Comma separated values.</summary>
        public const string Csv = "text/csv";
    }
}
