/*
 * Checks table rows built from RcgBeginTableRow, one RcgNextCellInfo per cell, and
 * RcgBeginCellText and RcgEndCellText pairs closed by RcgEndTableRow. It covers row and cell
 * properties, a table nested in a cell, and cell calls made out of step.
 */
using System.Drawing;
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 7: tables.</summary>
	public class TableTests
	{
		[Fact]
		public void TwoRowsOfTwoCells()
		{
			Rcn rcn = Boxes.NewRcn();
			for (int row = 0; row < 2; row++)
			{
				rcn.RcgBeginTableRow(0, 0, 0, false, 0);
				rcn.RcgNextCellInfo(2000, Rcn.RCG_VALIGN_TOP, 0, Color.White, 0, 0, 0, 0, 0);
				// Widths add up to right edges, so 2000 then 3000 give \cellx2000 and \cellx5000;
				// borders of 10 give \brdrw10 on each side, and zeros write none.
				rcn.RcgNextCellInfo(3000, Rcn.RCG_VALIGN_CTR, 0, Color.White, 10, 10, 10, 10, 0);
				rcn.RcgBeginCellText();
				rcn.RcgInsertText("a" + row);
				rcn.RcgEndCellText();
				rcn.RcgBeginCellText();
				rcn.RcgInsertText("b" + row);
				rcn.RcgEndCellText();
				Assert.True(rcn.RcgEndTableRow());
			}

			string rtf = rcn.RcgGetData();
			string cells = @"{\trowd\trgaph60\trleft0\clvertalt\cellx2000\clvertalc\clbrdrt\brdrs\brdrw10\clbrdrb\brdrs\brdrw10"
				+ @"\clbrdrl\brdrs\brdrw10\clbrdrr\brdrs\brdrw10\cellx5000" + "\r\n";
			Assert.Contains(cells + @"\intbl a0\cell" + "\r\n" + @"\intbl b0\cell" + "\r\n" + @"\row}", rtf);
			Assert.Contains(cells + @"\intbl a1\cell" + "\r\n" + @"\intbl b1\cell" + "\r\n" + @"\row}", rtf);
		}

		[Fact]
		public void RowAndCellPropertiesBordersColoursMergeAndAngle()
		{
			Rcn rcn = Boxes.NewRcn();
			// Left 100, height 400, centred and repeated as a header row, with paddings of 50, 80,
			// 10 and 20 written for left, right, top and bottom.
			rcn.RcgBeginTableRow2(100, 400, Rcn.RCG_CENTER, true, 50, 80, 10, 20);
			// Edges count from the row's left offset, so widths of 1000 give \cellx1100 and
			// \cellx2100; a shade of 25 gives \clshdng2500, and angles of 90 and 270 give
			// \cltxbtlr and \cltxtbrl.
			rcn.RcgNextCellInfo3(1000, Rcn.RCG_VALIGN_BOT, 25, Color.Yellow, 0, 0, 15, 0, Color.Red,
				Rcn.RCG_MRG_ROW_FIRST | Rcn.RCG_MRG_COL_FIRST, 90);
			rcn.RcgNextCellInfo3(1000, 99, 0, Color.White, 0, 0, 0, 0, Color.Black,
				Rcn.RCG_MRG_ROW | Rcn.RCG_MRG_COL, 270);

			string rtf = rcn.RcgGetData();
			Assert.Contains(@"{\trowd\trqc\trpaddl50\trpaddfl3\trpaddr80\trpaddfr3\trpaddt10\trpaddft3\trpaddb20\trpaddfb3"
				+ @"\trleft100\trrh400\trhdr", rtf);
			Assert.Contains(@"\clvertalb\clvmgf\clmgf\clbrdrt\brdrs\brdrw15\brdrcf0\clshdng2500\clcbpat1\cltxbtlr\cellx1100", rtf);
			Assert.Contains(@"\clvertalt\clvmrg\clmrg\cltxtbrl\cellx2100", rtf);
			// Red enters the colour table before yellow, so the border colour is index 0 and the
			// shade colour is index 1.
			Assert.Contains(@"{\colortbl\red255\green0\blue0;\red255\green255\blue0;}", rtf);
		}

		[Fact]
		public void TableNestedInACell()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgBeginTableRow(0, 0, 0, false, 0);
			rcn.RcgNextCellInfo(4000, Rcn.RCG_VALIGN_TOP, 0, Color.White, 0, 0, 0, 0, 0);
			rcn.RcgBeginCellText();
			// A row begun inside cell text is nested: its cells carry \itap2 and \nestcell, and
			// its row properties follow in \nesttableprops ending with \nestrow.
			rcn.RcgBeginTableRow(0, 0, 0, false, 0);
			rcn.RcgNextCellInfo(1500, Rcn.RCG_VALIGN_TOP, 0, Color.White, 0, 0, 0, 0, 0);
			rcn.RcgBeginCellText();
			rcn.RcgInsertText("in");
			rcn.RcgEndCellText();
			Assert.True(rcn.RcgEndTableRow());
			// Text after the nested row goes back into the outer cell, starting with \pard\intbl.
			rcn.RcgInsertText("out");
			rcn.RcgEndCellText();
			Assert.True(rcn.RcgEndTableRow());

			string rtf = rcn.RcgGetData();
			string flat = rtf.Replace("\r\n", "");
			Assert.Contains(@"{\trowd\trgaph60\trleft0\clvertalt\cellx4000\intbl\intbl\itap2 in\nestcell{\nonesttables\par}", flat);
			Assert.Contains(@"{{\*\nesttableprops\trowd\trgaph60\trleft0\clvertalt\cellx1500\nestrow}{\nonesttables\par}}", flat);
			Assert.Contains(@"\pard\intbl" + "\r\nout" + @"\cell" + "\r\n" + @"\row}", rtf);
		}

		[Fact]
		public void CellCallsOutOfStepAreRefused()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgSetFlags(true, Rcn.RFLAG_RETURN_MSG_ID);
			string message, function;
			rcn.RcgBeginTableRow(0, 0, 0, false, 0);

			// With no cell declared yet, cell text is refused with RMSG_CELLX_MISSING.
			Assert.False(rcn.RcgBeginCellText());
			Assert.Equal(Rcn.RMSG_CELLX_MISSING, rcn.RcgGetLastMessage(out message, out function));
			rcn.RcgNextCellInfo(1000, 0, 0, Color.White, 0, 0, 0, 0, 0);
			rcn.RcgNextCellInfo(1000, 0, 0, Color.White, 0, 0, 0, 0, 0);
			// Two cells declared and none filled gives RMSG_NO_CELLS; one filled gives
			// RMSG_LESS_CELLS; a third cell text gives RMSG_NO_MORE_CELLX.
			Assert.False(rcn.RcgEndTableRow());
			Assert.Equal(Rcn.RMSG_NO_CELLS, rcn.RcgGetLastMessage(out message, out function));
			rcn.RcgBeginCellText();
			rcn.RcgEndCellText();
			Assert.False(rcn.RcgEndTableRow());
			Assert.Equal(Rcn.RMSG_LESS_CELLS, rcn.RcgGetLastMessage(out message, out function));
			rcn.RcgBeginCellText();
			rcn.RcgEndCellText();
			Assert.False(rcn.RcgBeginCellText());
			Assert.Equal(Rcn.RMSG_NO_MORE_CELLX, rcn.RcgGetLastMessage(out message, out function));
			Assert.Equal("The RcgNextCellInfo function not called for this RcgBeginCellText function.", message);
			Assert.True(rcn.RcgEndTableRow());
		}
	}
}
