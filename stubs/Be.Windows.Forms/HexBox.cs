// Replacement for the Be.Windows.Forms hex box control, written from its callers (DataViewer's
// ViewerControl and FindForm); only the members they use exist.
namespace Be.Windows.Forms {
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Shows the bytes of an IByteProvider as an offsets column, hex pairs and, optionally, characters,
	/// and lets the user select a range with the mouse or Shift and the arrow keys. When not ReadOnly,
	/// typed hex digits insert bytes at the caret and Backspace / Delete remove them.
	/// </summary>
	public class HexBox : Control {
		private static readonly string[] s_hex = new string[16];
		private static readonly string[] s_chars = new string[256];

		private readonly VScrollBar m_vsb = new VScrollBar { Dock = DockStyle.Right, Visible = false };
		private readonly StringFormat m_format = (StringFormat)StringFormat.GenericTypographic.Clone();
		private IByteProvider m_provider;
		private long m_start, m_length;
		private long m_anchor, m_caret;  // the selection runs between these two; the caret is the moving end
		private bool m_lowNibble;        // the byte before the caret waits for its low hex digit
		private bool m_dragging;
		private long m_topLine;
		private int m_cw = 8, m_ch = 16; // cell size of the fixed character grid, measured from the font
		private bool m_lineInfoVisible, m_stringViewVisible, m_useFixedBytesPerLine, m_vScrollBarVisible;
		private Color m_shadowSelectionColor = Color.FromArgb(100, 60, 188, 255);

		static HexBox() {
			for (int i = 0; i < 16; i++) {
				s_hex[i] = i.ToString("X");
			}
			for (int i = 0; i < 256; i++) {
				s_chars[i] = i >= 0x20 && i < 0x7F ? ((char)i).ToString() : ".";
			}
		}

		public HexBox() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			ForeColor = SystemColors.WindowText;
			Cursor = Cursors.IBeam;
			TabStop = true;
			m_vsb.Scroll += (s, e) => { m_topLine = e.NewValue; Invalidate(); };
			Controls.Add(m_vsb);
			MeasureCell();
		}

		public event EventHandler SelectionStartChanged;

		public bool LineInfoVisible { get => m_lineInfoVisible; set { m_lineInfoVisible = value; UpdateScroll(); } }
		public bool StringViewVisible { get => m_stringViewVisible; set { m_stringViewVisible = value; UpdateScroll(); } }
		/// <summary>16 bytes a line when set; otherwise as many as the width holds.</summary>
		public bool UseFixedBytesPerLine { get => m_useFixedBytesPerLine; set { m_useFixedBytesPerLine = value; UpdateScroll(); } }
		public bool VScrollBarVisible { get => m_vScrollBarVisible; set { m_vScrollBarVisible = value; UpdateScroll(); } }
		public bool ReadOnly { get; set; }
		public Color SelectionBackColor { get; set; } = SystemColors.Highlight;
		public Color SelectionForeColor { get; set; } = SystemColors.HighlightText;
		/// <summary>The selection's colour while another control has the focus.</summary>
		public Color ShadowSelectionColor { get => m_shadowSelectionColor; set { m_shadowSelectionColor = value; Invalidate(); } }

		/// <summary>
		/// The bytes shown, or null for none. Setting it resets the selection to 0/0 and scrolls to the top.
		/// </summary>
		public IByteProvider ByteProvider {
			get => m_provider;
			set {
				m_provider = value;
				m_anchor = m_caret = m_topLine = 0;
				m_lowNibble = false;
				SetSelection(0, 0);
				UpdateScroll();
			}
		}

		public long SelectionStart { get => m_start; set => Select(value, m_length); }

		public long SelectionLength { get => m_length; set => Select(m_start, value); }

		/// <summary>
		/// Selects bytes, clamped to the provider's length, and scrolls the start into view.
		/// Does nothing without a provider.
		/// </summary>
		public void Select(long start, long length) {
			if (m_provider == null) {
				return;
			}
			start = Math.Max(0, Math.Min(start, m_provider.Length));
			length = Math.Max(0, Math.Min(length, m_provider.Length - start));
			m_anchor = start;
			m_caret = start + length;
			m_lowNibble = false;
			SetSelection(start, length);
			ScrollIntoView(start);
		}

		/// <summary>
		/// Searches for options.Hex from the end of the selection. A match is selected and its offset
		/// returned; -1 means no match.
		/// </summary>
		public long Find(FindOptions options) {
			byte[] pattern = options.Hex;
			if (m_provider == null || !options.IsValid || pattern == null || pattern.Length == 0) {
				return -1;
			}
			long last = m_provider.Length - pattern.Length;
			for (long p = m_start + m_length; p <= last; p++) {
				int k = 0;
				while (k < pattern.Length && m_provider.ReadByte(p + k) == pattern[k]) {
					k++;
				}
				if (k == pattern.Length) {
					Select(p, pattern.Length);
					return p;
				}
			}
			return -1;
		}

		private int BytesPerLine {
			get {
				if (m_useFixedBytesPerLine) {
					return 16;
				}
				int width = ClientSize.Width - (m_vScrollBarVisible ? m_vsb.Width : 0) - HexX;
				return Math.Max(1, width / (m_cw * (m_stringViewVisible ? 4 : 3)));
			}
		}

		private int VisibleLines => Math.Max(1, ClientSize.Height / m_ch);

		private long LineCount => m_provider == null ? 0 : m_provider.Length / BytesPerLine + 1;

		private int HexX => m_cw / 2 + (m_lineInfoVisible ? 10 * m_cw : 0);

		private int StringX => HexX + (BytesPerLine * 3 + 1) * m_cw;

		private void MeasureCell() {
			using (var bmp = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bmp)) {
				float w = 0;
				foreach (char c in "0123456789ABCDEFMW") {
					w = Math.Max(w, g.MeasureString(c.ToString(), Font, PointF.Empty, m_format).Width);
				}
				m_ch = Font.Height;
				m_cw = w > 0 ? (int)Math.Ceiling(w) : m_ch / 2;
			}
		}

		/// <summary>Sets the selection and raises SelectionStartChanged when the start changed.</summary>
		private void SetSelection(long start, long length) {
			bool startChanged = start != m_start;
			m_start = start;
			m_length = length;
			Invalidate();
			if (startChanged) {
				SelectionStartChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Moves the caret, extending the selection from the anchor when extend is set.</summary>
		private void MoveCaret(long pos, bool extend) {
			pos = Math.Max(0, Math.Min(pos, m_provider.Length));
			m_caret = pos;
			if (!extend) {
				m_anchor = pos;
			}
			m_lowNibble = false;
			SetSelection(Math.Min(m_anchor, m_caret), Math.Abs(m_caret - m_anchor));
			ScrollIntoView(m_caret);
		}

		private void ScrollIntoView(long pos) {
			long line = pos / BytesPerLine;
			if (line < m_topLine) {
				m_topLine = line;
			} else if (line >= m_topLine + VisibleLines) {
				m_topLine = line - VisibleLines + 1;
			}
			UpdateScroll();
		}

		private void UpdateScroll() {
			m_topLine = Math.Max(0, Math.Min(m_topLine, LineCount - VisibleLines));
			m_vsb.Visible = m_vScrollBarVisible;
			m_vsb.Maximum = (int)Math.Max(0, LineCount - 1);
			m_vsb.LargeChange = VisibleLines;
			m_vsb.Value = (int)m_topLine;
			Invalidate();
		}

		private long PositionAt(Point p) {
			int bpl = BytesPerLine;
			long line = m_topLine + (p.Y < 0 ? -1 : p.Y / m_ch);
			int col = m_stringViewVisible && p.X >= StringX - m_cw / 2
				? (p.X - StringX) / m_cw
				: (p.X - HexX + m_cw / 2) / (3 * m_cw);
			return Math.Max(0, Math.Min(line * bpl + Math.Max(0, Math.Min(col, bpl - 1)), m_provider.Length));
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			g.Clear(Enabled ? BackColor : SystemColors.Control);
			if (m_provider == null) {
				return;
			}
			bool focused = Focused;
			int bpl = BytesPerLine, hexX = HexX, stringX = StringX;
			long length = m_provider.Length, end = m_start + m_length;
			using (var fore = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
			using (var selFore = new SolidBrush(focused ? SelectionForeColor : fore.Color))
			using (var selBack = new SolidBrush(focused ? SelectionBackColor : m_shadowSelectionColor)) {
				for (int row = 0; row <= VisibleLines; row++) {
					long lineStart = (m_topLine + row) * bpl;
					if (lineStart >= length) {
						break;
					}
					int y = row * m_ch;
					if (m_lineInfoVisible) {
						string offset = lineStart.ToString("X8");
						for (int i = 0; i < offset.Length; i++) {
							g.DrawString(offset.Substring(i, 1), Font, Brushes.Gray, m_cw / 2 + i * m_cw, y, m_format);
						}
					}
					for (int i = 0; i < bpl && lineStart + i < length; i++) {
						long pos = lineStart + i;
						byte b = m_provider.ReadByte(pos);
						int x = hexX + i * 3 * m_cw;
						Brush brush = fore;
						if (pos >= m_start && pos < end) {
							brush = selFore;
							// The gap after a byte is filled only when the selection goes on in this line.
							int cells = pos + 1 < end && i + 1 < bpl ? 3 : 2;
							g.FillRectangle(selBack, x, y, cells * m_cw, m_ch);
							if (m_stringViewVisible) {
								g.FillRectangle(selBack, stringX + i * m_cw, y, m_cw, m_ch);
							}
						}
						g.DrawString(s_hex[b >> 4], Font, brush, x, y, m_format);
						g.DrawString(s_hex[b & 15], Font, brush, x + m_cw, y, m_format);
						if (m_stringViewVisible) {
							g.DrawString(s_chars[b], Font, brush, stringX + i * m_cw, y, m_format);
						}
					}
				}
				if (focused) {
					// The caret is a bar before the caret's byte, or inside the byte awaiting its low digit.
					long pos = m_lowNibble ? m_caret - 1 : m_caret;
					long row = pos / bpl - m_topLine;
					if (row >= 0 && row <= VisibleLines) {
						int x = hexX + (int)(pos % bpl) * 3 * m_cw + (m_lowNibble ? m_cw : 0);
						g.FillRectangle(fore, x - 1, row * m_ch, 2, m_ch);
					}
				}
			}
		}

		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged(e);
			MeasureCell();
			UpdateScroll();
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			UpdateScroll();
		}

		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus(e);
			Invalidate();
		}

		protected override void OnEnabledChanged(EventArgs e) {
			base.OnEnabledChanged(e);
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			Focus();
			if (m_provider != null && e.Button == MouseButtons.Left) {
				m_dragging = true;
				MoveCaret(PositionAt(e.Location), (ModifierKeys & Keys.Shift) != 0);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if (m_dragging && m_provider != null) {
				MoveCaret(PositionAt(e.Location), true);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			m_dragging = false;
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			base.OnMouseWheel(e);
			m_topLine -= e.Delta / 40;
			UpdateScroll();
		}

		protected override bool IsInputKey(Keys keyData) {
			switch (keyData & Keys.KeyCode) {
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			if (m_provider == null) {
				return;
			}
			int bpl = BytesPerLine;
			long page = (long)bpl * VisibleLines;
			long lineStart = m_caret - m_caret % bpl;
			switch (e.KeyCode) {
				case Keys.Left: MoveCaret(m_caret - 1, e.Shift); break;
				case Keys.Right: MoveCaret(m_caret + 1, e.Shift); break;
				case Keys.Up: MoveCaret(m_caret - bpl, e.Shift); break;
				case Keys.Down: MoveCaret(m_caret + bpl, e.Shift); break;
				case Keys.PageUp: MoveCaret(m_caret - page, e.Shift); break;
				case Keys.PageDown: MoveCaret(m_caret + page, e.Shift); break;
				case Keys.Home: MoveCaret(e.Control ? 0 : lineStart, e.Shift); break;
				case Keys.End: MoveCaret(e.Control ? m_provider.Length : lineStart + bpl - 1, e.Shift); break;
				case Keys.Delete:
					if (!ReadOnly && !DeleteSelection() && m_caret < m_provider.Length) {
						m_provider.DeleteBytes(m_caret, 1);
						MoveCaret(m_caret, false);
					}
					break;
				default: return;
			}
			e.Handled = true;
		}

		protected override void OnKeyPress(KeyPressEventArgs e) {
			base.OnKeyPress(e);
			if (m_provider == null || ReadOnly) {
				return;
			}
			char c = e.KeyChar;
			if (c == '\b') {
				if (!DeleteSelection() && m_caret > 0) {
					m_provider.DeleteBytes(m_caret - 1, 1);
					MoveCaret(m_caret - 1, false);
				}
			} else if (Uri.IsHexDigit(c)) {
				int digit = Convert.ToInt32(c.ToString(), 16);
				if (m_lowNibble) {
					long pos = m_caret - 1;
					m_provider.WriteByte(pos, (byte)(m_provider.ReadByte(pos) & 0xF0 | digit));
					m_lowNibble = false;
					Invalidate();
				} else {
					DeleteSelection();
					m_provider.InsertBytes(m_caret, new[] { (byte)(digit << 4) });
					MoveCaret(m_caret + 1, false);
					m_lowNibble = true;
				}
			} else {
				return;
			}
			e.Handled = true;
		}

		/// <summary>Deletes the selected bytes, if any, and puts the caret where they were.</summary>
		private bool DeleteSelection() {
			if (m_length == 0) {
				return false;
			}
			m_provider.DeleteBytes(m_start, m_length);
			MoveCaret(m_start, false);
			return true;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				m_format.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
