/*
 * Checks that style items are written to the style sheet and applied by id, and that a style sheet
 * is refused once text has begun.
 */
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 10: the style sheet and the styles that text takes from it.</summary>
	public class StyleSheetTests
	{
		[Fact]
		public void StyleSheetItemsAndTheirUse()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgBeginStyleSheet();
			// True makes a paragraph style (\s1) and false a character style (\cs2); a size of 16
			// is written in half points as \fs32.
			rcn.RcgBeginStyleItem(true, 1, "Heading");
			rcn.RcgTextFont("Arial", 16, Rcn.RCG_BOLD, true);
			rcn.RcgEndStyleItem();
			rcn.RcgBeginStyleItem(false, 2, "Strong");
			rcn.RcgTextFont(null, 0, Rcn.RCG_ITALIC, true);
			rcn.RcgEndStyleItem();
			rcn.RcgEndStyleSheet();
			rcn.RcgParaStyleId(1);
			rcn.RcgCharStyleId(2);
			rcn.RcgInsertText("T");

			Assert.Contains("{\\stylesheet\r\n{\\s1\\f0\\fs32\\b Heading;}\r\n{\\cs2\\i Strong;}\r\n}\r\n\\sectd\\s1\\cs2 T", rcn.RcgGetData());
		}

		[Fact]
		public void StyleSheetAfterTextIsRefused()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInsertText("x");
			rcn.RcgSetFlags(true, Rcn.RFLAG_RETURN_MSG_ID);

			Assert.False(rcn.RcgBeginStyleSheet());
			Assert.Equal(Rcn.RMSG_NOT_IN_TEXT, rcn.RcgGetLastMessage(out string message, out string function));
			Assert.DoesNotContain("stylesheet", rcn.RcgGetData());
		}
	}
}
