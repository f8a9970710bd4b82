using System;
using System.IO;
using System.Linq;
using Opait.Barcode;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf.IO;
using SkiaSharp;
using ZXing;
using ZXing.Common;

namespace Barcoder
{
   static class Encoder
   {
      // Module size without a wanted size: pixels in images, PDF units in PDFs.
      public const float  ImageModule = 3;
      public const float  PdfModule = 2;

      // Code39's characters; each one's index is its value for the modulo 43 check character.
      private const string  Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";

      public static void EncodeBitmap(CommandOptions options, bool verbose)
      {
         var encoder = options.Encoder;
         var matrix = CreateMatrix(options.BarcodeType, options.Content, encoder.AddChecksum);
         var (width, height) = GetSize(matrix, encoder.Width, encoder.Height, ImageModule);

         using var bitmap = new SKBitmap((int)width, (int)height);
         using var canvas = new SKCanvas(bitmap);
         using var paint = new SKPaint { Color = SKColors.Black };
         canvas.Clear(SKColors.White);
         Draw(matrix, (int)width, (int)height, encoder.ShowText && IsOneDimensional(options.BarcodeType),
            (x, y, w, h) => canvas.DrawRect(x, y, w, h, paint),
            (x, y, size) => canvas.DrawText(options.Content, x, y, SKTextAlign.Center, new SKFont(SKTypeface.Default, size), paint));

         // The file's kind follows its extension: JPEG, WebP, else PNG.
         var format = Path.GetExtension(options.OutputFile).ToLower() switch
         {
            ".jpg" or ".jpeg" => SKEncodedImageFormat.Jpeg,
            ".webp"           => SKEncodedImageFormat.Webp,
            _                 => SKEncodedImageFormat.Png
         };
         using (var stream = File.Create(options.OutputFile))
            bitmap.Encode(stream, format, 100);

         if (verbose)
            Console.WriteLine(options.BarcodeType + " barcode of " + bitmap.Width + " x " + bitmap.Height + " pixels saved as " + options.OutputFile);
      }

      public static void EncodePdf(CommandOptions options, bool verbose)
      {
         var encoder = options.Encoder;
         var matrix = CreateMatrix(options.BarcodeType, options.Content, encoder.AddChecksum);
         var (width, height) = GetSize(matrix, encoder.Width, encoder.Height, PdfModule);

         using var document = PdfReader.Open(options.PdfFile, options.Password, PdfDocumentOpenMode.Modify);
         foreach (int index in Decoder.SelectPages(encoder.Pages, document.PageCount))
         {
            var page = document.Pages[index];
            using (var graphics = XGraphics.FromPdfPage(page))
            {
               // Left and bottom count from the page's bottom-left corner, XGraphics from its top-left.
               DrawPdf(graphics, matrix, options.Content, encoder.Left, page.Height - encoder.Bottom - height,
                  width, height, encoder.ShowText && IsOneDimensional(options.BarcodeType), encoder.StoreContent);
            }

            if (verbose)
               Console.WriteLine(options.BarcodeType + " barcode added to page " + (index + 1));
         }

         // PdfSharpCore saves an opened document unprotected: the source's password protects the copy.
         if (options.Password != null)
            document.SecuritySettings.UserPassword = options.Password;
         document.Save(options.OutputFile);
         if (verbose)
            Console.WriteLine("PDF saved as " + options.OutputFile);
      }

      /// <summary>
      /// The symbol in its smallest size, one module a cell; one-dimensional bars a third as high as wide.
      /// </summary>
      public static BitMatrix CreateMatrix(BarcodeType type, string content, bool addChecksum)
      {
         // Code39's optional check character, which ZXing does not add: the values' sum modulo 43. It
         // is there for content in Code39's own characters; ZXing writes others in full ASCII.
         if (addChecksum && type == BarcodeType.Code39 && content.All(c => Code39Chars.Contains(c)))
            content += Code39Chars[content.Sum(c => Code39Chars.IndexOf(c)) % 43];

         // ZXing leaves DataMatrix and Aztec without the quiet zone that it gives the other types.
         var writer = new BarcodeWriterGeneric { Format = ToFormat(type), Options = new EncodingOptions() };
         if (type is BarcodeType.DataMatrix or BarcodeType.Aztec)
            writer.Options.Margin = 2;
         // ZXing writes one-dimensional types a single row high unless it is given a height.
         var matrix = writer.Encode(content);
         if (IsOneDimensional(type))
         {
            writer.Options.Height = matrix.Width / 3;
            matrix = writer.Encode(content);
         }
         return matrix;
      }

      /// <summary>
      /// Types of a single row of bars, the ones that a label goes under.
      /// </summary>
      public static bool IsOneDimensional(BarcodeType type)
      {
         return type is not (BarcodeType.Aztec or BarcodeType.DataMatrix or BarcodeType.PDF417 or BarcodeType.QRCode);
      }

      /// <summary>
      /// ZXing names the same types in capitals with underscores (QR_CODE for QRCode).
      /// </summary>
      public static BarcodeFormat ToFormat(BarcodeType type)
      {
         return Enum.GetValues<BarcodeFormat>().First(format => format.ToString().Replace("_", "") == type.ToString().ToUpper());
      }

      /// <summary>
      /// The wanted size, else module units to a module, and the height kept to the symbol's proportions.
      /// </summary>
      public static (float, float) GetSize(BitMatrix matrix, float width, float height, float module)
      {
         if (width <= 0)
            width = matrix.Width * module;
         if (height <= 0)
            height = width * matrix.Height / matrix.Width;
         return (width, height);
      }

      /// <summary>
      /// Draws a barcode at left, top of a PDF page in PDF units; stored content is invisible text over it.
      /// </summary>
      public static void DrawPdf(XGraphics graphics, BitMatrix matrix, string content, double left, double top,
         float width, float height, bool label, bool storeContent)
      {
         string family = SKTypeface.Default.FamilyName;
         Draw(matrix, width, height, label,
            (x, y, w, h) => graphics.DrawRectangle(XBrushes.Black, left + x, top + y, w, h),
            (x, y, size) => graphics.DrawString(content, new XFont(family, size), XBrushes.Black, left + x, top + y, XStringFormats.BaseLineCenter));

         if (storeContent)
            graphics.DrawString(content, new XFont(family, height / 6), new XSolidBrush(XColor.FromArgb(0, 0, 0, 0)),
               new XRect(left, top, width, height), XStringFormats.Center);
      }

      /// <summary>
      /// Lays a barcode out in a width x height box: its dark modules as bars, merged along each row and
      /// over equal rows, and a label in the box's bottom sixth, centred on a baseline.
      /// </summary>
      private static void Draw(BitMatrix matrix, float width, float height, bool label,
         Action<float, float, float, float> bar, Action<float, float, float> text)
      {
         float scaleX = width / matrix.Width;
         float scaleY = (label ? height * 5 / 6 : height) / matrix.Height;

         for (int y = 0, rows; y < matrix.Height; y += rows)
         {
            var row = matrix.getRow(y, null);
            for (rows = 1; y + rows < matrix.Height && row.Equals(matrix.getRow(y + rows, null)); ++rows)
               ;
            for (int x = 0; x < matrix.Width; ++x)
            {
               int start = x;
               while (x < matrix.Width && row[x])
                  ++x;
               if (x > start)
                  bar(start * scaleX, y * scaleY, (x - start) * scaleX, rows * scaleY);
            }
         }

         if (label)
            text(width / 2, height - height / 30, height * 2 / 15);
      }
   }
}
