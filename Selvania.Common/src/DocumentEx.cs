/*
 * Extension methods that write a paginated WPF document to an XPS file and render an XPS document
 * back into one GDI+ bitmap per page. SaveAsXps streams the document's paginator through an XPS
 * serialization manager into a package on disk. SaveAsBitmap renders each page visual at the DPI
 * held by UnitConverter, round-trips it through an in-memory BMP, and returns the list in a
 * ResultInfo that carries either the data or the error message.
 */
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
namespace Selvania.Common
{
    public static class DocumentEx
    {
        public static void SaveAsXps(this IDocumentPaginatorSource doc, string filename)
        {
            // Any existing file is removed before the package is opened, so output never mixes
            // with old parts.
            if (File.Exists(filename))
                File.Delete(filename);
            using (Package package = Package.Open(filename, FileMode.Create))
            using (XpsDocument xpsDoc = new XpsDocument(package, CompressionOption.Maximum))
            {
                // The false argument turns batch mode off, so SaveAsXaml serializes the
                // paginator's pages at once.
                var xpsSMgr = new XpsSerializationManager(new XpsPackagingPolicy(xpsDoc), false);
                var docPaginator = doc.DocumentPaginator;
                xpsSMgr.SaveAsXaml(docPaginator);
            }
        }

        public static ResultInfo<List<Bitmap>> SaveAsBitmap(this XpsDocument xpsDoc)
        {
            var ri = new ResultInfo<List<Bitmap>>();
            try
            {
                var seq = xpsDoc.GetFixedDocumentSequence();
                // Only the first referenced document's page count is read; if the sequence has no
                // references this throws and the catch below reports it.
                var pagecount = seq.References[0].GetDocument(false).Pages.Count;
                List<Bitmap> bitmaps = new List<Bitmap>();
                for (int i = 0; i < pagecount; i++)
                {
                    DocumentPage page = seq.DocumentPaginator.GetPage(i);
                    var src = new BitmapImage();
                    // Pixel dimensions come from WPF units through UnitConverter at its fixed DPI,
                    // and the int casts drop any fractional pixel.
                    var bmp = new RenderTargetBitmap((int)UnitConverter.WpfToPx(page.Size.Width, UnitConverter.dpi_x), (int)UnitConverter.WpfToPx(page.Size.Height, UnitConverter.dpi_y),
                                                      UnitConverter.dpi_x,
                                                     UnitConverter.dpi_y, PixelFormats.Pbgra32);
                    bmp.Render(page.Visual);

                    var encode = new BmpBitmapEncoder();
                    encode.Frames.Add(BitmapFrame.Create(bmp));
                    using (var s = new MemoryStream())
                    {
                        encode.Save(s);
                        // A GDI+ Bitmap built from a stream needs that stream for its whole life,
                        // so it is copied into a new Bitmap before the MemoryStream is disposed.
                        using (var tmp = new Bitmap(s))
                            bitmaps.Add(new Bitmap(tmp));
                    }
                }
                ri.Data = bitmaps;
                ri.IsSucc = true;
                return ri;
            }
            catch (Exception ex)
            {
                // On any failure IsSucc is not set to true, no bitmaps are returned, and the
                // message is stored in Msg as well as logged.
                AppLogger.Error(ri.Msg = ex.Message, ex);
                return ri;
            }
        }

    }

}
