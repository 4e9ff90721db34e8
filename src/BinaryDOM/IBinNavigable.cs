namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Navigable interface, which needs to be implemented by Bin classes to enable Xpath
    /// </summary>
    public interface IBinNavigable
    {
        /// <summary>
        /// Visitor creator - creates BinPathNavigator, a navigator which is a visitor
        /// </summary>
        BinPathNavigator CreateNavigator();
    }
}
