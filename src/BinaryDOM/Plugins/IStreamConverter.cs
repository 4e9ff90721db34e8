using System;
using System.Linq;

namespace Gartalia.BinaryDOM.Plugins
{
    /// <summary>
    /// Stream Converter interface to be implemented by plugin
    /// </summary>
    public interface IStreamConverter
    {
        /// <summary>
        /// Plugin name
        /// </summary>
        string PluginName { get; }
        /// <summary>
        /// Plugin description
        /// </summary>
        string PluginDescription { get; }
        /// <summary>
        /// Converts from source to destination stream
        /// </summary>
        /// <param name="source">Source stream</param>
        /// <param name="destination">Destination stream</param>
        void Convert(System.IO.Stream source, System.IO.Stream destination);
        /// <summary>
        /// Converts from destination to source stream
        /// </summary>
        /// <param name="source">Source stream</param>
        /// <param name="destination">Destination stream</param>
        void ConvertBack(System.IO.Stream source, System.IO.Stream destination);
    }
}
