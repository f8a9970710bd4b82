/*
 * End-to-end tests that start the built program as a separate dotnet process and check its exit
 * code and printed lines. Run passes arguments one by one, so none need quoting. Temp and MakePdf
 * create throwaway files in the temp directory, and nothing deletes them afterwards. Most tests
 * chain runs: one run encodes an image or stamps a PDF, then a later run decodes that file and its
 * printed content is compared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Opait.Barcode;
using PDFtoImage;
using PdfSharpCore.Pdf;
using SkiaSharp;
using Xunit;

namespace Barcoder.Tests
{
   public class ProgramTests
   {
      /// <summary>
      /// Starts the built program as a user does; the output's lines come without blank ones.
      /// </summary>
      private static (int Code, string Output, string[] Lines) Run(params string[] args)
      {
         // Only standard output is captured, so anything written to standard error is absent from
         // Output.
         var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
         // The program's DLL is expected beside the test assembly in its base directory.
         start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Barcoder.dll"));
         foreach (var arg in args)
            start.ArgumentList.Add(arg);

         using var process = Process.Start(start);
         // Reading to the end before waiting avoids a hang when a long output fills the pipe
         // buffer.
         string output = process.StandardOutput.ReadToEnd();
         process.WaitForExit();
         // TrimEntries also strips a trailing carriage return, so Windows line endings compare
         // equal. Because blank lines are dropped, indices into Lines skip them.
         return (process.ExitCode, output, output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
      }

      private static string Temp(string extension)
      {
         // A fresh GUID per name keeps tests that run in parallel from overwriting each other's
         // files.
         return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
      }

      /// <summary>
      /// An A4 PDF of blank pages, protected when a password is given.
      /// </summary>
      private static string MakePdf(int pages, string password = null)
      {
         string file = Temp(".pdf");
         using var document = new PdfDocument();
         for (int page = 0; page < pages; ++page)
            document.AddPage();
         if (password != null)
            document.SecuritySettings.UserPassword = password;
         document.Save(file);
         return file;
      }

      [Theory]
      [InlineData(new string[0], "content input-pdf output-pdf [options]")]
      [InlineData(new[] { "--help-encode" }, "--add-checksum")]
      [InlineData(new[] { "--help-decode" }, "--try-inverted")]
      [InlineData(new[] { "--help-pdf" }, "--store-content")]
      public void HelpPrintsHeaderAndUsage(string[] args, string usage)
      {
         var run = Run(args);
         // Help screens exit with code 1, the same as argument errors.
         Assert.Equal(1, run.Code);
         Assert.Equal("Barcoder - Version 1.0.0.0", run.Lines[0]);
         Assert.StartsWith("Copyright", run.Lines[1]);
         Assert.Contains(usage, run.Output);
      }

      [Fact]
      public void FormatsListsEveryType()
      {
         var run = Run("--formats");
         Assert.Equal(1, run.Code);
         // The first three non-blank lines come before the list, which must match the enum names
         // in declared order.
         Assert.Equal(Enum.GetNames<BarcodeType>(), run.Lines.Skip(3));
      }

      [Fact]
      public void ArgumentErrorsPrintHeaderAndMessage()
      {
         var run = Run("--format", "Nope", "x", "y");
         Assert.Equal(1, run.Code);
         Assert.StartsWith("Barcoder - Version", run.Output);
         // The error lists the valid formats, each on a new line indented two spaces, with Aztec
         // first.
         Assert.Contains("should be one on the following:\n  Aztec", run.Output);
         Assert.Contains("missing value: --width.", Run("x", "--width").Output);
         Assert.Contains("unknown command line argument: --bogus", Run("--bogus", "1", "x").Output);
      }

      [Fact]
      public void VerbosePrintsHeaderAndWholeException()
      {
         // EAN13 rejects letters, yet the exit code is still 0. With -v the whole exception is
         // printed, stack frame included.
         var run = Run("-v", "abc", Temp(".png"), "--format", "EAN13");
         Assert.Equal(0, run.Code);
         Assert.Equal("Barcoder - Version 1.0.0.0", run.Lines[0]);
         Assert.Contains("ArgumentException", run.Output);
         Assert.Contains(" at Barcoder.Encoder.CreateMatrix", run.Output);
      }

      [Fact]
      public void EncodedImageReadsBack()
      {
         string file = Temp(".png");
         Assert.Equal(0, Run("Hello 42", file).Code);
         Assert.Equal(new[] { "Hello 42" }, Run(file).Lines);
      }

      [Fact]
      public void EncoderAppliesSizeChecksumAndContentRules()
      {
         string file = Temp(".png");
         // Thirteen digits make valid EAN13 content, and the image must have exactly the requested
         // size.
         Run("5901234123457", file, "--format", "EAN13", "--width", "300", "--height", "120", "--show-label");
         using (var bitmap = SKBitmap.Decode(file))
            Assert.Equal((300, 120), (bitmap.Width, bitmap.Height));
         Assert.Equal(new[] { "5901234123457" }, Run(file).Lines);

         // H, E, L, L and O are worth 97, and 97 modulo 43 is 11, the value of B.
         Run("HELLO", file, "--format", "Code39", "--add-checksum");
         Assert.Equal(new[] { "HELLOB" }, Run(file).Lines);

         Assert.Contains("13 digits long", Run("abc", file, "--format", "EAN13").Output);
      }

      [Fact]
      public void StampLandsOnChosenPagesAtItsPlace()
      {
         string output = Temp(".pdf");
         // On a three-page document "1,3-" selects pages 1 and 3, and page 2 stays unstamped.
         var run = Run("INV-42", MakePdf(3), output, "--format", "Code128", "--left", "50", "--bottom", "60",
            "--width", "220", "--height", "70", "--pages", "1,3-", "--show-label", "--store-content");
         Assert.Equal(0, run.Code);

         // Low on the page, the barcode is found by the slower search.
         Assert.Equal(new[] { "Page 1, CODE_128:", "INV-42", "Page 3, CODE_128:", "INV-42" }, Run(output, "-v", "--try-harder").Lines.Skip(2));

         // At 72 dpi a pixel is a PDF unit: the dark ones fill the box (ZXing's quiet zone aside), counted
         // from the bottom of the A4 page.
         using var page = Conversion.ToImage(File.ReadAllBytes(output), 0, options: new RenderOptions(Dpi: 72));
         // Pixels are walked as one flat index, with x = i % Width and y = i / Width.
         var dark = Enumerable.Range(0, page.Width * page.Height).Where(i => page.GetPixel(i % page.Width, i / page.Width).Red < 128).ToList();
         // The box spans x 50 to 270 (50 + 220), and the quiet zone may pull the dark bars inward
         // by up to 30.
         Assert.InRange(dark.Min(i => i % page.Width), 50, 80);
         Assert.InRange(dark.Max(i => i % page.Width), 240, 270);
         // A4 is 842 units tall and image rows count from the top. The box top is 842 - 60 - 70 =
         // 712, checked within 711 to 713.
         Assert.InRange(dark.Min(i => i / page.Width), 842 - 60 - 71, 842 - 60 - 69);
         // The lowest dark row must fall between 776 and the box bottom at 782.
         Assert.InRange(dark.Max(i => i / page.Width), 842 - 66, 842 - 60);
      }

      [Fact]
      public void StampKeepsPasswordProtection()
      {
         string source = MakePdf(1, "secret"), output = Temp(".pdf");
         Assert.Contains("password is invalid", Run("X", source, output, "--password", "wrong").Output);

         Run("INV-42", source, output, "--password", "secret");
         // The stamped output is still protected, so reading it without the password prints a
         // password message.
         Assert.Contains("password", Run(output).Output);
         Assert.Equal(new[] { "INV-42" }, Run(output, "--password", "secret").Lines);
      }

      [Fact]
      public void BlankImageHasNoBarcode()
      {
         string file = Temp(".png");
         using (var bitmap = new SKBitmap(200, 200))
         {
            // The bitmap is filled white so it is uniformly blank.
            bitmap.Erase(SKColors.White);
            File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
         }
         Assert.Equal(new[] { "No barcode found in " + file }, Run(file).Lines);
      }

      [Fact]
      public void DecoderFindsMultipleInvertedAndListedPages()
      {
         string pdf = MakePdf(3), once = Temp(".pdf"), twice = Temp(".pdf");
         Run("FIRST", pdf, once, "--pages", "2", "--left", "100", "--bottom", "500");
         // Stamping the first result again puts a second barcode on page 2 and a new one on page
         // 3.
         Run("SECOND", once, twice, "--pages", "2-3", "--left", "300", "--bottom", "400");
         // With --multiple all three barcodes are found. The results are sorted because their
         // order is not checked.
         Assert.Equal(new[] { "FIRST", "SECOND", "SECOND" }, Run(twice, "--multiple").Lines.Order());
         // Without --multiple each page yields at most one result: one from page 2 and one from
         // page 3.
         Assert.Equal(2, Run(twice).Lines.Length);
         // Spaces around the page list are ignored, and "3-" selects only page 3 here.
         Assert.Equal(new[] { "SECOND" }, Run(twice, "--pages", " 3- ").Lines);

         string file = Temp(".png");
         Run("Light on dark", file);
         using (var bitmap = SKBitmap.Decode(file))
         {
            for (int x = 0; x < bitmap.Width; ++x)
               for (int y = 0; y < bitmap.Height; ++y)
                  bitmap.SetPixel(x, y, bitmap.GetPixel(x, y).Red < 128 ? SKColors.White : SKColors.Black);
            File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
         }
         // A plain decode misses the inverted code, and only --try-inverted reads it.
         Assert.StartsWith("No barcode found", Run(file).Output);
         Assert.Equal(new[] { "Light on dark" }, Run(file, "--try-inverted").Lines);
      }

      [Fact]
      public void SamplePdfReadsBack()
      {
         var run = Run("--test-pdf");
         // The last two lines are the message and the path of the saved file.
         Assert.Equal("Test file saved as:", run.Lines[^2]);
         // Plessey samples are left out of the expected results, and the rest must come back in
         // the order they appear in PdfSample.Contents.
         var readable = PdfSample.Contents.Where(sample => sample.Key != BarcodeType.Plessey).Select(sample => sample.Value);
         Assert.Equal(readable, Run(run.Lines[^1]).Lines);
      }

      [Fact]
      public void SampleSvgPageShowsEveryType()
      {
         var run = Run("--test-svg");
         Assert.Equal("Test file saved as:", run.Lines[^2]);
         string html = File.ReadAllText(run.Lines[^1]);
         Assert.Equal(15, Regex.Matches(html, "<svg ").Count);
         // Each barcode type must appear as its own heading on the page.
         Assert.All(Enum.GetNames<BarcodeType>(), type => Assert.Contains("<h3>" + type + "</h3>", html));
      }
   }
}
