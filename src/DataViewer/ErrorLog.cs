using Gartalia.BinaryDOM;
using System;

namespace Gartalia.DataViewer
{
    /// <summary>
    /// Implementation of invocation list
    /// </summary>
    /// <param name="sender">Object, raised the event</param>
    /// <param name="args">Arguments</param>
    public delegate void ErrorLogEventHandler(Object sender, ErrorEventArgs args);

    /// <summary>
    /// Severity enumerator
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Error means that further execution is not guaranteed
        /// </summary>
        Error = 0,
        /// <summary>
        /// Warning means that further execution is guaranteed, but some results may be unpredictable
        /// </summary>
        Warning = 1,
        /// <summary>
        /// Just an information
        /// </summary>
        Info = 2,
    }
}
