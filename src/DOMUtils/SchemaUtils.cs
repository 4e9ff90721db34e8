using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Gartalia.DOMUtils
{
	/// <summary>
	/// Helpers shared by the schema classes.
	/// </summary>
	internal static class SchemaUtils
	{
		/// <summary>
		/// Throws when the library is not licensed (trial expired or licence error).
		/// </summary>
		/// <exception cref="System.ComponentModel.LicenseException"></exception>
		public static void CheckLicense()
		{
			if (!Licenser.Licensed)
				throw new System.ComponentModel.LicenseException(typeof(SchemaUtils), null,
					"BinaryDOM is not licensed: " + Licenser.Status);
		}

		/// <summary>
		/// Deep copy of a serializable object graph; null gives null.
		/// </summary>
		public static object CloneEx(object o)
		{
			if (o == null)
				return null;
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream())
			{
				formatter.Serialize(stream, o);
				stream.Position = 0;
				return formatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// The parts trimmed, without the empty ones.
		/// </summary>
		public static IEnumerable<string> GetNonEmptyStrings(string[] parts)
		{
			foreach (string part in parts)
			{
				string s = part.Trim();
				if (s.Length > 0)
					yield return s;
			}
		}

		/// <summary>
		/// Reports a malformed schema value. The exception is not a BinSchemaException, so the
		/// schema parser does not swallow it and the schema load fails with this message.
		/// </summary>
		/// <exception cref="FormatException"></exception>
		public static void Panic(string msg)
		{
			throw new FormatException(msg);
		}
	}
}
