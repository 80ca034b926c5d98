/*
 * Serializes formatting, lists, borders, tabs, pictures and linked-picture fields as RTF text.
 * Every character passes through PutRtfChar into the current line in text, and FlushRtfLine
 * appends that line plus CR LF to buf. WriteRtfControl and the group methods manage SpacePending
 * so that each control word is properly delimited. WritingControl and the ROFLAG_NO_FLUSH bit in
 * flags stop a line break from splitting a control word or an escape sequence. The higher-level
 * writers combine these primitives and return false as soon as one fails. The finished output is
 * buf up to BufIndex, and anything still in text reaches buf only after a flush.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace CalvoTia.RC
{
	internal class CRtf
	{
		/// <summary>
		/// Bits kept in the flags field: IGNORE_SLASH makes WriteRtfText pass backslashes through
		/// unescaped, and NO_FLUSH stops PutRtfChar from breaking the line between an escape
		/// backslash and the character it escapes.
		/// </summary>
		internal const int ROFLAG_IGNORE_SLASH = 0x02;
		internal const int ROFLAG_IN_SUPSCR = 0x04;
		internal const int ROFLAG_IN_SUBSCR = 0x08;
		internal const int ROFLAG_NO_FLUSH = 0x20;
		internal const int ROFLAG_WRITE_FACINGP = 0x0040;

		/// <summary>
		/// Values for WriteRtfControl's type argument: no parameter, the value truncated to int, or
		/// the double as formatted by ToString.
		/// </summary>
		internal const int PARAM_NONE = 0;
		internal const int PARAM_INT = 1;
		internal const int PARAM_DBL = 2;

		internal const int BFONT_DEF = 0;
		internal const int BFONT_SYMBOL = 1;
		internal const int BFONT_WINGDINGS = 2;

		/// <summary>
		/// Border bits read by WriteRtfParaBorder; BOX is the four side bits together (16+32+64+128
		/// = 240), so the box test matches only when every side is requested.
		/// </summary>
		private const int PBORDER_TOP = 16;
		private const int PBORDER_BOTTOM = 32;
		private const int PBORDER_LEFT = 64;
		private const int PBORDER_RIGHT = 128;
		private const int PBORDER_BOX = 240;
		private const int PBORDER_DOUBLE = 256;
		private const int PBORDER_WIDE = 512;

		/// <summary>
		/// Bit tested in e.RcgOpFlags to decide whether WriteRtfParaBorder adds a \brsp spacing
		/// control.
		/// </summary>
		private const int RCG_PARBORDERSPACE = 16;

		/// <summary>
		/// Levels 0 and 10 both become \pnlvlbody; any other level is written as \pnlvlN.
		/// </summary>
		private const int PN_BODY = 0;
		private const int PN_BODY10 = 10;

		/// <summary>
		/// Numbering styles; a type outside 0 to 4 writes no style control.
		/// </summary>
		private const int PNUM_DECIMAL = 0;
		private const int PNUM_UPPER = 1;
		private const int PNUM_LOWER = 2;
		private const int PNUM_UPPER_R = 3;
		private const int PNUM_LOWER_R = 4;

		/// <summary>
		/// Bullet types that choose a glyph code and font; any other type falls back to code 0xb7
		/// in Symbol.
		/// </summary>
		private const int PBULLET_CIRCLE = 2;
		private const int PBULLET_IDEOGRAPH_WIDEPAREN_CLEAR = 3;
		private const int PBULLET_IDEOGRAPH_WIDEPAREN_FILLED = 4;
		private const int PBULLET_DIAMOND_CLEAR = 5;
		private const int PBULLET_DIAMON_FILLED = 6;
		private const int PBULLET_FOURSQUARE_CLEAR = 7;

		/// <summary>
		/// Tab alignment values (left alignment has no value and writes nothing) and leader values,
		/// each matched by equality in WriteRtfTab.
		/// </summary>
		private const int TAB_RIGHT = 1;
		private const int TAB_CENTER = 2;
		private const int TAB_DEC = 3;

		private const int TAB_DOT = 1;
		private const int TAB_HYPHEN = 2;
		private const int TAB_UNDERLINE = 4;

		private Rcn e;
		/// <summary>
		/// buf holds completed lines, each ending in CR LF; BufIndex is the count of chars used and
		/// BufLen the capacity that FlushRtfLine grows.
		/// </summary>
		internal char[] buf;
		internal int BufLen;
		internal int BufIndex;
		/// <summary>
		/// text is the line being built and TextLen its length; PutRtfChar keeps at least ten spare
		/// slots, so FlushRtfLine can append CR LF without checking.
		/// </summary>
		internal char[] text;
		internal int TextLen;
		/// <summary>
		/// Set after each control word so the next character is preceded by one delimiting space;
		/// it is cleared by groups, new controls and flushes, because a brace, a backslash or a
		/// line break already ends the control word.
		/// </summary>
		internal bool SpacePending;
		/// <summary>
		/// True while a control word or the second digit of a hex pair is written, which stops
		/// PutRtfChar from breaking the line mid-token.
		/// </summary>
		internal bool WritingControl;
		/// <summary>
		/// Counts open braces; only Begin/EndRtfGroup change it.
		/// </summary>
		internal int GroupLevel;
		/// <summary>
		/// Holds ROFLAG bits; WriteRtfBullet and WriteRtfTab have parameters of the same name that
		/// hide this field.
		/// </summary>
		internal int flags;
		internal bool IsDbcs;
		/// <summary>
		/// Each WriteRtfControl clears the pending space before writing its backslash, so the
		/// header comes out as \ansi\ftnbj with no space between, and it stays in text until the
		/// first flush.
		/// </summary>
		internal CRtf(Rcn rcn)
		{
			e = rcn;
			BufLen = 1000;
			buf = new char[BufLen];
			BufIndex = 0;

			WriteRtfControl("ansi", 0, 0);
			WriteRtfControl("ftnbj", 0, 0);
		}
		
		/// <summary>
		/// Embeds a raster image as hex digits inside a {\pict ...} group and returns false on the
		/// first failed write; formats other than JPEG and PNG return false before anything is
		/// written.
		/// </summary>
		internal bool WriteRtfOrigImage(Image image, Guid ImageType, byte[] pImage, int width, int height, int OrigWidth, int OrigHeight)
		{
			bool result=true;
			// BMP data, and any call without raw bytes, is replaced by a PNG encoding of image so
			// that it reaches the pngblip case below.
			if (ImageType == ImageFormat.Bmp.Guid || pImage == null)
			{
				System.IO.MemoryStream stream = new System.IO.MemoryStream();
				image.Save(stream, ImageFormat.Png);
				pImage = stream.ToArray();
				stream.Close();
				ImageType = ImageFormat.Png.Guid;
			}
			else if (ImageType == ImageFormat.MemoryBmp.Guid)
			{
				System.IO.MemoryStream stream = new System.IO.MemoryStream();
				Bitmap Image = (Bitmap) image;
				Image.Save(stream, ImageFormat.Png);
				pImage = stream.ToArray();
				stream.Close();
				ImageType = ImageFormat.Png.Guid;
			}
			string ImageTag;
			if (ImageType == ImageFormat.Jpeg.Guid)
				ImageTag = "jpegblip";
			else if (ImageType == ImageFormat.Png.Guid)
				ImageTag = "pngblip";
			else
				return false;
			int ImageSize = pImage.Length;
				
			// Flushing first starts the picture on its own line in buf.
			FlushRtfLine();
			int i; 
			int origWidth2 = OrigWidth; 
			int origHeight2 = OrigHeight; 
			if (!BeginRtfGroup())
				return false;
			if (!WriteRtfControl("pict", 0, 0))
				return false;
			// The blip tag is written with an integer parameter of 0.
			if (!WriteRtfControl(ImageTag, 1, 0))
				return false;
			// Sizes of 32768 or more are replaced by 20000 before scaling, and picw, pich and the
			// goal sizes then use that value too: OrigWidth 40000 with width 10000 writes
			// picw20000, and the scale comes from e.MulDiv(10000, 100, 20000).
			if (OrigWidth >= 32768)
				OrigWidth = 20000;
			int scalex = e.MulDiv(width, 100, OrigWidth);
			if (OrigHeight >= 32768)
				OrigHeight = 20000;
			int scaley = e.MulDiv(height, 100, OrigHeight);
			if (!WriteRtfControl("picw", 1, OrigWidth))
				return false;
			if (!WriteRtfControl("pich", 1, OrigHeight))
				return false;
			if (!WriteRtfControl("picwgoal", 1, OrigWidth))
				return false;
			if (!WriteRtfControl("pichgoal", 1, OrigHeight))
				return false;
			if (!WriteRtfControl("picscalex", 1, scalex))
				return false;
			if (!WriteRtfControl("picscaley", 1, scaley))
				return false;
			// Each byte becomes two lowercase hex digits; the loop stops at the first failed write
			// and leaves result false, but the group is still closed.
			for (i = 0; i < ImageSize && (result=PutRtfHexChar((char) pImage[i])); i++);
			if (!EndRtfGroup())
				return false;
			//Restart a new line to make sure we do not concatenate the image with the string being left, which may mess up the win6 doc set and cause a Word 97 crash
			FlushRtfLine();
			return result;
		}

		/// <summary>
		/// Writes {\*\shppict{\pict\emfblip ...}}; the \* marker lets RTF readers that do not know
		/// shppict skip the whole group.
		/// </summary>
		internal bool WriteRtfEnhMetafile(byte[] PictData, int width, int height, int OrigWidth, int OrigHeight)
		{
			bool result=true;
			int i, WmfWidth, WmfHeight;
			byte[] py;
			
			FlushRtfLine();
			py = PictData;
			if (!BeginRtfGroup())
				return false;
			if (!WriteRtfControl("*", 0, 0))
				return false;
			if (!WriteRtfControl("shppict", 0, 0))
				return false;
			if (!BeginRtfGroup())
				return false;
			if (!WriteRtfControl("pict", 0, 0))
				return false;
			if (!WriteRtfControl("emfblip", 0, 0))
				return false;

			//The sizes come in 1440 units per inch, picw and pich are written in HiMetric units (2540 per inch)
			WmfHeight = OrigHeight;
			WmfWidth = OrigWidth;
			int scalex = e.MulDiv(width, 100, OrigWidth);
			int scaley = e.MulDiv(height, 100, OrigHeight);

			// Converts with e.MulDiv(v, 2540, 1440), so 1440 (one inch) becomes 2540; the scale
			// percentages above use the unconverted sizes.
			WmfWidth = e.MulDiv(WmfWidth, 2540, 1440);
			if (!WriteRtfControl("picw", 1, WmfWidth))
				return false;
			WmfHeight = e.MulDiv(WmfHeight, 2540, 1440);
			if (!WriteRtfControl("pich", 1, WmfHeight))
				return false;
			//Use the original goal size. Do not recalculate this size as sometimes rounding differences
			// effect the end result by 1 pixel.  No reason to distort the aspect ratio in any way.
			if (!WriteRtfControl("picwgoal", 1, OrigWidth))
				return false;
			if (!WriteRtfControl("pichgoal", 1, OrigHeight))
				return false;
			if (!WriteRtfControl("picscalex", 1, scalex))
				return false;
			if (!WriteRtfControl("picscaley", 1, scaley))
				return false;
	        for (i = 0; (i < py.Length) && (result=PutRtfHexChar((char) py[i])); i++);

			if (!EndRtfGroup())
				return false;

			// This second close ends the outer \*\shppict group opened first.
			if (!EndRtfGroup())
				return false;

			//Make sure buffer won't hit end of buffer before a new group is written
			FlushRtfLine();
			return result;
		}
		
		/// <summary>
		/// Writes a \pict\wmetafile8 group with no shppict wrapper; picw and pich are converted to
		/// 2540 per inch, while the goal sizes are passed through unchanged.
		/// </summary>
		internal bool WriteRtfMetafile(byte[] PictData, int width, int height, int OrigWidth, int OrigHeight)
		{
			int i; 
			bool result=true;
			
			FlushRtfLine();
			if (!BeginRtfGroup())
				return false;
			if (!WriteRtfControl("pict", 0, 0))
				return false;
			if (!WriteRtfControl("wmetafile", 1, 8))
				return false;
			//The sizes come in 1440 units per inch, picw and pich are written in HiMetric units (2540 per inch)
			int PicHeight, PicWidth;
			PicHeight = OrigHeight;
			PicWidth = OrigWidth;
			if (!WriteRtfControl("picw", 1, e.MulDiv(PicWidth, 2540, 1440)))
				return false;
			if (!WriteRtfControl("pich", 1, e.MulDiv(PicHeight, 2540, 1440)))
				return false;
			int scalex = e.MulDiv(width, 100, OrigWidth);
			int scaley = e.MulDiv(height, 100, OrigHeight);
			if (PicWidth > 0)
			{
				//Use the original goal size. Do not recacluate this size as sometimes rounding differences
				// effect the end result by 1 pixel.  No reason to distort the aspect ratio in any way.
				if (!WriteRtfControl("picwgoal", 1, OrigWidth))
					return false;
				if (!WriteRtfControl("picscalex", 1, scalex))
					return false;
			}
			else
			{
				if (!WriteRtfControl("picwgoal", 1, OrigWidth))
					return false;
				if (!WriteRtfControl("picscalex", 1, scalex))
					return false;
			}
			if (PicHeight > 0)
			{
				//Use the original goal size. Do not recacluate this size as sometimes rounding differences
				// effect the end result by 1 pixel.  No reason to distort the aspect ratio in any way.
				if (!WriteRtfControl("pichgoal", 1, OrigHeight))
					return false;
				if (!WriteRtfControl("picscaley", 1, scaley))
					return false;
			}
			else
			{
				if (!WriteRtfControl("pichgoal", 1, OrigHeight))
					return false;
				if (!WriteRtfControl("picscaley", 1, scaley))
					return false;
			}
			byte[] py = PictData;
			// Same hex dump as the other picture writers: two lowercase digits per byte, stopping
			// on the first failure.
			for (i = 0; i < py.Length && (result=PutRtfHexChar((char) py[i])); i++);
			if (!EndRtfGroup())
				return false;

			//Make sure buffer won't hit end of buffer before a new group is written
			FlushRtfLine();
			return result;
		}

		internal bool WriteRtfFont(int FontId, int PointSize, int style, bool set)
		{
			// A negative FontId leaves the font unchanged.
			if (!(FontId < 0 || WriteRtfControl("f", 1, FontId)))
				return false;
			// A positive size is doubled into half-points (12 gives \fs24); a negative size is
			// negated without doubling (-21 gives \fs21); zero writes no size.
			if (!(PointSize <= 0 || WriteRtfControl("fs", 1, 2 * PointSize)))
				return false;
			if (!(PointSize >= 0 || WriteRtfControl("fs", 1, -PointSize)))
				return false;
			if (!(!True(style & 1) || WriteRtfControl("ul", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 2) || WriteRtfControl("b", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 4) || WriteRtfControl("i", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 64) || WriteRtfControl("v", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 16384) || WriteRtfControl("sshlink", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 8) || WriteRtfControl("strike", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 512) || WriteRtfControl("protect", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 256) || WriteRtfControl("uldb", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 32) || WriteRtfControl("dn", 1, (set ? 6 : 0))))
				return false;
			if (!(!True(style & 16) || WriteRtfControl("up", 1, (set ? 6 : 0))))
				return false;
			if (!(!True(style & 65536) || WriteRtfControl("caps", (set ? 0 : 1), 0)))
				return false;
			if (!(!True(style & 131072) || WriteRtfControl("scaps", (set ? 0 : 1), 0)))
				return false;
			return true;
		}

		internal bool WriteRtfParaBorder(int CurFlags)
		{
			int SpaceWidth;
			
			// When all four sides are requested, a single \box replaces them, followed by \brdrw30
			// if WIDE is set and then \brdrdb or \brdrs depending on DOUBLE.
			if ((CurFlags & PBORDER_BOX) == PBORDER_BOX)
			{
				if (!(WriteRtfControl("box", 0, 0)))
					return false;
				if (!(!True(CurFlags & PBORDER_WIDE) || WriteRtfControl("brdrw", 1, 30)))
					return false;
				if (!(!True(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrdb", 0, 0)))
					return false;
				if (!(!False(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrs", 0, 0)))
					return false;
			}
			else
			{
				// Each requested side writes its own side control followed by width and style;
				// because || short-circuits, the chain stops at the first failed write and the
				// method returns false.
				if (!(!True(CurFlags & PBORDER_TOP))
					&& (!(WriteRtfControl("brdrt", 0, 0))
						|| !(!True(CurFlags & PBORDER_WIDE) || WriteRtfControl("brdrw", 1, 30))
						|| !(!True(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrdb", 0, 0))
						|| !(!False(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrs", 0, 0))
						)
						)
					return false;
				if (!(!True(CurFlags & PBORDER_BOTTOM))
					&& (!(WriteRtfControl("brdrb", 0, 0))
						|| !(!True(CurFlags & PBORDER_WIDE) || WriteRtfControl("brdrw", 1, 30))
						|| !(!True(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrdb", 0, 0))
						|| !(!False(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrs", 0, 0))
						)
						)
					return false;
				if (!(!True(CurFlags & PBORDER_LEFT))
					&& (!(WriteRtfControl("brdrl", 0, 0))
						|| !(!True(CurFlags & PBORDER_WIDE) || WriteRtfControl("brdrw", 1, 30))
						|| !(!True(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrdb", 0, 0))
						|| !(!False(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrs", 0, 0))
						)
						)
					return false;
				if (!(!True(CurFlags & PBORDER_RIGHT))
					&& (!(WriteRtfControl("brdrr", 0, 0))
						|| !(!True(CurFlags & PBORDER_WIDE) || WriteRtfControl("brdrw", 1, 30))
						|| !(!True(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrdb", 0, 0))
						|| !(!False(CurFlags & PBORDER_DOUBLE)	|| WriteRtfControl("brdrs", 0, 0))
						)
						)
					return false;
			}

			// Spacing is written only when at least one side bit is set and RCG_PARBORDERSPACE is
			// set in e.RcgOpFlags; a negative margin is written as 0.
			if (!(!True(CurFlags & PBORDER_BOX) || !True(e.RcgOpFlags & RCG_PARBORDERSPACE)))
			{
				SpaceWidth = e.ParaFrameMargin;
				if (SpaceWidth < 0)
					SpaceWidth = 0;
				if (!WriteRtfControl("brsp", 1, SpaceWidth))
					return false;
			}
			return true;
		}

		internal bool WriteRtfBullet(bool IsBullet, int type, int level, int start, string BefText, string AftText, int flags)
		{
			int i, j, font;
			bool continued=false;
			string name;
			char ch;

			// Bullets first get the fallback text group {\pntext\pard\plain\f1\fs20\'b7\tab},
			// which uses fixed font index 1, unlike \pnf below, which looks the font up.
			if (IsBullet)
			{
				if (!BeginRtfGroup())
					return false;
				if (!WriteRtfControl("pntext", 0, 0))
					return false;
				if (!WriteRtfControl("pard", 0, 0))
					return false;
				if (!WriteRtfControl("plain", 0, 0))
					return false;
				if (!WriteRtfControl("f", 1, 1))
					return false;
				if (!WriteRtfControl("fs", 1, 20))
					return false;
				// This backslash and the text "'b7" written next together form the \'b7 escape;
				// the third argument of the tab control is ignored because its type is 0.
				if (!PutRtfChar('\\'))
					return false;
				if (!WriteRtfText("'b7", 3))
					return false;
				if (!WriteRtfControl("tab", 0, 20))
					return false;
				if (!EndRtfGroup())
					return false;
			}
			if (!BeginRtfGroup())
				return false;
			if (!WriteRtfControl("*", 0, 0))
				return false;
			if (!WriteRtfControl("pn", 0, 0))
				return false;
			// Bit 1 of the flags parameter, not the field, marks a continuation: it writes
			// \pnlvlcont and suppresses the level controls below.
			if ((flags & 1) == 1)
			{
				if (!WriteRtfControl("pnlvlcont", 0, 0))
					return false;
				continued=true;
			}

			if (IsBullet)
			{
				if (!(continued || WriteRtfControl("pnlvlblt", 0, 0)))
					return false;
			}
			else
			{
				if (level == PN_BODY || level == PN_BODY10)
				{
					if (!(continued || WriteRtfControl("pnlvlbody", 0, 0)))
						return false;
				}
				else
				{
					if (!(continued || WriteRtfControl("pnlvl", 1, level)))
						return false;
				}
				// \pnstart is written even for continuations.
				if (!WriteRtfControl("pnstart", 1, start))
					return false;
				if (!(type != PNUM_UPPER || WriteRtfControl("pnucltr", 0, 0)))
					return false;
				if (!(type != PNUM_LOWER || WriteRtfControl("pnlcltr", 0, 0)))
					return false;
				if (!(type != PNUM_UPPER_R || WriteRtfControl("pnucrm", 0, 0)))
					return false;
				if (!(type != PNUM_LOWER_R || WriteRtfControl("pnlcrm", 0, 0)))
					return false;
				if (!(type != PNUM_DECIMAL || WriteRtfControl("pndec", 0, 0)))
					return false;
			}
			if (!WriteRtfControl("pnhang", 0, 0))
				return false;
			
			if (IsBullet)
			{
				if (type == PBULLET_CIRCLE)
				{
					ch = (char) 0xA8;
					font = 1;
				}
				else if (type == PBULLET_IDEOGRAPH_WIDEPAREN_CLEAR)
				{
					ch = (char) 0xA7;
					font = 2;
				}
				else if (type == PBULLET_IDEOGRAPH_WIDEPAREN_FILLED)
				{
					ch = (char) 0x71;
					font = 2;
				}
				else if (type == PBULLET_DIAMOND_CLEAR)
				{
					ch = (char) 0x76;
					font = 2;
				}
				else if (type == PBULLET_DIAMON_FILLED)
				{
					ch = (char) 0xd8;
					font = 2;
				}
				else if (type == PBULLET_FOURSQUARE_CLEAR)
				{
					ch = (char) 0xfc;
					font = 2;
				}
				else
				{
// type == PBULLET_DOT
					ch = (char) 0xb7;
					font = 1;
				}
				// Every branch above sets font to 1 or 2, so name ends as Symbol or Wingdings; the
				// search is case-insensitive, and if the name is not found the index returned by
				// e.AddToFontTable is used.
				j = 0;
				name = "Arial";
				if (font == 1)
					name = "Symbol";
				else if (font == 2)
					name = "Wingdings";
				for (i = 0; i < e.TotalFonts && String.Compare(e.font[i].name, name, true) != 0; i++);
				if (i == e.TotalFonts)
					j = e.AddToFontTable(name);
				else
					j = i;
				if (!WriteRtfControl("pnf", 1, j))
					return false;
				if (!BeginRtfGroup())
					return false;
				if (!WriteRtfControl("pntxtb", 0, 0))
					return false;
				// All the glyph codes are 255 or less, so they go out as \'xx escapes.
				if (!PutRtfSpecChar(ch))
					return false;
				if (!EndRtfGroup())
					return false;
			}
			else
			{
				// For numbered lists, the prefix goes in pntxtb and the suffix in pntxta, each
				// only when non-empty, and both are escaped by WriteRtfText.
				if (BefText != null && BefText.Length > 0)
				{
					if (!BeginRtfGroup())
						return false;
					if (!WriteRtfControl("pntxtb", 0, 0))
						return false;
					if (!WriteRtfText(BefText, BefText.Length))
						return false;
					if (!EndRtfGroup())
						return false;
				}
				if (AftText != null && AftText.Length > 0)
				{
					if (!BeginRtfGroup())
						return false;
					if (!WriteRtfControl("pntxta", 0, 0))
						return false;
					if (!WriteRtfText(AftText, AftText.Length))
						return false;
					if (!EndRtfGroup())
						return false;
				}
			}
			if (!EndRtfGroup())
					return false;
			return true;
		}

		/// <summary>
		/// Writes the alignment control, then the leader, then \tx pos; leaders are compared with
		/// single values, so flags that combine leader bits (such as 5) write no leader.
		/// </summary>
		internal bool WriteRtfTab(int type, int pos, int flags)
		{
			if (!(type != TAB_RIGHT || WriteRtfControl("tqr", 0, 0)))
				return false;
			if (!(type != TAB_DEC || WriteRtfControl("tqdec", 0, 0)))
				return false;
			if (!(type != TAB_CENTER || WriteRtfControl("tqc", 0, 0)))
				return false;
			if (!(flags != TAB_DOT || WriteRtfControl("tldot", 0, 0)))
				return false;
			if (!(flags != TAB_HYPHEN || WriteRtfControl("tlhyph", 0, 0)))
				return false;
			if (!(flags != TAB_UNDERLINE || WriteRtfControl("tlul", 0, 0)))
				return false;

			if (!(WriteRtfControl("tx", 1, pos)))
				return false;
			return true;
		}

		/// <summary>
		/// Emits {\field{\fldinst INCLUDEPICTURE "path" \\d}{\fldrslt}}; when both sizes are
		/// positive, the field is wrapped in an extra group that starts with
		/// sslinkpictw/sslinkpicth, and that group is closed at the end.
		/// </summary>
		internal bool WriteRtfLinkedPicture(string file, int width, int height)
		{
			string controlName;
						
				if (width > 0 && height > 0)
				{
					if (!BeginRtfGroup())
						return false;
					if (!WriteRtfControl("sslinkpictw", 1, width))
						return false;
					if (!WriteRtfControl("sslinkpicth", 1, height))
						return false;
				}

				if (!BeginRtfGroup())
					return false;
				if (!WriteRtfControl("field", 0, 0))
					return false;
				if (!BeginRtfGroup())
					return false;
				if (!WriteRtfControl("fldinst", 0, 0))
					return false;
				controlName = "INCLUDEPICTURE ";
				if (!WriteRtfText(controlName, controlName.Length))
					return false;
				// Each backslash in the path is quadrupled, and IGNORE_SLASH makes WriteRtfText
				// write them raw; RTF unescaping turns them into two per original, the doubled
				// form that field instructions read as one (C:\a is written as C:\\\\a).
				controlName = AddSlashes(file, 4);
				controlName = StrQuote(controlName);
				controlName = controlName + " \\\\d"; //Only link - do not embed the file
				//Remove need to escape slash temporarily
				flags = flags | ROFLAG_IGNORE_SLASH;
				if (!WriteRtfText(controlName, controlName.Length))
					return false;
				//Put the ROFLAG flags back to the way we found them
				flags = e.ResetUintFlag(ref flags, ROFLAG_IGNORE_SLASH);
				if (!EndRtfGroup())
					return false;
				if (!BeginRtfGroup())
					return false;
				if (!WriteRtfControl("fldrslt", 0, 0))
					return false;
				if (!EndRtfGroup())
					return false;
				if (!EndRtfGroup())
					return false;  //End of Field control
				if (width > 0 && height > 0)
				{
					if (!EndRtfGroup())
						return false;
				}
			return true;
		}

		/// <summary>
		/// Copies InStr and repeats every backslash count times; a count of 1 or less leaves it
		/// unchanged ("a\b" with 4 gives "a\\\\b").
		/// </summary>
		internal string AddSlashes(string InStr, int count)
		{
			int OutCnt = InStr.Length;
			int j;
			string OutStr = "";
			for (int i = 0; i < OutCnt; i++)
			{
				OutStr = OutStr + new string(InStr[i],1);
				if (InStr[i] == '\\')
				{
					for (j = 0; j < count-1; j++)
						OutStr = OutStr + new string(InStr[i], 1);
				}
			}
		    return OutStr;
		}

		/// <summary>
		/// Wraps the string in double quotes without escaping quotes already inside it.
		/// </summary>
		internal string StrQuote(string InStr)
		{
		    string q = new string('"', 1);
			return q + InStr + q;
		}

		/// <summary>
		/// Writes a backslash, the control name and an optional parameter; WritingControl stays
		/// true throughout so no line break splits the token.
		/// </summary>
		internal bool WriteRtfControl(string control, int type, double val)
		{
			SpacePending = false;
			WritingControl = true;

			if (!PutRtfChar('\\'))
				return false;
			if (!WriteRtfText(control, control.Length))
				return false;
			// PARAM_INT truncates toward zero, so 2.7 is written as 2.
			if (type == PARAM_INT)
			{
				string valString;
				valString = ((int) val).ToString();
				if (!WriteRtfText(valString, valString.Length))
					return false;
			}
			else if (type == PARAM_DBL)
			{
				string valString;
				valString = val.ToString();
				if (!WriteRtfText(valString, valString.Length))
					return false;
			}
			// The next ordinary character gets a separating space unless a brace, another control
			// or a flush comes first.
			SpacePending = true;
			WritingControl = false;
			return true;
		}

		/// <summary>
		/// Escapes text into RTF; only the first len characters are read, and the IGNORE_SLASH bit
		/// is sampled once at entry.
		/// </summary>
		internal bool WriteRtfText(string text, int len)
		{
			bool IgnoreSlash = e.True((flags & ROFLAG_IGNORE_SLASH));

			if (len == 0)
				return true;
			for (int i = 0; i < len; i++)
			{
				char ch = text[i];
				if (ch >= 128)
				{
					if (!PutRtfSpecChar(ch))
						return false;
				}
				else
				{
					// Braces, unescaped backslashes, \xe and \x17 get a leading backslash; the
					// last two are then mapped to ~ and _, producing \~ and \_. NO_FLUSH keeps the
					// backslash on the same line as the character that follows it.
					if ((ch == '\\' && IgnoreSlash == false) || ch == '{' || ch == '}' || ch == '\xe' || ch =='\x17')
					{
						if (!PutRtfChar('\\'))
							return false;
						flags |= ROFLAG_NO_FLUSH;
					}

					// \r becomes \par plus a line flush; \n is dropped, so CR LF yields one \par.
					if (ch == '\r')
					{
						if (!WriteRtfControl("par", 0, 0))
							return false;
						if (!FlushRtfLine())
							return false;
					}
					else if (ch == '\n')
					{
						continue;
					}
					else if (ch == '\t')
					{
						if (!WriteRtfControl("tab", 0, 0))
							return false;
					}
					else if (ch == '\xe')
					{
						if (!PutRtfChar('~'))
							return false;
					}
					else if (ch == '\x17')
					{
						if (!PutRtfChar('_'))
							return false;
					}
					else if (ch == '\xc')
					{
						if (!WriteRtfControl("page", 0, 0))
							return false;
					}
					else if (ch == '\x16')
					{
						if (!WriteRtfControl("column", 0, 0))
							return false;
					}
					else
					{
						if (!PutRtfChar(ch))
							return false;
					}
					flags = e.ResetUintFlag(ref flags, ROFLAG_NO_FLUSH);
				}
			}
			return true;
		}

		internal bool BeginRtfGroup()
		{
			// No pending space is needed here because a brace itself ends any preceding control
			// word.
			SpacePending = false;
			GroupLevel++;
			return PutRtfChar('{');
		}

		internal bool EndRtfGroup()
		{
			SpacePending = false;
			GroupLevel--;
			return PutRtfChar('}');
		}

		internal bool PutRtfSpecChar(char CurChar)
		{
			if (CurChar > 255)
			{
				WriteRtfControl("u", 1, CurChar);
			}
			else
			{
				if (!PutRtfChar('\\'))
					return false;
				flags |= ROFLAG_NO_FLUSH;
				if (!PutRtfChar('\''))
					return false;
				if (!PutRtfHexChar(CurChar))
					return false;
				flags = e.ResetUintFlag(ref flags, ROFLAG_NO_FLUSH);
			}
			return true;
		}

		internal bool PutRtfHexChar(char CurChar)
		{
			// Despite the names, lo holds the high nibble and hi the low nibble; the high nibble
			// is written first in lowercase, so 0xB7 gives "b7". Only the low 8 bits are used.
			char lo = (char) ((CurChar & 0xF0) >> 4);
			char hi = (char) ((CurChar & 0x0F));
			char ch;
			bool SaveWritingControl;
			if (lo < 10)
				ch = (char) ('0' + lo);
			else
				ch = (char) ('a' + lo - 10);
			if (!PutRtfChar(ch))
				return false;
			if (hi < 10)
				ch = (char) ('0' + hi);
			else
				ch = (char) ('a' + hi - 10);
			// A break may happen before the pair, but WritingControl blocks one between the two
			// digits.
			SaveWritingControl = WritingControl;
			WritingControl = true;
			if (!PutRtfChar(ch))
				return false;
			WritingControl = SaveWritingControl;
			return true;
		}
		
		/// <summary>
		/// Appends one character: any pending space is written first, and then, outside control
		/// words and NO_FLUSH, a line longer than 80 chars is flushed if it ends in a space, and
		/// one longer than 100 chars is flushed regardless. The new character then starts the next
		/// line.
		/// </summary>
		internal bool PutRtfChar(char CurChar)
		{
			bool IgnoreSlash = e.True((flags & ROFLAG_IGNORE_SLASH));
			if (SpacePending)
			{
				if (text==null)
					text = new char[TextLen + 100];
				else if ((TextLen + 10) >= text.Length)
					text = ReAlloc(text, TextLen + 100);
				text[TextLen] = ' ';
				TextLen++;
				SpacePending = false;
			}
			if (!WritingControl && False(flags & ROFLAG_NO_FLUSH))
			{
				if (TextLen > 80 && text[TextLen - 1] == ' ')
				{
					if (!FlushRtfLine())
						return false;
				}
				else if (TextLen > 100)
				{
					if (!FlushRtfLine())
						return false;
				}
			}

			if (text==null)
				text = new char[TextLen + 100];
			else if ((TextLen + 10) >= text.Length)
				text = ReAlloc(text, TextLen + 100);
				text[TextLen] = CurChar;
				TextLen++;
	
			return true;
		}

		/// <summary>
		/// Moves text plus CR LF into buf; an empty line is a no-op, so no blank lines appear. When
		/// space runs out, BufLen grows by 25% or to exactly what is needed: BufLen 1000, BufIndex
		/// 990 and TextLen 30 need 1030, so BufLen becomes 1250.
		/// </summary>
		internal bool FlushRtfLine()
		{
			int i;
			if (TextLen == 0)
				return true;
			if ((BufIndex + TextLen + 10) > BufLen)
			{
				BufLen = BufLen + (BufLen / 4);		//Increase the buffer by 25%...
				if (BufLen < (BufIndex + TextLen + 10))	//If that is not enough...then just increase by the TextLen..
					BufLen = (BufIndex + TextLen + 10);
				buf = ReAlloc(buf, BufLen + 1);
			}
			text[TextLen] = '\r';
			TextLen++;
			text[TextLen] = '\n';
			TextLen++;
			
			for (i = 0; i < TextLen; i++)
				buf[BufIndex + i] = text[i];
			BufIndex = BufIndex + TextLen;
			TextLen = 0;
			SpacePending = false;
			return true;
		}

		/// <summary>
		/// Converts a masked bit test to bool: any nonzero value is true.
		/// </summary>
		internal bool True(int val)
		{
			return (val!=0);
		}

		internal bool False(int val)
		{
			return (val==0);
		}

		/// <summary>
		/// Copies min(count, OldObj.Length) elements into a new array, so a smaller count
		/// truncates.
		/// </summary>
		internal char[] ReAlloc(char[] OldObj, int count)
		{
			char[] NewObj = new char[count];
			for (int i=0; i<count && i<OldObj.Length; i++)
				NewObj[i]=OldObj[i];
			return NewObj;
		}

	}
}
