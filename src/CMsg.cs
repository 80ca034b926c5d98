/*
 * Fills the message table held on an Rcn instance with fixed texts, so a message can be looked up
 * by its numeric index. Building a CMsg does all the work: the constructor replaces chgo.MsgString
 * with a new array of MAX_MSGS entries, blanks every entry, then writes texts at indices 0 through
 * 60. The CMsg object keeps no state of its own; the table lives on the Rcn passed in.
 */
using System;
using System.Windows.Forms;

namespace CalvoTia.RC {
	internal class CMsg {

		// Constructor
		internal CMsg(Rcn chgo) {
			// Any earlier table on chgo is replaced, not extended; MAX_MSGS must be at least 61,
			// or the writes below throw IndexOutOfRangeException.
			chgo.MsgString = new string[chgo.MAX_MSGS];
			// Blanking first means any slot with no text assigned below, such as indices 61 and up
			// when MAX_MSGS is larger, reads as an empty string rather than null.
			for ( int j = 0; j < chgo.MAX_MSGS; j++ )
				chgo.MsgString[j] = "";

			// Index 0 stands for no error; indices 1 through 30 cover file, bitmap, metafile,
			// font, memory and save failures.
			chgo.MsgString[0]	= "No User Error" ;
			chgo.MsgString[1]	= "Invalid Bitmap File"; 
			chgo.MsgString[2]	= "File Does Not Exist, Create a New File?";
			chgo.MsgString[3]	= "Error Creating Device Independent Bitmap!";
			chgo.MsgString[4]	= "Error getting file length";
			chgo.MsgString[5]	= "Could Not Open the File.";
			chgo.MsgString[6]	= "File Read Error"; 
			chgo.MsgString[7]	= "Error in file seek";
			chgo.MsgString[8]	= "Error writing to file";
			chgo.MsgString[9]	= "Error Creating Font";
			chgo.MsgString[10]	= "Unable to select the font.";
			chgo.MsgString[11]	= "Error Initializing the Bitmap";
			chgo.MsgString[12]	= "Could Not Obtain Buffer Lock." ;
			chgo.MsgString[13]	= "Error accessing meta file data";
			chgo.MsgString[14]	= "Invalid Windows Metafile File";
			chgo.MsgString[15]	= "Error copying metafile";
			chgo.MsgString[16]	= "Error creating metafile DC";
			chgo.MsgString[17]	= "Can not Read the Metafile";
			chgo.MsgString[18]	= "Error recreating meta file";
			chgo.MsgString[19]	= "Invalid Picture File Format!";
			chgo.MsgString[20]	= "Can not Open the picture File";
			chgo.MsgString[21]	= "Error reading the picture file";
			chgo.MsgString[22]	= "Line Too Long!";
			chgo.MsgString[23]	= "Ran Out of Memory";
			chgo.MsgString[24]	= "Read aborted";
			chgo.MsgString[25]	= "Replace This String?";
			chgo.MsgString[26]	= "Save not complete!";
			chgo.MsgString[27]	= "Unexpected End of File";
			chgo.MsgString[28]	= "Unable to access the file";
			chgo.MsgString[29]  = "Error accessing enhanced metafile header.";
			chgo.MsgString[30]  = "Error retrieving enhanced metafile data.";

			/* string for initial internal function sequence checking */

			chgo.MsgString[33] = "RcgBeginSectText() already called";
			// Entries 33 to 44 come in pairs: each odd index reports a begin call made twice, and
			// the even index after it forbids other calls once that begin call is made.
			chgo.MsgString[34] = "This function not allowed after calling RcgBeginSectText()";
			chgo.MsgString[35] = "RcgBeginStyleItem() already called";
			chgo.MsgString[36] = "This function not allowed after calling RcgBeginStyleItem()";
			chgo.MsgString[37] = "RcgBeginStylesheet() already called";
			chgo.MsgString[38] = "This function not allowed after calling RcgBeginStylesheet()";
			chgo.MsgString[39] = "RcgBeginTableRow() already called";
			chgo.MsgString[40] = "This function not allowed after calling RcgBeginTableRow()";
			chgo.MsgString[41] = "RcgBeginFrame() already called";
			chgo.MsgString[42] = "This function not allowed after calling RcgBeginFrame()";
			chgo.MsgString[43] = "RcgBeginTextBox() already called";
			chgo.MsgString[44] = "This function not allowed after calling RcgBeginTextBox()";

			// Indices 31 and 32 are set after 33 to 44, but each index is assigned once, so
			// statement order does not change the table.
			chgo.MsgString[31] = "RcgInitSect() already called";
			chgo.MsgString[32] = "This function not allowed between RcgInitSect() and RcgBeginSectText()";

			chgo.MsgString[45] = "RcgBeginHdrFtr() already called";
			chgo.MsgString[46] = "This function not allowed between RcgBeginHdrFtr()";

			chgo.MsgString[47] = "Invalid Function Sequence!";

			chgo.MsgString[48] = "Temporary message";
			
			// Indices 49 to 54 describe table-cell rules, such as matching RcgBeginCellText calls
			// to RcgNextCellInfo calls and having at least one cell per row.
			chgo.MsgString[49] = "RcgBeginCellText() already called";
			chgo.MsgString[50] = "This function not allowed between RcgBeginCellText()";
			chgo.MsgString[51] = "Must call RcgNextCellInfo for all cell in the row before calling a RcgBeginCellText function.";
			chgo.MsgString[52] = "The RcgNextCellInfo function not called for this RcgBeginCellText function.";
			chgo.MsgString[53] = "Must have at least one cell in a table row.";
			chgo.MsgString[54] = "Must call the RcgBeginCellText function as many times as the RcgNextCellInfo function.";
			
			/* strings for clipboard */

			chgo.MsgString[55] = "Clipboard in use by another application";
			chgo.MsgString[56] = "Error retrieving the clipboard data";
			chgo.MsgString[57] = "Clipboard does not contain Specified Formatted Data";

			/* strings for script style */

			chgo.MsgString[58] = "RcgBeginScriptStyle() already called";
			chgo.MsgString[59] = "This function not allowed between RcgBeginScriptStyle() and RcgEndScriptStyle";

			// Index 60 is the highest slot filled here.
			chgo.MsgString[60] = "Number of RcgEndTableRow calls must match with number of RcgBeginTableRow calls.  Too many RcgEndTableRow calls.";

		}

	} //class CMsg

} // namespace CalvoTia.RC
