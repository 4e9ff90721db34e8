using System.Security.Cryptography;

namespace Gartalia.DOMUtils
{
    /// <summary>
    /// License parameters specific for each product
    /// </summary>
    interface ILicenseParametersProvider
    {
        /// <summary>
        /// Id file
        /// </summary>
        string IDFile { get; }

        /// <summary>
        /// Key sign file
        /// </summary>
        byte[] SignFile { get; }

        /// <summary>
        /// Decryption Key
        /// </summary>
        byte[] Key { get;}
        /// <summary>
        /// Decryption IV
        /// </summary>
        byte[] IV { get;}
    }

    /// <summary>
    /// Licensing types
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Individual
        /// </summary>
        Individual = 0,
        /// <summary>
        /// Educational
        /// </summary>
        Educational = 1,
        /// <summary>
        /// Business
        /// </summary>
        Business = 2
    }

    /// <summary>
    /// License information
    /// </summary>
    public struct LicenseInformation
    {
        /// <summary>
        /// License type
        /// </summary>
        public LicenseType License;
        /// <summary>
        /// User name
        /// </summary>
        public string UserName;
    }

    /// <summary>
    /// License status
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// Unchecked yet
        /// </summary>
        Unchecked = 0,
        /// <summary>
        /// Registered successfully
        /// </summary>
        Registered = 1,
        /// <summary>
        /// Not registered yet
        /// </summary>
        Unregistered = 2,
        /// <summary>
        /// New trial expired
        /// </summary>
        Expired = 3,
        /// <summary>
        /// Something is wrong with license
        /// </summary>
        Error = 4


    }
}
