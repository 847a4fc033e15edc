/*
 * Converts between GDI+ images, WPF BitmapImage objects, streams and base64 strings. It downloads
 * remote images through HttpHelper into either a per-user database cache or an Images folder on
 * disk. It also keeps in-memory caches of decoded local and resource images, which are shared
 * across threads under one lock. A process-wide mutex serializes file downloads so that two
 * callers do not write the same file. The network methods report failures through ResultInfo
 * messages instead of letting exceptions escape, and the remaining helpers build CODE128 barcodes,
 * stitch bitmaps together and parse hex color strings.
 */
using Selvania.Model;
using Selvania.Model.Map;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Selvania.Common
{
    /// <summary>
    /// 处理图片
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Unnamed mutex, so it only serializes threads within this process; LoadImage holds it
        /// across the existence check, the download and the write.
        /// </summary>
        static Mutex mutex = new Mutex();
        /// <summary>
        /// Guards both dictionaries below; neither cache ever removes entries, so decoded images
        /// stay for the life of the process.
        /// </summary>
        static object locker_cache = new object();
        /// <summary>
        /// Keyed by the exact path string passed in, so two spellings of one file become two
        /// entries.
        /// </summary>
        static Dictionary<string, System.Windows.Media.Imaging.BitmapImage> local_images = new Dictionary<string, System.Windows.Media.Imaging.BitmapImage>();
        /// <summary>
        /// Keyed by Uri.OriginalString.
        /// </summary>
        static Dictionary<string, System.Windows.Media.Imaging.BitmapImage> resource_images = new Dictionary<string, System.Windows.Media.Imaging.BitmapImage>();

        /// <summary>
        /// 把图片转成BitmapImage
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage ToBitmapImage(this System.Drawing.Image image)
        {
            // OnLoad makes EndInit decode the whole stream at once, which is what lets the
            // MemoryStream be disposed right afterwards. Freeze makes the result usable from
            // threads other than the one that created it. The image is re-encoded as PNG first, so
            // any source format works.
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                // The stream is rewound after Save; otherwise the decoder would start reading at
                // the end and find no data.
                stream.Position = 0;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
            }
            return bitmap;
        }

        /// <summary>
        /// 获取图片，从url，写数据库缓存，已有的话先从数据库拿
        /// </summary>
        /// <param name="url"></param>
        /// <param name="expired">单位：秒</param>
        /// <returns></returns>
        public static ResultInfo<byte[]> GetAndCacheImageFromDataBase(string url, double expired)
        {
            ResultInfo<byte[]> result = new ResultInfo<byte[]>();
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    result.Msg = "url不能为空";
                    return result;
                }

                byte[] bytes = null;
                // The cache key is the URL's hash code as a decimal string. A row matches only
                // when it also has the current user id, DataType 1, an expiry later than now and
                // non-null bytes.
                string code = url.GetHashCode().ToString();
                // One timestamp serves both lookups and the expiry calculation, so expired = 3600
                // stores a row valid until exactly one hour after this point.
                DateTime now = DateTime.Now;
                using (var db = new Database())
                {
                    var list = db.Set<FileCache>().Where(q => q.Code.Equals(code, StringComparison.Ordinal)
                    && q.UserId.Equals(Global.Setting.User.UserId, StringComparison.Ordinal) && q.ExpireDate > now && q.DataType == 1 && q.Bytes != null).ToList();
                    if (list.Count > 0)
                        bytes = list[0].Bytes;
                }

                if (bytes == null)
                {
                    var ret = new HttpHelper().DownloadData(url);
                    if (!ret.IsSucc)
                    {
                        result.Msg = ret.Msg;
                        return result;
                    }
                    bytes = ret.Data;

                    using (var db = new Database())
                    {
                        // The lookup is repeated just before inserting, so a row written by
                        // another caller in the meantime is not duplicated; the downloaded bytes
                        // are returned either way.
                        var list = db.Set<FileCache>().Where(q => q.Code.Equals(code, StringComparison.Ordinal)
                        && q.UserId.Equals(Global.Setting.User.UserId, StringComparison.Ordinal) && q.ExpireDate > now && q.DataType == 1 && q.Bytes != null).ToList();
                        if (list.Count == 0)
                        {
                            // Remarks keeps the full URL, since Code holds only a hash of it.
                            var fc = new FileCache
                            {
                                IsEnabled = true,
                                Creator = Global.Setting.User.UserId,
                                CreatedDate = DateTime.Now,
                                Modifier = Global.Setting.User.UserId,
                                ModifyDate = DateTime.Now,
                                Bytes = bytes,
                                Code = code,
                                UserId = Global.Setting.User.UserId,
                                DataType = 1,
                                ExpireDate = now.Add(TimeSpan.FromSeconds(expired)),
                                Remarks = url
                            };
                            db.Add(fc);
                        }
                    }
                }
                result.Data = bytes;
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, whether from the database or the download, is logged and turned
                // into a failed result that names the URL, with Data left null.
                AppLogger.Error(ex.Message, ex,true);
                result.Msg = "获取图片失败[" + url + "]";
                return result;
            }
        }

        /// <summary>
        /// 下载图片并缓存以便下次加载,返回本地图片路径
        /// </summary>
        /// <param name="url"></param>
        /// <param name="callback">如果需要对图片处理，控制文件是发现的格式则在此回调</param>
        /// <returns></returns>
        public static ResultInfo<string> LoadImage(string url, Func<Stream, Bitmap> callback = null)
        {
            ResultInfo<string> result = new ResultInfo<string>();
            if (string.IsNullOrEmpty(url))
            {
                result.Msg = "url不能为空";
                return result;
            }
            // FileHelper maps the URL to a relative path, placed under an Images folder in the
            // current working directory. That path is returned in Data even when the call fails.
            var urlInfo = FileHelper.GetFilePathFromUrl(url);
            if (!urlInfo.IsSucc)
            {
                result.Msg = urlInfo.Msg;
                return result;
            }
            var filepath = Path.Combine(Environment.CurrentDirectory, "Images", urlInfo.Data);
            result.Data = filepath;
            // The folder tree is created before anything is downloaded; an existing folder is not
            // an error.
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            // The extension is lower-cased before comparison, so "PHOTO.JPG" passes. Only the
            // URL-derived name is checked, and the check happens before any download.
            var extension = Path.GetExtension(filepath).ToLower();
            string[] extensions = new string[] { ".bmp", ".jpg", ".jpeg", ".png", ".gif"};
            if (!extensions.Contains(extension))
            {
                result.Msg = "该文件不是图片";
                return result;
            }
            // Fast path without the mutex: any existing file counts as cached and succeeds at
            // once, with no check of its age or content.
            if (!File.Exists(filepath))
            {
                try
                {
                    mutex.WaitOne();
                    // Checked again after acquiring the mutex, because another thread may have
                    // finished the same download while this one waited.
                    if (File.Exists(filepath))
                    {
                        result.IsSucc = true;
                        return result;
                    }
                    var ret = new HttpHelper().DownloadData(url);
                    if (!ret.IsSucc)
                    {
                        result.Msg = ret.Msg;
                        return result;
                    }
                    var bytes = ret.Data;

                    // With a callback, the caller decodes and transforms the bytes (for example
                    // with ResizeImage), and the result is always saved as PNG whatever the file's
                    // extension. Without one, the downloaded bytes are written unchanged.
                    if (callback != null)
                    {
                        using (var stream = new MemoryStream(bytes))
                        {
                            var b = callback(stream);
                            b.Save(filepath, ImageFormat.Png);
                        }
                    }
                    else
                    {
                        using (var fs = new FileStream(filepath, FileMode.Create))
                        {
                            fs.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.Message, ex,true);
                    result.Msg = "获取图片失败[" + url + "]";
                    return result;
                }
                finally
                {
                    // Released on every path, including the early returns inside the try, since
                    // each of them passes through finally.
                    mutex.ReleaseMutex();
                }
            }
            result.IsSucc = true;
            return result;
        }
        /// <summary>
        /// 将图片转为存储流
        /// </summary>
        /// <param name="image"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static MemoryStream ConvertImage(this Image image, ImageFormat format)
        {
            // The caller owns and must dispose the returned stream; it is rewound to position 0 so
            // it can be read straight away.
            var stream = new MemoryStream();
            image.Save(stream, format);
            stream.Position = 0;
            return stream;
        }

        #region 加载本地图片和资源图片,缓存
        /// <summary>
        /// 加载本地图片到内存，并缓存
        /// </summary>
        /// <param name="filepath">绝对文件路径</param>
        /// <returns></returns>
        public static BitmapImage LoadImageFromCache(string filepath)
        {
            lock (locker_cache)
            {
                // A missing file yields null and is not cached, so a later call tries again. The
                // load runs under the lock, so concurrent callers wait on each other even when
                // they ask for different files.
                if (local_images.ContainsKey(filepath))
                    return local_images[filepath];
                var image = LoadImageFromFile(filepath);
                if (image != null)
                    local_images.Add(filepath, image);
                return image;
            }
        }

        /// <summary>
        /// 加载本地图片到内存，不缓存
        /// </summary>
        /// <param name="filepath">绝对文件路径</param>
        /// <returns></returns>
        public static BitmapImage LoadImageFromFile(string filepath)
        {
            if(!File.Exists(filepath))
                return null;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            // All bytes are read into memory first, so the file is closed immediately and not held
            // open while the image is in use.
            using (var fp = new MemoryStream(File.ReadAllBytes(filepath)))
            {
                bitmap.StreamSource = fp;
                bitmap.EndInit();
                bitmap.Freeze();
            }

            return bitmap;
        }

        /// <summary>
        /// 加载资源文件图片(pack://开头的)，并保存到缓存
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static BitmapImage LoadImageFromCache(Uri uri)
        {
            lock (locker_cache)
            {
                // Same pattern as the path overload: a hit returns the shared frozen instance, and
                // null results are not stored.
                if (resource_images.ContainsKey(uri.OriginalString))
                    return resource_images[uri.OriginalString];
                var b = LoadImageFromResource(uri);
                if (b != null)
                    resource_images.Add(uri.OriginalString, b);
                return b;
            }
        }
        /// <summary>
        /// 加载资源文件图片(pack://开头的)，不保存到缓存
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static BitmapImage LoadImageFromResource(Uri uri)
        {
            // Relative and pack URIs are loaded; any other absolute URI returns null.
            if (uri.IsAbsoluteUri && !string.Equals(uri.Scheme, "pack", StringComparison.OrdinalIgnoreCase))
                return null;
            var streamInfo = System.Windows.Application.GetResourceStream(uri);
            if (streamInfo == null)
                return null;
            var image = new BitmapImage();

            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            // The resource stream is disposed after EndInit; OnLoad has already decoded it by
            // then.
            using (var stream = streamInfo.Stream)
            {
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
            }
            return image;
        }
        #endregion
        /// <summary>
        /// 缩放图片，不能全用Width，Height屬性
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Bitmap ResizeImage(Stream stream, int width, int height)
        {
            // The source bitmap is disposed on return, and the caller owns the returned one. The
            // image is stretched to exactly width × height with no aspect ratio kept. For example,
            // 400×200 resized to 100×100 shrinks the width to a quarter and the height to a half.
            using (Bitmap originImage = new Bitmap(stream))
            {
                //创建一个缩放后宽度和高度的空白画布
                Bitmap destImage;
                double widthRat = (double)width / originImage.Width;
                double heightRat = (double)height / originImage.Height;
                destImage = new Bitmap(width, height);
                using (Graphics graphics = Graphics.FromImage(destImage))
                {
                    graphics.DrawImage(originImage, 0, 0, width, height);
                }
                return destImage;
            }
        }

        /// <summary>  
        /// 根据输入内容生成条码图片。  
        /// </summary>  
        /// <param name="codeStr"></param>  
        /// <returns></returns>  
        public static Image CreateBarcodePicture(string codeStr)
        {
            // Encodes the string as CODE128; the returned Image belongs to the caller.
            using (BarcodeLib.Barcode barcode = new BarcodeLib.Barcode())
            {
                return barcode.Encode(BarcodeLib.TYPE.CODE128, codeStr);
            }
        }

        /// <summary>
        /// 将直方码图片进行拼接
        /// </summary>
        /// <param name="imgs">图片集合</param>
        /// <param name="direction">拼接的方向，0为横向拼接，1为纵向拼接</param>
        /// <returns></returns>
        public static Bitmap CombineImages(Bitmap[] imgs, int direction = 1)
        {
            //计算拼接后图片的最大宽度和总高度
            int width = direction == 0 ? imgs.Sum(img => img.Width) : imgs.Max(img => img.Width);
            // For direction 0 the canvas is the sum of the widths by the tallest height; for 1 it
            // is the widest width by the sum of the heights. For example, 100×30 and 80×40 stacked
            // vertically give 100×70. Any other direction gives a maximum-by-maximum canvas with
            // nothing drawn. An empty array throws from Max.
            int height = direction == 1 ? imgs.Sum(img => img.Height) : imgs.Max(img => img.Height);
            Bitmap bitmap = new Bitmap(width, height);
            //分辨率
            bitmap.SetResolution(imgs[0].HorizontalResolution, imgs[0].VerticalResolution);
            // The white fill shows wherever narrower images (vertical) or shorter images
            // (horizontal) leave space.
            using (Graphics gh = Graphics.FromImage(bitmap))
            {
                //填充空白区域
                gh.Clear(System.Drawing.Color.White);
                //用作计算绘制位置
                int offX = 0, offY = 0;
                foreach (Bitmap img in imgs)
                {
                    switch (direction)
                    {
                        case 0:
                            // Each image is drawn at its top-left corner, and the offset then
                            // advances by that image's size.
                            gh.DrawImage(img, new System.Drawing.Point(offX, 0));
                            offX += img.Width;
                            break;
                        case 1:
                            gh.DrawImage(img, new System.Drawing.Point(0, offY));
                            offY += img.Height;
                            break;
                    }
                    // Every input bitmap is disposed once drawn, so callers must not use the array
                    // afterwards.
                    img.Dispose();
                }
            }
            return bitmap;
        }

        /// <summary>
        /// 解析颜色16进制字符串
        /// </summary>
        /// <param name="html">带#字符的16进制颜色字符串</param>
        public static ResultInfo<System.Windows.Media.Color> ParseHtmlColor(string html)
        {
            var result = new ResultInfo<System.Windows.Media.Color> {Data = System.Windows.Media.Colors.Black };
            // Accepts #rgb, #rrggbb and #aarrggbb. The result defaults to Black, so a failed parse
            // still carries a usable color alongside IsSucc false.
            const string pattern = @"^#([a-fA-F\d]{3}|[a-fA-F\d]{6}|[a-fA-F\d]{8})$";
            if (string.IsNullOrEmpty(html) || !Regex.IsMatch(html, pattern))
            {
                result.Msg = "颜色格式错误！";
                return result;
            }

            byte a = 0xff;
            byte r = 0x00;
            byte g = 0x00;
            byte b = 0x00;
            // The pattern guarantees a length of 4, 7 or 9, so exactly one case runs.
            switch (html.Length)
            {
                // The short form doubles each digit: "#0af" becomes r=0x00, g=0xaa, b=0xff, with
                // alpha left at 0xff.
                case 4:
                    string cut = html.Substring(1, 1);
                    r = Convert.ToByte(cut + cut, 16);
                    cut = html.Substring(2, 1);
                    g = Convert.ToByte(cut + cut, 16);
                    cut = html.Substring(3, 1);
                    b = Convert.ToByte(cut + cut, 16);
                    break;
                case 7:
                    r = Convert.ToByte(html.Substring(1, 2), 16);
                    g = Convert.ToByte(html.Substring(3, 2), 16);
                    b = Convert.ToByte(html.Substring(5, 2), 16);
                    break;
                // Eight digits put alpha first: "#80ff0000" gives a=0x80, r=0xff, g=0x00, b=0x00.
                case 9:
                    a = Convert.ToByte(html.Substring(1, 2), 16);
                    r = Convert.ToByte(html.Substring(3, 2), 16);
                    g = Convert.ToByte(html.Substring(5, 2), 16);
                    b = Convert.ToByte(html.Substring(7, 2), 16);
                    break;
            }

            result.Data = System.Windows.Media.Color.FromArgb(a, r, g, b);
            result.IsSucc = true;
            return result;
        }

        /// <summary>
        /// 把图片的base64转为Image对象
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public static Image Base64ToImage(string base64)
        {
            // Invalid base64 throws FormatException, and undecodable bytes throw from the Bitmap
            // constructor; neither is caught here.
            byte[] imgBytes = Convert.FromBase64String(base64);
            // GDI+ needs the source stream kept open for the bitmap's life, so the stream is not
            // disposed here.
            var stream = new MemoryStream(imgBytes);
            var image = new Bitmap(stream);
            return image;
        }

        /// <summary>
        /// 把图片的base64转为BitmapImage对象
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapImage Base64ToBitmapImage(string base64)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            // As in ToBitmapImage, OnLoad decodes at EndInit, so disposing the stream afterwards
            // is fine and the frozen result can cross threads.
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            byte[] imgBytes = Convert.FromBase64String(base64);
            using (MemoryStream stream = new MemoryStream(imgBytes))
            {
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
            }
            return bitmap;
        }
    }
}
