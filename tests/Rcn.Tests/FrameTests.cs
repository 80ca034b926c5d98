/*
 * Checks the RTF for positioned frames, text boxes, rectangles and lines, whether they are placed
 * by page or by paragraph, and that a frame is refused inside a text box.
 */
using System.Drawing;
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 8: frames, text boxes and drawn shapes.</summary>
	public class FrameTests
	{
		[Fact]
		public void FrameTextBoxRectangleAndLine()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInsertText("Body");
			rcn.RcgBeginFrame(true, 100, 200, 3000, 1000);
			rcn.RcgInsertText("In frame");
			rcn.RcgEndFrame();
			rcn.RcgBeginTextBox(true, 10, 20, 2000, 500, 1, Color.Yellow, Color.Red, 20, false);
			rcn.RcgInsertText("In box");
			rcn.RcgEndTextBox();
			rcn.RcgDrawRect(false, 0, 0, 1000, 800, 0, Color.White, Color.Black, 0, true);
			rcn.RcgDrawLine(true, 500, 900, 100, 300, 2, Color.Blue, 15);

			string rtf = rcn.RcgGetData().Replace("\r\n", "");
			// The arguments run x, y, width, height, so 100, 200, 3000, 1000 give posx100,
			// posy200, absw3000 and absh1000; true places the frame by page.
			Assert.Contains(@"Body\par{\pvpg\phpg\posx100\posy200\absh1000\absw3000\dxfrtext180\dfrmtxtx180\dfrmtxty0 In frame\par}", rtf);
			// The yellow fill gives fill components 255, 255, 0 and the red line gives 255, 0, 0;
			// a line width of 20 comes out as \dplinew20.
			Assert.Contains(@"{\do\dobypage\dobxpage\dodhgt1\dptxbx\dptxbxmar40{\dptxbxtext In box}\dpx10\dpy20\dpxsize2000\dpysize500"
				+ @"\dplinesolid\dplinecor255\dplinecog0\dplinecob0\dplinew20\dpfillbgcr255\dpfillbgcg255\dpfillbgcb0\dpfillpat1}", rtf);
			Assert.Contains(@"{\do\dobypara\dobxmargin\dprect\dpx0\dpy0\dpxsize1000\dpysize800\dplinehollow\dplinecor0\dplinecog0"
				+ @"\dplinecob0\dplinew0\dpfillbgcr255\dpfillbgcg255\dpfillbgcb255\dpfillpat0}", rtf);
			// A line from (500, 900) to (100, 300) keeps its end points but is boxed from its
			// smaller corner: dpx100, dpy300, and a size of 400 by 600.
			Assert.Contains(@"{\do\dobypage\dobxpage\dodhgt2\dpline\dpptx500\dppty900\dpptx100\dppty300\dpx100\dpy300\dpxsize400"
				+ @"\dpysize600\dplinesolid\dplinecor0\dplinecog0\dplinecob255\dplinew15", rtf);
		}

		[Fact]
		public void ParagraphRelativePlacesAndTextAngle()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgBeginFrame(false, 0, 0, 100, 100);
			rcn.RcgEndFrame();
			rcn.RcgBeginTextBox2(false, 0, 0, 100, 100, 0, Color.White, Color.Black, 0, true, 90);
			rcn.RcgEndTextBox();

			string rtf = rcn.RcgGetData();
			Assert.Contains(@"{\pvpara\phpara\posx0", rtf);
			// An angle of 90 adds \dptxbtlr, and false anchors the box to the paragraph and
			// margin.
			Assert.Contains(@"{\do\dobypara\dobxmargin\dptxbx\dptxbxmar40\dptxbtlr{\dptxbxtext}", rtf);
		}

		[Fact]
		public void FrameInsideTextBoxIsRefused()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgBeginTextBox(true, 0, 0, 100, 100, 0, Color.White, Color.Black, 0, true);

			rcn.RcgSetFlags(true, Rcn.RFLAG_RETURN_MSG_ID);

			Assert.False(rcn.RcgBeginFrame(true, 0, 0, 50, 50));
			rcn.RcgGetLastMessage(out string message, out string function);
			Assert.Equal("RcgBeginFrame", function);
			Assert.DoesNotContain(@"\absw", rcn.RcgGetData());
		}
	}
}
