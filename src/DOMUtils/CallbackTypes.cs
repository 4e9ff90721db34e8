namespace Gartalia.DOMUtils
{
    /// <summary>
    /// Severity of an event
    /// </summary>
    public enum SeverityType
    {
        /// <summary>
        /// Error
        /// </summary>
        Error = 0,
        /// <summary>
        /// Warning
        /// </summary>
        Warning = 1,
        /// <summary>
        /// Information
        /// </summary>
        Info = 2,
        /// <summary>
        /// Debug information
        /// </summary>
        Debug = 3
    }

    /// <summary>
    /// Relative order of two nodes
    /// </summary>
    public enum NodeOrder
    {
        /// <summary>
        /// After
        /// </summary>
        After = 0,
        /// <summary>
        /// Before
        /// </summary>
        Before = 1,
        /// <summary>
        /// Same
        /// </summary>
        Same = 2,
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 3
    }
}
