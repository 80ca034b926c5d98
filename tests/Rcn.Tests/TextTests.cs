/*
 * Checks character formatting: font and colour tables with one entry for each distinct font and
 * colour, size and style controls written before their text, escaping of special characters, and
 * refusal of a font change inside a script style.
 */
using System.Drawing;
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 2: text and character formatting.</summary>
	public class TextTests
	{
		[Fact]
		public void FontsColoursAndStylesAreWrittenBeforeTheirText()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgTextFont("Arial", 12, Rcn.RCG_BOLD | Rcn.RCG_ITALIC, true);
			rcn.RcgTextColor(Color.Red, true);
			rcn.RcgInsertText("A");
			// Sizes are written in half points, so 12 gives \fs24, while -20 gives \fs20; false
			// turns bold off with \b0 and applies the colour as a highlight.
			rcn.RcgTextFont("Courier New", -20, Rcn.RCG_BOLD, false);
			rcn.RcgTextColor(Color.Blue, false);
			rcn.RcgInsertText("B");
			// Green is the third colour, so its index is 2.
			Assert.Equal(2, rcn.AddToColorTable(Color.Green));
			rcn.RcgResetTextProp();
			rcn.RcgBeginScriptStyle(true);
			rcn.RcgInsertText("2");
			rcn.RcgEndScriptStyle();

			string rtf = rcn.RcgGetData();
			Assert.Contains(@"{\fonttbl{\f0 \fswiss Arial;}{\f1 \fmodern Courier New;}}", rtf);
			Assert.Contains(@"{\colortbl\red255\green0\blue0;\red0\green0\blue255;" + "\r\n" + @"\red0\green128\blue0;}", rtf);
			Assert.Contains(@"\f0\fs24\b\i\cf0 A\f1\fs20\b0\highlight1 B\plain{\super 2}", rtf);
		}

		[Fact]
		public void SpecialCharactersAreEscaped()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInsertText("a\\b{c}\td\fe\u00e9\u20acx\r\ny");

			Assert.Contains(@"a\\b\{c\}\tab d\page e\'e9\u8364 x\par" + "\r\ny", rcn.RcgGetData());
		}

		[Fact]
		public void StyleBitsSwitchOnAndOffWithoutFontOrSize()
		{
			Rcn rcn = Boxes.NewRcn();
			int style = Rcn.RCG_ULINE | Rcn.RCG_HIDDEN | Rcn.RCG_SUPSCR;
			// A null font with size 0 changes only the style bits.
			rcn.RcgTextFont(null, 0, style, true);
			rcn.RcgInsertText("on");
			rcn.RcgTextFont(null, 0, style, false);
			rcn.RcgInsertText("off");

			Assert.Contains(@"\ul\v\up6 on\ul0\v0\up0 off", rcn.RcgGetData());
		}

		[Fact]
		public void FontOrColourUsedTwiceHasOneEntryAndTablesGrowPastTen()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgTextFont("Arial", 0, 0, true);
			// Font names match regardless of case, but a different character set makes a new
			// entry; one colour used as both text and highlight keeps index 0.
			rcn.RcgTextFont("ARIAL", 0, 0, true);
			rcn.RcgTextFont2("Arial", 0, 0, 238, true);
			rcn.RcgTextColor(Color.Red, true);
			rcn.RcgTextColor(Color.Red, false);
			// Eleven more fonts and colours take f2 to f12 and colour indexes 1 to 11.
			for (int i = 0; i < 11; i++)
			{
				rcn.RcgTextFont("Face" + i, 0, 0, true);
				rcn.RcgTextColor(Color.FromArgb(i, 0, 0), true);
			}

			string rtf = rcn.RcgGetData();
			Assert.Contains(@"\f0\f0\f1\cf0\highlight0\f2\cf1", rtf);
			Assert.Contains(@"{\f0 \fswiss Arial;}{\f1 \fswiss \fcharset238 Arial;}", rtf);
			Assert.Contains(@"{\f12 Face10;}}", rtf);
			Assert.Contains(@"\red10\green0\blue0;}", rtf);
			Assert.EndsWith(@"\f12\cf11}", rtf);
		}

		[Fact]
		public void FontChangeInsideScriptStyleIsRefused()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgSetFlags(true, Rcn.RFLAG_RETURN_MSG_ID);
			rcn.RcgBeginScriptStyle(false);

			Assert.False(rcn.RcgTextFont("Arial", 10, 0, true));
			Assert.Equal(Rcn.RMSG_TEMP, rcn.RcgGetLastMessage(out string message, out string function));
			Assert.Equal("RcgTextFont", function);
			Assert.StartsWith("This function is valid only if one of the following", message);
			Assert.DoesNotContain("Arial", rcn.RcgGetData());
		}
	}
}
