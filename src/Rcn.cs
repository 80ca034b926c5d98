/*
 * Builds an RTF document in memory from a sequence of calls on one Rcn object, then serializes it
 * to a file or a string. Each public Rcg method first calls CheckState, which tests the OFLAG bits
 * in RcgOpFlags against the states the call requires, forbids or opens, and may open a section and
 * its body text on its own. The method then emits control words and groups through the CRtf writer
 * in rtf. Fonts and colors collect in growable tables that RcgSave writes ahead of the buffered
 * body. Nested table rows live on a per-level stack, and static license state shared by all
 * instances is checked during construction.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using CalvoTia.RTF;
using CalvoTia.SSL;

//-----------------------------------------------------------------------------------------

namespace CalvoTia.RC
{
	/// <summary>
	/// Holds one document under construction. The builder state flags, the font and color tables,
	/// the table-row stack and the error state belong to each instance, while the license fields
	/// further down are static and shared by all instances.
	/// </summary>
	public class Rcn
	{
		/// <summary>
		/// One color-table entry. Its array index is the number written after \cf, \highlight,
		/// \cbpat, \clcbpat and \brdrcf.
		/// </summary>
		internal struct StrRtfColor
		{
			internal Color clr;
		};

		/// <summary>
		/// One font-table entry. family holds one of the codes 0x10 to 0x50 chosen in
		/// AddToFontTable, or 0 for none, and CharSet is the GDI character set; RcgSave leaves out
		/// \fcharset when it is 1.
		/// </summary>
		internal struct StrRtfFont
		{
			internal int   family;
			internal int   CharSet;
			internal string name;
		};

		/// <summary>
		/// Stored definition of one table cell. It is kept so that a nested row's cell definitions
		/// can be replayed through WriteCellInfo when RcgEndTableRow writes that row's properties.
		/// </summary>
		internal struct StrTableCell
		{
			internal int width;
			internal int valign;
			internal int shading;
			internal Color BackColor;
			internal int LeftWidth;
			internal int RightWidth;
			internal int TopWidth;
			internal int BotWidth;
			internal Color BorderColor;
			internal int MergeFlags;
			/// <summary>
			/// Only 90 and 270 produce output; any other value leaves the text horizontal.
			/// </summary>
			internal int TextAngle;
 	   };

		/// <summary>
		/// Saved row definition for one nesting level of TableRow. Level 0 is written as soon as
		/// the row begins; deeper levels are written from this copy when the row ends.
		/// </summary>
		internal struct StrTableRow
		{
			internal int indent;
			internal int height;
			internal int just;
			internal bool IsHdr;
			internal int LeftMargin;
			internal int RightMargin;
			internal int TopMargin;
			internal int BotMargin;
			/// <summary>
			/// Number of cells defined through RcgNextCellInfo*, which is also the used length of
			/// TableCell.
			/// </summary>
			internal int CellXCount;
			/// <summary>
			/// Grows by exactly one slot per defined cell, copying the earlier entries into the new
			/// array.
			/// </summary>
			internal StrTableCell[] TableCell;
			/// <summary>
			/// Parent level's count of cells already started. It is saved when a nested row begins
			/// and restored into the instance's CellCount when that nested row ends.
			/// </summary>
			internal int CellCount;

		};

        /// <summary>
        /// Message ids. Each value indexes MsgString and is stored in RcgLastMsg by PrintError; the
        /// text in the RMSG_TEMP slot is overwritten by CheckState with a generated sequence
        /// message.
        /// </summary>
        public const Int32 RMSG_NO_ERROR                         = 0;
        public const Int32 RMSG_BAD_BMP_FILE                     = 1;
            public const Int32 RMSG_CREATE_NEW_FILE              = 2;
            public const Int32 RMSG_ERR_DIB_CREATE               = 3;
            public const Int32 RMSG_ERR_FILE_LENGTH              = 4;
            public const Int32 RMSG_ERR_FILE_OPEN                = 5;
            public const Int32 RMSG_ERR_FILE_READ                = 6;
            public const Int32 RMSG_ERR_FILE_SEEK                = 7;
            public const Int32 RMSG_ERR_FILE_WRITE               = 8;
            public const Int32 RMSG_ERR_FONT_CREATE              = 9;
            public const Int32 RMSG_ERR_FONT_SELECT              = 10;
            public const Int32 RMSG_ERR_INIT_BMP                 = 11;
            public const Int32 RMSG_ERR_MEM_LOCK                 = 12;
            public const Int32 RMSG_ERR_META_ACCESS              = 13;
            public const Int32 RMSG_ERR_META_BAD_FILE            = 14;
            public const Int32 RMSG_ERR_META_COPY                = 15;
            public const Int32 RMSG_ERR_META_CREATE              = 16;
            public const Int32 RMSG_ERR_META_READ                = 17;
            public const Int32 RMSG_ERR_META_RECREATE            = 18;
            public const Int32 RMSG_ERR_PICT_FILE_FMT            = 19;
            public const Int32 RMSG_ERR_PICT_FILE_OPEN           = 20;
            public const Int32 RMSG_ERR_PICT_FILE_READ           = 21;
            public const Int32 RMSG_LINE_TOO_LONG                = 22;
            public const Int32 RMSG_OUT_OF_MEM                   = 23;
            public const Int32 RMSG_READ_ABORTED                 = 24;
            public const Int32 RMSG_REPLACE_STRING               = 25;
            public const Int32 RMSG_SAVE_INCOMPL                 = 26;
            public const Int32 RMSG_UNEXPECTED_EOF               = 27;
            public const Int32 RMSG_ERR_FILE_ACCESS              = 28;
            public const Int32 RMSG_ERR_ENH_META_HDR             = 29;
            public const Int32 RMSG_GET_ENH_META                 = 30;
            public const Int32 RMSG_IN_INIT_SECT                 = 31;
            public const Int32 RMSG_NOT_IN_INIT_SECT             = 32;
        public const Int32 RMSG_IN_TEXT                          = 33;
            public const Int32 RMSG_NOT_IN_TEXT                  = 34;
            public const Int32 RMSG_IN_SSITEM                    = 35;
            public const Int32 RMSG_NOT_IN_SSITEM                = 36;
            public const Int32 RMSG_IN_SS                        = 37;
            public const Int32 RMSG_NOT_IN_SS                    = 38;
            public const Int32 RMSG_IN_TABLE                     = 39;
            public const Int32 RMSG_NOT_IN_TABLE                 = 40;
            public const Int32 RMSG_IN_FRAME                     = 41;
            public const Int32 RMSG_NOT_IN_FRAME                 = 42;
            public const Int32 RMSG_IN_TEXT_BOX                  = 43;
            public const Int32 RMSG_NOT_IN_TEXT_BOX              = 44;
            public const Int32 RMSG_IN_HDR_FTR                   = 45;
            public const Int32 RMSG_NOT_IN_HDR_FTR               = 46;
            public const Int32 RMSG_BAD_SEQ                      = 47;
            public const Int32 RMSG_TEMP                         = 48;
            public const Int32 RMSG_IN_CELL_TEXT                 = 49;
            public const Int32 RMSG_NOT_IN_CELL_TEXT             = 50;
            public const Int32 RMSG_CELLX_MISSING                = 51;
            public const Int32 RMSG_NO_MORE_CELLX                = 52;
            public const Int32 RMSG_NO_CELLS                     = 53;
            public const Int32 RMSG_LESS_CELLS                   = 54;
            public const Int32 RMSG_CLIPBOARD_BUSY               = 55;
            public const Int32 RMSG_CLIPBOARD_NO_DATA            = 56;
            public const Int32 RMSG_CLIPBOARD_NO_FMT             = 57;
            public const Int32 RMSG_IN_SCRIPT                    = 58;
            public const Int32 RMSG_NOT_IN_SCRIPT                = 59;
            public const Int32 RMSG_TABLE_MISMATCH               = 60;
            public const Int32 RMSG_EXPIRED                      = 61;
            public const Int32 RMSG_LICENSE_EXCEEDED             = 62;
            public const Int32 RMSG_BAD_LICENSE_NUMBER           = 63;
            public const Int32 RMSG_BAD_LICENSE_KEY              = 64;
            public const Int32 RMSG_INVALID_SERVER_LICENSE       = 65;
            public const Int32 RMSG_LICENSE_EXPIRED              = 66;

		public const Int32 RCG_MAX_TAB_STOPS = 20;
		/// <summary>
		/// Fallback \trgaph value that WriteTableRow uses when the requested uniform margin is zero
		/// or negative.
		/// </summary>
		public const Int32 CELL_MARGIN = 60;

		/// <summary>
		/// Header and footer kinds for RcgBeginHdrFtr. They are sequential values, not bit flags,
		/// so only one may be passed.
		/// </summary>
		public const int RCG_HDR  		= 0x0001;
		public const int RCG_FHDR 		= 0x0002;
		public const int RCG_LHDR 		= 0x0003;
		public const int RCG_RHDR 		= 0x0004;

		public const int RCG_FTR  		= 0x0005;
		public const int RCG_FFTR 		= 0x0006;
		public const int RCG_LFTR 		= 0x0007;
		public const int RCG_RFTR 		= 0x0008;

		/// <summary>
		/// Character style bits, combined with OR. RCG_FNOTEALL groups the three footnote bits.
		/// </summary>
		public const int RCG_ULINE      = 0x0001;
		public const int RCG_BOLD       = 0x0002;
		public const int RCG_ITALIC     = 0x0004;
		public const int RCG_STRIKE     = 0x0008;
		public const int RCG_SUPSCR     = 0x0010;
		public const int RCG_SUBSCR     = 0x0020;
		public const int RCG_HIDDEN     = 0x0040;
		public const int RCG_PICT       = 0x0080;
		public const int RCG_ULINED     = 0x0100;
		public const int RCG_PROTECT    = 0x0200;
		public const int RCG_FNOTE      = 0x0400;
		public const int RCG_FNOTETEXT  = 0x0800;
		public const int RCG_FNORCGEST   = 0x1000;
		public const int RCG_CHAR_BOX   = 0x2000;
		public const int RCG_HLINK      = 0x4000;
		public const int RCG_CAPS       = 0x00010000;
		public const int RCG_SCAPS      = 0x00020000;
		public const int RCG_FNOTEALL   = (RCG_FNOTE | RCG_FNOTETEXT | RCG_FNORCGEST);

		/// <summary>
		/// Paragraph flags for RcgParaFlags, combined with OR. The alignment bits are tested in the
		/// order right, center, justify, left, so only the first one set takes effect;
		/// WriteTableRow also reads RCG_CENTER and RCG_RIGHT for row justification.
		/// </summary>
		public const int RCG_CENTER        = 0x0001;
		public const int RCG_RIGHT         = 0x0002;
		public const int RCG_DOUBLE_SPACE  = 0x0004;
		public const int RCG_BULLET        = 0x0008;
		public const int RCG_BOX_TOP       = 0x0010;
		public const int RCG_BOX_BOT       = 0x0020;
		public const int RCG_BOX_LEFT      = 0x0040;
		public const int RCG_BOX_RIGHT     = 0x0080;
		public const int RCG_BOX_DOUBLE    = 0x0100;
		public const int RCG_BOX_THICK     = 0x0200;
		public const int RCG_BOX_ATTRIB   = (RCG_BOX_TOP | RCG_BOX_BOT | RCG_BOX_LEFT | RCG_BOX_RIGHT | RCG_BOX_DOUBLE | RCG_BOX_THICK);
		public const int RCG_LEFT          = 0x0400;
		public const int RCG_JUSTIFY       = 0x0800;
		public const int RCG_PAGE_HDR      = 0x1000;
		public const int RCG_PAGE_FTR      = 0x2000;
		public const int RCG_PAGE_HDR_FTR  = (RCG_PAGE_HDR | RCG_PAGE_FTR);
		public const int RCG_PARA_KEEP     = 0x4000;
		public const int RCG_PARA_KEEP_NEXT= 0x8000;
		public const int RCG_PARA_WIDOW    = 0x10000;
		public const int RCG_PARA_BOX      = (RCG_BOX_TOP | RCG_BOX_BOT | RCG_BOX_LEFT | RCG_BOX_RIGHT);

		/// <summary>
		/// Vertical alignment values for table cells; WriteCellInfo turns any other value into
		/// RCG_VALIGN_TOP.
		/// </summary>
		public const int RCG_VALIGN_TOP  = 0;
		public const int RCG_VALIGN_CTR  = 1;
		public const int RCG_VALIGN_BOT  = 2;

		/// <summary>
		/// Cell merge bits. The ROW pair writes vertical merge words and the COL pair writes
		/// horizontal ones; within each pair the FIRST bit wins if both are set.
		/// </summary>
		public const int RCG_MRG_COL_FIRST = 0x0001;
		public const int RCG_MRG_COL       = 0x0002;
		public const int RCG_MRG_ROW_FIRST = 0x0004;
		public const int RCG_MRG_ROW       = 0x0008;

		public const int PAGE_CHAR   = 12;     /* form feed char       */
		public const int NBSPACE_CHAR= 14;     /* non breaking space   */
		public const int LINE_CHAR   = 15;     /* line break char      */
		public const int PARA_CHAR   = 21;     /* paragraph char       */
		public const int COL_CHAR    = 22;     /* column break char    */
		public const int NBDASH_CHAR = 23;     /* non breaking dash    */

		/// <summary>
		/// Break kinds for RcgInsertBreak; any other value makes it return false without output.
		/// </summary>
		public const int RCG_BREAK_SECT = 0;
		public const int RCG_BREAK_COL  = 1;
		public const int RCG_BREAK_PAGE = 2;

		public const int TAB_LEFT    = 0;
		public const int TAB_RIGHT   = 1;
		public const int TAB_CENTER  = 2;
		public const int TAB_DECIMAL = 3;

		public const int TAB_NONE    = 0x0000;
		public const int TAB_DOT     = 0x0001;
		public const int TAB_HYPH    = 0x0002;
		public const int TAB_ULINE   = 0x0004;

		public const int ALIGN_BOT    = 0;
		public const int ALIGN_MIDDLE = 1;
		public const int ALIGN_TOP    = 2;

		public const int PFRAME_NONE  = 0;
		public const int PFRAME_LEFT  = 1;
		public const int PFRAME_RIGHT = 2;
		public const int PFRAME_FLOAT = 3;

		public const int DOB_TEXT_BOX = 1;
		public const int DOB_RECT     = 2;
		public const int DOB_LINE     = 3;

		public const int DOB_LINE_NONE    = 0;
		public const int DOB_LINE_SOLID   = 1;
		public const int DOB_LINE_DOTTED  = 2;

		public const int SSTYPE_CHAR = 1;
		public const int SSTYPE_PARA = 2;

		public const int BASE_PAGE   = 0;
		public const int BASE_MARG   = 1;
		public const int BASE_PARA   = 2;

		public const int RFLAG_RETURN_MSG_ID   = 0x0001;
		public const int RFLAG_FIRST_MSG_ONLY  = 0x0002;

		public const int BLT_ROUND         = 1;
		public const int BLT_DIAMOND       = 2;
		public const int BLT_SQUARE        = 3;
		public const int BLT_HOLLOW_SQUARE = 4;
		public const int BLT_4_DIAMONDS    = 5;
		public const int BLT_ARROW         = 6;
		public const int BLT_CHECK         = 7;

		public const int BLTFLAG_HIDDEN     = 0x0001;

		public const int NBR_DEC             = 0;
		public const int NBR_UPR_ALPHA       = 1;
		public const int NBR_LWR_ALPHA       = 2;
		public const int NBR_UPR_ROMAN       = 3;
		public const int NBR_LWR_ROMAN       = 4;

		public const int PID_LINE            = 0;
		public const int PID_PARA            = 1;
		public const int PID_BULLET          = 2;

		public const int RCG_FILE = 1;
		public const int RCG_BUF = 2;

		/// <summary>
		/// Character codes: tab, escape, and the double quote that RcgInsertTocField puts around
		/// its level range.
		/// </summary>
		internal const int TAB = 9;
		internal const int ESCAPE = 27;
		internal const int QUOTE = 34;

		/// <summary>
		/// RcgBeginFrame writes FRAME_DIST_FROM_TEXT as both \dxfrtext and \dfrmtxtx, and
		/// MIN_FRAME_MARGIN becomes the text box margin. FRAME_DIST_FROM_MARGIN also serves as the
		/// twips-per-inch factor in the MulDiv pixel conversions of the picture methods.
		/// </summary>
		internal const int FRAME_DIST_FROM_TEXT   = 180;      /* 1/8 inch    */
		internal const int FRAME_DIST_FROM_MARGIN = 1440;     /* 1 inch      */
		internal const int MIN_FRAME_MARGIN       = 40;       /* min margin  */
		internal const int FRAME_BORDER_WIDTH     = 15;


		/// <summary>
		/// Builder state bits kept in RcgOpFlags. Begin methods set a bit, the matching end methods
		/// clear it with ResetUintFlag, and CheckState tests the bits to allow or refuse each call.
		/// OFLAG_IN_ANY_TEXT covers every state in which character and paragraph formatting may be
		/// written.
		/// </summary>
		internal const int OFLAG_IN_TEXT          = 0x00001;
		internal const int OFLAG_IN_SSITEM        = 0x00002;
		internal const int OFLAG_IN_SS            = 0x00004;
		internal const int OFLAG_IN_TABLE         = 0x00008;
		internal const int OFLAG_IN_FRAME         = 0x00010;
		internal const int OFLAG_INIT_SECT        = 0x00020;
		internal const int OFLAG_IN_TEXT_BOX      = 0x00040;
		internal const int OFLAG_IN_HDR_FTR       = 0x00080;
		internal const int OFLAG_IN_CELL_TEXT     = 0x00100;
		internal const int OFLAG_MSG_SHOWN        = 0x00200;
		internal const int OFLAG_WRITE_FACINGP    = 0x00400;
		internal const int OFLAG_IN_SCRIPT        = 0x00800;
		internal const int OFLAG_IN_ANY_TEXT      = (OFLAG_IN_TEXT | OFLAG_IN_SSITEM | OFLAG_IN_HDR_FTR | OFLAG_IN_CELL_TEXT);

		/// <summary>
		/// License state is static, so one successful key check applies to every Rcn in the
		/// process. LicenseKey is the pattern CheckEval compares keys against in three fixed
		/// ranges, and also the length that a key read from a file is cut to.
		/// </summary>
		internal static	string LicenseKey      ="XXXXX-XXXXX-XXXXX";
		internal static	bool   eval            = true;
		internal static	bool   expired         = false;
		internal static int    LicenseYYMM     = 0;
		/// <summary>
		/// Evaluation length in days. CheckEval recomputes EvalDaysRemaining as 15 minus the days
		/// since the first recorded run.
		/// </summary>
		internal static	int    EvalDaysRemaining      = 15;
		internal static	int    EvalDaysUsed           = 0;
		/// <summary>
		/// Counts DrawEval calls in evaluation mode. Starting at 5 makes the first call show the
		/// notice, and after that it is shown on every third call.
		/// </summary>
		internal static int    EvalCount       = 5;
		internal static	bool   InIE            = false;

		/// <summary>
		/// Seat-counting state filled by CheckLicenseCount. LicenseCount is the allowed number of
		/// concurrent entries, or -1 when no count applies, and LicensePulseDate records the day
		/// the count was last refreshed.
		/// </summary>
		internal static string LicenseFile = "";
        internal static string LicenseWord = "";
        internal static string LicenseHost = "";
        internal static string MacAddr = "";
        internal static int    LicenseCount = -1;
        internal static DateTime LicensePulseDate = DateTime.Today;
        internal static bool   IsServerLicense = true;
        internal static bool   exceeded = false;
        internal static bool   BadLicNbr = false;
        internal static string LicenseCompany = "";
        internal static string LocalLicFile = "";
        internal static string LicenseWord2 = "";

        /// <summary>
        /// Depth limit of the nested-table stack. CurTblLevel is -1 outside any table and 0 for an
        /// outermost row.
        /// </summary>
        internal const int MaxTblLevels = 20;
        internal int CurTblLevel = -1;
		internal StrTableRow[] TableRow = new StrTableRow[MaxTblLevels];

		/// <summary>
		/// Color and font tables. Each array is allocated one slot larger than its Max* value, and
		/// Total* is the number of entries in use. Entries are never removed, so an index handed
		/// out once stays valid for the rest of the document.
		/// </summary>
		private StrRtfColor[] color;
		internal int TotalColors;
		internal int MaxColors;
		internal StrRtfFont[] font;
		internal int TotalFonts;
        internal int MaxFonts;

        internal int CurCharStyle;
		internal int ParaFrameMargin;
		/// <summary>
		/// Geometry and colors of the open text box. RcgBeginTextBox2 saves them here so that
		/// RcgEndTextBox can write them after the box text.
		/// </summary>
		internal int TextBoxX;
		internal int TextBoxY;
		internal int TextBoxWidth;
		internal int TextBoxHeight;
		internal Color TextBoxFillColor;
		internal Color TextBoxBorderColor;
		internal int TextBoxBorderWidth;
		internal bool TextBoxXparent;
		/// <summary>
		/// Per-row cell bookkeeping for the current level. CellXCount counts the cells defined,
		/// CellCount counts the cells whose text has been started, and CellX is the running right
		/// edge in twips that is written as \cellx.
		/// </summary>
		internal int CellCount;
		internal int CellXCount;
		internal int CellX;
		internal int DlgInt1;

		internal String StyleItemName;
		internal String TempString;
		internal String TempString1;

        /// <summary>
        /// RcgFlags holds option bits from RcgSetFlags; its bit 1 (RFLAG_RETURN_MSG_ID) makes
        /// errors be stored instead of shown in a message box. RcgOpFlags holds the OFLAG_* builder
        /// state.
        /// </summary>
        internal int RcgFlags;
        internal int RcgOpFlags;
        internal int RcgLastMsg = RMSG_NO_ERROR;
        internal string RcgLastDebugMsg;
        internal string RcgLastMsgText;

        /// <summary>
        /// Screen dots per inch, used to turn bitmap pixel sizes into twips.
        /// </summary>
        internal int ScrResX, ScrResY;
		/// <summary>
		/// True when the last output ended a paragraph. Frame, text box, drawing and table starts
		/// write \par first when it is false.
		/// </summary>
		internal bool ParaEnded;
		/// <summary>
		/// Static default that each new instance copies into RcgFlags.
		/// </summary>
		internal static int RcgInitFlags;

		internal CMsg      msg;
		internal CRtf      rtf;
		internal int MAX_MSGS = 200;
		internal bool InServer = false;
		internal string []CustomMsg;
		/// <summary>
		/// Message texts indexed by the RMSG_* ids. PrintError and RcgGetLastMessage read it, and
		/// CheckState writes the RMSG_TEMP slot.
		/// </summary>
		internal string[] MsgString;

        //-----------------------------------------------------------------------------------------
        [Description("Control to be hosted in a server app")]
        [Category("Operating Mode")]
        public bool InWebServer
        {
            get
            {
                return InServer;
            }
            // DrawEval reads InServer. During construction DrawEval runs while InServer still
            // holds false, so a value set here only affects later calls to DrawEval.
            set
            {
                InServer = value;
            }
        }

        //-----------------------------------------------------------------------------------------
        public Rcn()
		{
			// DrawEval runs the license and evaluation check first, before RcgFlags is copied from
			// RcgInitFlags, so during that call RcgFlags is still 0.
			CMsg xmsg = new CMsg(this);
			DrawEval();

			// Both tables start with room for 10 entries plus one spare slot. AddToFontTable and
			// AddToColorTable grow them by a quarter when they are full.
			MaxColors = MaxFonts = 10;
			color = new StrRtfColor[MaxColors + 1];
			font = new StrRtfFont[MaxFonts + 1];

			// The screen device context is borrowed only to read the logical pixels per inch, and
			// it is released right away.
			IntPtr hdc = Win32.GetDC(IntPtr.Zero);

			ScrResX = Win32.GetDeviceCaps(hdc, Win32.LOGPIXELSX);
			ScrResY = Win32.GetDeviceCaps(hdc, Win32.LOGPIXELSY);

			Win32.ReleaseDC(IntPtr.Zero, hdc);
			ParaEnded = true;

            RcgFlags = RcgInitFlags;

            InServer = false;
			// Created last; every Rcg output method writes through it.
			rtf = new CRtf(this);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertPictFile(String file, int width, int height, bool linked)
		{
			int xsiz = 0, ysiz = 0, filelen;
			Image image;
			bool status = false;
			Guid ImgFmt;

			// Pictures may go anywhere text formatting is allowed. A linked picture is handed over
			// by path and size only, and the file is not opened here.
			if(!CheckState("RcgInsertPictFile", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);
			if(linked) return(rtf.WriteRtfLinkedPicture(file, width, height));

			// A file that cannot be loaded as an image makes the call fail with no output and no
			// message.
			try
			{
				image = Image.FromFile(file);
			}
			catch(Exception e)
			{
				return(false);
			}

			// The format comes from the decoded image, not from the file name's extension.
			ImgFmt = image.RawFormat.Guid;

			if(ImgFmt == ImageFormat.Wmf.Guid || ImgFmt == ImageFormat.Emf.Guid)
			{
				bool WmfSizeSet = false;
				// For metafiles the header is read straight from the file to find the picture's
				// size in twips.
				BinaryReader br = new BinaryReader(File.OpenRead(file));
				UInt32 sig = br.ReadUInt32();

				// When the first four bytes match this signature, the header continues with a
				// 16-bit field that is skipped, the corners of the bounding box, and the units per
				// inch. Example: a box from 0,0 to 2880,1440 at 1440 units per inch gives 2880 by
				// 1440 twips; at 576 units per inch, a width of 1152 gives 1152 * 1440 / 576 =
				// 2880.
				if(sig == 0x9ac6cdd7)
				{
					short Inch;
					int  xdiff, ydiff;
					int x1, y1, x2, y2;

					br.ReadUInt16();
					x1 = (int)br.ReadInt16();
					y1 = (int)br.ReadInt16();
					x2 = (int)br.ReadInt16();
					y2 = (int)br.ReadInt16();
					Inch   = br.ReadInt16();

					xdiff = x2 - x1;
					ydiff = y2 - y1;

					// A zero or negative units-per-inch leaves WmfSizeSet false, so the size comes
					// from the image instead of a division by that value.
					if(Inch > 0)
					{
						xsiz = (int)(xdiff * 1440f / Inch);
						ysiz = (int)(ydiff * 1440f / Inch);
						WmfSizeSet = true;
					}
				}

				br.Close();

				if(!WmfSizeSet)
				{
					// Fallback: pixels are scaled by the image's own resolution. For example, 800
					// pixels at 96 dpi become 800 * 1440 / 96 = 12000 twips.
					xsiz = (int)(image.Width  * 1440 / image.HorizontalResolution);
					ysiz = (int)(image.Height * 1440 / image.VerticalResolution);
				}
			}
			else
			{
				// Bitmaps are sized from the screen resolution, not from the dpi stored in the
				// image, and MulDiv rounds the result. Example: 200 pixels on a 96-dpi screen give
				// 200 * 1440 / 96 = 3000 twips.
				ysiz = MulDiv(image.Height, FRAME_DIST_FROM_MARGIN, ScrResY);
                xsiz = MulDiv(image.Width, FRAME_DIST_FROM_MARGIN, ScrResX);
			}

			// A width or height below 1 means the natural size just computed is used. The natural
			// size is always passed to the writer alongside the requested one.
			if(width  < 1) width  = xsiz;
			if(height < 1) height = ysiz;

			// The whole file is read again as raw bytes, and these bytes, not a re-encoding, are
			// handed to the writer.
			byte[] buf = FileToByteArray(file, out filelen);

			// Dispatch by the detected format. WMF and EMF each have their own writer, and every
			// other format goes to WriteRtfOrigImage together with the image and its format id.
			if(ImgFmt == ImageFormat.Wmf.Guid)
				status = rtf.WriteRtfMetafile(buf, width, height, xsiz, ysiz);
			else if(ImgFmt == ImageFormat.Emf.Guid)
				status = rtf.WriteRtfEnhMetafile(buf, width, height, xsiz, ysiz);
			else
				status = rtf.WriteRtfOrigImage(image, ImgFmt, buf, width, height, xsiz, ysiz);

			// The image stays open until the bytes have been read and passed on.
			image.Dispose();
			return(status);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertImage(Image image, int width, int height)
		{
			int xsiz = 0, ysiz = 0, filelen;
			bool status = false;
			Guid ImgFmt;

			if(!CheckState("RcgInsertImage", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);

			ImgFmt = image.RawFormat.Guid;

			// Metafile images are sized from their own resolution and bitmaps from the screen's,
			// as in RcgInsertPictFile. No file header is read, since only the Image is available.
			if(ImgFmt == ImageFormat.Wmf.Guid || ImgFmt == ImageFormat.Emf.Guid)
			{
				xsiz = (int)(image.Width  * 1440 / image.HorizontalResolution);
				ysiz = (int)(image.Height * 1440 / image.VerticalResolution);
			}
			else
			{
				ysiz = MulDiv(image.Height, FRAME_DIST_FROM_MARGIN, ScrResY);
				xsiz = MulDiv(image.Width,  FRAME_DIST_FROM_MARGIN, ScrResX);
			}

			if(width  < 1) width  = xsiz;
			if(height < 1) height = ysiz;

            //-------------------------------------
			// Save image in Memory
			MemoryStream m = new MemoryStream();
	        // Every image is re-encoded as PNG in memory; if encoding throws, the call fails
	        // without output.
	        try
            {
			    image.Save(m, ImageFormat.Png);
            }
            catch(Exception e)
            {
                return(false);
            }

			byte[] buf = m.ToArray();
			// ImgFmt is set to PNG here, so the WMF and EMF branches below are never taken and
			// every image reaches WriteRtfOrigImage. The sizes computed above still follow the
			// original format.
			ImgFmt = ImageFormat.Png.Guid;

			if(ImgFmt == ImageFormat.Wmf.Guid)
				status = rtf.WriteRtfMetafile(buf, width, height, xsiz, ysiz);
			else if(ImgFmt == ImageFormat.Emf.Guid)
				status = rtf.WriteRtfEnhMetafile(buf, width, height, xsiz, ysiz);
			else
				status = rtf.WriteRtfOrigImage(image, ImgFmt, buf, width, height, xsiz, ysiz);

            m.Close();
            return(status);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgParaFlags(int flags)
		{
			if(!CheckState("RcgParaFlags", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);

            // Only one alignment word is written, chosen in the order right, center, justify,
            // left. When none of the four bits is set, \ql is written as well. Example: RCG_CENTER
            // | RCG_RIGHT writes only \qr.
            if(True(flags & RCG_RIGHT))
			{
				if(!rtf.WriteRtfControl("qr", 0, 0)) return(false);
			}

            else if(True(flags & RCG_CENTER))
			{
				if(!rtf.WriteRtfControl("qc", 0, 0)) return(false);
			}

            else if(True(flags & RCG_JUSTIFY))
			{
				if(!rtf.WriteRtfControl("qj", 0, 0)) return(false);
			}

            else if(True(flags & RCG_LEFT) || False(flags & (RCG_LEFT | RCG_CENTER | RCG_RIGHT | RCG_JUSTIFY)))
			{
				if(!rtf.WriteRtfControl("ql", 0, 0)) return(false);
			}

			// Double spacing is written as line spacing 480 with \slmult1, which is twice the
			// single-line value of 240.
			if(True(flags & RCG_DOUBLE_SPACE))
			{
				if(!rtf.WriteRtfControl("sl", 1, 480)) return(false);
				if(!rtf.WriteRtfControl("slmult", 1, 1)) return(false);
			}

			// Keep, keep-with-next and widow control are independent of each other, and a failed
			// write of any of them stops the call.
			if(True(flags & RCG_PARA_KEEP) && !rtf.WriteRtfControl("keep", 0, 0)) return(false);
			if(True(flags & RCG_PARA_KEEP_NEXT) && !rtf.WriteRtfControl("keepn", 0, 0)) return(false);
			if(True(flags & RCG_PARA_WIDOW) && !rtf.WriteRtfControl("widctlpar", 0, 0)) return(false);
			// Any of the four box-side bits calls the border writer, which receives the full flags
			// value, including the double and thick bits.
			if(True(flags & RCG_PARA_BOX)) rtf.WriteRtfParaBorder(flags);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgParaIndent(int LeftIndent, int RightIndent, int FirstIndent)
        {
			if(!CheckState("RcgParaIndent", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);

			// -1 means the indent is left as it is; any other value, negative ones included, is
			// written. These words only add to the current paragraph properties, which
			// RcgResetParaProp clears.
			if(LeftIndent  != -1 && !rtf.WriteRtfControl("li", 1, LeftIndent)) return(false);
			if(RightIndent != -1 && !rtf.WriteRtfControl("ri", 1, RightIndent)) return(false);
			if(FirstIndent != -1 && !rtf.WriteRtfControl("fi", 1, FirstIndent)) return(false);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgParaSpace(int SpaceBef, int SpaceAft, int SpaceBet)
        {
			if(!CheckState("RcgParaSpace", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);

			// -1 skips a value; SpaceBet is written as a plain \sl without \slmult.
			if(SpaceBef != -1 && !rtf.WriteRtfControl("sb", 1, SpaceBef)) return(false);
			if(SpaceAft != -1 && !rtf.WriteRtfControl("sa", 1, SpaceAft)) return(false);
			if(SpaceBet != -1 && !rtf.WriteRtfControl("sl", 1, SpaceBet)) return(false);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgParaShadeColor(int shade, Color BkColor)
		{
			if(!CheckState("RcgParaShadeColor", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);

			// shade is clamped to 100 and written in hundredths of a percent, so 25 becomes
			// \shading2500. A negative shade switches to a background pattern color instead, which
			// is looked up in the color table or added to it.
			if(shade > 100) shade = 100;

			if(shade >= 0)
			{
				if(!rtf.WriteRtfControl("shading", 1, shade * 100)) return(false);
			}
			else
			{
				int i, idx;

				// Linear search using Color equality. System.Drawing's == also compares whether a
				// color is named, so the same RGB given once as a named Color and once as an
				// unnamed one gets two table entries.
				for (i = 0; i < TotalColors; i++) if(color[i].clr == BkColor) break;
				if(i == TotalColors) idx = AddToColorTable(BkColor); else idx = i;

				if(!rtf.WriteRtfControl("cbpat", 1, idx)) return(false);
			}

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgParaBullet(bool IsBullet, int type, int level, int start, string BefText, string AftText, int flags)
		{
			// This method only validates the state; all bullet and numbering output comes from
			// WriteRtfBullet.
			if(!CheckState("RcgParaBullet", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);
			return(rtf.WriteRtfBullet(IsBullet, type, level, start, BefText, AftText, flags));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgParaTabStop(int type, int pos, int flags)
		{
			if(!CheckState("RcgParaTabStop", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);
			return(rtf.WriteRtfTab(type, pos, flags));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgParaStyleId(int id)
		{
			// The id goes out as \s, with no check that the style sheet defines it.
			if(!CheckState("RcgParaStyleId", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);
			return(rtf.WriteRtfControl("s", 1, id));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgCharStyleId(int id)
		{
			// The id goes out as \cs, with no check that the style sheet defines it.
			if(!CheckState("RcgCharStyleId", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);
			return(rtf.WriteRtfControl("cs", 1, id));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginScriptStyle(bool IsSuperscript)
		{
			// Script styles cannot nest, because IN_SCRIPT is the forbidden state here. The group
			// opened below scopes \super or \sub, so closing the group in RcgEndScriptStyle undoes
			// it.
			if(!CheckState("RcgBeginScriptStyle", 0, OFLAG_IN_ANY_TEXT, OFLAG_IN_SCRIPT)) return(false);

			RcgOpFlags |= OFLAG_IN_SCRIPT;
			if(!rtf.BeginRtfGroup()) return(false);
			return(rtf.WriteRtfControl(IsSuperscript ? "super" : "sub", 0, 0));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgEndScriptStyle()
		{
			// Closes the group opened by RcgBeginScriptStyle. Fonts can be changed again
			// afterwards, since RcgTextFont2 refuses to run while in script state.
			if(!CheckState("RcgEndScriptStyle", 0, OFLAG_IN_SCRIPT, 0)) return(false);
			rtf.EndRtfGroup();
			ResetUintFlag(ref RcgOpFlags, OFLAG_IN_SCRIPT);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertBookmark(string name, bool start)
		{
			// Bookmarks are allowed in body text, headers and footers, and cell text, but not in
			// style sheet items. The output is {\*\bkmkstart name} or {\*\bkmkend name}, and a
			// start and an end with the same name enclose the marked text.
			if(!CheckState("RcgInsertBookmark", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR | OFLAG_IN_CELL_TEXT, 0)) return(false);

			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("*", 0, 0)) return(false);
			if(!rtf.WriteRtfControl((start ? "bkmkstart" : "bkmkend"), 0, 0)) return(false);
			if(!rtf.WriteRtfText(name, name.Length)) return(false);
			if(!rtf.EndRtfGroup()) return(false);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertRaw(string text)
		{
			int i, len;

			// All-zero masks make CheckState accept any state, so raw RTF can be placed anywhere,
			// including outside text.
			if(!CheckState("RcgInsertRaw", 0, 0, 0)) return(false);

			len = text.Length;
			rtf.FlushRtfLine();

			// The buffer grows by a quarter, or to exactly the needed size if a quarter is not
			// enough. Example: with BufLen 1000 and BufIndex 990, 50 more characters fit in 1250,
			// but 400 more need 1390, so 1390 is used; ReAlloc adds one spare slot.
			if((rtf.BufIndex + len) > rtf.BufLen)
			{
				rtf.BufLen = rtf.BufLen + rtf.BufLen / 4;

				if(rtf.BufLen < (rtf.BufIndex + len))
					rtf.BufLen = rtf.BufIndex + len;

				rtf.buf = rtf.ReAlloc(rtf.buf, rtf.BufLen + 1);
			}

			for(i = 0; i < text.Length; i++)
				rtf.buf[rtf.BufIndex + i] = text[i];

			rtf.BufIndex = rtf.BufIndex + len;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertFootnote(string marker, string text)
		{
			string mark;

			if(!CheckState("RcgInsertFootnote", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR | OFLAG_IN_CELL_TEXT, 0)) return(false);

            // A null marker is treated like an empty one, which uses automatic numbering (\chftn)
            // both at the anchor and in the note.
            if(marker == null) marker = "";

			// Output shape: {{\super anchor}{\footnote{\super marker}text}{\super rest}}. The
			// anchor shows only the marker's first character and the note shows the whole marker;
			// the remaining characters are written after the note group. Example: for marker "*a",
			// "*" appears before the note, "a" after it, and "*a" inside it.
			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.BeginRtfGroup()) return(false);

			if(!rtf.WriteRtfControl("super", 0, 0)) return(false);

			if(marker.Length > 0)
			{
				mark = marker.Substring(0, 1);
				rtf.WriteRtfText(mark, 1);
			}
			else
				if(!rtf.WriteRtfControl("chftn", 0, 0)) return(false);

			if(!rtf.EndRtfGroup()) return(false);
			if(!rtf.BeginRtfGroup()) return(false);

			if(!rtf.WriteRtfControl("footnote", 0, 0)) return(false);
			if(!rtf.BeginRtfGroup()) return(false);

			if(!rtf.WriteRtfControl("super", 0, 0)) return(false);

			if(marker.Length > 0)
				rtf.WriteRtfText(marker, marker.Length);
			else
				if(!rtf.WriteRtfControl("chftn", 0, 0)) return(false);

			if(!rtf.EndRtfGroup()) return(false);

			if(!rtf.WriteRtfText(text, text.Length)) return(false);
			if(!rtf.EndRtfGroup()) return(false);

			if(marker.Length > 1)
			{
				if(!rtf.BeginRtfGroup()) return(false);
				if(!rtf.WriteRtfControl("super", 0, 0)) return(false);
				rtf.WriteRtfText(marker.Substring(1), marker.Length - 1);
				if(!rtf.EndRtfGroup()) return(false);
			}

			return(rtf.EndRtfGroup());
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertPageField(bool InsertPageNo)
		{
			if(!CheckState("RcgInsertPageField", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR | OFLAG_IN_CELL_TEXT, 0)) return(false);

			// Writes a field whose instruction is PAGE or NUMPAGES and whose displayed result is
			// the placeholder 1.
			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("field", 0, 0)) return(false);

			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("fldinst", 0, 0)) return(false);

			if(InsertPageNo)
				if(!rtf.WriteRtfText("PAGE", 4)) return(false);

			if(!InsertPageNo)
				if(!rtf.WriteRtfText("NUMPAGES", 8)) return(false);

			if(!rtf.EndRtfGroup()) return(false);
			if(!rtf.BeginRtfGroup()) return(false);

			if(!rtf.WriteRtfControl("fldrslt", 0, 0)) return(false);
			rtf.WriteRtfText("1", 1);

			if(!rtf.EndRtfGroup()) return(false);
			return(rtf.EndRtfGroup());
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertMergeField(string name, string data)
		{
			string mark;

			// Null or empty names are refused before the state check, so no message is shown for
			// them.
			if(name == null || name.Length == 0) return(false);

			if(!CheckState("RcgInsertMergeField", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR | OFLAG_IN_CELL_TEXT, 0)) return(false);

			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("field", 0, 0)) return(false);

			// \fldlock locks the field, so the supplied data stays as its displayed result.
			if(!rtf.WriteRtfControl("fldlock", 0, 0)) return(false);

			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("fldinst", 0, 0)) return(false);

			// The instruction is 'MERGEFIELD ' followed by the name; data, if given, becomes the
			// field result.
			mark = "MERGEFIELD ";
			rtf.WriteRtfText(mark, mark.Length);
			if(!rtf.WriteRtfText(name, name.Length)) return(false);

			if(!rtf.EndRtfGroup()) return(false);
			if(!rtf.BeginRtfGroup()) return(false);

			if(!rtf.WriteRtfControl("fldrslt", 0, 0)) return(false);
			if(data != null && data.Length > 0) rtf.WriteRtfText(data, data.Length);

			if(!rtf.EndRtfGroup()) return(false);
			return(rtf.EndRtfGroup());
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertHyperlink(string LinkText, bool IsLocal, string target)
		{
			string mark;
			string DblQuote = new string('"', 1);

			if(LinkText == null || LinkText.Length == 0) return(false);

			if(!CheckState("RcgInsertHyperlink", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR | OFLAG_IN_CELL_TEXT, 0)) return(false);

			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("field", 0, 0)) return(false);

			if(!rtf.WriteRtfControl("fldlock", 0, 0)) return(false);

			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("fldinst", 0, 0)) return(false);

			mark = "HYPERLINK ";
			// A local target uses the \l switch, which points the link at a bookmark in this
			// document; other targets are quoted as given.
			if(IsLocal)
				mark += ("\\l " + DblQuote + target + DblQuote);
			else
				mark += (DblQuote + target + DblQuote);

			rtf.WriteRtfText(mark, mark.Length);

			if(!rtf.EndRtfGroup()) return(false);
			if(!rtf.BeginRtfGroup()) return(false);

			if(!rtf.WriteRtfControl("fldrslt", 0, 0)) return(false);
			rtf.WriteRtfText(LinkText, LinkText.Length);

			if(!rtf.EndRtfGroup()) return(false);
			return(rtf.EndRtfGroup());
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertTocField(int FirstLevel, int LastLevel)
		{
			string str;
			char DblQuote = (char)QUOTE;

			// Levels are clamped to the range 1 to 9 and then put in order. Example: 0 and 12
			// become 1-9, and 5 and 3 become 3-3 because FirstLevel is lowered to LastLevel.
			if(FirstLevel < 1) FirstLevel = 1;
			if(LastLevel  > 9) LastLevel  = 9;
			if(FirstLevel > LastLevel) FirstLevel = LastLevel;
			if(LastLevel  < FirstLevel) LastLevel = FirstLevel;

			if(!CheckState("RcgInsertTocField", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR | OFLAG_IN_CELL_TEXT, 0)) return(false);

			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("field", 0, 0)) return(false);

			if(!rtf.WriteRtfControl("fldedit", 0, 0)) return(false);

			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("fldinst", 0, 0)) return(false);

			// Example instruction: levels 1 and 3 give TOC \o "1-3" followed by a space.
			str = string.Format("TOC \\o {0}{1}-{2}{3} ", DblQuote, FirstLevel, LastLevel, DblQuote);
			rtf.WriteRtfText(str, str.Length);

			if(!rtf.EndRtfGroup()) return(false);
			if(!rtf.BeginRtfGroup()) return(false);

			if(!rtf.WriteRtfControl("fldrslt", 0, 0)) return(false);
			// The result is a fixed prompt followed by \par inside the result group, which is why
			// ParaEnded is set.
			str = "Update this field to view Table-of-Content.";
			rtf.WriteRtfText(str, str.Length);

			if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
			ParaEnded = true;

			if(!rtf.EndRtfGroup()) return(false);
			return(rtf.EndRtfGroup());
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginHdrFtr(int type)
		{
			// A header or footer can only be opened while a section is being initialized, that is
			// after RcgInitSect and before RcgBeginSectText, and not inside another header or
			// footer.
			if(!CheckState("RcgBeginHdrFtr", OFLAG_IN_HDR_FTR, OFLAG_INIT_SECT, OFLAG_IN_TEXT)) return(false);

			if(type != RCG_HDR && type != RCG_FHDR && type != RCG_LHDR && type != RCG_RHDR &&
			   type != RCG_FTR && type != RCG_FFTR && type != RCG_LFTR && type != RCG_RFTR) return(false);

			if(!rtf.FlushRtfLine()) return(false);
			// First-page variants also turn on \titlepg, and left/right variants turn on \facingp;
			// both are written before the header group opens.
			if(type == RCG_FHDR || type == RCG_FFTR)
				if(!rtf.WriteRtfControl("titlepg", 0, 0)) return(false);

			if(type == RCG_LHDR || type == RCG_RHDR || type == RCG_LFTR || type == RCG_RFTR)
				if(!rtf.WriteRtfControl("facingp", 0, 0)) return(false);

			// The group stays open until RcgEndHdrFtr. Exactly one destination word follows,
			// because the type was validated above.
			rtf.BeginRtfGroup();
			if(type == RCG_HDR)
				if(!rtf.WriteRtfControl("header", 0, 0)) return(false);
			if(type == RCG_FHDR)
				if(!rtf.WriteRtfControl("headerf", 0, 0)) return(false);
			if(type == RCG_LHDR)
				if(!rtf.WriteRtfControl("headerl", 0, 0)) return(false);
			if(type == RCG_RHDR)
				if(!rtf.WriteRtfControl("headerr", 0, 0)) return(false);

			if(type == RCG_FTR)
				if(!rtf.WriteRtfControl("footer", 0, 0)) return(false);
			if(type == RCG_FFTR)
				if(!rtf.WriteRtfControl("footerf", 0, 0)) return(false);
			if(type == RCG_LFTR)
				if(!rtf.WriteRtfControl("footerl", 0, 0)) return(false);
			if(type == RCG_RFTR)
				if(!rtf.WriteRtfControl("footerr", 0, 0)) return(false);

			RcgOpFlags |= OFLAG_IN_HDR_FTR;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgEndHdrFtr()
		{
			if(!CheckState("RcgEndHdrFtr", 0, OFLAG_IN_HDR_FTR, 0)) return(false);

			rtf.EndRtfGroup();
			if(!rtf.FlushRtfLine()) return(false);
			ResetUintFlag(ref RcgOpFlags, OFLAG_IN_HDR_FTR);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginGroup(string name, bool IsDest)
		{
			// There is no state check, so callers may open any group. With IsDest a \* prefix is
			// written, which lets readers that do not know the word skip the group.
			if(!rtf.FlushRtfLine()) return(false);
			rtf.BeginRtfGroup();

			if(IsDest)
				if(!rtf.WriteRtfControl("*", 0, 0)) return(false);

			if(name != null && name.Length > 0)
				if(!rtf.WriteRtfControl(name, 0, 0)) return(false);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgEndGroup()
		{
			// Must be paired with RcgBeginGroup. Nothing checks the balance, and RcgSave closes
			// whatever groups rtf.GroupLevel still counts.
			rtf.EndRtfGroup();
			if(!rtf.FlushRtfLine()) return(false);
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertControl(String name, bool UseParam, long param)
		{
			// Writes one control word without any state check; UseParam decides whether the
			// numeric parameter is appended.
			if(UseParam)
				return(rtf.WriteRtfControl(name, 1, param));
			else
				return(rtf.WriteRtfControl(name, 0, 0));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginFrame(bool PageRelative, int x, int y, int width, int height)
		{
			// Frames need body text or header/footer text, cannot nest, and cannot start inside a
			// table or a text box.
			if(!CheckState("RcgBeginFrame", OFLAG_IN_FRAME, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR, OFLAG_IN_TABLE | OFLAG_IN_TEXT_BOX)) return(false);

			// An open paragraph is ended first, so the frame properties start on a new paragraph.
			if(!ParaEnded)
			{
				if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
				ParaEnded = true;
			}

			if(!rtf.FlushRtfLine()) return(false);

			rtf.BeginRtfGroup();

			// Vertical reference
			if(!rtf.WriteRtfControl(PageRelative ? "pvpg" : "pvpara", 0, 0)) return(false);

			// Horizontal reference
			if(!rtf.WriteRtfControl(PageRelative ? "phpg" : "phpara", 0, 0)) return(false);

			// Position and size are passed through unchanged, in twips. The distance to the
			// surrounding text is fixed at FRAME_DIST_FROM_TEXT horizontally and 0 vertically.
			if(!rtf.WriteRtfControl("posx", 1, x)) return(false);
			if(!rtf.WriteRtfControl("posy", 1, y)) return(false);
			if(!rtf.WriteRtfControl("absh", 1, height)) return(false);
			if(!rtf.WriteRtfControl("absw", 1, width)) return(false);
			if(!rtf.WriteRtfControl("dxfrtext", 1, FRAME_DIST_FROM_TEXT)) return(false);
			if(!rtf.WriteRtfControl("dfrmtxtx", 1, FRAME_DIST_FROM_TEXT)) return(false);
			if(!rtf.WriteRtfControl("dfrmtxty", 1, 0)) return(false);

			RcgOpFlags |= OFLAG_IN_FRAME;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgEndFrame()
		{
			// Any open paragraph in the frame is ended before the group closes, so that paragraph
			// keeps the frame properties.
			if(!CheckState("RcgEndFrame", 0, OFLAG_IN_FRAME, OFLAG_IN_TABLE | OFLAG_IN_TEXT_BOX)) return(false);

			if(!ParaEnded)
			{
				if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
				ParaEnded = true;
			}

			rtf.EndRtfGroup();
			if(!rtf.FlushRtfLine()) return(false);
			ResetUintFlag(ref RcgOpFlags, OFLAG_IN_FRAME);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginTextBox(bool PageRelative, int x, int y, int width, int height, int ZOrder,
			Color FillColor, Color BorderColor, int BorderWidth, bool Xparent)
			{
				// Plain text box with horizontal text (TextAngle 0).
				return(RcgBeginTextBox2(PageRelative, x, y, width, height, ZOrder, FillColor,
					BorderColor, BorderWidth, Xparent, 0));
			}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginTextBox2(bool PageRelative, int x, int y, int width, int height, int ZOrder,
			Color FillColor, Color BorderColor, int BorderWidth, bool Xparent,int TextAngle)
		{
			// Text boxes cannot nest or start inside a table. One group opened below holds the
			// drawing object and a second one holds the box text, so two groups stay open until
			// RcgEndTextBox.
			if(!CheckState("RcgBeginTextBox", OFLAG_IN_TEXT_BOX, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR, OFLAG_IN_TABLE | OFLAG_IN_TEXT_BOX)) return(false);

			if(!ParaEnded)
			{
				if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
				ParaEnded = true;
			}

			if(!rtf.FlushRtfLine()) return(false);

			rtf.BeginRtfGroup();
			if(!rtf.WriteRtfControl("do", 0, 0)) return(false);

			// PageRelative selects page-based anchoring on both axes; otherwise the vertical
			// position is relative to the paragraph and the horizontal one to the margin.
			if(!rtf.WriteRtfControl(PageRelative ? "dobypage" : "dobypara", 0, 0)) return(false);
			if(!rtf.WriteRtfControl(PageRelative ? "dobxpage" : "dobxmargin", 0, 0)) return(false);

			// The Z order is written only when it is positive.
			if(ZOrder > 0 && !rtf.WriteRtfControl("dodhgt", 1, ZOrder)) return(false);

			if(!rtf.WriteRtfControl("dptxbx", 0, 0)) return(false);
			if(!rtf.WriteRtfControl("dptxbxmar", 1, MIN_FRAME_MARGIN)) return(false);

			// 90 and 270 are the only angles that produce output.
			if(TextAngle == 90 && !rtf.WriteRtfControl("dptxbtlr", 0, 0)) return(false);
			if(TextAngle == 270 && !rtf.WriteRtfControl("dptxtbrl", 0, 0)) return(false);
			if(!rtf.BeginRtfGroup()) return(false);
			if(!rtf.WriteRtfControl("dptxbxtext", 0, 0)) return(false);

			// Geometry and colors are kept for RcgEndTextBox, which writes them after the text
			// group has closed.
			TextBoxX = x;
			TextBoxY = y;
			TextBoxWidth = width;
			TextBoxHeight = height;
			TextBoxFillColor = FillColor;
			TextBoxBorderColor = BorderColor;
			TextBoxBorderWidth = BorderWidth;
			TextBoxXparent = Xparent;

			RcgOpFlags |= OFLAG_IN_TEXT_BOX;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgEndTextBox()
		{
			if(!CheckState("RcgEndTextBox", 0, OFLAG_IN_TEXT_BOX, OFLAG_IN_TABLE)) return(false);

			// The text group is closed first. The object properties below belong to the outer
			// drawing-object group, which is closed after them.
			rtf.EndRtfGroup();
			if(!rtf.WriteRtfControl("dpx", 1, TextBoxX)) return(false);
			if(!rtf.WriteRtfControl("dpy", 1, TextBoxY)) return(false);
			if(!rtf.WriteRtfControl("dpxsize", 1, TextBoxWidth)) return(false);
			if(!rtf.WriteRtfControl("dpysize", 1, TextBoxHeight)) return(false);

			// A positive border width writes a solid line; zero or less writes a hollow one. The
			// line color and width are written in both cases.
			if(TextBoxBorderWidth > 0)
			{
				if(!rtf.WriteRtfControl("dplinesolid", 0, 0)) return(false);
			}
			else
			{
				if(!rtf.WriteRtfControl("dplinehollow", 0, 0)) return(false);
			}

			// Colors go out as separate red, green and blue components, not as color-table
			// indices.
			if(!rtf.WriteRtfControl("dplinecor", 1, TextBoxBorderColor.R)) return(false);
			if(!rtf.WriteRtfControl("dplinecog", 1, TextBoxBorderColor.G)) return(false);
			if(!rtf.WriteRtfControl("dplinecob", 1, TextBoxBorderColor.B)) return(false);
			if(!rtf.WriteRtfControl("dplinew", 1, TextBoxBorderWidth)) return(false);

			if(!rtf.WriteRtfControl("dpfillbgcr", 1, TextBoxFillColor.R)) return(false);
			if(!rtf.WriteRtfControl("dpfillbgcg", 1, TextBoxFillColor.G)) return(false);
			if(!rtf.WriteRtfControl("dpfillbgcb", 1, TextBoxFillColor.B)) return(false);
			// Fill pattern 0 leaves the box transparent, and 1 fills it with the fill color.
			if(!rtf.WriteRtfControl("dpfillpat", 1, TextBoxXparent? 0: 1)) return(false);
			rtf.EndRtfGroup();
			if(!rtf.FlushRtfLine()) return(false);
			ResetUintFlag(ref RcgOpFlags, OFLAG_IN_TEXT_BOX);
			// The drawing object counts as the end of a paragraph.
			ParaEnded = true;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgDrawRect(bool PageRelative, int x, int y, int width, int height, int ZOrder,
			Color FillColor, Color BorderColor, int BorderWidth, bool Xparent)
		{
			// Drawing objects need body text or header/footer text and are refused inside tables,
			// frames and text boxes.
			if(!CheckState("RcgDrawRect", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR, OFLAG_IN_TABLE | OFLAG_IN_FRAME | OFLAG_IN_TEXT_BOX)) return(false);

			if(!ParaEnded)
			{
				if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
				ParaEnded = true;
			}

			if(!rtf.FlushRtfLine()) return(false);

			rtf.BeginRtfGroup();
			if(!rtf.WriteRtfControl("do", 0, 0)) return(false);

			if(!rtf.WriteRtfControl(PageRelative ? "dobypage" : "dobypara", 0, 0)) return(false);
			if(!rtf.WriteRtfControl(PageRelative ? "dobxpage" : "dobxmargin", 0, 0)) return(false);

			if(ZOrder > 0 && !rtf.WriteRtfControl("dodhgt", 1, ZOrder)) return(false);

			if(!rtf.WriteRtfControl("dprect", 0, 0)) return(false);
			if(!rtf.WriteRtfControl("dpx", 1, x)) return(false);
			if(!rtf.WriteRtfControl("dpy", 1, y)) return(false);
			if(!rtf.WriteRtfControl("dpxsize", 1, width)) return(false);
			if(!rtf.WriteRtfControl("dpysize", 1, height)) return(false);

			// Same border and fill encoding as RcgEndTextBox, but using the values passed in
			// directly.
			if(BorderWidth > 0)
			{
				if(!rtf.WriteRtfControl("dplinesolid", 0, 0)) return(false);
			}
			else
			{
				if(!rtf.WriteRtfControl("dplinehollow", 0, 0)) return(false);
			}

			if(!rtf.WriteRtfControl("dplinecor", 1, BorderColor.R)) return(false);
			if(!rtf.WriteRtfControl("dplinecog", 1, BorderColor.G)) return(false);
			if(!rtf.WriteRtfControl("dplinecob", 1, BorderColor.B)) return(false);
			if(!rtf.WriteRtfControl("dplinew", 1, BorderWidth)) return(false);

			if(!rtf.WriteRtfControl("dpfillbgcr", 1, FillColor.R)) return(false);
			if(!rtf.WriteRtfControl("dpfillbgcg", 1, FillColor.G)) return(false);
			if(!rtf.WriteRtfControl("dpfillbgcb", 1, FillColor.B)) return(false);
			if(!rtf.WriteRtfControl("dpfillpat", 1, Xparent ? 0 : 1)) return(false);
			rtf.EndRtfGroup();
			if(!rtf.FlushRtfLine()) return(false);

			ParaEnded = true;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgDrawLine(bool PageRelative, int x1, int y1, int x2, int y2, int ZOrder,
			Color  LineColor, int LineWidth)
		{
			// A line has no fill, but the fill words are still written, with white and a solid
			// pattern.
			Color FillColor = Color.White;

			if(!CheckState("RcgDrawLine", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR, OFLAG_IN_TABLE | OFLAG_IN_FRAME | OFLAG_IN_TEXT_BOX)) return(false);

			if(!ParaEnded)
			{
				if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
				ParaEnded = true;
			}

			if(!rtf.FlushRtfLine()) return(false);

			rtf.BeginRtfGroup();
			if(!rtf.WriteRtfControl("do", 0, 0)) return(false);

			if(!rtf.WriteRtfControl(PageRelative ? "dobypage" : "dobypara", 0, 0)) return(false);
			if(!rtf.WriteRtfControl(PageRelative ? "dobxpage" : "dobxmargin", 0, 0)) return(false);

			if(ZOrder > 0 && !rtf.WriteRtfControl("dodhgt", 1, ZOrder)) return(false);

			if(!rtf.WriteRtfControl("dpline", 0, 0)) return(false);
			// The two end points are written as two point pairs, followed by the bounding box
			// built from the smaller coordinates and the absolute differences. Example: a line
			// from (400,200) to (100,500) gives \dpx100 \dpy200 and a size of 300 by 300.
			if(!rtf.WriteRtfControl("dpptx", 1, x1)) return(false);
			if(!rtf.WriteRtfControl("dppty", 1, y1)) return(false);
			if(!rtf.WriteRtfControl("dpptx", 1, x2)) return(false);
			if(!rtf.WriteRtfControl("dppty", 1, y2)) return(false);

			if(!rtf.WriteRtfControl("dpx", 1, (x1 < x2) ? x1 : x2)) return(false);
			if(!rtf.WriteRtfControl("dpy", 1, (y1 < y2) ? y1 : y2)) return(false);
			if(!rtf.WriteRtfControl("dpxsize", 1, Math.Abs(x2 - x1))) return(false);
			if(!rtf.WriteRtfControl("dpysize", 1, Math.Abs(y2 - y1))) return(false);

			if(LineWidth > 0)
			{
				if(!rtf.WriteRtfControl("dplinesolid", 0, 0)) return(false);
			}
			else
			{
				if(!rtf.WriteRtfControl("dplinehollow", 0, 0)) return(false);
			}

			if(!rtf.WriteRtfControl("dplinecor", 1, LineColor.R)) return(false);
			if(!rtf.WriteRtfControl("dplinecog", 1, LineColor.G)) return(false);
			if(!rtf.WriteRtfControl("dplinecob", 1, LineColor.B)) return(false);
			if(!rtf.WriteRtfControl("dplinew", 1, LineWidth)) return(false);

			if(!rtf.WriteRtfControl("dpfillbgcr", 1, FillColor.R)) return(false);
			if(!rtf.WriteRtfControl("dpfillbgcg", 1, FillColor.G)) return(false);
			if(!rtf.WriteRtfControl("dpfillbgcb", 1, FillColor.B)) return(false);
			if(!rtf.WriteRtfControl("dpfillpat", 1, 1)) return(false);
			rtf.EndRtfGroup();
			if(!rtf.FlushRtfLine()) return(false);

			ParaEnded = true;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginTableRow(int indent, int height, int just, bool IsHdr, int CellMargin)
		{
			// Uses the same margin on the left and right and none at the top and bottom, which
			// WriteTableRow writes as a single \trgaph.
			return (RcgBeginTableRow2(indent, height, just, IsHdr, CellMargin, CellMargin, 0, 0));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginTableRow2(int indent, int height, int just, bool IsHdr, int LeftMargin,
			int RightMargin, int TopMargin, int BotMargin)
		{
			// Rows may start in body text, frames, and headers or footers. Nothing here forbids an
			// open table, so a row started while a cell's text is open becomes a nested row one
			// level deeper.
			if(!CheckState("RcgBeginTableRow", 0, OFLAG_IN_TEXT | OFLAG_IN_FRAME | OFLAG_IN_HDR_FTR, 0)) return(false);

			// The parent level's count of started cells is saved so that RcgEndTableRow can
			// restore it when this nested row ends.
			if(CurTblLevel >= 0)
			{
				TableRow[CurTblLevel].CellCount = CellCount;
			}

			CurTblLevel++;
			// With MaxTblLevels at 20, the new level may be at most 18; reaching 19 fails without
			// a message.
			if(CurTblLevel + 1 == MaxTblLevels) return(false);

			if(CurTblLevel < 0) return(PrintError(RMSG_TABLE_MISMATCH, "RcgEndTableRow"));

			if(!ParaEnded)
			{
				if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
				ParaEnded = true;
			}

			if(!rtf.FlushRtfLine()) return(false);

			// This level's slot is reset to a fresh definition, which discards any earlier row
			// data at this depth.
			TableRow[CurTblLevel]             = new StrTableRow();              
			TableRow[CurTblLevel].indent      = indent;
			TableRow[CurTblLevel].height      = height;
			TableRow[CurTblLevel].just        = just;
			TableRow[CurTblLevel].IsHdr       = IsHdr;
			TableRow[CurTblLevel].LeftMargin  = LeftMargin;
			TableRow[CurTblLevel].RightMargin = RightMargin;
			TableRow[CurTblLevel].TopMargin   = TopMargin;
			TableRow[CurTblLevel].BotMargin   = BotMargin;
			TableRow[CurTblLevel].CellXCount  = 0;
			TableRow[CurTblLevel].CellCount   = 0;

			// Only the outermost row is written now, inside its own group that RcgEndTableRow
			// closes. Nested row definitions are written after their cells.
			if(CurTblLevel == 0)
			{
				rtf.BeginRtfGroup();
				WriteTableRow(indent, height, just, IsHdr, LeftMargin, RightMargin,
							  TopMargin, BotMargin);
			}

			// Cell positions restart from the row indent, and each defined cell adds its width to
			// CellX.
			CellCount = 0;
			CellXCount = 0;
			CellX = indent;

			RcgOpFlags |= OFLAG_IN_TABLE;
			// Clearing IN_CELL_TEXT lets the new row accept cell definitions even when it is
			// nested inside a cell.
			ResetUintFlag(ref RcgOpFlags, OFLAG_IN_CELL_TEXT);
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		internal bool WriteTableRow(int indent, int height, int just, bool IsHdr, int LeftMargin,
			int RightMargin, int TopMargin, int BotMargin)
		{
			// Writes one row definition: \trowd, justification, cell padding, indent, height and
			// the header flag. It is called at row start for outer rows and at row end for nested
			// ones.
			bool status;
			int margin;

			if(!rtf.WriteRtfControl("trowd", 0, 0)) return(false);
			// Row justification reads the paragraph flags: RCG_CENTER wins over RCG_RIGHT, and
			// anything else leaves the default left alignment.
			if(True(just & RCG_CENTER)) status = rtf.WriteRtfControl("trqc", 0, 0);
			else if(True(just & RCG_RIGHT)) status = rtf.WriteRtfControl("trqr", 0, 0);
			else status = true;
			if(!status) return(false);

			// Equal left and right margins with no top or bottom margin use the single \trgaph
			// word; for example, 0 and 0 give \trgaph60 through CELL_MARGIN. Any other combination
			// writes the four padding words, each with unit flag 3, which means twips.
			if(LeftMargin == RightMargin && TopMargin == 0 && BotMargin == 0)
			{
				margin = LeftMargin;
				if(margin <= 0) margin = CELL_MARGIN;
				if(!rtf.WriteRtfControl("trgaph", 1, margin)) return(false);
			}
			else
			{
				if(!rtf.WriteRtfControl("trpaddl", 1, LeftMargin)) return(false);
				if(!rtf.WriteRtfControl("trpaddfl", 1, 3)) return(false);

				if(!rtf.WriteRtfControl("trpaddr", 1, RightMargin)) return(false);
				if(!rtf.WriteRtfControl("trpaddfr", 1, 3)) return(false);

				if(!rtf.WriteRtfControl("trpaddt", 1, TopMargin)) return(false);
				if(!rtf.WriteRtfControl("trpaddft", 1, 3)) return(false);

				if(!rtf.WriteRtfControl("trpaddb", 1, BotMargin)) return(false);
				if(!rtf.WriteRtfControl("trpaddfb", 1, 3)) return(false);
			}

			if(!rtf.WriteRtfControl("trleft", 1, indent)) return(false);
			// A height of 0 writes no \trrh; positive and negative values are passed on.
			if(height != 0 && !rtf.WriteRtfControl("trrh", 1, height)) return(false);
			if(IsHdr && !rtf.WriteRtfControl("trhdr", 0, 0)) return(false);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgNextCellInfo(int width, int valign, int shading, Color BackColor, int LeftWidth,
			int RightWidth, int TopWidth, int BotWidth, int MergeFlags)
		{
			// Black as the border color means WriteCellInfo adds no \brdrcf.
			return(RcgNextCellInfo2(width, valign, shading, BackColor, LeftWidth, RightWidth,
				TopWidth, BotWidth, Color.Black, MergeFlags));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgNextCellInfo2(int width, int valign, int shading, Color BackColor, int LeftWidth,
			int RightWidth, int TopWidth, int BotWidth, Color BorderColor, int MergeFlags)
		{
			return (RcgNextCellInfo3(width, valign, shading, BackColor, LeftWidth, RightWidth,
				TopWidth, BotWidth, BorderColor, MergeFlags, 0));
		}

		//---------------------------------------------------------------------------
		public bool RcgNextCellInfo3(int width, int valign, int shading, Color BackColor, int LeftWidth, int RightWidth, 
			int TopWidth, int BotWidth, Color BorderColor, int MergeFlags, int TextAngle)
		{
			bool sts;
			int i, k;
			int oflags;
			StrTableCell[]tmp;
			StrTableCell curcell;

			// Once a cell's text has begun, CellCount is above zero. IN_CELL_TEXT is set just for
			// this check, so further definitions are refused with the cell-text message, and then
			// the saved flags are restored. All definitions of a row therefore come before its
			// first RcgBeginCellText.
			oflags = RcgOpFlags;
			if(CellCount > 0) RcgOpFlags |= OFLAG_IN_CELL_TEXT;
			sts = CheckState("RcgNextCellInfo", 0, OFLAG_IN_TABLE, OFLAG_IN_CELL_TEXT);
			RcgOpFlags = oflags;

			if(!sts) return(false);

			k = CurTblLevel;

			// The cell array grows by one slot per call, and the existing definitions are copied
			// each time.
			if(CellXCount == 0)
			{
				TableRow[k].TableCell = new StrTableCell[1];
			}
			else
			{
				tmp = new StrTableCell[CellXCount + 1];

				for(i = 0; i < CellXCount; i++)
				{
					tmp[i] = TableRow[k].TableCell[i];
				}

				TableRow[k].TableCell = tmp;
			}

			curcell = new StrTableCell();

			curcell.width       = width;
			curcell.valign      = valign;
			curcell.shading     = shading;
			curcell.BackColor   = BackColor;
			curcell.LeftWidth   = LeftWidth;
			curcell.RightWidth  = RightWidth;
			curcell.TopWidth    = TopWidth;
			curcell.BotWidth    = BotWidth;
			curcell.BorderColor = BorderColor;
			curcell.MergeFlags  = MergeFlags;
			curcell.TextAngle   = TextAngle;

			TableRow[k].TableCell[CellXCount] = curcell;

			// Outer-level cells are written at once; nested ones are only stored until
			// RcgEndTableRow.
			if(CurTblLevel == 0)
				WriteCellInfo(width, valign, shading, BackColor, LeftWidth, RightWidth, TopWidth,
				BotWidth, BorderColor, MergeFlags, TextAngle);

			CellXCount++;
			TableRow[CurTblLevel].CellXCount = CellXCount;
			return(true);
		}

		//---------------------------------------------------------------------------
		internal bool WriteCellInfo(int width, int valign, int shading, Color BackColor, int LeftWidth, int RightWidth,
				int TopWidth, int BotWidth, Color BorderColor, int MergeFlags, int TextAngle)
		{
			// Writes one cell definition ending in \cellx. It also advances CellX, so cells must
			// be written left to right, starting from a CellX set to the row indent.
			bool status;
			int  k, ColorIdx;

			ColorIdx = -1;

			if(valign != RCG_VALIGN_TOP && valign != RCG_VALIGN_CTR &&
			   valign != RCG_VALIGN_BOT)   valign = RCG_VALIGN_TOP;

			if(valign == RCG_VALIGN_CTR) status = rtf.WriteRtfControl("clvertalc", 0, 0);
			else if(valign == RCG_VALIGN_BOT) status = rtf.WriteRtfControl("clvertalb", 0, 0);
			else status = rtf.WriteRtfControl("clvertalt", 0, 0);
			if(!status) return(false);

			status = true;
			// Vertical and horizontal merge words are chosen independently, and within each pair
			// the FIRST bit takes priority.
			if(True(MergeFlags & RCG_MRG_ROW_FIRST)) status = rtf.WriteRtfControl("clvmgf", 0, 0);
			else if(True(MergeFlags & RCG_MRG_ROW)) status = rtf.WriteRtfControl("clvmrg", 0, 0);

			if(True(MergeFlags & RCG_MRG_COL_FIRST)) status = rtf.WriteRtfControl("clmgf", 0, 0);
			else if(True(MergeFlags & RCG_MRG_COL)) status = rtf.WriteRtfControl("clmrg", 0, 0);
			if(!status) return(false);

			// Black is the default border color and writes no \brdrcf. Any other color is found in
			// the color table or appended to it once, and that index is reused for all four sides.
			if(BorderColor != Color.Black)
			{
				for(k = 0; k < TotalColors; k++)
				{
					if(color[k].clr == BorderColor) break;
				}

				if(k == TotalColors) ColorIdx = AddToColorTable(BorderColor);
				else                 ColorIdx = k;
			}

			// A side gets a single-line border only when its width is positive.
			if(TopWidth > 0)
			{
				if(!rtf.WriteRtfControl("clbrdrt", 0, 0)) return(false);
				if(!rtf.WriteRtfControl("brdrs", 0, 0)) return(false);
				if(!rtf.WriteRtfControl("brdrw", 1, TopWidth)) return(false);
				if(ColorIdx != -1 && !rtf.WriteRtfControl("brdrcf", 1, ColorIdx)) return(false);
			}

			if(BotWidth > 0)
			{
				if(!rtf.WriteRtfControl("clbrdrb", 0, 0)) return(false);
				if(!rtf.WriteRtfControl("brdrs", 0, 0)) return(false);
				if(!rtf.WriteRtfControl("brdrw", 1, BotWidth)) return(false);
				if(ColorIdx != -1 && !rtf.WriteRtfControl("brdrcf", 1, ColorIdx)) return(false);
			}

			if(LeftWidth > 0)
			{
				if(!rtf.WriteRtfControl("clbrdrl", 0, 0)) return(false);
				if(!rtf.WriteRtfControl("brdrs", 0, 0)) return(false);
				if(!rtf.WriteRtfControl("brdrw", 1, LeftWidth)) return(false);
				if(ColorIdx != -1 && !rtf.WriteRtfControl("brdrcf", 1, ColorIdx)) return(false);
			}

			if(RightWidth > 0)
			{
				if(!rtf.WriteRtfControl("clbrdrr", 0, 0)) return(false);
				if(!rtf.WriteRtfControl("brdrs", 0, 0)) return(false);
				if(!rtf.WriteRtfControl("brdrw", 1, RightWidth)) return(false);
				if(ColorIdx != -1 && !rtf.WriteRtfControl("brdrcf", 1, ColorIdx)) return(false);
			}

			// Shading is a percentage written in hundredths, so 15 gives \clshdng1500.
			if(shading > 0 && !rtf.WriteRtfControl("clshdng", 1, shading * 100L)) return(false);

			// A white background writes no \clcbpat; other colors are looked up the same way as
			// the border color.
			if(BackColor != Color.White)
			{
				for(k = 0; k < TotalColors; k++)
				{
					if(color[k].clr == BackColor) break;
				}

				if(k == TotalColors) ColorIdx = AddToColorTable(BackColor);
				else                 ColorIdx = k;

				if(!rtf.WriteRtfControl("clcbpat", 1, ColorIdx)) return(false);
			}

			if(TextAngle == 90 && !rtf.WriteRtfControl("cltxbtlr", 0, 0)) return(false);
			if(TextAngle == 270 && !rtf.WriteRtfControl("cltxtbrl", 0, 0)) return(false);

			// The right edge accumulates from the row indent. Example: indent 100 with widths 2000
			// and 3000 gives \cellx2100 and then \cellx5100.
			CellX += width;
			if(!rtf.WriteRtfControl("cellx", 1, CellX)) return(false);
			return(true);
		}

		//---------------------------------------------------------------------------
		public bool RcgBeginCellText()
		{
			// Cell text cannot nest. At least one cell must be defined, and not every defined cell
			// may already have been started.
			if(!CheckState("RcgBeginCellText", OFLAG_IN_CELL_TEXT,
						   OFLAG_IN_TABLE, 0)) return(false);

			if(CellXCount == 0) return(PrintError(RMSG_CELLX_MISSING, "RcgBeginCellText"));
			if(CellCount >= CellXCount) return(PrintError(RMSG_NO_MORE_CELLX, "RcgBeginCellText"));

			if(!rtf.FlushRtfLine()) return(false);
			if(!rtf.WriteRtfControl("intbl", 0, 0)) return(false);
			// Paragraphs in nested tables also carry \itap with the depth counted from 1, so level
			// 1 writes \itap2.
			if(CurTblLevel > 0 && !rtf.WriteRtfControl("itap", 1, CurTblLevel + 1)) return(false);

			CellCount++;

			RcgOpFlags |= OFLAG_IN_CELL_TEXT;
			return(true);
		}

		//---------------------------------------------------------------------------
		public bool RcgEndCellText()
		{
			if(!CheckState("RcgEndCellText", 0, OFLAG_IN_CELL_TEXT, 0)) return(false);

			//---------------------------------
			// nested tables need a nonest
			// so the \cell goes into the inner table
			//---------------------------------
			if(!rtf.WriteRtfControl(((CurTblLevel == 0) ? ("cell") : ("nestcell")), 0, 0)) return(false);
			if(CurTblLevel > 0)
			{
				RcgBeginGroup("nonesttables", false);
				if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
				ParaEnded = true;
				rtf.EndRtfGroup();
			}

			if(!rtf.FlushRtfLine()) return(false);
			ResetUintFlag(ref RcgOpFlags, OFLAG_IN_CELL_TEXT);

			return(true);
		}

		//---------------------------------------------------------------------------
		public bool RcgEndTableRow()
		{
			int i;
			StrTableCell curcell;
			bool status;

			// A row can end only after the text of its last cell has ended.
			if(!CheckState("RcgEndTableRow", 0, OFLAG_IN_TABLE, OFLAG_IN_CELL_TEXT)) return(false);

			if(CurTblLevel < 0)
			{
				CurTblLevel--;
				return(PrintError(RMSG_TABLE_MISMATCH, "RcgEndTableRow"));
			}

			// Every defined cell must have been started. Fewer started cells than definitions is
			// refused, and more cannot happen, because RcgBeginCellText stops at CellXCount.
			if(CellCount == 0) return(PrintError(RMSG_NO_CELLS, "RcgEndTableRow"));
			if(CellCount < CellXCount) return(PrintError(RMSG_LESS_CELLS, "RcgEndTableRow"));

			if(CurTblLevel == 0)
			{
				// The outer row closes with \row and with the group opened in RcgBeginTableRow2,
				// and the builder leaves table state.
				if(!rtf.WriteRtfControl("row", 0, 0)) return(false);
				rtf.EndRtfGroup();
				ResetUintFlag(ref RcgOpFlags, OFLAG_IN_TABLE);
			}
			else
			{
				// A nested row's definition follows its cells as {{\*\nesttableprops row words,
				// cell words, \nestrow}{\nonesttables\par}}. The final EndRtfGroup below matches
				// the BeginRtfGroup here.
				rtf.BeginRtfGroup();
				RcgBeginGroup("nesttableprops", true);
				WriteTableRow(TableRow[CurTblLevel].indent,
							  TableRow[CurTblLevel].height,
							  TableRow[CurTblLevel].just,
							  TableRow[CurTblLevel].IsHdr,
							  TableRow[CurTblLevel].LeftMargin,
							  TableRow[CurTblLevel].RightMargin,
							  TableRow[CurTblLevel].TopMargin,
							  TableRow[CurTblLevel].BotMargin
					);

				// CellX restarts from the stored indent because the nested cells are replayed from
				// their saved definitions.
				CellX = TableRow[CurTblLevel].indent;

				for(i = 0; i < TableRow[CurTblLevel].CellXCount; i++)
				{
					curcell = TableRow[CurTblLevel].TableCell[i];
					WriteCellInfo(curcell.width, curcell.valign, curcell.shading, curcell.BackColor,
						curcell.LeftWidth, curcell.RightWidth, curcell.TopWidth,
						curcell.BotWidth, curcell.BorderColor, curcell.MergeFlags, curcell.TextAngle);
				}

				if(!rtf.WriteRtfControl("nestrow", 0, 0)) return(false);
				rtf.EndRtfGroup();
				RcgBeginGroup("nonesttables", false);
				if(!rtf.WriteRtfControl("par", 0, 0)) return(false);
				ParaEnded = true;
				rtf.EndRtfGroup();
				rtf.EndRtfGroup();
			}

			// Back at the parent level, the parent's cell counters are restored and the state is
			// again inside cell text, so the parent's current cell can continue. RcgResetParaProp
			// writes \pard\intbl with the parent's depth.
			CurTblLevel--;
			if(CurTblLevel >= 0)
			{
				CellCount = TableRow[CurTblLevel].CellCount;
				CellXCount = TableRow[CurTblLevel].CellXCount;
				RcgOpFlags |= OFLAG_IN_TABLE | OFLAG_IN_CELL_TEXT;
				RcgResetParaProp();
			}

			// The row end also ends the last paragraph, so ParaEnded is set after the flush.
			if(!rtf.FlushRtfLine()) return(false);
			ParaEnded = true;

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertText(string text)
		{
			int len;

			if(!CheckState("RcgInsertText", 0, OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR | OFLAG_IN_CELL_TEXT, 0)) return(false);

			// text must not be null. ParaEnded depends only on whether this text ends with CR LF;
			// a lone LF, or a CR LF in the middle, does not count.
			len = text.Length;

			if(len >= 2 && text[len - 2] == '\r' && text[len - 1] == '\n')
				ParaEnded = true;
			else
				ParaEnded = false;

			return(rtf.WriteRtfText(text, len));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgTextFont(string typeface, int PointSize, int style, bool set)
		{
			// CharSet -1 means any character set.
			return(RcgTextFont2(typeface, PointSize, style, -1, set));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgTextFont2(string typeface, int PointSize, int style, int CharSet, bool set)
		{
			int i, index;

			// Fonts cannot be changed inside a script style.
			if(!CheckState("RcgTextFont", 0, OFLAG_IN_ANY_TEXT, OFLAG_IN_SCRIPT)) return(false);

			if(typeface != null && typeface.Length > 0)
			{
				// Matching is case-insensitive. With a given CharSet only an entry with that set
				// matches, so one typeface can appear several times with different sets; with -1
				// the first entry of that name is used.
				for(i = 0; i < TotalFonts; i++)
				{
					if(string.Compare(font[i].name, typeface, true) == 0)
					{
						if(CharSet == -1 || (CharSet != -1 && CharSet == font[i].CharSet)) break;
					}
				}

				if(i == TotalFonts)
				{
					// A new font gets its character set from GetCharSet, which the requested set
					// replaces when one is given.
					index = AddToFontTable(typeface);
					if(CharSet != -1) font[index].CharSet = CharSet;
				}
				else index = i;
			}
			else index = -1;

			// A null or empty typeface passes index -1 to WriteRtfFont together with the size and
			// style.
			rtf.WriteRtfFont(index, PointSize, style, set);
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgTextColor(Color CurColor, bool foreground)
		{
			int i, idx;

			if(!CheckState("RcgTextColor", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);

			// Foreground colors write \cf with the table index; otherwise \highlight is written,
			// using the same color table.
			for(i = 0; i < TotalColors; i++)
			{
				if(color[i].clr == CurColor) break;
			}

			if(i == TotalColors) idx = AddToColorTable(CurColor);
			else	             idx = i;

			return(rtf.WriteRtfControl(foreground ? "cf" : "highlight", 1, idx));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgPaper(int width, int height, bool landscape)
		{
			// Page setup is refused once body text, a style sheet, or a header or footer is open.
			// During section initialization it writes section-level words; otherwise it writes
			// document-level ones.
			if(!CheckState("RcgPaper", 0, 0, OFLAG_IN_TEXT | OFLAG_IN_SS | OFLAG_IN_HDR_FTR)) return(false);

			if(True(RcgOpFlags & OFLAG_INIT_SECT))
			{
				if(landscape && !rtf.WriteRtfControl("lndscpsxn", 0, 0)) return(false);
				// Width and height are written only when positive, so 0 keeps the current size.
				if(width  > 0 && !rtf.WriteRtfControl("pgwsxn", 1, width))  return(false);
				if(height > 0 && !rtf.WriteRtfControl("pghsxn", 1, height)) return(false);
			}
			else
			{
				if(landscape && !rtf.WriteRtfControl("landscape", 0, 0))return(false);
				if(width  > 0 && !rtf.WriteRtfControl("paperw", 1, width))  return(false);
				if(height > 0 && !rtf.WriteRtfControl("paperh", 1, height)) return(false);
			}

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgMargin(
			int LeftMargin, int RightMargin, int TopMargin, int BotMargin,
			int HdrMargin, int FtrMargin)
		{
			if(!CheckState("RcgMargin", 0, 0, OFLAG_IN_TEXT | OFLAG_IN_SS | OFLAG_IN_HDR_FTR)) return(false);

			// Each margin is written only when it is 0 or more, so -1 skips it. The header and
			// footer distances use the same words in both modes.
			if(True(RcgOpFlags & OFLAG_INIT_SECT))
			{
				if(LeftMargin  >= 0 && !rtf.WriteRtfControl("marglsxn", 1, LeftMargin)) return(false);
				if(RightMargin >= 0 && !rtf.WriteRtfControl("margrsxn", 1, RightMargin)) return(false);
				if(TopMargin   >= 0 && !rtf.WriteRtfControl("margtsxn", 1, TopMargin)) return(false);
				if(BotMargin   >= 0 && !rtf.WriteRtfControl("margbsxn", 1, BotMargin)) return(false);
				if(HdrMargin   >= 0 && !rtf.WriteRtfControl("headery", 1, HdrMargin)) return(false);
				if(FtrMargin   >= 0 && !rtf.WriteRtfControl("footery", 1, FtrMargin)) return(false);
			}
			else
			{
				if(LeftMargin  >= 0 && !rtf.WriteRtfControl("margl",   1, LeftMargin)) return(false);
				if(RightMargin >= 0 && !rtf.WriteRtfControl("margr",   1, RightMargin)) return(false);
				if(TopMargin   >= 0 && !rtf.WriteRtfControl("margt",   1, TopMargin)) return(false);
				if(BotMargin   >= 0 && !rtf.WriteRtfControl("margb",   1, BotMargin)) return(false);
				if(HdrMargin   >= 0 && !rtf.WriteRtfControl("headery", 1, HdrMargin)) return(false);
				if(FtrMargin   >= 0 && !rtf.WriteRtfControl("footery", 1, FtrMargin)) return(false);
			}

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInitSect()
		{
			// Starting a section is refused while one is already being initialized, and inside
			// body text or a style sheet. \sectd resets the section properties to their defaults.
			if(!CheckState("RcgInitSect", OFLAG_INIT_SECT, 0, OFLAG_IN_TEXT | OFLAG_IN_SS)) return(false);

			RcgOpFlags |= OFLAG_INIT_SECT;
			if(!rtf.WriteRtfControl("sectd", 0, 0)) return(false);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgSectInfo(int columns, int ColSpace, bool NewPage, int FirstPageNo)
		{
			// Needs section initialization and no open header or footer. Example: NewPage true,
			// FirstPageNo 5, columns 2 and ColSpace 720 write
			// \sbkpage\pgnstarts5\pgnrestart\cols2\colsx720; FirstPageNo 0 writes \pgncont, and
			// columns 1 writes no column words.
			if(!CheckState("RcgSectInfo", 0, OFLAG_INIT_SECT, OFLAG_IN_HDR_FTR)) return(false);

			if(NewPage && !rtf.WriteRtfControl("sbkpage", 0, 0)) return(false);
			if(!NewPage && !rtf.WriteRtfControl("sbknone", 0, 0)) return(false);

			if(FirstPageNo > 0)
			{
				if(!rtf.WriteRtfControl("pgnstarts", 1, FirstPageNo)) return(false);
				if(!rtf.WriteRtfControl("pgnrestart", 0, 0)) return(false);
			}
			else
			{
				if(!rtf.WriteRtfControl("pgncont", 0, 0)) return(false);
			}

			if(columns > 1)
			{
				if(!rtf.WriteRtfControl("cols", 1, columns)) return(false);
				if(!rtf.WriteRtfControl("colsx", 1, ColSpace)) return(false);
			}

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginSectText()
		{
			// Moves from section initialization to body text. CheckState calls this automatically
			// when a text method runs first, and its own check may in turn call RcgInitSect.
			if(!CheckState("RcgBeginSectText", OFLAG_IN_TEXT, OFLAG_INIT_SECT, OFLAG_IN_HDR_FTR)) return(false);

			if(True(RcgOpFlags & (OFLAG_IN_SSITEM | OFLAG_IN_SS)))
				return(PrintError(RMSG_BAD_SEQ, "RcgBeginSectText"));

			RcgOpFlags |= OFLAG_IN_TEXT;
			// Clearing INIT_SECT makes RcgPaper and RcgMargin write document-level words from now
			// on, and headers can no longer be started for this section.
			ResetUintFlag(ref RcgOpFlags, OFLAG_INIT_SECT);
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgResetTextProp()
		{
			if(!CheckState("RcgResetTextProp", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);
			return(rtf.WriteRtfControl("plain", 0, 0));
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgResetParaProp()
		{
			bool status;

			if(!CheckState("RcgResetParaProp", 0, OFLAG_IN_ANY_TEXT, 0)) return(false);
			status = rtf.WriteRtfControl("pard", 0, 0);

			// Inside a table, \pard drops \intbl, so \intbl is written again, with \itap for
			// nested levels, to keep the following text in the cell.
			if(status && True(RcgOpFlags & OFLAG_IN_TABLE))
			{
				status = rtf.WriteRtfControl("intbl", 0, 0);
				if(CurTblLevel > 0 && !rtf.WriteRtfControl("itap", 1, CurTblLevel + 1)) return(false);
			}

			return(status);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgInsertBreak(int type)
		{
			bool status = false;

			// Breaks are allowed only in body text, outside tables, frames and text boxes.
			if(!CheckState("RcgInsertBreak", 0, OFLAG_IN_TEXT, OFLAG_IN_TABLE | OFLAG_IN_FRAME | OFLAG_IN_TEXT_BOX)) return(false);

			if(type == RCG_BREAK_PAGE) return(rtf.WriteRtfControl("page", 0, 0));
			if(type == RCG_BREAK_COL)  return(rtf.WriteRtfControl("column", 0, 0));

			if(type == RCG_BREAK_SECT)
			{
				status = rtf.WriteRtfControl("sect", 0, 0);
				ResetUintFlag(ref RcgOpFlags, RMSG_IN_TEXT);
			}

			return(status);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginStyleSheet()
		{
			// Only one style sheet group can be open at a time, and not inside body text or
			// headers and footers. It stays open until RcgEndStyleSheet.
			if(!CheckState("RcgBeginStyleSheet", OFLAG_IN_SS, 0,
				OFLAG_IN_TEXT | OFLAG_IN_HDR_FTR)) return(false);

			if(!rtf.FlushRtfLine()) return(false);
			rtf.BeginRtfGroup();

			if(!rtf.WriteRtfControl("stylesheet", 0, 0)) return(false);
			RcgOpFlags |= OFLAG_IN_SS;

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgBeginStyleItem(bool ParaStyle, int StyleId, string name)
		{
			if(!CheckState("RcgBeginStyleItem", OFLAG_IN_SSITEM, OFLAG_IN_SS, 0)) return(false);

			if(!rtf.FlushRtfLine()) return(false);
			rtf.BeginRtfGroup();

			// StyleId 0 writes no \s or \cs word. The name is stored and written when the item
			// ends.
			if(StyleId != 0)
				if(!rtf.WriteRtfControl((ParaStyle ? ("s") : ("cs")), 1, StyleId)) return(false);

			StyleItemName = name;
			RcgOpFlags |= OFLAG_IN_SSITEM;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgEndStyleItem()
		{
			if(!CheckState("RcgEndStyleItem", 0, OFLAG_IN_SSITEM, 0)) return(false);

			// The style name goes after the formatting words written since RcgBeginStyleItem and
			// is terminated by ';'. name must not be null.
			if(!rtf.WriteRtfText(StyleItemName, StyleItemName.Length)) return(false);
			if(!rtf.WriteRtfText(";", 1)) return(false);

			rtf.EndRtfGroup();
			if(!rtf.FlushRtfLine()) return(false);
			ResetUintFlag(ref RcgOpFlags, OFLAG_IN_SSITEM);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgEndStyleSheet()
		{
			// An open style item must be ended first.
			if(!CheckState("RcgEndStyleSheet", 0, OFLAG_IN_SS, OFLAG_IN_SSITEM))
				return(false);

			rtf.EndRtfGroup();
			if(!rtf.FlushRtfLine()) return(false);
			ResetUintFlag(ref RcgOpFlags, OFLAG_IN_SS);

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public string RcgGetData()
		{
			string data = "";

			// An expired evaluation yields an empty string. Otherwise the document is rendered
			// into memory; RcgSave only reads the builder's buffers.
			if(eval && expired) return("");
			if(RcgSave(null, out data)) return(data);

			return("");
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgSaveFile(String OutFile)
		{
			// Same expiry gate as RcgGetData. OutFile is created or overwritten.
			if(eval && expired) return(false);
			string xdata;
			return(RcgSave(OutFile, out xdata));
		}

		//-----------------------------------------------------------------------------------------
		internal bool RcgSave(string OutFile, out string OutData)
		{
			int i,j;
			String buf;
			int  xlen = 0, RtfLen;
			StreamWriter os = null;
			char [] OutBuf = null;
			// A null path selects the in-memory mode, which writes into a char array sized in
			// advance by GetRtfLen.
			bool ToBuffer =(OutFile == null);
			int RtfTextLen = 0;

			String CrLf = new string('\r', 1) + new string('\n', 1);
			OutData = "";

			if(ToBuffer)
				{
				RtfTextLen = GetRtfLen();
				OutBuf = new char[RtfTextLen];
				}
			else
				{
                try
                {
				    // A file that cannot be opened makes the save fail without a message.
				    os = new StreamWriter( OutFile );
                }
                catch(Exception e)
                {
                    return(false);
                }
				}

			buf = "{\\rtf1\\uc0 ";
			if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);

			buf = "\\deff0 ";
			if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);

			if(TotalFonts > 0)
			{
			buf = "{\\fonttbl";
			if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);

			// Table entries are separated by CR LF. i counts entries on the current line, and a
			// break is written when it reaches 3, after which it restarts at 1. Because i starts
			// at 1, the first line holds two entries and later lines three each, so breaks come
			// before entries 2, 5 and 8.
			for(i = 1, j = 0; j < TotalFonts; j++)
				{
				if(i == 3)
					{
					if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, CrLf)) return(false);
					i = 0;
					}
				i++;

				buf = "{" + string.Format("\\f{0} ", j);
				if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);

				buf = "";
				// Family codes from AddToFontTable map to RTF family words; 0 writes none.
				if(font[j].family == 0x10) buf = "\\froman ";
				else if(font[j].family == 0x20) buf = "\\fswiss ";
				else if(font[j].family == 0x30) buf = "\\fmodern ";
				else if(font[j].family == 0x40) buf = "\\fscript ";
				else if(font[j].family == 0x50) buf = "\\fdecor ";

				if(buf.Length > 0 && !RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);

				// Character set 1 is left out; any other value, including 0, writes \fcharset.
				if(font[j].CharSet != 1)
				{
					buf = string.Format("\\fcharset{0} ", font[j].CharSet);
					if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);
				}

				if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, font[j].name)) return(false);
				if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, ";")) return(false);
				if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, "}")) return(false);
				}

			if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, "}")) return(false);
			}


			if(TotalColors > 0)
			{
			buf = "{\\colortbl";
			if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);

			for(i = 1, j = 0; j < TotalColors; j++)
				{
				if(i == 3)
					{
					if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, CrLf)) return(false);
					i = 0;
					}
				i++;

				// Each color entry ends with ';' and entries are written in index order, so entry
				// j matches the numbers written while building.
				buf = string.Format("\\red{0}\\green{1}\\blue{2};",
									color[j].clr.R, color[j].clr.G, color[j].clr.B);

				if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);
				}

			if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, "}")) return(false);
			}

			// The body follows: first the flushed buffer, then the pending line text, both copied
			// without changing them.
			if(rtf.BufIndex > 0 && !RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, new string(rtf.buf, 0, rtf.BufIndex))) return(false);
			if(rtf.TextLen > 0 && !RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, new string(rtf.text, 0, rtf.TextLen))) return(false);

			// Closes every group still open according to rtf.GroupLevel, plus the outer document
			// brace. The builder's own group level is not changed.
			buf = "";
			for (j = 0; j < rtf.GroupLevel; j++) buf += "}";
			buf += "}";

			if(!RcgFarWrite(ToBuffer, os, OutBuf, ref xlen, RtfTextLen, buf)) return(false);
			if(ToBuffer)
				{
				RtfLen = xlen;
				OutData = new string(OutBuf, 0, RtfLen);
				}
			else os.Close();

			return(true);
		}

		//-----------------------------------------------------------------------------------------
		internal int GetRtfLen()
		{
            // Upper bound for in-memory output: the body and pending text, 19 for the header, 10
            // plus 80 per font, 12 plus 30 per color, one brace per open group plus the final one,
            // and 100 spare. Example: 500 buffered characters, 2 fonts, 1 color and no open groups
            // give 500 + 19 + 170 + 42 + 1 + 100 = 832. Output beyond this estimate makes
            // RcgFarWrite fail and the save return false.
            int xlen = 0;

            xlen = rtf.BufIndex + rtf.TextLen;
            xlen += 19;
            xlen += 10 + 80 * TotalFonts;
            xlen += 12 + 30 * TotalColors;
            xlen += rtf.GroupLevel + 1;
            xlen += 100;

			return(xlen);
		}

		//-----------------------------------------------------------------------------------------
		internal bool RcgFarWrite(bool ToBuffer, StreamWriter OutFile, char[] OutBuf,
		   ref int BufPos, int MaxBufLen, string InBuf)
		{
			int len = InBuf.Length, i;

			// In file mode the text is written through, and on error the writer is closed and
			// false returned. In buffer mode a piece that would pass MaxBufLen is refused and none
			// of it is written. In both modes BufPos advances by the piece's length.
			if(!ToBuffer)
            {
                try
                {
				    OutFile.Write(InBuf);
                }
                catch(Exception e)
                {
                    try { OutFile.Close(); } catch(Exception) { }
                    return(false);
                }
            }
			else
			{
				if(BufPos + len > MaxBufLen) return(false);

				for(i = 0; i < len; i++) OutBuf[BufPos + i] = InBuf[i];
			}

			BufPos = BufPos + len;
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public int RcgGetLastMessage(out String message, out String DebugMsg)
		{
			// The text is looked up from the stored id. DebugMsg holds the function name only when
			// errors are being returned rather than shown.
			message = MsgString[RcgLastMsg];
			DebugMsg = RcgLastDebugMsg;
			return(RcgLastMsg);
		}

		//-----------------------------------------------------------------------------------------
		public bool RcgResetLastMessage()
		{
			RcgLastMsg = 0;
			RcgLastDebugMsg = "";
			return(true);
		}

		//-----------------------------------------------------------------------------------------
		public int RcgSetFlags(bool set, int flags)
		{
			// Sets or clears the given bits and returns the resulting flags. Bit 1 switches
			// PrintError, and the notice in DrawEval, from message boxes to stored messages.
			if(set)
				RcgFlags |= flags;
			else
				ResetUintFlag(ref RcgFlags, flags);

			return RcgFlags; 
		}

		//-----------------------------------------------------------------------------------------
		internal byte[] FileToByteArray(string FileName, out int size)
		{
			byte[] array = null;
			size = 0;

			// The checks run only for a non-empty name, and a missing file returns null. The
			// attribute test accepts files whose attributes are exactly Normal or include ReadOnly
			// or Archive; for example, a file marked only Hidden returns null.
			if(FileName.Length > 0)
			{
				if(!File.Exists(FileName)) return(array);

				if(File.GetAttributes(FileName) != FileAttributes.Normal && (File.GetAttributes(FileName) & (FileAttributes.ReadOnly | FileAttributes.Archive)) == 0) return(array);
			}

			FileStream fstream;

            try
            {
			    // Open failures, including those for an empty name, return null with size 0.
			    fstream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            }
			catch(Exception e)
            {
				return(array);
            }

			size = (int)fstream.Length;
			array = new byte[size];
			fstream.Read(array, 0, size);
			fstream.Close();

			return(array);
		}

		//-----------------------------------------------------------------------------------------
		internal int AddToFontTable(string typeface)
		{
			int idx, limit;

			// Capacity grows by a quarter when the table is full: 10 becomes 12, with an array
			// length of 13.
			if(TotalFonts >= MaxFonts)
			{
				limit = MaxFonts * 5 / 4;
				font = ReAlloc(font, limit + 1);
				MaxFonts = limit;
			}

			idx = TotalFonts;
			TotalFonts++;
			font[idx].name = typeface;
			font[idx].CharSet = GetCharSet(typeface);

			// The family is guessed from case-sensitive substrings. 'Times New Roman' gets 0x10,
			// 'Arial' and names containing 'Helv' get 0x20, 'Courier New' gets 0x30, and all
			// others get 0.
			if(typeface.IndexOf("Times") >= 0) font[idx].family = 0x10;
			else if(typeface.IndexOf("Helv") >= 0) font[idx].family = 0x20;
			else if(typeface.IndexOf("Arial") >= 0) font[idx].family = 0x20;
			else if(typeface.IndexOf("Courier") >= 0) font[idx].family = 0x30;
			else font[idx].family = 0;

			return(idx);
		}

		//-----------------------------------------------------------------------------------------
		public int AddToColorTable(Color CurColor)
		{
			int idx;

			// Always appends, even when the color is already present. The lookups in the other
			// methods search the table first so that indices are reused.
			if(TotalColors >= MaxColors)
			{
				int limit = MaxColors * 5 / 4;
				color = ReAlloc(color, limit + 1);
				MaxColors = limit;
			}

			idx = TotalColors;
			TotalColors++;
			color[idx].clr = CurColor;
			return(idx);
		}

		//---------------------------------------------------------------------------
		internal byte GetCharSet(string typeface)
		{
			byte charset = 1;
			FontFamily[] families = FontFamily.Families;
			Font font;
			bool found = false;
			int i;

			// Only installed families are checked. A name that is not found keeps the value 1,
			// which RcgSave leaves out of the font table.
			for(i = 0; i < families.Length; i++)
			{
				if(string.Compare(families[i].Name, typeface, true) == 0)
				{
					found = true;
					break;
				}
			}
 
			if(found)
			{
                try
                {
                    // A 12-point font is created only to read its GDI character set, and it is
                    // disposed right after.
                    font = new Font(new FontFamily(typeface), 12);
                }
                catch(Exception e)
                {
                    return(charset);
                }

				charset = font.GdiCharSet;
                font.Dispose();
			}

			return(charset);
		}

		//-----------------------------------------------------------------------------------------
		internal bool ReadFileSignature(string InpFile, out string pSign)
		{
			int size = 5;
			char[] strArray = new char[size];
			pSign = "";

			StreamReader InputStream;
			// Returns the first five characters as decoded by StreamReader; returns false when the
			// file is missing or shorter than that.
			if(!File.Exists(InpFile)) return (false);

			InputStream = null;
			if((InputStream = new StreamReader(InpFile)) != null)
				{
				if(size != InputStream.Read(strArray, 0, size)) { InputStream.Close(); return (false); }
				pSign = new string(strArray, 0, size);
				InputStream.Close();
				return (true);
				}

			return(false);
		}

		//---------------------------------------------------------------------
		internal bool CheckState(String function, int NewState, int ValidState, int InvalidState)
		{
			int i;
			int DbgVal = -1;

			// Passes when at least one ValidState bit is set (or ValidState is 0), no InvalidState
			// bit is set, and no NewState bit is already set, so a Begin method cannot run twice.
			if((False(ValidState) || True(RcgOpFlags & ValidState)) &&
			   (False(InvalidState) || False(RcgOpFlags & InvalidState)) &&
			   (False(NewState) || False(RcgOpFlags & NewState))) return(true);

			// Second chance: states that can be entered implicitly are opened. Example on a fresh
			// builder: RcgInsertText fails the first test, and since its ValidState includes
			// IN_TEXT, RcgBeginSectText runs. Its own check calls RcgInitSect, which writes
			// \sectd; then IN_TEXT is set and the retest passes.
			if(True(ValidState & OFLAG_INIT_SECT)) RcgInitSect();
			if(True(ValidState & OFLAG_IN_TEXT)) RcgBeginSectText();

			if((False(ValidState) || True(RcgOpFlags & ValidState)) &&
			   (False(InvalidState) || False(RcgOpFlags & InvalidState)) &&
			   (False(NewState) || False(RcgOpFlags & NewState))) return(true);

			// handle generic case if round 2
			if(True(ValidState))
				{
				string mess;

				// A missing required state produces a generated message that lists the Begin calls
				// that would satisfy it. The message is stored in the RMSG_TEMP slot and reported
				// through PrintError.
				mess = "This function is valid only if one of the following function(s) has been already called:\n\n";
				if(True(ValidState & OFLAG_IN_TEXT)) mess += "RcgBeginSectText()     Begin Section Text,\n";
				if(True(ValidState & OFLAG_INIT_SECT)) mess += "RcgInitSect()          Initialize Section,\n";
				if(True(ValidState & OFLAG_IN_HDR_FTR)) mess += "RcgBeginHdrFtr()       Begin Header/Footer,\n";
				if(True(ValidState & OFLAG_IN_SSITEM)) mess += "RcgBeginStyleItem()    Begin Stylesheet Item,\n";
				if(True(ValidState & OFLAG_IN_SS)) mess += "RcgBeginStylesheet()   Begin Stylesheet Group,\n";
				if(True(ValidState & OFLAG_IN_TABLE)) mess += "RcgBeginTableRow()     Begin a Table Row,\n";
				if(True(ValidState & OFLAG_IN_FRAME)) mess += "RcgBeginFrame()        Begin Frame,\n";
				if(True(ValidState & OFLAG_IN_TEXT_BOX)) mess += "RcgBeginTextBox()      Begin Text Box,\n";
				if(True(ValidState & OFLAG_IN_CELL_TEXT)) mess += "RcgBeginCellText()    Begin Cell Text,\n";
				if(True(ValidState & OFLAG_IN_SCRIPT)) mess += "RcgBeginScriptStyle()  Begin Script Style Text,\n";

				// strip off last 2 characters ',\n'
				i = mess.Length;
				mess = mess.Substring(0, i - 2);
				mess += ".";
				MsgString[RMSG_TEMP] = mess;
				return(PrintError(RMSG_TEMP, function));
				}

			// Otherwise a forbidden or already-open state is named. The checks run in a fixed
			// order and each match overwrites DbgVal, so when several apply the last one wins,
			// with script state checked last; with no match, the generic sequence error is used.
			if(True(InvalidState & OFLAG_IN_TEXT) && True(RcgOpFlags & OFLAG_IN_TEXT)) DbgVal = RMSG_NOT_IN_TEXT;
			if(True(NewState & OFLAG_IN_TEXT) && True(RcgOpFlags & OFLAG_IN_TEXT)) DbgVal = RMSG_IN_TEXT;

			if(True(InvalidState & OFLAG_IN_SSITEM) && True(RcgOpFlags & OFLAG_IN_SSITEM)) DbgVal = RMSG_NOT_IN_SSITEM;
			if(True(NewState & OFLAG_IN_SSITEM) && True(RcgOpFlags & OFLAG_IN_SSITEM)) DbgVal = RMSG_IN_SSITEM;

			if(True(InvalidState & OFLAG_IN_SS) && True(RcgOpFlags & OFLAG_IN_SS)) DbgVal = RMSG_NOT_IN_SS;
			if(True(NewState & OFLAG_IN_SS) && True(RcgOpFlags & OFLAG_IN_SS)) DbgVal = RMSG_IN_SS;

			if(True(InvalidState & OFLAG_IN_TABLE) && True(RcgOpFlags & OFLAG_IN_TABLE)) DbgVal = RMSG_NOT_IN_TABLE;
			if(True(NewState & OFLAG_IN_TABLE) && True(RcgOpFlags & OFLAG_IN_TABLE)) DbgVal = RMSG_IN_TABLE;

			if(True(InvalidState & OFLAG_IN_FRAME) && True(RcgOpFlags & OFLAG_IN_FRAME)) DbgVal = RMSG_NOT_IN_FRAME;
			if(True(NewState & OFLAG_IN_FRAME) && True(RcgOpFlags & OFLAG_IN_FRAME)) DbgVal = RMSG_IN_FRAME;

			if(True(InvalidState & OFLAG_IN_TEXT_BOX) && True(RcgOpFlags & OFLAG_IN_TEXT_BOX)) DbgVal = RMSG_NOT_IN_TEXT_BOX;
			if(True(NewState & OFLAG_IN_TEXT_BOX) && True(RcgOpFlags & OFLAG_IN_TEXT_BOX)) DbgVal = RMSG_IN_TEXT_BOX;

			if(True(InvalidState & OFLAG_INIT_SECT) && True(RcgOpFlags & OFLAG_INIT_SECT)) DbgVal = RMSG_NOT_IN_INIT_SECT;
			if(True(NewState & OFLAG_INIT_SECT) && True(RcgOpFlags & OFLAG_INIT_SECT)) DbgVal = RMSG_IN_INIT_SECT;

			if(True(InvalidState & OFLAG_IN_HDR_FTR) && True(RcgOpFlags & OFLAG_IN_HDR_FTR)) DbgVal = RMSG_NOT_IN_HDR_FTR;
			if(True(NewState & OFLAG_IN_HDR_FTR) && True(RcgOpFlags & OFLAG_IN_HDR_FTR)) DbgVal = RMSG_IN_HDR_FTR;

			if(True(InvalidState & OFLAG_IN_CELL_TEXT) && True(RcgOpFlags & OFLAG_IN_CELL_TEXT)) DbgVal = RMSG_NOT_IN_CELL_TEXT;
			if(True(NewState & OFLAG_IN_CELL_TEXT) && True(RcgOpFlags & OFLAG_IN_CELL_TEXT)) DbgVal = RMSG_IN_CELL_TEXT;

			if(True(InvalidState & OFLAG_IN_SCRIPT) && True(RcgOpFlags & OFLAG_IN_SCRIPT)) DbgVal = RMSG_NOT_IN_SCRIPT;
			if(True(NewState & OFLAG_IN_SCRIPT) && True(RcgOpFlags & OFLAG_IN_SCRIPT)) DbgVal = RMSG_IN_SCRIPT;

			if(DbgVal >= 0) PrintError(DbgVal, function);
			else PrintError(RMSG_BAD_SEQ, function);

			return(false);
		}

		//---------------------------------------------------------------------------
		internal StrRtfColor[] ReAlloc(StrRtfColor[] OldObj, int count)
		{
			// Copies the smaller of count and the old length; the remaining entries keep their
			// default values.
			StrRtfColor[] NewObj = new StrRtfColor[count];

			for(int i = 0; i < count && i < OldObj.Length; i++)
			{
				NewObj[i] = OldObj[i];
			}

			return(NewObj);
		}
    
		//---------------------------------------------------------------------------
		internal StrRtfFont[] ReAlloc(StrRtfFont[] OldObj, int count)
		{
			StrRtfFont[] NewObj = new StrRtfFont[count];

			for(int i = 0; i < count && i < OldObj.Length; i++)
			{
				NewObj[i] = OldObj[i];
			}

			return(NewObj);
		}
    
		//---------------------------------------------------------------------------
		internal bool PrintError(int MsgId, string DebugMsg)
		{
			bool ReturnMsg = false;

			// Bit 1 of RcgFlags is RFLAG_RETURN_MSG_ID. In either case the id is stored, and the
			// method always returns false so that callers can return its result directly.
			if((RcgFlags & 1) != 0) ReturnMsg = true;
				
			RcgLastMsg = MsgId;

			if(ReturnMsg) 
				{
		        RcgLastDebugMsg = DebugMsg;
				}
			else
				{
				MessageBox.Show(MsgString[MsgId], DebugMsg, MessageBoxButtons.OK);
				}

			return(false);
		}
    
		//---------------------------------------------------------------------------
		public bool OurPrintf(params object[] msg)
		{
			// Joins the arguments with single spaces, writing 'null object' for nulls, and sends
			// the line to the debug output.
			string str = "";
		
			foreach(object obj in msg)
				{
				if(str.Length > 0) str += " "; 
				if(obj != null) str += obj.ToString(); else str += "null object";
				}

			return(OurPrintf(str, false));
		}
    
		//---------------------------------------------------------------------
		public bool LogPrintf(params object[] msg)
		{
			// Same joining as OurPrintf, but the line is appended to the log file.
			string str = "";
		
			foreach(object obj in msg)
				{
				if(str.Length > 0) str += " "; 
				if(obj != null) str += obj.ToString(); else str += "null object";
				}
			return(OurPrintf(str, true));
		}
    
		//---------------------------------------------------------------------
		public static bool StcPrintf(params object[] msg)
		{
			// Static variant for callers that have no instance.
			string str = "";
		
			foreach(object obj in msg)
				{
				if(str.Length > 0) str += " "; 
				if(obj != null) str += obj.ToString(); else str += "null object";
				}

			return(OurPrintf(str, false));
		}
    
		//-----------------------------------------------------------------------------------------
		static unsafe bool OurPrintf(object msg, bool LogIt)
			{
        	IntPtr ProcWndHandle;

			String LogFile = "c:\\temp\\hrn.log";

			string smsg = msg.ToString();

			if(!LogIt)
				{
				// Send the text to the edit control of a running debug window
				if(IntPtr.Zero != (ProcWndHandle = Win32.FindWindow("DBWin", null)))
					{
					// The message goes to the first child of a running debug window found by its
					// class name: an End key moves the caret to the end, EM_REPLACESEL inserts the
					// text, and a double-click message follows.
					if(IntPtr.Zero != (ProcWndHandle = Win32.GetWindow(ProcWndHandle, Win32.GW_CHILD)))
						{
						bool CrLf = false;

						int count = smsg.Length;
						int ix = 0;

						while(ix < count && smsg[ix] >= 32) ix++;

						// ix stops at the first control character or at the end. When ix is below
						// 32 the message is sent as it is and a separate CR LF follows; otherwise
						// CR LF is appended before sending.
						if(ix < 32) 
							{
							CrLf = true;
							}
						
						if(!CrLf) smsg += "\r\n";

						Win32.SendMessage((IntPtr)ProcWndHandle, Win32.WM_KEYDOWN, 
							(IntPtr)Win32.VK_END, (IntPtr)0xffff);
						Win32.SendMessage((IntPtr)ProcWndHandle, Win32.EM_REPLACESEL, 
							(IntPtr)0, smsg);
						Win32.SendMessage((IntPtr)ProcWndHandle, Win32.WM_LBUTTONDBLCLK, 
							(IntPtr)0, (IntPtr)0);

						if(CrLf)
							{
							smsg = ("\r\n"); 
							Win32.SendMessage((IntPtr)ProcWndHandle, Win32.WM_KEYDOWN, 
								(IntPtr)Win32.VK_END, (IntPtr)0xffff);
							Win32.SendMessage((IntPtr)ProcWndHandle, Win32.EM_REPLACESEL, 
								(IntPtr)0, smsg);
							Win32.SendMessage((IntPtr)ProcWndHandle, Win32.WM_LBUTTONDBLCLK, 
								(IntPtr)0, (IntPtr)0);
            				}
						}
					}
        		else 
					{
					// Without that window, the message is shown in a message box instead.
					System.Windows.Forms.MessageBox.Show(smsg,"", MessageBoxButtons.OK);
					}

				return(true);
				}

			StreamWriter Output = null;

			try
				{
				// The log file has a fixed path and is opened for appending with ASCII encoding;
				// if it cannot be opened, false is returned.
				Output = new StreamWriter(LogFile, true, System.Text.Encoding.ASCII);
				}
			catch(Exception e)
				{
				return(false);
				}

			// Each log line holds the current local time, ' --> ' and the message.
			DateTime dt3 = DateTime.Now;
			string sdt3 = dt3.ToString();
			Output.Write(sdt3);
			Output.Write(" --> ");
			Output.WriteLine(smsg);
			Output.Close();
			return(true);
				
			}

		//-----------------------------------------------------------------------------------------
		internal int ResetUintFlag(ref int flags, int flag)
			{
			// Clears the given bits in place and returns the new value.
			return (flags &=~flag);
			}

		//-----------------------------------------------------------------------------------------------
		internal static bool CheckEval(bool KeyProvided, string nbr, string key)
		{
			bool UseLocal = false;
			bool KeyValid;
			string Path = @"Software\CalvoTia\Rcn8\Eval";
			string Fname;

			//-------------------------------------
			if(!eval) return(true);
			// Nothing is checked again once licensed, and an expired evaluation stays expired for
			// the process because both flags are static.
			if(expired) return(true);


			// When no key is passed and InIE is false, a key is read from the first of two local
			// files that exists and is cut to the key length.
			if(!KeyProvided && !InIE)
				{
					Fname = "k:\\rcn\\key.txt";

				if(File.Exists(Fname))
				{
					StreamReader ins;
					if((ins = new StreamReader(Fname)) != null)
					{
						key = ins.ReadToEnd();
						ins.Close();
						if(key.Length > LicenseKey.Length)key = key.Substring(0, LicenseKey.Length);
						UseLocal = true;
					}
				}
				else
				{
					Fname = @"key_rcn8.txt";

					if(File.Exists(Fname))
					{
						StreamReader ins;
						if((ins = new StreamReader(Fname)) != null)
						{
						key = ins.ReadToEnd();
						ins.Close();
						if(key.Length > LicenseKey.Length)key = key.Substring(0, LicenseKey.Length);
						UseLocal = true;
						}
					}
				}
				}

			//-------------------------------------
			// Assume current App is a server App
			//-------------------------------------
			IsServerLicense = true;

			// A key is accepted when it is at least as long as LicenseKey and matches it in three
			// fixed ranges. Character 4 and character 16 are read below, and character 10 is read
			// by CheckLicenseCount.
			KeyValid = key.Length >= LicenseKey.Length
				&& key.Substring(0,4) == LicenseKey.Substring(0,4)
				&& key.Substring(5,5) == LicenseKey.Substring(5,5)
				&& key.Substring(11,5) == LicenseKey.Substring(11,5);

			if(KeyValid)
			{
				// For keys passed in, a character 4 other than 'S' marks a non-server license;
				// keys from the local files keep the server setting.
				if(!UseLocal && key.Substring(4,1) != "S") IsServerLicense = false;
	            LicenseYYMM = 0;

				// Unless character 16 is 'Z', a passed key needs at least 23 characters and must
				// pass Ssl.SslLicValid, which receives LicenseYYMM by reference. Failing that
				// check ends the evaluation as expired.
				if(!UseLocal && key[16] != 'Z')
				{
					if(key.Length < 23) KeyValid = false;
					else if(Ssl.SslLicValid(key, ref LicenseYYMM) == false)
					{
						eval = expired = true;
						return(false);
					}
				}
			}

			if(KeyValid)
			{
				// A valid key clears every evaluation and seat-count flag. Seat counting runs only
				// for server licenses and only when a license number was given rather than
				// 'donthave'.
				eval       = false;
				expired    = false;
				LicenseCount = -1;
				exceeded   = false;
				BadLicNbr  = false;

				if(nbr != "donthave" && IsServerLicense) CheckLicenseCount("Rcn8", nbr, key);
				return(true);
			}

	        if(InIE) return(false);

			RegistryKey rkey;
			Object obj;

			rkey = null;
			obj = null;
			DateTime dt = DateTime.Now;

			// The first-use date is stored as ticks in the current user's registry. A missing key
			// or value is created with today's date; an unreadable value leaves dt at the current
			// time.
			try
			{
				rkey = Registry.CurrentUser.OpenSubKey(Path, true);
				obj = rkey.GetValue("Date");
				dt = new DateTime(Convert.ToInt64(obj.ToString()));
			}
			catch(Exception e)
			{
			}

			if(rkey == null || obj == null)
			{
				rkey = Registry.CurrentUser.CreateSubKey(Path);
				dt = DateTime.Today;
				rkey.SetValue("Date", dt.Ticks);
			}


			rkey.Close();
			// Days are counted from the stored date: a date 10 days ago gives 10 used and 5
			// remaining, and at 15 or more days expired is set. Every evaluation path returns
			// false.
			EvalDaysUsed = (DateTime.Today - dt).Days;
			EvalDaysRemaining = 15 - EvalDaysUsed;

			if(EvalDaysRemaining <= 0) expired = true;
			return(false);

		}

		//-----------------------------------------------------------------------------------------------
		internal static bool CheckLicenseCount(string product, string nbr, string key)
		{
			string fn, fn2, contents="";

			// All seat-count results are reset before each check.
			exceeded = false;
			BadLicNbr  = false;
			LicenseCount = -1;
			LicenseFile = "";
			LicenseWord = "";
			LicenseWord2 = "";
			LicenseHost = "";
			MacAddr = "";

			// Only server keys are counted, and a local stamp file written today skips the network
			// check.
			if(key.Substring(4, 1) != "S") return(true);

			if(LocalLicCheck(true)) return(true);

			// Character 10 selects the seat count: '1' gives 1, 'A' 5, 'B' 10, 'C' 20, 'D' 50 and
			// 'E' 100, 'U' and 'Z' mean unlimited, and anything else gives 1. Two extra seats are
			// then added, so 'B' allows 12.
			contents = key.Substring(10, 1);
			if(contents == "U" || contents == "Z") return(true);

			if(contents == "1") LicenseCount = 1;
			else if(contents == "A") LicenseCount = 5;
			else if(contents == "B") LicenseCount = 10;
			else if(contents == "C") LicenseCount = 20;
			else if(contents == "D") LicenseCount = 50;
			else if(contents == "E") LicenseCount = 100;
			else LicenseCount = 1;

			LicenseCount += 2;

			// The company name, cut to 10 characters, becomes part of the remote file name, with
			// every character that is not a letter or digit replaced by '-'; for example, 'x.y z'
			// turns into 'x-y-z'.
			if(LicenseCompany.Length > 10) LicenseCompany = LicenseCompany.Substring(0,10);
			for(int i = 0; i < LicenseCompany.Length; i++)
				{
				char c = LicenseCompany[i];

				if(c >= 'a' && c <= 'z') continue;
				if(c >= 'A' && c <= 'Z') continue;
				if(c >= '0' && c <= '9') continue;
				LicenseCompany = LicenseCompany.Replace(c, '-');
				}
				

			// The license number must start with one of two prefixes and contain a dash. The
			// longer prefix must be followed by five digits between 30000 and 75000; anything else
			// sets BadLicNbr.
			if(!(nbr.StartsWith("srab") || nbr.StartsWith("smo")))
				{
				BadLicNbr = true;
				return(false);
				}

			if(nbr.IndexOf("-") < 0)
				{
				BadLicNbr = true;
				return(false);
				}

			if(nbr.StartsWith("srab"))
				{
				int lic = 0;
				try
					{
					string xlic = nbr.Substring(4, 5);
					lic = Convert.ToInt32(xlic);
					}
				catch
					{
					BadLicNbr = true;
					return(false);
					}

				if(lic < 30000 || lic > 75000)
					{
					BadLicNbr = true;
					return(false);
					}
				}

			int len = nbr.Length;
			for(int i = len - 1; i >= 0; i--)
				{
				// search for the last dash and possibly extend if '-d'
				if(nbr[i] == '-') break;
				// Digits are skipped going back from the end. A 'd' reached before any other
				// character adds the digits after it to the seat count, so a number ending in 'd3'
				// gains 3 seats; a trailing non-digit stops the scan with no change.
				if(nbr[i] == 'd') 
					{
					if(i+1 < len)
						{
						string xlic = nbr.Substring(i+1);
						LicenseCount += Convert.ToInt32(xlic);
						}

					break;
					}
				if(nbr[i] >= '0' && nbr[i] <= '9') continue;
				break;
				}

			// The per-number file name combines the number, the cleaned company name and the
			// product, with an .htm suffix.
			LicenseFile = nbr + "_" + LicenseCompany + "_" + product + ".htm";
            MacAddr = "";

            //-----------------------------------
            // Must return true, if not sure
            //-----------------------------------
            try
            {
                if(!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    LicenseCount = -1;
                    return(true);
                }

                System.Net.NetworkInformation.NetworkInterface [] xa;

                xa = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                if(xa == null || xa.Length == 0)
                {
                    LicenseCount = -1;
                    return(true);
                }

			    // The first interface's physical address identifies this machine. Its first five
			    // characters are moved to the end, which keeps its length.
			    MacAddr = xa[0].GetPhysicalAddress().ToString();

			    if(MacAddr.Length > 5)
				    MacAddr = MacAddr.Substring(5) + MacAddr.Substring(0, 5);
            }
            catch(Exception e)
            {
                LicenseCount = -1; 
                return(true);
            }

			//-----------------------------------
			System.Net.WebClient client = new System.Net.WebClient();
            // Three small text resources are downloaded in turn, and each is cut to its first
            // line. Any download failure disables counting by setting LicenseCount to -1, and the
            // method returns true.
            Byte[] xb;
            try
            {
			    xb = client.DownloadData("http://license.example/word.htm");
            }
            catch(Exception e)
            {
                LicenseCount = -1;
                return(true);
            }

			client.Dispose();

			UTF8Encoding u = new UTF8Encoding();
			LicenseWord = u.GetString(xb);

			// Snag first line
			int ix = LicenseWord.IndexOf('\r');
			if(ix > 0) LicenseWord = LicenseWord.Substring(0, ix);
			//-----------------------------------
			client = new System.Net.WebClient();

            try
            {
			    xb = client.DownloadData("http://license.example/host.htm");
            }
            catch(Exception e)
            {
                LicenseCount = -1;
                return(true);
            }
			client.Dispose();

			u = new UTF8Encoding();
			LicenseHost = u.GetString(xb);

			ix = LicenseHost.IndexOf('\r');
			if(ix > 0) LicenseHost = LicenseHost.Substring(0, ix);

			//-----------------------------------
			client = new System.Net.WebClient();
            try
            {
			    xb = client.DownloadData("http://license.example/word2.htm");
            }
            catch(Exception e)
            {
                LicenseCount = -1;
                return(true);
            }
			client.Dispose();

			u = new UTF8Encoding();
			LicenseWord2 = u.GetString(xb);

			// Snag first line
			ix = LicenseWord2.IndexOf('\r');
			if(ix > 0) LicenseWord2 = LicenseWord2.Substring(0, ix);
			//-----------------------------------

			return(CheckLicenseCount2());
			}

		//-----------------------------------------------------------------------------------------------
		internal static bool CheckLicenseCount2()
			{
			int i;
			string url = "", today;
			string[] lines = null;

			const char delim = ',';
			var sep = new char[1];
			sep[0] = delim;

			const int cols = 2; 

			exceeded = false;

			// Counting is off when LicenseCount is negative.
			if(LicenseCount < 0) return(true);

            // Dates are written as yyyyMMdd, so they compare correctly as strings.
            today = DateTime.Today.ToString("yyyyMMdd");
			url = "http://license.example/license/" + LicenseFile;

			bool good = true;
			Byte[] b = null;
			string tmp = "";

			System.Net.WebClient client = new System.Net.WebClient();
            try
            {
			    b = client.DownloadData(url);
            }
            catch(Exception e)
            {
                good = false;
            }
			client.Dispose();

			// Each byte becomes one char, so the file is treated as single-byte text. The div tags
			// are removed and the rest is split into non-empty lines.
			if(good && b != null && b.Length > 0)
				{
				char[] c = new char[b.Length];

				for(i = 0; i < b.Length; i++)
					c[i] = (char)b[i];

				tmp = new string(c);

				tmp = tmp.Replace("<div>", "");
				tmp = tmp.Replace("</div>", "");

				var separators = new char[2];
				separators[0] = '\r';
				separators[1] = '\n';

				lines = tmp.Split(separators, StringSplitOptions.RemoveEmptyEntries);
				}

			int count = 0;
			if(lines != null && lines.Length > 0)
				{
				count = lines.Length;
				// Lines are pairs of an address and a date. This machine's own line, lines without
				// exactly two fields, and lines dated before today are dropped, so only other
				// machines active today are counted.
				for(i = 0; i < lines.Length; i++)
					{
					string[] x1 = lines[i].Split(sep);
					
					if(x1 != null && x1.Length > 0)
						{
						string mac = x1[0];
						if(mac == MacAddr || x1.Length != cols || string.Compare(x1[1], today) < 0)
							{
							lines[i] = "";
							count--;
							}
						}
					}
				}

			// Example: with 12 seats, 11 other active lines leave room and this machine is added;
			// 12 or more set exceeded.
			if(count >= LicenseCount)
				{
				exceeded = true;
			    return(false);
				}

			// The remaining lines are written back in div tags, separated by CR LF, with this
			// machine's line and today's date appended last.
			string eol = '\r'.ToString() + '\n'.ToString();
			tmp = "";

			if(lines != null)
				{
				for(i = 0; i < lines.Length; i++)
					{
					if(lines[i] != "")
						{
						if(tmp.Length > 0) tmp += eol;
						tmp += ("<div>" + lines[i] + "</div>");
						}
					}
				}

			if(tmp.Length > 0) tmp += eol;
			tmp = tmp + "<div>" + MacAddr + delim + today + "</div>";

			// The chars are narrowed back to single bytes, the reverse of the download step.
			b = new byte[tmp.Length];

			for(i = 0; i < tmp.Length; i++)
				b[i] = (byte)tmp[i];

			// The list is uploaded over passive binary FTP with credentials built from the
			// downloaded values; upload errors are ignored.
			try
				{
				System.Net.FtpWebRequest request = 
					(System.Net.FtpWebRequest)(System.Net.WebRequest.Create("ftp://" + 
					LicenseHost + "/license/" + LicenseFile));

				request.Method = System.Net.WebRequestMethods.Ftp.UploadFile;

				request.Credentials = new System.Net.NetworkCredential(
						LicenseWord2, LicenseWord + LicenseWord + "b");

				request.UsePassive = true;
				request.UseBinary = true;
				request.KeepAlive = false;

				System.IO.Stream requestStream = request.GetRequestStream();
				requestStream.Write(b, 0, b.Length);
				requestStream.Close();
				}
			catch(Exception e)
				{
				}

			// record local settings
			LicensePulseDate = DateTime.Today;
			// A successful count writes today's local stamp, which lets later checks on the same
			// day skip the network.
			LocalLicCheck(false);

			return(true);
			}

		//-----------------------------------------------------------------------------------------------
		public static int RcgGetLicenseStatus()
			{
			// Status codes: 0 licensed, 1 evaluating, 2 bad license number, 3 seats exceeded, 4
			// evaluation expired.
			if(eval)
				{
				if(expired) return(4);
				else return(1);
				}

			if(BadLicNbr) return(2);
			if(exceeded) return(3);

			return(0);
			}

		//-----------------------------------------------------------------------------------------------
		internal static bool LocalLicCheck(bool check)	// check or create
			{
			// Without a configured file, both checking and writing report false. The stamp is an
			// integer packed from today's year, month and day plus a fixed offset, so it only
			// matches on the day it was written.
			if(LocalLicFile == "") return(false);

			int day   = DateTime.Today.Day;
			int month = DateTime.Today.Month;
			int year  = DateTime.Today.Year;

			int dval = ((year << 16) + (month << 8) + day + 1492);

			if(check)
				{
				// Any read error, including a missing file, counts as no stamp.
				BinaryReader ins = null;
				try
				{
				FileStream fs = new FileStream(LocalLicFile,
					FileMode.Open, FileAccess.Read);

				if((ins = new BinaryReader(fs)) != null)
					{
					int dval2;

					dval2 = ins.ReadInt32();
					ins.Close();

					return(dval2 == dval);
					}

					return(false);
				}
				catch(Exception e)
					{
					return(false);
					}
				}

			// Write mode overwrites the file; errors are ignored and true is returned.
			BinaryWriter ous = null;
			try
				{
				FileStream fs = new FileStream(LocalLicFile,
					FileMode.Create, FileAccess.Write);

				if((ous = new BinaryWriter(fs)) != null)
					{
					ous.Write(dval);
					ous.Close();
					}
				}
			catch(Exception e)
				{
				}

			return(true);
			}

		//---------------------------------------------------------------------
		public static int RcgSetLicenseInfo(string LicKey, string LicNbr, string CompanyName)
			{
			return (RcgSetLicenseInfo2(LicKey, LicNbr, CompanyName,""));
			}

		//---------------------------------------------------------------------
		public static int RcgSetLicenseInfo2(string LicKey, string LicNbr, string CompanyName,
			string LocalFile)
			{
			// The company name and the stamp file are set before CheckEval, because
			// CheckLicenseCount, reached through CheckEval, reads them.
			LicenseCompany = CompanyName;
			LocalLicFile = LocalFile;

		    // The key is checked as passed, so no local key file is read.
		    CheckEval(true, LicNbr, LicKey);

			if(eval) 
				{
				// A message is shown only for non-server keys that are still in evaluation after
				// the check. The expiry year and month are taken as 2000 + LicenseYYMM / 100 and
				// LicenseYYMM % 100.
				if(LicKey != null && LicKey.Length >= 5 && LicKey[4] != 'S')
					{
					if (expired && LicenseYYMM > 0)
						MessageBox.Show("RTF Code Generator License expired on year: " + 
							(2000 + LicenseYYMM/100).ToString() + ", month: " + 
							(LicenseYYMM%100).ToString());
					else
			            MessageBox.Show("Invalid Product License Key!");
					}
			    // Returns 1 for evaluation, then 2 and 3 as in RcgGetLicenseStatus; expiry gets no
			    // separate code here.
			    return 1; 
				}

			if(BadLicNbr) return 2;
			if(exceeded) return 3;

			return 0;
			}

		//---------------------------------------------------------------------
		internal static bool RcgSetLicenseKey(String key)
			{
            // The 'donthave' number skips seat counting. The result is true when the key takes the
            // process out of evaluation mode.
            CheckEval(true, "donthave", key);

			if(eval) MessageBox.Show("Invalid Product License Key!");
			return (!eval);
			}

		//-----------------------------------------------------------------------------------------------
        internal bool DrawEval() 
			{
			// Runs on every construction. A licensed instance returns false when server use is not
			// allowed, when seats are exceeded, or when the license number is bad, and stores the
			// reason in RcgLastMsg and RcgLastMsgText. An evaluating instance may show a notice
			// and returns false once expired.
			string msg;
			string Title = "";

			//---------------------------------------
			if(eval) CheckEval(false, "donthave", "");

			//---------------------------------------
			if(!eval)
				{
				//-------------------------------------
				// Refresh the license count once a day
				//-------------------------------------
				if(IsServerLicense && LicenseCount >= 0 &&
					DateTime.Today > LicensePulseDate)
					{
			        // The seat list is refreshed at most once per day per process, tracked by the
			        // static LicensePulseDate.
			        CheckLicenseCount2();
  					LicensePulseDate = DateTime.Today;
					}

				if(InServer && !IsServerLicense)
					{
					RcgLastMsg = RMSG_INVALID_SERVER_LICENSE;
					RcgLastMsgText = "Your license is not valid for Server use!";
					return(false);
					}

				if(IsServerLicense && LicenseCount >= 0)
					{
					if(exceeded)
						{
						RcgLastMsg = RMSG_LICENSE_EXCEEDED;
						RcgLastMsgText = "No more licenses available! Please consider purchasing addional licenses.";
						return(false);
						}

					if(BadLicNbr)
						{
						RcgLastMsg = RMSG_BAD_LICENSE_NUMBER;
						RcgLastMsgText = "Invalid License Number.  Please refer to your product delivery email for your valid Licnese# starting with a 'srab' or 'smo' prefix.";
						return(false);
						}
					}

				//-------------------------------------
				return(true);
				}

			//-------------------------------------
			EvalCount++;
			// The notice is shown when EvalCount reaches 3, and the counter then restarts at 0;
			// once expired, it is shown every time. Starting from the initial 5, the first
			// construction shows it, and after that every third one does.
			if(EvalCount < 3 && !expired) return(true);
        	EvalCount = 0;

        	msg = "";
        	msg += "Please visit our web site: www.vendor.example to purchase the product.\n";
        	msg += "\n";
		    msg += "If you have already purchased a license for RTF Code Generator, v8, please set the license \n";
		    msg += "using the RcgSetLicenseKey method.  Your license key is available in a \n";
        	msg += "distribution file called key.txt.";
				msg += "\n";
				msg += "\n";
				msg += "\n";
        	msg += "Thank you.";

			// When the expiry month of a key is known, the title names it; otherwise the title
			// gives the number of days left.
			if(expired && LicenseYYMM > 0)
			{
				Title = "License Expiired on year: " + 
					(2000 + LicenseYYMM/100).ToString() + ", month: " + 
					(LicenseYYMM%100).ToString();

				// In message-return mode or a server host nothing is shown, and only an expired
				// state is recorded.
				if(True(RcgFlags & 1) || InServer)
				{
					if(expired)
					{
						RcgLastMsg = RMSG_LICENSE_EXPIRED;
						RcgLastMsgText = Title;
					}
				}
				else
					MessageBox.Show(msg, Title, MessageBoxButtons.OK);
			}
			else
			{
				if(EvalDaysRemaining == 1) Title = "EVALUATION EXPIRING TODAY!";
				else Title = "EVALUATION DAYS REMAINING: " + EvalDaysRemaining.ToString();

				if(True(RcgFlags & 1) || InServer)
				{
					if(expired)
					{
						RcgLastMsg = RMSG_EXPIRED;
						RcgLastMsgText = "EVALUATION EXPIRED!";
					}
				}
				else
					MessageBox.Show(msg, expired ? "EVALUATION EXPIRED!" : Title, MessageBoxButtons.OK);
			}

			// An expired evaluation reports false.
			return(!expired);
			}

		//---------------------------------------------------------------------------
		internal bool True(int val)
			{
			// Bit-test helpers: any nonzero value counts as set.
			if (val == 0) return(false);
			return(true);
			}

		//---------------------------------------------------------------------------
		internal bool False(int val)
			{
			if (val == 0) return(true);
			return(false);
			}

		//---------------------------------------------------------------------------
		internal int MulDiv(int x, int y, int z)
			{
			long rem, result;
			// Multiplies in 64 bits to avoid overflow, then rounds half up for positive values.
			// Example: 5 * 1440 / 7 = 7200 / 7 = 1028 remainder 4, and since 4 >= 3 the result is
			// 1029. z must not be 0.
			long num = (long)x * (long)y;

			result = num / z;
			rem    = num % z;

			if(rem >= (z >> 1)) result++;

			return((int)result);
			}
	}

	//---------------------------------------------------------------------------
}
