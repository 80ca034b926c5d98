/*
 * Checks the paragraph controls written for alignment, spacing, indents, shading, tab stops,
 * borders, bullets and numbering, and that a reset starts the next paragraph with \pard.
 */
using System.Drawing;
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 3: paragraph formatting.</summary>
	public class ParagraphTests
	{
		[Fact]
		public void ParagraphPropertiesAreWrittenAndReset()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgParaFlags(Rcn.RCG_CENTER | Rcn.RCG_DOUBLE_SPACE | Rcn.RCG_PARA_KEEP | Rcn.RCG_PARA_KEEP_NEXT | Rcn.RCG_PARA_WIDOW);
			// A value of -1 leaves a setting out, here the right indent, so no \ri is written,
			// while 720 and -360 give \li720 and \fi-360.
			rcn.RcgParaIndent(720, -1, -360);
			rcn.RcgParaSpace(120, 240, -1);
			// A shade of 20 comes out as \shading2000; the second call passes -1 to keep that
			// shade and sets the colour, which as the first table entry gives \cbpat0.
			rcn.RcgParaShadeColor(20, Color.Empty);
			rcn.RcgParaShadeColor(-1, Color.Yellow);
			rcn.RcgParaTabStop(Rcn.TAB_RIGHT, 5000, Rcn.TAB_DOT);
			rcn.RcgInsertText("P\r\n");
			rcn.RcgResetParaProp();
			rcn.RcgInsertText("Q");

			string rtf = rcn.RcgGetData();
			Assert.Contains(@"\sectd\qc\sl480\slmult1\keep\keepn\widctlpar\li720\fi-360\sb120\sa240", rtf);
			Assert.Contains(@"\shading2000\cbpat0\tqr\tldot\tx5000", rtf);
			Assert.Contains(@"{\colortbl\red255\green255\blue0;}", rtf);
			Assert.Contains(@"\pard Q", rtf);
			Assert.DoesNotContain(@"\ri", rtf);
			Assert.DoesNotContain(@"\sl-1", rtf);
		}

		[Fact]
		public void AlignmentTakesRightOverCentreOverJustify()
		{
			Rcn rcn = Boxes.NewRcn();
			// With several alignment bits set, right wins over centre and centre wins over
			// justify; no bits give \ql.
			rcn.RcgParaFlags(Rcn.RCG_RIGHT | Rcn.RCG_CENTER | Rcn.RCG_JUSTIFY);
			rcn.RcgInsertText("1");
			rcn.RcgParaFlags(Rcn.RCG_CENTER | Rcn.RCG_JUSTIFY);
			rcn.RcgInsertText("2");
			rcn.RcgParaFlags(Rcn.RCG_JUSTIFY | Rcn.RCG_LEFT);
			rcn.RcgInsertText("3");
			rcn.RcgParaFlags(0);
			rcn.RcgInsertText("4");

			Assert.Contains(@"\qr 1\qc 2\qj 3\ql 4", rcn.RcgGetData());
		}

		[Fact]
		public void BoxBorderDiffersFromSingleSides()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgParaFlags(Rcn.RCG_PARA_BOX | Rcn.RCG_BOX_DOUBLE);
			rcn.RcgInsertText("boxed");
			// Single sides each get their own border, and the thick bit writes a width of 30 on
			// each one.
			rcn.RcgParaFlags(Rcn.RCG_BOX_TOP | Rcn.RCG_BOX_LEFT | Rcn.RCG_BOX_THICK);
			rcn.RcgInsertText("sides");

			Assert.Contains(@"\ql\box\brdrdb boxed\ql\brdrt\brdrw30\brdrs\brdrl\brdrw30\brdrs sides", rcn.RcgGetData().Replace("\r\n", ""));
		}

		[Fact]
		public void BulletsAndNumberingKinds()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgParaBullet(true, Rcn.BLT_ROUND, 0, 0, null, null, 0);
			rcn.RcgParaBullet(true, Rcn.BLT_4_DIAMONDS, 0, 0, null, null, 0);
			// Level 2, starting at 3, in upper Roman, with text before and after; a last argument
			// of 1 gives a continuation level instead.
			rcn.RcgParaBullet(false, Rcn.NBR_UPR_ROMAN, 2, 3, "(", ")", 0);
			rcn.RcgParaBullet(false, Rcn.NBR_DEC, 0, 1, null, ".", 1);

			string rtf = rcn.RcgGetData().Replace("\r\n", "");
			Assert.Contains(@"{\fonttbl{\f0 Symbol;}{\f1 Wingdings;}}", rtf);
			Assert.Contains(@"{\pntext\pard\plain\f1\fs20 \'b7\tab}{\*\pn\pnlvlblt\pnhang\pnf0{\pntxtb \'b7}}", rtf);
			Assert.Contains(@"{\*\pn\pnlvlblt\pnhang\pnf1{\pntxtb \'76}}", rtf);
			Assert.Contains(@"{\*\pn\pnlvl2\pnstart3\pnucrm\pnhang{\pntxtb (}{\pntxta )}}", rtf);
			Assert.Contains(@"{\*\pn\pnlvlcont\pnstart1\pndec\pnhang{\pntxta .}}", rtf);
		}
	}
}
