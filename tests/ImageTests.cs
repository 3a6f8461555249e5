/*
 * These tests check ImageUtil's colour counting, scaling, pixel-format conversion, cropping, area
 * comparison and GIF frame handling. Load builds small images from strings of colour letters and
 * round-trips them through PNG, so ImageUtil sees decoded bitmaps as it would from files. The GIF
 * test reads a prepared three-frame file from the data folder next to the test binaries.
 */
namespace VbCommon.Tests
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using Xunit;

    public class ImageTests
    {
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        /// <summary>
        /// Draws the rows ('r' red, 'g' green, 'b' blue, 'k' black, '.' transparent) and loads the
        /// image back from a PNG, as a converter does.
        /// </summary>
        private static Bitmap Load(params string[] rows)
        {
            // '.' is fully transparent white, so its colour channels differ from black.
            var colors = new System.Collections.Generic.Dictionary<char, Color>
            {
                { 'r', Color.FromArgb(255, 0, 0) }, { 'g', Color.FromArgb(0, 255, 0) }, { 'b', Color.FromArgb(0, 0, 255) },
                { 'k', Color.FromArgb(0, 0, 0) }, { '.', Color.FromArgb(0, 255, 255, 255) },
            };
            var stream = new MemoryStream();
            // The width comes from the first row, so all rows are expected to have the same
            // length.
            using (var bitmap = new Bitmap(rows[0].Length, rows.Length, PixelFormat.Format32bppArgb))
            {
                for (var y = 0; y < rows.Length; y++)
                {
                    for (var x = 0; x < rows[y].Length; x++)
                    {
                        bitmap.SetPixel(x, y, colors[rows[y][x]]);
                    }
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
            // The stream is rewound before decoding and left open, because a Bitmap built from a
            // stream reads from it for as long as it lives.
            stream.Position = 0;
            return new Bitmap(stream);
        }

        [Fact]
        public void GetColorsListsEachColourOnceWithTransparentAsBlack()
        {
            // The pixels are red, transparent, black and blue, and the count of 3 shows that
            // transparent is merged with black.
            var colors = ImageUtil.GetColors(Load("rr.", "kbr"));
            Assert.Equal(3, colors.Count);
            Assert.Contains(colors, c => c.ToArgb() == Color.Black.ToArgb());
        }

        [Fact]
        public void ScaleBitmapTruncatesSizesAndKeepsTheSourceAtScaleOne()
        {
            var source = Load("rrrrrrrrrr", "gggggggggg", "bbbbbbbbbb");
            // From 10 by 3, scaling by 1.5 and 0.5 gives 15 by 1.5, and the height is truncated to
            // 1.
            var scaled = ImageUtil.ScaleBitmap(source, 1.5f, 0.5f);
            Assert.Equal(new Size(15, 1), scaled.Size);
            // Scaling by 1 on both axes returns the same instance, not a copy.
            Assert.Same(source, ImageUtil.ScaleBitmap(source, 1, 1));
        }

        [Fact]
        public void Create24BppBitmapKeepsThePixels()
        {
            var bitmap = ImageUtil.Create24BppBitmap(Load("rg", "bk"));
            Assert.Equal(PixelFormat.Format24bppRgb, bitmap.PixelFormat);
            // GetPixel takes x first, so (0, 1) is the blue pixel at the start of the second row.
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bitmap.GetPixel(0, 1).ToArgb());
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void CropImageTakesTheArea()
        {
            // Taking two by two pixels from (1, 1) leaves the rows "gb" and "kr".
            var bitmap = ImageUtil.CropImage(Load("rrrr", "rgbr", "rkrr"), 1, 1, 2, 2);
            Assert.Equal(new Size(2, 2), bitmap.Size);
            Assert.True(ImageUtil.CompareBitmaps(bitmap, 0, 0, Load("gb", "kr"), 0, 0, 2, 2, false, false));
        }

        [Fact]
        public void CompareBitmapsComparesAreasPlainAndFlipped()
        {
            var first = Load("rg", "bk");
            var second = Load("kbrg", "rrbk");
            // Columns 2 and 3 of the second image hold "rg" over "bk", which matches the first
            // image.
            Assert.True(ImageUtil.CompareBitmaps(first, 0, 0, second, 2, 0, 2, 2, false, false));
            Assert.False(ImageUtil.CompareBitmaps(first, 0, 0, second, 0, 0, 2, 2, false, false));
            // The first flag mirrors horizontally, so "rg" matches "gr"; the second flag swaps
            // rows top to bottom.
            Assert.True(ImageUtil.CompareBitmaps(first, 0, 0, Load("gr", "kb"), 0, 0, 2, 2, true, false));
            Assert.True(ImageUtil.CompareBitmaps(first, 0, 0, Load("bk", "rg"), 0, 0, 2, 2, false, true));
        }

        [Fact]
        public void GifFramesGiveTheirDelaysAndPixels()
        {
            var gif = ImageUtil.GetBitmapWithoutLock(Path.Combine(Data, "anim.gif"));
            var delays = new[] { 10, 25, 40 };
            var pixels = new[] { Color.Red, Color.Blue, Color.Lime };
            Assert.Equal(3, ImageUtil.GetFrameCount(gif));
            for (var i = 0; i < 3; i++)
            {
                // The frame is selected before reading a pixel, because GetPixel reads whichever
                // frame is active.
                ImageUtil.SelectActiveFrame(gif, i);
                Assert.Equal(delays[i], ImageUtil.GetFrameDelay(gif, i));
                Assert.Equal(pixels[i].ToArgb(), gif.GetPixel(1, 1).ToArgb());
            }
        }

        [Fact]
        public void GetFrameCountIsZeroForAStillImage()
        {
            // A still PNG reports 0 frames, not 1.
            Assert.Equal(0, ImageUtil.GetFrameCount(Load("rg")));
        }
    }
}
