// Stand-in for the maker's Opait.Barcode library, which can't be had: only the BarcodeType enum
// that Barcoder uses, one member for each symbology that ZXing.Net can write.
namespace Opait.Barcode
{
   public enum BarcodeType
   {
      Aztec,
      Codabar,
      Code39,
      Code93,
      Code128,
      DataMatrix,
      EAN8,
      EAN13,
      ITF,
      MSI,
      PDF417,
      Plessey,
      QRCode,
      UPCA,
      UPCE
   }
}
