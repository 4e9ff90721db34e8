namespace Gartalia.DOMUtils
{
	using System;
	using System.Collections.Generic;
	using System.Security.Cryptography;
	using System.Text;
	using System.IO;

	/// <summary>
	/// This class provides application-dependent licensing capabilities.
	/// </summary>
	/// <remarks>
	/// Pitfalls. A user can easily possess a trial license available for a 
	/// very limited time by:
	/// - resetting host's system clock back, then accessing the licensed resource;
	/// - removing binary license file;
	/// - same for both.
	/// 
	/// Actually the methods listed can only reset the trial time frame - license 
	/// file and time marker file cannot be removed (the application is in 
	/// its rights to behave otherwise) and system clock cannot be reset back past
	/// the time marker found inside the time marker file.
	/// 
	/// Since the number of 'clock-resetting females' is expected to be relatively
	/// small, it is assumed that application must be considered as licensed only
	/// once its clock-resetting prevention period is elapsed. Otherwise a lot of
	/// disappointment would be felt because of both system clocks and cleverness
	/// of some users.
	/// </remarks>
	public static class Licenser
	{
		/// <summary>
		/// Stored as the first byte of the ID file and hashed with the name to form the
		/// registration key, so these values must not change.
		/// </summary>
		private const byte RegTypeIndividual = 1;
		private const byte RegTypeEducational = 2;
		private const byte RegTypeBusiness = 3;

		/// <summary>
		/// Cached result. CheckLicense runs once per process unless RegNow sets Registered first.
		/// </summary>
		private static LicenseStatus status = LicenseStatus.Unchecked;

		/// <summary>
		/// Gets the license parameters provider.
		/// </summary>
		/// <value>
		/// The license parameters provider.
		/// </value>
		internal static ILicenseParametersProvider LicenseParametersProvider { get; set; } =
			new DefaultLicenseParametersProvider();

		private static SymmetricAlgorithm CreateAlg()
		{
			// The provider's Key and IV must fit the sizes set here: 32 bytes for the 256-bit key
			// and 16 bytes for the 128-bit block.
			var alg = Rijndael.Create();
			alg.BlockSize = 128;
			alg.KeySize = 256;
			alg.Key = LicenseParametersProvider.Key;
			alg.IV = LicenseParametersProvider.IV;
			return alg;
		}

		private static bool LoadIDFile(ref byte regtype, ref long date, CryptoBlob key, ref string name)
		{
			// The ID file is base64 text of a CRC-wrapped blob holding the encrypted inner
			// CRC-wrapped blob. The inner blob holds one type byte, an 8-byte date at offset 1,
			// the key blob at offset 9, then the name blob.
			var fpath = FileManager.GetFileName(
				FileLocation.LOC_ROOT, LicenseParametersProvider.IDFile);
			if (File.Exists(fpath))
			{
				var data = new CryptoBlob();
				var chkblob = new CryptoBlob();
				using (var fs = File.OpenRead(fpath))
				{
					var b = new byte[fs.Length];
					_ = fs.Read(b, 0, b.Length);
					var b46 = Encoding.ASCII.GetString(b);
					data.Base64 = b46;
					_ = data.ExtractBlobWithCRC(chkblob);
				}
				using (var alg = CreateAlg())
					data = chkblob.Decrypt(alg);
				_ = data.ExtractBlobWithCRC(chkblob);
				regtype = chkblob[0];
				date = chkblob.ExtractLong(1);
				// The value returned when reading the key blob is used as the start of the name
				// blob.
				_ = chkblob.ExtractBlob(data, chkblob.ExtractBlob(key, 9));
				name = data.Str;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the layout LoadIDFile reads, so both must change together.
		/// </summary>
		private static void SaveIDFile(byte regtype, long date, CryptoBlob key, string name)
		{
			var adgs = FileManager.GetFileName(FileLocation.LOC_ROOT, LicenseParametersProvider.IDFile);
			using var fs = File.Create(adgs);
			var blob = new CryptoBlob();
			var chkblob = new CryptoBlob();
			blob.Add(regtype);
			blob.AddLong(date);
			_ = blob.AddBlob(key);
			chkblob.Str = name;
			_ = blob.AddBlob(chkblob);
			chkblob.Clear();
			_ = chkblob.AddBlobWithCRC(blob);
			using (var alg = CreateAlg())
				blob = chkblob.Encrypt(alg);
			chkblob.Clear();
			_ = chkblob.AddBlobWithCRC(blob);
			var b64 = chkblob.Base64;
			var bytes = Encoding.ASCII.GetBytes(b64);
			fs.Write(bytes, 0, bytes.Length);
		}

		private static long LoadSignFile()
		{
			var fpath = Path.GetTempPath();
			fpath = FileManager.NormalizeFolder(fpath);
			var ckblob = new CryptoBlob { Bin = LicenseParametersProvider.SignFile };
			ckblob.Xor(0x55);
			fpath += ckblob.Str;
			if (File.Exists(fpath))
			{
				using var fs = File.OpenRead(fpath);
				var b = new byte[fs.Length];
				_ = fs.Read(b, 0, b.Length);
				var t = new CryptoBlob();
				var d = new CryptoBlob();
				var b46 = Encoding.ASCII.GetString(b);
				t.Base64 = b46;
				_ = t.ExtractBlobWithCRC(d);
				// A missing file yields 0, which CheckLicense treats as no marker yet.
				return d.ExtractLong(0);
			}
			return 0;
		}

		private static void SaveSignFile(long date)
		{
			var fpath = FileManager.NormalizeFolder(Path.GetTempPath());
			var ckblob = new CryptoBlob
			{
				Bin = LicenseParametersProvider.SignFile,
			};
			ckblob.Xor(0x55);
			using var fs = File.OpenWrite(fpath + ckblob.Str);
			var datareg = new CryptoBlob();
			var finblob = new CryptoBlob();
			datareg.AddLong(date);
			_ = finblob.AddBlobWithCRC(datareg);
			var b64 = finblob.Base64;
			var bytes = Encoding.ASCII.GetBytes(b64);
			fs.Write(bytes, 0, bytes.Length);
		}

		private static LicenseStatus CheckLicense()
		{
			byte regtype = RegTypeIndividual;
			var time = System.DateTime.Now.Ticks;
			var key = new CryptoBlob();
			var name = string.Empty;
			long expr = 0;
			long sign = 0;
			var isfile = false;
			var issign = true;
			try
			{
				isfile = LoadIDFile(ref regtype, ref expr, key, ref name);
			}
			catch (System.Exception)
			{
				return status = LicenseStatus.Error;
			}
			// With no date in the ID file, a 15-day trial starts: 12,960,000,000,000 ticks of 100
			// ns is 1,296,000 s.
			if (expr == 0)
				expr = time + 12960000000000L;
			var expr0 = expr;
			try
			{
				sign = LoadSignFile();
			}
			catch (System.Exception)
			{
				issign = false;
			}
			// If the marker is absent or unreadable, record the current expiry. Otherwise the
			// earlier of the two dates wins, so deleting the ID file alone does not restart the
			// trial.
			if ((!issign) || (sign == 0))
			{
				sign = expr;
				try
				{
					SaveSignFile(sign);
				}
				catch (System.Exception)
				{
				}
			}
			else if (sign < expr)
				expr = sign;
			if (!isfile)
			{
				// A 16-byte zero key marks an unregistered trial file.
				key.ZeroFill(16);
				SaveIDFile(regtype, expr, key, name);
				return status = time >= expr
					? LicenseStatus.Expired
					: LicenseStatus.Unregistered;
			}
			if (key.IsZero)
			{
				// Rewrite only when the marker shortened the expiry stored in the file.
				if (expr < expr0)
					SaveIDFile(regtype, expr, key, name);
				return status = time >= expr
					? LicenseStatus.Expired
					: LicenseStatus.Unregistered;
			}
			// A registered key must equal the MD5 of the type byte followed by the name bytes. A
			// mismatch gives Error, not Unregistered.
			var ckblob = new CryptoBlob();
			var ckblob2 = new CryptoBlob();
			ckblob.Add(regtype);
			ckblob2.Str = name;
			ckblob.AddRange(ckblob2);
			using (var md5csp = new MD5CryptoServiceProvider())
				ckblob2 = ckblob.Hash(md5csp);
			return status = ckblob2 == key
				? LicenseStatus.Registered
				: LicenseStatus.Error;
		}

		/// <summary>
		/// Defines if the project is licenced to use.
		/// </summary>
		public static bool Licensed
		{
			get
			{
				if (status == LicenseStatus.Unchecked)
					_ = CheckLicense();
				// An unexpired trial counts as licensed.
				return status == LicenseStatus.Registered ||
					(status == LicenseStatus.Unregistered);
			}
		}

		/// <summary>
		/// Gets the licence status.
		/// </summary>
		/// <value>
		/// The licence status.
		/// </value>
		public static LicenseStatus Status
		{
			get
			{
				if (status == LicenseStatus.Unchecked)
					_ = CheckLicense();
				return status;
			}
		}

		/// <summary>
		/// Registers the user with given registration key.
		/// </summary>
		/// <param name="name">User's name.</param>
		/// <param name="key">User's hex-encoded registration key.</param>
		/// <returns>true if successful</returns>
		public static bool RegNow(string name, string key)
		{
			var regtypes = new byte[] { RegTypeIndividual,
				RegTypeEducational, RegTypeBusiness };
			var tail = new CryptoBlob();
			var seedata = new CryptoBlob();
			var head = new CryptoBlob();
			try
			{
				// The hex key is decrypted without padding, so its bytes must fill whole 16-byte
				// blocks. Any decoding or decryption failure returns false.
				tail.Hex = key;
				using (var alg = CreateAlg())
				{
					alg.Padding = PaddingMode.None;
					head = tail.Decrypt(alg);
					tail.Clear();
				}
			}
			catch (System.Exception)
			{
				return false;
			}
			// Each type is tried in turn and the one whose hash matches is stored, so the key
			// itself encodes the license type.
			foreach (var type in regtypes)
			{
				tail.Add(type);
				seedata.Str = name;
				tail.AddRange(seedata);
				using var md5csp = new MD5CryptoServiceProvider();
				seedata = tail.Hash(md5csp);
				if (head == seedata)
				{
					try
					{
						// The date field then holds the registration time. CheckLicense's result
						// for a nonzero key depends only on the hash.
						SaveIDFile(type, System.DateTime.Now.Ticks, head, name);
					}
					catch (System.Exception)
					{
						return false;
					}
					status = LicenseStatus.Registered;
					return true;
				}
				// Reset both blobs so the next type's hash input starts empty.
				tail.Clear();
				seedata.Clear();
			}
			return false;
		}

		/// <summary>
		/// Gets the license information.
		/// </summary>
		/// <value>
		/// The license information.
		/// </value>
		public static LicenseInformation? LicenseInfo
		{
			get
			{
				LicenseInformation info = default;
				info.License = LicenseType.Individual;
				byte regtype = RegTypeIndividual;
				var key = new CryptoBlob();
				var name = string.Empty;
				long date = 0;
				try
				{
					// The return value is ignored. With no ID file this yields Individual with an
					// empty name, and null comes only when reading fails.
					LoadIDFile(ref regtype, ref date, key, ref name);
				}
				catch (Exception)
				{
					return null;
				}
				info.UserName = name;
				switch (regtype)
				{
					case RegTypeIndividual:
						info.License = LicenseType.Individual;
						break;
					case RegTypeEducational:
						info.License = LicenseType.Educational;
						break;
					case RegTypeBusiness:
						info.License = LicenseType.Business;
						break;
					default:
						info.License = LicenseType.Individual;
						break;
				}
				return info;
			}
		}
	}
}
