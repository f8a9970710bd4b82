using System;
using System.Collections.Generic;
using Opait.Barcode;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using SkiaSharp;

namespace Barcoder
{
   static class PdfSample
   {
      // A sample content that each type can hold, shared with the SVG sample.
      public static readonly Dictionary<BarcodeType, string> Contents = new Dictionary<BarcodeType, string>
      {
         { BarcodeType.Aztec,      "Aztec sample" },
         { BarcodeType.Codabar,    "123456" },
         { BarcodeType.Code39,     "CODE39" },
         { BarcodeType.Code93,     "CODE93" },
         { BarcodeType.Code128,    "Code 128" },
         { BarcodeType.DataMatrix, "DataMatrix sample" },
         { BarcodeType.EAN8,       "96385074" },
         { BarcodeType.EAN13,      "5901234123457" },
         { BarcodeType.ITF,        "12345678" },
         { BarcodeType.MSI,        "1234567" },
         { BarcodeType.PDF417,     "PDF417 sample" },
         { BarcodeType.Plessey,    "12345678" },
         { BarcodeType.QRCode,     "QR Code sample" },
         { BarcodeType.UPCA,       "036000291452" },
         { BarcodeType.UPCE,       "01234565" }
      };

      /// <summary>
      /// One barcode of every type under its name, a page each: ZXing finds the square types only on a
      /// page of their own.
      /// </summary>
      public static void CreatePdfBarcodes(string fileName)
      {
         // A4 pages; the column is the page's width less margins of 50.
         const float column = 495;
         using var document = new PdfDocument();
         var font = new XFont(SKTypeface.Default.FamilyName, 12);

         foreach (var (type, content) in Contents)
         {
            var matrix = Encoder.CreateMatrix(type, content, false);
            // A barcode wider than the column (ZXing's Plessey) is narrowed to fit.
            var (width, height) = Encoder.GetSize(matrix, Math.Min(matrix.Width * Encoder.PdfModule, column), 0, Encoder.PdfModule);

            // In the middle of the page, where ZXing's reader looks first.
            var page = document.AddPage();
            double left = (page.Width - width) / 2, top = (page.Height - height) / 2;
            using var graphics = XGraphics.FromPdfPage(page);
            graphics.DrawString(type.ToString(), font, XBrushes.Black, left, top - 10);
            Encoder.DrawPdf(graphics, matrix, content, left, top, width, height, false, false);
         }

         document.Save(fileName);
      }
   }
}
