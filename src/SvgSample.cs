using System;
using System.IO;
using System.Text;
using ZXing.Rendering;

namespace Barcoder
{
   static class SvgSample
   {
      /// <summary>
      /// A plain HTML page with one inline SVG barcode of every type under its name.
      /// </summary>
      public static void CreateSvgBarcodes(string fileName)
      {
         var html = new StringBuilder("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>Barcodes</title></head>\n<body>\n");
         foreach (var (type, content) in PdfSample.Contents)
         {
            var matrix = Encoder.CreateMatrix(type, content, false);
            var svg = new SvgRenderer().Render(matrix, Encoder.ToFormat(type), content);
            // The SVG fills the width it is given: as many pixels a module as an image, up to 600.
            html.Append("<h3>" + type + "</h3>\n<div style=\"width:" + Math.Min(matrix.Width * Encoder.ImageModule, 600) + "px\">" + svg.Content + "</div>\n");
         }

         html.Append("</body>\n</html>\n");
         File.WriteAllText(fileName, html.ToString());
      }
   }
}
