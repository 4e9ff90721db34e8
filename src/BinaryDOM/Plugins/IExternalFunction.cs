namespace Gartalia.BinaryDOM.Plugins
{
    /// <summary>
    /// External function interface
    /// </summary>
    public interface IExternalFunction
    {
        /// <summary>
        /// Returns Plugin Name
        /// </summary>
        string PluginName { get; }
        /// <summary>
        /// Returns Plugin Description
        /// </summary>
        string PluginDescription { get; }

        /// <summary>
        /// Performs calculation
        /// </summary>
        /// <param name="parameters">function parameters</param>
        /// <returns>Returns BinNode as a result of function execution</returns>
        BinNode Calculate(BinNodeCollection parameters);
    }
}
