/*
 * Turns WPF documents into files and images. SaveAsXps writes any paginated document into a new
 * XPS package with maximum compression. SaveAsBitmap renders each page of a loaded XPS document to
 * a GDI+ Bitmap and reports failure through a ResultInfo instead of throwing. The caller owns the
 * returned bitmaps.
 */
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

namespace Selvania.Common.Extension{
    public static class DocumentEx {
        public static void SaveAsXps(this IDocumentPaginatorSource doc, string filename) {
            // Any existing file is removed first, so the package is always written from scratch.
            if (File.Exists(filename)) File.Delete(filename);
            using (var container = Package.Open(filename, FileMode.Create)) {
                // The XpsDocument is disposed before its package, and the file is complete only
                // after both using blocks end.
                using (var xpsDoc = new XpsDocument(container, CompressionOption.Maximum)) {
                    var rsm = new XpsSerializationManager(new XpsPackagingPolicy(xpsDoc), false);
                    var dp = doc.DocumentPaginator;
                    rsm.SaveAsXaml(dp);
                }
            }
        }
        /// <summary>
        /// 将XPS文档转成位图数据
        /// </summary>
        public static ResultInfo<List<Bitmap>> SaveAsBitmap(this XpsDocument xpsDoc) {
            var result = new ResultInfo<List<Bitmap>>();
            try {
                var docSeq = xpsDoc.GetFixedDocumentSequence();
                // The page count comes only from the first document of the sequence, while pages
                // are fetched through the sequence's paginator. A sequence with no documents
                // throws here and is handled by the catch.
                var pageTotal = docSeq.References[0].GetDocument(false).Pages.Count;
                var bitmaps = new List<Bitmap>();
                for(int p = 0; p < pageTotal; p++) {
                    var page = docSeq.DocumentPaginator.GetPage(p);
                    // The bitmap size is the page size passed through UnitConverter.WpfToPx at
                    // dpi_x and dpi_y, truncated to whole pixels.
                    var rtb = new RenderTargetBitmap((int)UnitConverter.WpfToPx(page.Size.Width, UnitConverter.dpi_x), (int)UnitConverter.WpfToPx(page.Size.Height, UnitConverter.dpi_y), UnitConverter.dpi_x, UnitConverter.dpi_y, System.Windows.Media.PixelFormats.Pbgra32);
                    rtb.Render(page.Visual);
                    var pageEncoder = new BmpBitmapEncoder();
                    pageEncoder.Frames.Add(BitmapFrame.Create(rtb));
                    using (var pageStream = new MemoryStream()) {
                        pageEncoder.Save(pageStream);
                        // A Bitmap built from a stream needs that stream for its whole life, so a
                        // copy is taken before the MemoryStream is disposed.
                        using (var loaded = new Bitmap(pageStream)) {
                            bitmaps.Add(new Bitmap(loaded));
                        }
                    }
                }
                result.Data = bitmaps;
                result.IsSucc = true;
                return result;
            }
            catch (Exception ex) {
                // On failure Data stays unset, IsSucc stays false and Msg holds the exception
                // message. Bitmaps made before the error are not returned.
                AppLogger.Error(result.Msg = ex.Message, ex, true);
                return result;
            }
        }
    }
}
