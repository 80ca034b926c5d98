/*
 * Checks how calls made out of order are refused. By default the refusal is a message box
 * captioned with the function name. With the return-message flag set, it is a code, a text and a
 * function name kept for RcgGetLastMessage.
 */
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 12: call order checking and its messages.</summary>
	public class SequenceTests
	{
		[Fact]
		public void CallOutOfOrderShowsItsMessage()
		{
			Rcn rcn = Boxes.NewRcn();
			bool done = true;

			var boxes = Boxes.Run(() => done = rcn.RcgEndHdrFtr());
			Assert.False(done);
			var box = Assert.Single(boxes);
			Assert.Equal("RcgEndHdrFtr", box.Caption);
			Assert.Equal("This function is valid only if one of the following function(s) has been already called:\n\n"
				+ "RcgBeginHdrFtr()       Begin Header/Footer.", box.Text);
		}

		[Fact]
		public void ReturnMessageFlagLeavesCodeAndTextInsteadOfABox()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInitSect();
			rcn.RcgSetFlags(true, Rcn.RFLAG_RETURN_MSG_ID);
			string message, function;

			// The second RcgInitSect is refused without a box because the flag is set.
			var boxes = Boxes.Run(() => Assert.False(rcn.RcgInitSect()));
			Assert.Empty(boxes);
			Assert.Equal(Rcn.RMSG_IN_INIT_SECT, rcn.RcgGetLastMessage(out message, out function));
			Assert.Equal("RcgInitSect() already called", message);
			Assert.Equal("RcgInitSect", function);
			// Resetting puts the code back to RMSG_NO_ERROR.
			rcn.RcgResetLastMessage();
			Assert.Equal(Rcn.RMSG_NO_ERROR, rcn.RcgGetLastMessage(out message, out function));
			Assert.Equal("No User Error", message);

			// Clearing the flag brings the boxes back.
			Assert.Equal(0, rcn.RcgSetFlags(false, Rcn.RFLAG_RETURN_MSG_ID));
			boxes = Boxes.Run(() => rcn.RcgInitSect());
			Assert.Equal(("RcgInitSect", "RcgInitSect() already called"), Assert.Single(boxes));
		}

		[Fact]
		public void TextCallsBeginTheSectionByThemselves()
		{
			Rcn rcn = Boxes.NewRcn();
			// Inserting text begins the section by itself, so a later RcgInitSect counts as coming
			// after RcgBeginSectText.
			rcn.RcgInsertText("first");
			rcn.RcgSetFlags(true, Rcn.RFLAG_RETURN_MSG_ID);

			Assert.False(rcn.RcgInitSect());
			Assert.Equal(Rcn.RMSG_NOT_IN_TEXT, rcn.RcgGetLastMessage(out string message, out string function));
			Assert.Equal("This function not allowed after calling RcgBeginSectText()", message);
			Assert.EndsWith(@"\ansi\ftnbj\sectd first}", rcn.RcgGetData());
		}
	}
}
