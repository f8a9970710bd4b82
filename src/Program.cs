/*
 * Entry point that parses the arguments and then runs one of the three modes, decode, PDF encode
 * or bitmap encode, chosen from the parsed options. It returns exit code 1 whenever Parse returns
 * false, which includes help and test runs.
 */
using System;

namespace Barcoder
{
   class Program
   {
      private static ArgsParser Parser = new ArgsParser();
      private static CommandOptions Options => Parser.Options;
      private static bool    Decode    => Options.OutputFile == null;
      private static bool    Verbose   => Parser.Verbose;

      static int Main(string[] args)
      {
         if (!Parser.Parse(args))
            return 1;

         try
         {
            if (Decode)
               Decoder.Decode(Options, Verbose);
            else
            {
               if (Options.PdfFile != null)
                  Encoder.EncodePdf(Options, Verbose);
               else
                  Encoder.EncodeBitmap(Options, Verbose);
            }
         }
         catch (Exception exc)
         {
            // Errors raised inside a mode are printed, with the full exception text in verbose
            // mode, and the exit code stays 0.
            Console.WriteLine(Verbose ? exc.ToString() : exc.Message);
         }

         return 0;
      }
   }
}
