/*
 * Plain holders for one run's settings. The top level has the barcode type, the content, the file
 * paths and the password. Encoder and decoder settings sit in two nested objects that field
 * initializers always create, so their fields can be set without null checks.
 */
using Opait.Barcode;

namespace Barcoder
{
   class CommandOptions
   {
      /// <summary>
      /// QR code is the type whenever nothing else is assigned.
      /// </summary>
      public BarcodeType     BarcodeType = BarcodeType.QRCode;
      public string          Content;
      public string          InputFile;
      public string          OutputFile;
      public string          PdfFile;
      public string          Password;
      public EncoderOptions  Encoder = new EncoderOptions();
      public DecoderOptions  Decoder = new DecoderOptions();
   }

   class EncoderOptions
   {
      public bool    AddChecksum;
      public bool    ShowText;
      public bool    StoreContent;
      // Location and size, in pixels for images and in PDF units for PDFs; 0 picks a size.
      public float   Left;
      public float   Bottom;
      public float   Width;
      public float   Height;
      public string  Pages;
   }

   class DecoderOptions
   {
      public bool    DetectMultiple;
      public bool    TryInverted;
      public bool    TryHarder;
      public string  Pages;
   }
}
