/*
 * Image helpers bridging GDI+ bitmaps and WPF images: loading without caches or file locks,
 * scaling and cropping with hard pixel edges, reading colours and animation frames, writing GIFs
 * and comparing pixel regions, optionally mirrored. Animated images are read by combining
 * GetFrameCount, SelectActiveFrame and GetFrameDelay, selecting a frame before reading its pixels
 * or delay.
 */
namespace VbCommon
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;

    public class ImageUtil
    {
        /// <summary>
        /// Frees a GDI object handle; used for the HBITMAP from GetHbitmap, which the garbage
        /// collector does not release.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static BitmapImage GetBitmapImageFromPath(string filePath)
        {
            BitmapImage bitmap = null;

            // A missing file returns null rather than throwing.
            if (File.Exists(filePath))
            {
                var uri = new Uri(filePath);
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                // Bypassing both the URI cache and the image cache makes a file rewritten at the
                // same path load fresh; OnLoad reads it fully at EndInit so the file is not held
                // open.
                bitmap.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmap.UriSource = uri;
                bitmap.EndInit();
            }

            return bitmap;
        }
        public static BitmapImage GetBitmapImageFromBitmap(Bitmap bitmap)
        {
            BitmapImage bitmapImage = null;

            if (bitmap != null)
            {
                using (var memory = new MemoryStream())
                {
                    bitmap.Save(memory, ImageFormat.Bmp);
                    // Saving leaves the position at the end; without rewinding, the decoder would
                    // read nothing.
                    memory.Position = 0;
                    bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memory;
                    // OnLoad decodes during EndInit, which is why the stream can be disposed right
                    // after.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    memory.Close();
                }
            }
            return bitmapImage;
        }

        public static List<Color> GetColors(Bitmap bitmap)
        {
            // A set keeps each distinct colour once; the list order is whatever the set
            // enumerates, not pixel order. All fully transparent pixels collapse into a single
            // black entry through GetPixel.
            var colors = new HashSet<Color>();

            int width = bitmap.Width;
            int height = bitmap.Height;

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var color = GetPixel(bitmap, x, y);
                    colors.Add(color);
                }
            }

            return colors.ToList();
        }
        private static Color GetPixel(Bitmap bitmap, int x, int y)
        {
            var color = bitmap.GetPixel(x, y);
            if (color.A != 0)
            {
                return color;
            }
            // Color.Black is a named colour and would not equal an opaque black pixel.
            return Color.FromArgb(Color.Black.ToArgb());
        }
        public static Bitmap ScaleBitmap(Bitmap source, float scaleX, float scaleY)
        {
            // Returns the same instance when both factors are 1, so callers must not dispose the
            // source assuming a copy. Sizes truncate: width 7 at 0.5 gives 3.
            if (scaleX != 1.0f || scaleY != 1.0f)
            {
                int width = (int)(source.Width * scaleX);
                int height = (int)(source.Height * scaleY);
                return ResizeBitmap(source, width, height);
            }
            return source;
        }
        public static Bitmap ResizeBitmap(Bitmap source, int width, int height)
        {
            // Resolution is copied so the result keeps the source's DPI.
            var bitmap = new Bitmap(width, height);
            bitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);

            using (var graphics = Graphics.FromImage(bitmap))
            {
                // SourceCopy with nearest-neighbour sampling copies pixels and alpha unblended,
                // keeping hard pixel edges when scaling up.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.Default;
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.SmoothingMode = SmoothingMode.None;
                graphics.PixelOffsetMode = PixelOffsetMode.None;

                using (var attribute = new ImageAttributes())
                {
                    // Mirroring samples beyond the source edge keeps edge pixels from blending
                    // with an empty border.
                    attribute.SetWrapMode(WrapMode.TileFlipXY);
                    Rectangle destinationRectangle = new Rectangle(0, 0, width, height);
                    graphics.DrawImage(source, destinationRectangle, 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attribute);
                }
            }

            return bitmap;
        }
        public static Bitmap GetBitmapWithoutLock(string filePath)
        {
            // A bitmap made from a path keeps the file locked while it lives; one made from a copy
            // in memory leaves the file free. The stream must stay open for the bitmap's lifetime.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(filePath)));
        }
        public static Bitmap Create24BppBitmap(Bitmap sourceBitmap)
        {
            // Drawing onto a 24-bit target drops the alpha channel; the destination rectangle
            // forces the copy to the source's pixel size regardless of DPI.
            var bitmap24 = new Bitmap(sourceBitmap.Width, sourceBitmap.Height, PixelFormat.Format24bppRgb);

            using (Graphics gr = Graphics.FromImage(bitmap24))
            {
                gr.DrawImage(sourceBitmap, new Rectangle(0, 0, bitmap24.Width, bitmap24.Height));
            }

            return bitmap24;
        }

        /// <summary>
        /// Returns 0 instead of throwing when the image has no time dimension, such as a still
        /// image; GDI+ throws ExternalException there and libgdiplus InvalidOperationException.
        /// </summary>
        public static int GetFrameCount(Image bitmap)
        {
            try
            {
                return bitmap.GetFrameCount(FrameDimension.Time);
            }
            catch (Exception e) when (e is ExternalException || e is InvalidOperationException)
            {

            }
            return 0;
        }

        public static void SelectActiveFrame(Image sourceBitmap, int frameIndex)
        {
            // The selection stays on the image object and changes which frame later GetPixel,
            // drawing or frame-delay reads see.
            sourceBitmap.SelectActiveFrame(FrameDimension.Time, frameIndex);
        }
        /// <summary>
        /// Under GDI+, property 0x5100 holds one 4-byte delay per frame, so frame 2 is read at byte
        /// offset 8. Under libgdiplus it holds only the active frame's delay, which is read instead,
        /// so select the frame first.
        /// </summary>
        public static int GetFrameDelay(Bitmap sourceBitmap, int frameIndex)
        {
            var frameDelays = sourceBitmap.GetPropertyItem(0x5100);
            // When the value is too short for the index, as with a single 4-byte delay, offset 0
            // is read: index 2 needs length over 8, so 4 bytes fall back to 0. GIF delays are
            // stored in hundredths of a second.
            return BitConverter.ToInt32(frameDelays.Value, frameDelays.Value.Length > frameIndex * 4 ? frameIndex * 4 : 0);
        }
        public static void SaveBitmapAsGif(Bitmap sourceBitmap, string filePath)
        {
            var gEncoder = new GifBitmapEncoder();
            // The HBITMAP is a GDI object outside the garbage collector, so it is freed with
            // DeleteObject once the frame has been built. Only this one frame is encoded.
            var hBitmap = sourceBitmap.GetHbitmap();
            var source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            var frame = BitmapFrame.Create(source);
            gEncoder.Frames.Add(frame);
            DeleteObject(hBitmap);
            // FileMode.Create overwrites any existing file.
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                gEncoder.Save(stream);
            }
        }
        public static Bitmap CropImage(Bitmap source, int x, int y, int width, int height)
        {
            // The new bitmap starts transparent, so any part of the rectangle lying outside the
            // source stays transparent.
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics gfxSprite = Graphics.FromImage(bitmap))
            {
                Rectangle sourceRect = new Rectangle(x, y, width, height);
                gfxSprite.DrawImage(source, 0, 0, sourceRect, GraphicsUnit.Pixel);
            }
            return bitmap;
        }
#pragma warning disable S107 // Methods should not have too many parameters

        public static bool CompareBitmaps(Bitmap bitmap1, int xBitmap1, int yBitmap1, Bitmap bitmap2, int xBitmap2, int yBitmap2, int width, int height, bool flipHorizontal, bool flipVertical)
        {
            for (var xOffset = 0; xOffset < width; xOffset++)
            {
                for (var yOffset = 0; yOffset < height; yOffset++)
                {
                    var xAbsolute1 = xBitmap1 + xOffset;
                    var yAbsolute1 = yBitmap1 + yOffset;
                    // Flipping mirrors the offset within the region of bitmap2: width 4, xBitmap2
                    // 10, offset 0 reads x 13 and offset 3 reads x 10. Zero width or height
                    // returns true; coordinates outside either bitmap make GetPixel throw.
                    var xAbsolute2 = flipHorizontal ? xBitmap2 + (width - 1) - xOffset : xBitmap2 + xOffset;
                    var yAbsolute2 = flipVertical ? yBitmap2 + (height - 1) - yOffset : yBitmap2 + yOffset;

                    var pixel1 = bitmap1.GetPixel(xAbsolute1, yAbsolute1);
                    var pixel2 = bitmap2.GetPixel(xAbsolute2, yAbsolute2);

                    // Stops at the first differing pixel; alpha must match too.
                    if (!pixel1.Equals(pixel2))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
#pragma warning restore S107 // Methods should not have too many parameters
    }
}
