using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Opait.Barcode;
using PDFtoImage;
using SkiaSharp;
using ZXing;
using ZXing.Common;

namespace Barcoder
{
   static class Decoder
   {
      public static void Decode(CommandOptions options, bool verbose)
      {
         var decoder = options.Decoder;
         var reader = new BarcodeReaderGeneric
         {
            Options = new DecodingOptions
            {
               TryHarder = decoder.TryHarder,
               TryInverted = decoder.TryInverted,
               // ZXing looks for MSI only when it is named, so every type it reads (all but Plessey) is.
               PossibleFormats = Enum.GetValues<BarcodeType>().Where(type => type != BarcodeType.Plessey).Select(Encoder.ToFormat).ToList()
            }
         };

         // A PDF's chosen pages are rendered and read one by one; -1 stands for an image file's one page.
         string file = options.InputFile;
         var data = File.ReadAllBytes(file);
         bool isPdf = Path.GetExtension(file).ToLower() == ".pdf";
         var pages = isPdf ? SelectPages(decoder.Pages, Conversion.GetPageCount(data, options.Password)).ToList() : new List<int> { -1 };
         var images = isPdf ? Conversion.ToImages(data, pages, options.Password) : new[] { SKBitmap.Decode(data) };

         int found = 0;
         foreach (var (image, index) in images.Zip(pages))
         {
            using var bitmap = image.Copy(SKColorType.Bgra8888);
            image.Dispose();

            var bytes = bitmap.Bytes;
            var format = RGBLuminanceSource.BitmapFormat.BGRA32;
            var results = (decoder.DetectMultiple ? reader.DecodeMultiple(bytes, bitmap.Width, bitmap.Height, format)
               : new[] { reader.Decode(bytes, bitmap.Width, bitmap.Height, format) }) ?? new Result[0];

            foreach (var result in results.Where(result => result != null))
            {
               ++found;
               if (verbose)
                  Console.WriteLine((isPdf ? "Page " + (index + 1) + ", " : "") + result.BarcodeFormat + ":");
               Console.WriteLine(result.Text);
            }
         }

         if (found == 0)
            Console.WriteLine("No barcode found in " + file);
      }

      /// <summary>
      /// Zero-based indexes of the pages in a list such as "1, 2-5, 8-"; every page without a list.
      /// </summary>
      public static IEnumerable<int> SelectPages(string list, int count)
      {
         return Enumerable.Range(0, count).Where(index => list == null || list.Split(',').Any(part =>
         {
            var range = part.Split('-');
            int first = int.Parse(range[0]);
            int last = (range.Length == 1 ? first : range[1].Trim() == "" ? count : int.Parse(range[1]));
            return index + 1 >= first && index + 1 <= last;
         }));
      }
   }
}
