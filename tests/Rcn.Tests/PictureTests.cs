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
	}
}
