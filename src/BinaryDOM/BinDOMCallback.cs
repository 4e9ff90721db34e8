using System;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Represents the method that will handle events for BinNode
    /// </summary>
    public delegate void BinEventHandler(Object sender, BinEventArgs e);

    /// <summary>
    /// Represents the method that will handle events for BinStruct
    /// </summary>
    public delegate void BinValidationEventHandler(object sender,
    BinValidationEventArgs e);
}
