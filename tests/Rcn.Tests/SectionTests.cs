/*
 * Checks document and section page setup, column and page-number settings, page, column and
 * section breaks, and headers and footers with page fields. It also checks the calls that are
 * refused once text has begun.
 */
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Jobs 4 and 5: sections, page setup, headers and footers.</summary>
	public class SectionTests
	{
		[Fact]
		public void DocumentAndSectionPageSetupAndBreaks()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgPaper(12240, 15840, false);
			// A value of -1 leaves a setting out, so no footer distance is written here.
			rcn.RcgMargin(1800, 1800, 1440, 1440, 720, -1);
			rcn.RcgInitSect();
			rcn.RcgPaper(15840, 12240, true);
			rcn.RcgMargin(1000, -1, -1, -1, -1, 500);
			// Two columns 720 apart, a new page, and page numbers restarting at 5 give
			// \sbkpage\pgnstarts5\pgnrestart\cols2\colsx720.
			rcn.RcgSectInfo(2, 720, true, 5);
			rcn.RcgBeginSectText();
			rcn.RcgInsertText("A");
			rcn.RcgInsertBreak(Rcn.RCG_BREAK_PAGE);
			rcn.RcgInsertText("B");
			rcn.RcgInsertBreak(Rcn.RCG_BREAK_COL);
			rcn.RcgInsertText("C");
			// A section break writes \sect and opens the next section with \sectd.
			rcn.RcgInsertBreak(Rcn.RCG_BREAK_SECT);
			rcn.RcgInsertText("D");

			string rtf = rcn.RcgGetData().Replace("\r\n", "");
			Assert.Contains(@"\paperw12240\paperh15840\margl1800\margr1800\margt1440\margb1440\headery720\sectd", rtf);
			Assert.Contains(@"\sectd\lndscpsxn\pgwsxn15840\pghsxn12240\marglsxn1000\footery500", rtf);
			Assert.Contains(@"\sbkpage\pgnstarts5\pgnrestart\cols2\colsx720 A\page B\column C\sect\sectd D", rtf);
		}

		[Fact]
		public void SectionWithoutNewPageAndPageSetupAfterTextIsRefused()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInitSect();
			// One column writes no \cols, false gives \sbknone, and a start page of 0 gives
			// \pgncont.
			rcn.RcgSectInfo(1, 720, false, 0);
			rcn.RcgInsertText("x");
			rcn.RcgSetFlags(true, Rcn.RFLAG_RETURN_MSG_ID);

			Assert.False(rcn.RcgPaper(100, 100, false));
			Assert.Equal(Rcn.RMSG_NOT_IN_TEXT, rcn.RcgGetLastMessage(out string message, out string function));
			Assert.Equal("RcgPaper", function);
			string rtf = rcn.RcgGetData();
			Assert.Contains(@"\sectd\sbknone\pgncont x", rtf);
			Assert.DoesNotContain(@"\cols", rtf);
			Assert.DoesNotContain(@"\paperw", rtf);
		}

		[Fact]
		public void HeaderAndFooterWithPageFields()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgBeginHdrFtr(Rcn.RCG_HDR);
			rcn.RcgInsertText("Page ");
			// True writes a PAGE field and false a NUMPAGES field, each showing 1 as its result.
			rcn.RcgInsertPageField(true);
			rcn.RcgEndHdrFtr();
			rcn.RcgBeginHdrFtr(Rcn.RCG_FTR);
			rcn.RcgInsertPageField(false);
			rcn.RcgEndHdrFtr();
			rcn.RcgInsertText("Body");

			string rtf = rcn.RcgGetData();
			Assert.Contains(@"{\header Page {\field{\fldinst PAGE}{\fldrslt 1}}}", rtf);
			Assert.Contains(@"{\footer{\field{\fldinst NUMPAGES}{\fldrslt 1}}}", rtf);
			Assert.EndsWith("}\r\nBody}", rtf);
		}

		[Fact]
		public void FirstPageAndFacingKindsAndAnUnknownKindIsRefused()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgBeginHdrFtr(Rcn.RCG_FHDR);
			rcn.RcgEndHdrFtr();
			rcn.RcgBeginHdrFtr(Rcn.RCG_RFTR);
			rcn.RcgEndHdrFtr();

			// An unknown kind is refused; the first-page header brings \titlepg and the right-page
			// footer brings \facingp.
			Assert.False(rcn.RcgBeginHdrFtr(99));
			string rtf = rcn.RcgGetData();
			Assert.Contains(@"\titlepg{\headerf}", rtf);
			Assert.EndsWith(@"\facingp{\footerr}" + "\r\n}", rtf);
		}
	}
}
