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
	}
}
