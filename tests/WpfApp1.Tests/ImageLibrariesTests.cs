/*
 * Checks that WipeBlackImage turns pixels of exact black fully transparent and leaves other opaque
 * colours unchanged, using a one-row bitmap saved as PNG.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace WpfApp1.Tests
{
    public class ImageLibrariesTests
    {
        [Fact]
        public void WipeBlackImageMakesPureBlackTransparent()
        {
            string dir = TestFolder.Create();
            using (Bitmap bitmap = new Bitmap(2, 1))
            {
                bitmap.SetPixel(0, 0, Color.Black);
                bitmap.SetPixel(1, 0, Color.FromArgb(255, 10, 20, 30));
                bitmap.Save(Path.Combine(dir, "in.png"));
            }

            ImageLibraries.WipeBlackImage(Path.Combine(dir, "in.png"), dir, "out");

            // libgdiplus keeps the job's backslash as part of the name; the same path reads it back.
            using (Bitmap result = new Bitmap(dir + "\\out.png"))
            {
                // Pixel 0 was Color.Black, so its alpha must drop to 0; pixel 1, at 10,20,30, must
                // come back opaque and unchanged.
                Assert.Equal(0, result.GetPixel(0, 0).A);
                Assert.Equal(Color.FromArgb(255, 10, 20, 30), result.GetPixel(1, 0));
            }
        }
    }
}
