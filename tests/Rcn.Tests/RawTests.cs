/*
 * Checks raw RTF, groups and single control words.
 */
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 11: raw RTF, groups and single control words.</summary>
	public class RawTests
	{
		[Fact]
		public void RawTextGroupsAndControls()
		{
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInsertRaw(@"{\*\raw {data}}");
			rcn.RcgBeginGroup("mydest", true);
			rcn.RcgInsertControl("val", true, 7);
			rcn.RcgInsertControl("flag", false, 7);
			rcn.RcgEndGroup();
			rcn.RcgBeginGroup("grp", false);
			rcn.RcgEndGroup();

			// True marks a group as a \* destination; a control word carries its value only when
			// asked to, so flag loses the 7.
			Assert.Contains("{\\*\\raw {data}}{\\*\\mydest\\val7\\flag}\r\n{\\grp}\r\n", rcn.RcgGetData());
		}
	}
}
