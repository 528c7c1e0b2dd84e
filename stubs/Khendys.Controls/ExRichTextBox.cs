// Replacement for Khendys.Controls.ExRichTextBox (Khendys Gordon's RichTextBox extension, served by no
// package registry): only the members MessageGenerator calls.
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Khendys.Controls
{
	/// <summary>The colours text can be written in.</summary>
	public enum RtfColor
	{
		Black, White, Red, Green, Blue, Navy
	}

	/// <summary>A RichTextBox that appends text in a given font and colours.</summary>
	public class ExRichTextBox : RichTextBox
	{
		/// <summary>Default background colour of text.</summary>
		public RtfColor HiglightColor { get; set; } = RtfColor.White;

		/// <summary>Default colour of text.</summary>
		public RtfColor TextColor { get; set; } = RtfColor.Black;

		/// <summary>Bullets the lines appended from now on, as a bulleted last paragraph does (Mono's RichTextBox draws no bullets).</summary>
		public new bool SelectionBullet { get; set; }

		/// <summary>Clears the text and, with it, its last paragraph's bullet.</summary>
		public new void Clear()
		{
			base.Clear();
			SelectionBullet = false;
		}

		/// <summary>Appends text at the end, written in the font, colour and background colour given.</summary>
		public void AppendTextAsRtf(string text, Font font, RtfColor textColor, RtfColor backColor)
		{
			Select(TextLength, 0);
			SelectionFont = font;
			SelectionColor = Color.FromName(textColor.ToString());
			SelectionBackColor = Color.FromName(backColor.ToString());
			SelectedText = SelectionBullet ? Regex.Replace(text, "(?m)^(?=[^\r\n])", "\u2022 ") : text;
		}
	}
}
