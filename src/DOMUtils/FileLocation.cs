using Gartalia.BinaryDOM;
using System.IO;

namespace Gartalia.DOMUtils
{
    /// <summary>
    /// File location enumerator
    /// </summary>
    public enum FileLocation
    {
        /// <summary>
        /// Root
        /// </summary>
        LOC_ROOT = 0,
        /// <summary>
        /// Path to bin schemas
        /// </summary>
        LOC_BINSCHEMAS,
        /// <summary>
        /// Path to text schemas
        /// </summary>
        LOC_TEXTSCHEMAS,
        /// <summary>
        /// Path to includes
        /// </summary>
        LOC_INCLUDES,
        /// <summary>
        /// Path to plugins
        /// </summary>
        LOC_PLUGINS
    }
}
