/*
 * Checks that a generator's RTF is the same whether read as a string or saved to a file. It also
 * checks that the trial notice appears once over three constructions without stopping the caller,
 * and that the font and colour tables come ahead of the body.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 1: create a generator and get the document out.</summary>
	public class DocumentTests
	{
		[Fact]
		public void DocumentComesOutAsStringAndFileAlike()
		{
			Rcn rcn = Boxes.NewRcn();
			Assert.True(rcn.RcgInsertText("Hello\r\n"));

			string rtf = rcn.RcgGetData();
			Assert.StartsWith(@"{\rtf1", rtf);
			Assert.Contains(@"Hello\par", rtf);
			Assert.EndsWith("}", rtf);

			string file = Path.GetTempFileName();
			Assert.True(rcn.RcgSaveFile(file));
			Assert.Equal(rtf, File.ReadAllText(file));
			File.Delete(file);
		}

		[Fact]
		public void TrialNoticeShowsOnceInThreeConstructionsAndTheCallerGoesOn()
		{
			var boxes = Boxes.Run(() => { for (int i = 0; i < 3; i++) new Rcn(); });

			var notice = Assert.Single(boxes);
			Assert.StartsWith("EVALUATION DAYS REMAINING: ", notice.Caption);
			Assert.Contains("to purchase the product", notice.Text);
		}

		[Fact]
		public void HeaderAndTablesComeFirstAndOpenGroupsAreClosed()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgTextFont("Times New Roman", 0, 0, true);
			rcn.RcgTextColor(Color.FromArgb(1, 2, 3), true);
			rcn.RcgBeginGroup("", false);
			rcn.RcgInsertText("x");

			string rtf = rcn.RcgGetData();
			// A font size of 0 writes no size control, and both tables come before \ansi even
			// though the font and colour were set after construction.
			Assert.StartsWith(@"{\rtf1\uc0 \deff0 {\fonttbl{\f0 \froman Times New Roman;}}{\colortbl\red1\green2\blue3;}\ansi", rtf);
			// The group left open by RcgBeginGroup is closed before the document's final brace.
			Assert.EndsWith("{x}}", rtf);
		}
	}
}
