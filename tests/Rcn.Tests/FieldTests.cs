/*
 * Checks the RTF written for footnotes, bookmarks, merge fields, hyperlinks and table-of-contents
 * fields, including marker text, level limits, empty names and calls made out of order.
 */
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 6: footnotes, bookmarks and fields.</summary>
	public class FieldTests
	{
		[Fact]
		public void FootnoteBookmarkAndFields()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInsertText("See");
			rcn.RcgInsertFootnote("*", "Note.");
			rcn.RcgInsertBookmark("mark", true);
			rcn.RcgInsertMergeField("Name", "Joe");
			rcn.RcgInsertBookmark("mark", false);
			rcn.RcgInsertHyperlink("site", false, "http://www.example.org/");
			rcn.RcgInsertTocField(2, 4);

			// Line breaks are removed so the checks don't depend on where the output wraps.
			string rtf = rcn.RcgGetData().Replace("\r\n", "");
			Assert.Contains(@"See{{\super *}{\footnote{\super *}Note.}}{\*\bkmkstart mark}", rtf);
			Assert.Contains(@"{\field\fldlock{\fldinst MERGEFIELD Name}{\fldrslt Joe}}{\*\bkmkend mark}", rtf);
			Assert.Contains(@"{\field\fldlock{\fldinst HYPERLINK ""http://www.example.org/""}{\fldrslt site}}", rtf);
			Assert.Contains(@"{\field\fldedit{\fldinst TOC \\o ""2-4"" }{\fldrslt Update this field", rtf);
		}

		[Fact]
		public void FootnoteMarkerKindsAndLocalHyperlink()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInsertFootnote(null, "auto");
			rcn.RcgInsertFootnote("ab", "two");
			rcn.RcgInsertHyperlink("back", true, "mark");

			string rtf = rcn.RcgGetData().Replace("\r\n", "");
			Assert.Contains(@"{{\super\chftn}{\footnote{\super\chftn}auto}}", rtf);
			// A two-character marker is split: its first character stands at the reference, the
			// whole marker leads the footnote, and its second character follows it.
			Assert.Contains(@"{{\super a}{\footnote{\super ab}two}{\super b}}", rtf);
			Assert.Contains(@"{\fldinst HYPERLINK \\l ""mark""}{\fldrslt back}", rtf);
		}

		[Fact]
		public void TocLevelsAreClampedAndEmptyNamesRefused()
		{
			Rcn rcn = Boxes.NewRcn();
			// Levels 0 and 12 are held to 1-9, and a start of 6 above an end of 3 is brought down
			// to give 3-3.
			rcn.RcgInsertTocField(0, 12);
			rcn.RcgInsertTocField(6, 3);

			Assert.False(rcn.RcgInsertMergeField("", "data"));
			Assert.False(rcn.RcgInsertHyperlink("", false, "target"));
			string rtf = rcn.RcgGetData();
			Assert.Contains(@"TOC \\o ""1-9""", rtf);
			Assert.Contains(@"TOC \\o ""3-3""", rtf);
			Assert.DoesNotContain("data", rtf);
			Assert.DoesNotContain("target", rtf);
		}

		[Fact]
		public void HyperlinkOutOfOrderNamesItself()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgBeginStyleSheet();
			rcn.RcgSetFlags(true, Rcn.RFLAG_RETURN_MSG_ID);

			// With the flag set, the refusal leaves its function name in the last message instead
			// of showing a box.
			Assert.False(rcn.RcgInsertHyperlink("site", false, "http://www.example.org/"));
			rcn.RcgGetLastMessage(out _, out string function);
			Assert.Equal("RcgInsertHyperlink", function);
		}
	}
}
