// Replacement for the Be.Windows.Forms hex box control, written from its callers (DataViewer's
// ViewerControl and FindForm); only the members they use exist.
namespace Be.Windows.Forms {
	/// <summary>
	/// What HexBox.Find looks for. The callers only ever search for bytes.
	/// </summary>
	public enum FindType {
		Hex
	}

	/// <summary>
	/// Options for HexBox.Find.
	/// </summary>
	public class FindOptions {
		/// <summary>Find returns -1 at once unless this is set.</summary>
		public bool IsValid { get; set; }

		/// <summary>The bytes to look for.</summary>
		public byte[] Hex { get; set; }

		public FindType Type { get; set; }
	}
}
