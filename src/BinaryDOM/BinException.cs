/*
 * Carries the node where reading or schema alignment failed and, when known, the byte position of
 * the failure; every constructor except the positional one sets Position to -1. BinEventArgs pairs
 * such an exception with a severity, so it can be reported to an event handler instead of being
 * thrown, as BinValueArray.ReadFrom does.
 */
using System;

using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Thrown in case of failures reading / aligning binary data
    /// for schema compliance
    /// </summary>
    public class BinException : SystemException
    {
        public BinException(BinNode o)
        {
            SourceNode = o;
            Position = -1;
        }
        public BinException(BinNode o, string message) : base(message)
        {
            SourceNode = o;
            Position = -1;
        }
        public BinException(BinNode o, string message, long position) : base(message)
        {
            SourceNode = o;
            Position = position;
        }
        public BinException(BinNode o, string message, Exception e) : base(message, e)
        {
            SourceNode = o;
            Position = -1;
        }

        public long Position
        {
            get;
        }
        public BinNode SourceNode
        {
            get;
        }
    }
    public class BinEventArgs : EventArgs
    {
        public BinEventArgs(BinException e, SeverityType s)
        {
            Exception = e;
            Severity = s;
        }
        public BinException Exception
        {
            get;
        }

        public SeverityType Severity
        {
            get;
        }
    }
}
