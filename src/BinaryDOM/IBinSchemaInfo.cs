namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Schema information associated with a node
    /// </summary>
    public interface IBinSchemaInfo
    {
        /// <summary>
        /// Schema item
        /// </summary>
        BinSchemaItem SchemaItem { get; }

        /// <summary>
        /// Schema type
        /// </summary>
        BinSchemaType SchemaType { get; }

        /// <summary>
        /// Array flag
        /// </summary>
        bool IsArray { get; }

        /// <summary>
        /// Validity flag
        /// </summary>
        bool Validity { get; set; }
    }
}
