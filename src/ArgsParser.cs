/*
 * Turns the command-line arguments into a CommandOptions object and decides which of three modes
 * applies, judged by how many positional arguments there are: decode a file, encode content to an
 * output file, or place a barcode into an existing PDF. Parse walks the arguments once. Plain
 * words fill three positional slots in order. Dash options either set a flag, print a help or
 * format listing, run a sample export, or take the next argument as their value. Each print or run
 * option ends parsing with false, and so does every error, so the caller only continues on a true
 * result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Opait.Barcode;

namespace Barcoder
{
   class ArgsParser
   {
      /// <summary>
      /// The single options object that Parse fills in and that the caller reads afterwards; flags
      /// and values accumulate in it in the order the options appear.
      /// </summary>
      public CommandOptions  Options = new CommandOptions();

      public string[]  Args;
      public bool      Verbose;
      /// <summary>
      /// True when no output path was set, which after a successful Parse means exactly one
      /// positional argument was given.
      /// </summary>
      public bool      Decode
      {
         get { return Options.OutputFile == null; }
      }

      /// <summary>
      /// The running process name, used in the usage lines so they show the name the tool was
      /// started under.
      /// </summary>
      public static string Program
      {
         get { return Process.GetCurrentProcess().ProcessName; }
      }

      /// <summary>
      /// Returns true only when a runnable mode was found. Help, test-run and listing options,
      /// errors, and a missing content argument all return false after printing their output.
      /// </summary>
      public bool Parse(string[] args)
      {
         Args = args;

         string content = null;
         string output = null;
         string other = null;

         for (int idx = 0;  idx < args.Length;  ++idx)
         {
            string arg = args[idx];

            // An empty-string argument is positional too.
            if (!arg.StartsWith('-'))
            {
               // Positionals may be mixed freely with options; the first fills content, the second
               // output, the third other, and a fourth is rejected.
               if (content == null)
                  content = arg;
               else if (output == null)
                  output = arg;
               else if (other == null)
                  other = arg;
               else
               {
                  PrintError("Error, invalid command line argument " + arg);
                  return false;
               }
            }
            else
            {
               // A leading double dash loses one dash and the result is lowercased, so
               // "--Verbose", "-verbose" and "-VERBOSE" all become "-verbose" and match the same
               // case.
               string option = (arg.StartsWith("--") ? arg.Substring(1) : arg).ToLower();
               switch (option)
               {
                  case "-h": case "-help":
                     PrintHelpMessage();
                     return false;
                  case "-help-encode":
                     PrintEncoderHelp();
                     return false;
                  case "-help-decode":
                     PrintDecoderHelp();
                     return false;
                  case "-help-pdf":
                     PrintPdfHelp();
                     return false;
                  case "-test-pdf":
                     DoPdfTestRun();
                     return false;
                  case "-test-svg":
                     DoSvgTestRun();
                     return false;
                  case "-formats":
                     PrintBarcodeTypes("Supported Barcode Formats");
                     return false;
                  case "-v": case "-verbose":
                     Verbose = true;
                     break;
                  case "-add-checksum":
                     Options.Encoder.AddChecksum = true;
                     break;
                  case "-show-label":
                     Options.Encoder.ShowText = true;
                     break;
                  case "-store-content":
                     Options.Encoder.StoreContent = true;
                     break;
                  case "-multiple":
                     Options.Decoder.DetectMultiple = true;
                     break;
                  case "-try-inverted":
                     Options.Decoder.TryInverted = true;
                     break;
                  case "-try-harder":
                     Options.Decoder.TryHarder = true;
                     break;
                  default:
                  {  // Parse arg value
                     // Any option not handled above consumes the following argument as its value
                     // before its name is checked, so an unknown option also swallows the next
                     // word. Values starting with a dash are rejected, which means negative
                     // numbers cannot be passed.
                     string value = (idx < args.Length - 1 ? args[++idx] : null);
                     if (value == null || value.StartsWith("-"))
                     {
                        PrintError("Error, invalid option or missing value: " + arg + ".");
                        return false;
                     }

                     switch (option)
                     {
                        case "-format":
                           // Enum.TryParse is case-sensitive here, so the format name must match
                           // the BarcodeType member spelling.
                           if (Enum.TryParse(value, out BarcodeType type))
                              Options.BarcodeType = type;
                           else
                           {
                              PrintError("Error, the barcode format should be one on the following:");
                              // Called without a title because PrintError has already printed the
                              // header, so the list follows the error message directly.
                              PrintBarcodeTypes();
                              return false;
                           } break;

                        case "-password":
                           Options.Password = value;
                           break;
                        case "-left":
                           // Writes straight into the encoder field; on failure float.TryParse
                           // leaves it at 0, but parsing stops with false anyway.
                           if (!ParseNumber(arg, value, out Options.Encoder.Left))
                              return false;
                           break;
                        case "-bottom":
                           if (!ParseNumber(arg, value, out Options.Encoder.Bottom))
                              return false;
                           break;
                        case "-width":
                           if (!ParseNumber(arg, value, out Options.Encoder.Width))
                              return false;
                           break;
                        case "-height":
                           if (!ParseNumber(arg, value, out Options.Encoder.Height))
                              return false;
                           break;
                        case "-pages":
                           // One page specification serves both modes, for detection when decoding
                           // and for placement when encoding.
                           Options.Decoder.Pages = Options.Encoder.Pages = value;
                           break;
                        default:
                           PrintError("Error, unknown command line argument: " + arg);
                           return false;
                     } break;
                  }
               }
            } // end else (arg starts with '-')
         }

         // Options alone, such as only "--verbose", give no mode, so usage is shown instead.
         if (content == null)
         {
            PrintHelpMessage();
            return false;
         }

         // The count of positionals picks the mode: one fills InputFile, which leaves OutputFile
         // null and so means decode; two set content and output; three add a source PDF.
         if (output == null)
            Options.InputFile = content;
         else
         {
            Options.Content = content;
            if (other == null)
               Options.OutputFile = output;
            else
            {
               // The source PDF is read as named; the output gets a ".pdf" extension.
               Options.PdfFile = output;
               // For example "ABC in.pdf result.png" gives PdfFile "in.pdf" and OutputFile
               // "result.pdf".
               Options.OutputFile = Path.ChangeExtension(other, ".pdf");
            }
         }

         // The header is printed only after parsing succeeds, because every failure path already
         // prints it through PrintError or a help method.
         if (Verbose)
            PrintHeader();

         return true;
      }

      public static void PrintHeader()
      {
         var appInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
         Console.OutputEncoding = System.Text.Encoding.UTF8;
         Console.WriteLine(appInfo.FileDescription + " - Version " + appInfo.FileVersion);
         Console.WriteLine(appInfo.LegalCopyright);
         Console.WriteLine();
      }

      private static void DoPdfTestRun()
      {
         // A new GUID under the temp directory gives a unique name; ChangeExtension appends ".pdf"
         // because the GUID text has no extension.
         var fileName = Path.ChangeExtension(Path.GetTempPath() + Guid.NewGuid().ToString(), ".pdf");

         try
         {
            PrintHeader();
            PdfSample.CreatePdfBarcodes(fileName);

            Console.WriteLine("Test file saved as:");
            Console.WriteLine(fileName);
         }
         catch (Exception exc)
         {
            // Failures are reported as a message only, and Parse still returns false afterwards,
            // so a test run never continues into a normal mode.
            Console.WriteLine("Error:" + exc.Message);
         }
      }

      private static void DoSvgTestRun()
      {
         var fileName = Path.ChangeExtension(Path.GetTempPath() + Guid.NewGuid().ToString(), ".html");

         try
         {
            PrintHeader();
            SvgSample.CreateSvgBarcodes(fileName);

            Console.WriteLine("Test file saved as:");
            Console.WriteLine(fileName);
         }
         catch (Exception exc)
         {
            Console.WriteLine("Error:" + exc.Message);
         }
      }


      /// <summary>
      /// Numbers take a dot for decimals on every machine; a value that is no number is an error.
      /// </summary>
      private static bool ParseNumber(string arg, string value, out float number)
      {
         if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            return true;
         PrintError("Error, invalid number for " + arg + ": " + value);
         return false;
      }

      /// <summary>
      /// Every error starts with the header, so callers that list more detail afterwards must not
      /// print it again.
      /// </summary>
      private static void PrintError(string message)
      {
         PrintHeader();
         Console.WriteLine(message);
      }

      /// <summary>
      /// Also shown when no content argument was given.
      /// </summary>
      private static void PrintHelpMessage()
      {
         PrintHeader();

         Console.WriteLine("Usage:");
         Console.WriteLine("  " + Program + " input [options]");
         Console.WriteLine("  " + Program + " content output [options]");
         Console.WriteLine("  " + Program + " content input-pdf output-pdf [options]");

         Console.WriteLine("  " + Program + " --test-pdf");
         Console.WriteLine("  " + Program + " --test-svg");
         Console.WriteLine("  " + Program + " --formats");
         Console.WriteLine("  " + Program + " --help-decode");
         Console.WriteLine("  " + Program + " --help-encode");
         Console.WriteLine("  " + Program + " --help-pdf");

         Console.WriteLine();
         Console.WriteLine("Options:");
         Console.WriteLine("  content               Text content to encode as a barcode.");
         Console.WriteLine("  output                Path to the output image or PDF file.");
         Console.WriteLine("  input                 Path to an existing image or PDF file to decode.");

         Console.WriteLine("  --test-pdf            Creates a PDF file with multiple barcodes.");
         Console.WriteLine("  --test-svg            Creates an HTML page with multiple SVG barcodes.");
         Console.WriteLine("  --formats             List supported barcode formats.");
         Console.WriteLine("  --help-encode         Show options for encoding barcodes as image files.");
         Console.WriteLine("  --help-decode         Show options for decoding barcodes from image files.");
         Console.WriteLine("  --help-pdf            Show options for adding barcodes to PDF files.");
         Console.WriteLine();
      }

      private static void PrintDecoderHelp()
      {
         PrintHeader();

         Console.WriteLine("Decoding Usage:");
         Console.WriteLine("  " + Program + " input [options]");

         Console.WriteLine();
         Console.WriteLine("Options:");
         Console.WriteLine("  input                 Path to an existing image file to decode.");

         Console.WriteLine("  --verbose             Produce verbose output.");
         Console.WriteLine("  --multiple            Search for multiple barcodes.");
         Console.WriteLine("  --try-inverted        Detect inverted barcodes.");
         Console.WriteLine("  --try-harder          Try more advanced, but slower, algorithms.");

         Console.WriteLine("  --pages PAGES         Page numbers for barcode detection (e.g. 1, 2-5, 8-).");

         Console.WriteLine();
      }

      private static void PrintEncoderHelp()
      {
         PrintHeader();

         Console.WriteLine("Encoding Usage:");
         Console.WriteLine("  " + Program + " content output [options]");

         Console.WriteLine();
         Console.WriteLine("Options:");
         Console.WriteLine("  content               Text content to encode as a barcode.");
         Console.WriteLine("  output                Path to the output image file.");

         Console.WriteLine("  --format FORMAT       Specify the format of the barcode to encode.");
         Console.WriteLine("  --add-checksum        Add checksum to barcode if supported.");
         Console.WriteLine("  --show-label          Print the label under the barcode if supported.");

         Console.WriteLine("  --width WIDTH         Desired width of the barcode image in pixels.");
         Console.WriteLine("  --height HEIGHT       Desired height of the barcode image in pixels.");

         Console.WriteLine("  --verbose             Produce verbose output.");

         Console.WriteLine();
      }

      private static void PrintPdfHelp()
      {
         PrintHeader();

         Console.WriteLine("Encoding PDF Usage:");
         Console.WriteLine("  " + Program + " content input-pdf output-pdf [options]");

         Console.WriteLine();
         Console.WriteLine("Options:");
         Console.WriteLine("  content               Text content to encode as a barcode.");
         Console.WriteLine("  input-pdf             Path to the source PDF file.");
         Console.WriteLine("  output-pdf            Path to the destination PDF file.");

         Console.WriteLine("  --password PASSWORD   Password for opening the source PDF, if needed.");

         Console.WriteLine("  --format FORMAT       Specify the format of the barcode to encode.");
         Console.WriteLine("  --add-checksum        Add checksum to barcode if supported.");
         Console.WriteLine("  --show-label          Print the label under the barcode if supported.");
         Console.WriteLine("  --store-content       Store barcode content as hidden PDF text.");

         Console.WriteLine("  --left LEFT           Left edge of barcode location in PDF units.");
         Console.WriteLine("  --bottom BOTTOM       Bottom edge of barcode location in PDF units.");
         Console.WriteLine("  --width WIDTH         Desired width of the barcode in PDF units.");
         Console.WriteLine("  --height HEIGHT       Desired height of the barcode in PDF units.");

         Console.WriteLine("  --pages PAGES         Page numbers for barcode placement (e.g. 1,2-5,8-).");

         Console.WriteLine("  --verbose             Produce verbose output.");

         Console.WriteLine();
      }

      /// <summary>
      /// A title means a standalone listing for "--formats", which gets the header; without one,
      /// the list continues an error message that already printed it.
      /// </summary>
      private static void PrintBarcodeTypes(string title = null)
      {
         if (title != null)
         {
            PrintHeader();
            Console.WriteLine(title);
         }

         // Lists every BarcodeType member name, and these names are what "--format" accepts.
         foreach (BarcodeType type in Enum.GetValues(typeof(BarcodeType)))
            Console.WriteLine("  " + type);
      }
   }
}
