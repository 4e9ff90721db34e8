/*
 * Supplies fixed license parameters: an ID file name, sign-file bytes, and a fresh 32-byte key and
 * 16-byte IV on each read.
 */
namespace Gartalia.DOMUtils
{
	internal class DefaultLicenseParametersProvider : ILicenseParametersProvider
	{
		public string IDFile => "BinaryDOM.key";

		public byte[] SignFile => new byte[] {
			(byte)'=',(byte)'?',(byte)'&',(byte)'<',(byte)':',
			(byte)'f',(byte)'6',(byte)'7',(byte)'{',(byte)'/',
			(byte)'1',(byte)'7',
		};

		// Placeholder key material; supply the real values.
		public byte[] Key => new byte[32];

		public byte[] IV => new byte[16];
	}
}
