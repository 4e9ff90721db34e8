using System.IO;

namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Reader of binary schemas from text
    /// </summary>
    public interface IBinSchemaReader
    {
        /// <summary>
        /// Parses a text schema into a Bin Schema object
        /// </summary>
        /// <param name="trd">Reader from Text Schema</param>
        /// <param name="bs">Bin Schema object</param>
        /// <param name="handler">Event handler</param>
        void Parse(TextReader trd, BinSchema bs, BinValidationEventHandler handler);
    }
}
