/*
 * Checks how pictures from files and from images in memory are embedded. PNG and JPEG files keep
 * their bytes, while other bitmaps and all in-memory images become PNG. Metafile sizes are read
 * from their headers, linked pictures become INCLUDEPICTURE fields, and unreadable or missing
 * files are refused.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 9: pictures from files and from images in memory.</summary>
	public class PictureTests
	{
		// A 30 x 15 pixel picture saved in the given format; 450 x 225 twips on a 96 dpi screen.
		private static string PictureFile(ImageFormat format)
		{
			string file = Path.GetTempFileName();
			using (var bitmap = new Bitmap(30, 15))
			{
				using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.Teal);
				bitmap.Save(file, format);
			}
			return file;
		}

		private static string BytesFile(byte[] bytes)
		{
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, bytes);
			return file;
		}

		[Fact]
		public void PngAndJpegFilesAndAnImageInMemory()
		{
			Rcn rcn = Boxes.NewRcn();
			Assert.True(rcn.RcgInsertPictFile(PictureFile(ImageFormat.Png), 0, 0, false));
			// Asking for 900 by 450 keeps picw450 and pich225 but sets both scales to 200, because
			// the request is twice the natural size.
			Assert.True(rcn.RcgInsertPictFile(PictureFile(ImageFormat.Jpeg), 900, 450, false));
			// A 60 by 30 image is 900 by 450 twips at 15 twips a pixel.
			Assert.True(rcn.RcgInsertImage(new Bitmap(60, 30), 0, 0));

			string rtf = rcn.RcgGetData().Replace("\r\n", "");
			Assert.Contains(@"{\pict\pngblip0\picw450\pich225\picwgoal450\pichgoal225\picscalex100\picscaley100 89504e470d0a1a0a", rtf);
			Assert.Contains(@"{\pict\jpegblip0\picw450\pich225\picwgoal450\pichgoal225\picscalex200\picscaley200 ffd8ff", rtf);
			Assert.Contains(@"{\pict\pngblip0\picw900\pich450\picwgoal900\pichgoal450\picscalex100\picscaley100 89504e47", rtf);
		}

		[Fact]
		public void JpegImageInMemoryIsWrittenAsThePngItIsSavedAs()
		{
			Rcn rcn = Boxes.NewRcn();
			using (Image image = Image.FromFile(PictureFile(ImageFormat.Jpeg)))
				Assert.True(rcn.RcgInsertImage(image, 0, 0));

			string rtf = rcn.RcgGetData().Replace("\r\n", "");
			Assert.Contains(@"\pngblip0\picw450\pich225\picwgoal450\pichgoal225\picscalex100\picscaley100 89504e47", rtf);
			Assert.DoesNotContain("jpegblip", rtf);
		}

		[Fact]
		public void BitmapFileIsReencodedAsPng()
		{
			Rcn rcn = Boxes.NewRcn();
			Assert.True(rcn.RcgInsertPictFile(PictureFile(ImageFormat.Bmp), 0, 0, false));

			Assert.Contains(@"\pngblip0\picw450\pich225\picwgoal450\pichgoal225\picscalex100\picscaley100 89504e47",
				rcn.RcgGetData().Replace("\r\n", ""));
		}

		[Fact]
		public void MetafileSizesComeFromTheirHeaders()
		{
			// A placeable WMF of 1440 x 720 units at 720 units an inch (2 x 1 inches), holding only its end record.
			var wmf = new MemoryStream();
			var w = new BinaryWriter(wmf);
			short[] placeable = { unchecked((short)0xCDD7), unchecked((short)0x9AC6), 0, 0, 0, 1440, 720, 720, 0, 0 };
			short checksum = 0;
			// The placeable header's checksum is the XOR of the ten words before it.
			foreach (short word in placeable) { w.Write(word); checksum ^= word; }
			w.Write(checksum);
			// A 9-word header and a 3-word end record make 12 words in all, as the header's size
			// field states.
			foreach (short word in new short[] { 1, 9, 0x300, 12, 0, 0, 3, 0, 0, 3, 0, 0 }) w.Write(word);
			// An EMF header framing 25.4 x 12.7 mm, then its end record.
			var emf = new MemoryStream();
			w = new BinaryWriter(emf);
			// The frame's 2540 by 1270 are in hundredths of a millimetre.
			foreach (int word in new int[] { 1, 108, 0, 0, 99, 49, 0, 0, 2540, 1270, 0x464D4520, 0x10000, 128, 2, 1, 0, 0, 0,
				1024, 768, 320, 240, 0, 0, 0, 320000, 240000, 14, 20, 0, 16, 20 }) w.Write(word);

			Rcn rcn = Boxes.NewRcn();
			Assert.True(rcn.RcgInsertPictFile(BytesFile(wmf.ToArray()), 0, 0, false));
			Assert.True(rcn.RcgInsertPictFile(BytesFile(emf.ToArray()), 0, 0, false));

			string rtf = rcn.RcgGetData().Replace("\r\n", "");
			// Two by one inches give goals of 2880 by 1440 twips, and picw5080 by pich2540 in
			// hundredths of a millimetre; the data starts with the header's own bytes.
			Assert.Contains(@"{\pict\wmetafile8\picw5080\pich2540\picwgoal2880\picscalex100\pichgoal1440\picscaley100 d7cdc69a", rtf);
			Assert.Contains(@"{\*\shppict{\pict\emfblip\picw", rtf);
			// The EMF data follows unchanged, beginning with the little-endian record type 1 and
			// size 108.
			Assert.Contains(@"\picscalex100\picscaley100 010000006c000000", rtf);
		}

		[Fact]
		public void LinkedPictureWritesEachBackslashFourTimes()
		{
			Rcn rcn = Boxes.NewRcn();
			Assert.True(rcn.RcgInsertPictFile(@"C:\pics\a.png", 100, 50, true));

			// Each backslash in the path is doubled for the field and doubled again as an RTF
			// escape, so one becomes four; the field is written in place of picture data.
			Assert.Contains(@"{\sslinkpictw100\sslinkpicth50{\field{\fldinst INCLUDEPICTURE ""C:\\\\pics\\\\a.png"" \\d}{\fldrslt}}}",
				rcn.RcgGetData().Replace("\r\n", ""));
		}

		[Fact]
		public void FileThatIsNotAPictureOrIsMissingIsRefused()
		{
			Rcn rcn = Boxes.NewRcn();

			// Eight bytes in no known format and a missing path both return false, and no picture
			// is written.
			Assert.False(rcn.RcgInsertPictFile(BytesFile(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }), 0, 0, false));
			Assert.False(rcn.RcgInsertPictFile(Path.Combine(Path.GetTempPath(), "no-such-picture.png"), 0, 0, false));
			Assert.DoesNotContain(@"\pict", rcn.RcgGetData());
		}
	}
}
