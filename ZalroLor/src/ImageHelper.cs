/*
 * Image files are read whole into a byte array, and all decoding goes through Decode, which builds
 * a BitmapImage from a MemoryStream over that array. GetThumbnail first reads the first frame's
 * pixel size, then asks Decode to bound just one side. LoadImage asks Decode for full size. Save
 * picks an encoder from the ImageFormat, writes one frame, then copies the source file's write
 * time onto the new file.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZalroLor.Methods
{
    /// <summary>
    /// 影像读写辅助类。返回的影像已完整读入内存(不占用文件)并冻结,可交给其他线程使用。
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// 获取缩放到指定大小之内的缩略图(保持宽高比,不放大)
        /// </summary>
        public static BitmapSource GetThumbnail(string path, Size size)
        {
            byte[] data = File.ReadAllBytes(path);
            // This decoder is only used to read the first frame's pixel size; the same array goes
            // on to Decode, so the file is read once.
            BitmapFrame frame = BitmapDecoder.Create(new MemoryStream(data), BitmapCreateOptions.None, BitmapCacheOption.None).Frames[0];
            // Only one side is given to the decoder, so it keeps the aspect ratio.
            if (frame.PixelWidth * size.Height >= frame.PixelHeight * size.Width)
            {
                // Example: a 4000x3000 frame and a 200x200 box give 800000 >= 600000, so the width
                // is bound at Min(200, 4000) = 200 and the decoder picks a height of 150. A 100x50
                // frame gives a width of 100, so it is not enlarged.
                return Decode(data, BitmapCreateOptions.None, (int)Math.Min(size.Width, frame.PixelWidth), 0);
            }
            // Example: a 3000x4000 frame in a 200x200 box gives 600000 < 800000, so the height is
            // bound at 200 and the width comes out as 150.
            return Decode(data, BitmapCreateOptions.None, 0, (int)Math.Min(size.Height, frame.PixelHeight));
        }

        /// <summary>
        /// 加载完整影像
        /// </summary>
        public static BitmapSource LoadImage(string path, bool ignoreColorProfile)
        {
            // Width and height of 0 leave both sides unbound, so the image decodes at its own
            // pixel size.
            return Decode(File.ReadAllBytes(path), ignoreColorProfile ? BitmapCreateOptions.IgnoreColorProfile : BitmapCreateOptions.None, 0, 0);
        }

        /// <summary>
        /// 按指定格式保存影像,并把文件修改时间设为源文件的修改时间
        /// </summary>
        public static void Save(string path, FileInfo source, BitmapSource image, ImageFormat format)
        {
            BitmapEncoder encoder;
            // Any format not listed throws here, before any file is created or overwritten.
            if (format.Equals(ImageFormat.Jpeg)) encoder = new JpegBitmapEncoder();
            else if (format.Equals(ImageFormat.Png)) encoder = new PngBitmapEncoder();
            else if (format.Equals(ImageFormat.Bmp)) encoder = new BmpBitmapEncoder();
            else if (format.Equals(ImageFormat.Gif)) encoder = new GifBitmapEncoder();
            else if (format.Equals(ImageFormat.Tiff)) encoder = new TiffBitmapEncoder();
            else throw new NotSupportedException(format.ToString());

            // Only this one frame is encoded, so a multi-frame source is saved as a single frame.
            encoder.Frames.Add(BitmapFrame.Create(image));
            // File.Create overwrites any existing file at the path.
            using (FileStream stream = File.Create(path))
            {
                encoder.Save(stream);
            }
            // A cache file counts as current only while its time equals the source's.
            File.SetLastWriteTime(path, source.LastWriteTime);
        }

        /// <summary>
        /// A width or height of 0 leaves that side free; with one side set, the decoder scales the
        /// other to keep the aspect ratio.
        /// </summary>
        private static BitmapSource Decode(byte[] data, BitmapCreateOptions options, int width, int height)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CreateOptions = options;
            // OnLoad makes EndInit decode the whole stream at once, and Freeze can only follow
            // EndInit.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(data);
            image.DecodePixelWidth = width;
            image.DecodePixelHeight = height;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
