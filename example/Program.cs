using System;
using System.Drawing;
using CalvoTia.RC;

namespace Example
{
	/// <summary>
	/// Writes a small RTF document (a title, a paragraph and a two-cell table) to the path given
	/// on the command line, then prints that path.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			if(args.Length != 1)
			{
				Console.Error.WriteLine("usage: Example OUTPUT.rtf");
				return(2);
			}

			Rcn rcn = new Rcn();

			rcn.RcgParaFlags(Rcn.RCG_CENTER);
			rcn.RcgTextFont("Arial", 20, Rcn.RCG_BOLD, true);
			rcn.RcgTextColor(Color.DarkBlue, true);
			rcn.RcgInsertText("A Small Document\r\n");
			rcn.RcgResetParaProp();
			rcn.RcgResetTextProp();

			rcn.RcgTextFont("Times New Roman", 12, 0, true);
			rcn.RcgInsertText("This paragraph follows the title. A table of two cells comes next.\r\n");

			rcn.RcgBeginTableRow(0, 0, 0, false, 0);
			rcn.RcgNextCellInfo(3000, Rcn.RCG_VALIGN_TOP, 0, Color.White, 10, 10, 10, 10, 0);
			rcn.RcgNextCellInfo(3000, Rcn.RCG_VALIGN_TOP, 0, Color.LightYellow, 10, 10, 10, 10, 0);
			rcn.RcgBeginCellText();
			rcn.RcgInsertText("First cell");
			rcn.RcgEndCellText();
			rcn.RcgBeginCellText();
			rcn.RcgInsertText("Second cell");
			rcn.RcgEndCellText();
			rcn.RcgEndTableRow();

			if(!rcn.RcgSaveFile(args[0]))
			{
				Console.Error.WriteLine("could not write " + args[0]);
				return(1);
			}

			Console.WriteLine(args[0]);
			return(0);
		}
	}
}
