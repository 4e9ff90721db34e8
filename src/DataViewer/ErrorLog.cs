using Gartalia.BinaryDOM;
using System;
using System.Collections.Generic;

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

    /// <summary>
    /// One logged message
    /// </summary>
    public class ErrorLogItem
    {
        /// <summary>
        /// Creates an item
        /// </summary>
        public ErrorLogItem(Severity severity, string message)
        {
            Severity = severity;
            Message = message;
        }

        /// <summary>
        /// Severity of the message
        /// </summary>
        public Severity Severity { get; }

        /// <summary>
        /// Message text
        /// </summary>
        public string Message { get; }
    }

    /// <summary>
    /// Log of messages, shared through ViewerUtil.ErrorLog and shown by ErrorLogForm
    /// </summary>
    public class ErrorLog
    {
        private readonly List<ErrorLogItem> m_items = new List<ErrorLogItem>();

        /// <summary>
        /// Logged items, oldest first
        /// </summary>
        public IReadOnlyList<ErrorLogItem> Items => m_items;

        /// <summary>
        /// Adds a message
        /// </summary>
        public void Add(Severity severity, string message)
        {
            m_items.Add(new ErrorLogItem(severity, message));
        }

        /// <summary>
        /// Removes all messages
        /// </summary>
        public void Clear()
        {
            m_items.Clear();
        }

        /// <summary>
        /// Index of the severity's image in the log's image list: Error 0, Warning 1, Info 2
        /// </summary>
        public static int SeverityToIdx(Severity severity)
        {
            return (int)severity;
        }
    }
}
