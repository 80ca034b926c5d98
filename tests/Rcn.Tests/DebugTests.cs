/*
 * Checks that debug printing shows its text in a message box when no debug viewer is running, and
 * that log printing appends a line to a file.
 */
using System.IO;
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 14: debug output.</summary>
	public class DebugTests
	{
		[Fact]
		public void DebugTextShowsInABoxWithoutADebugViewer()
		{
			Rcn rcn = Boxes.NewRcn();

			var boxes = Boxes.Run(() =>
			{
				Assert.True(rcn.OurPrintf("value", 42, null));
				Assert.True(Rcn.StcPrintf("static"));
			});
			// Arguments are joined with single spaces, a null prints as "null object", and each
			// box has an empty caption.
			Assert.Equal(new[] { ("", "value 42 null object"), ("", "static") }, boxes);
		}

		[Fact]
		public void LogPrintfAppendsATimeStampedLine()
		{
			Rcn rcn = Boxes.NewRcn();
			string log = "c:\\temp\\hrn.log";
			// Counting the existing lines first keeps the check valid whatever the log already
			// holds.
			int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

			Assert.True(rcn.LogPrintf("logged", 7));
			string[] lines = File.ReadAllLines(log);
			Assert.Equal(before + 1, lines.Length);
			Assert.Matches(@"^\S.* --> logged 7$", lines[lines.Length - 1]);
		}
	}
}
