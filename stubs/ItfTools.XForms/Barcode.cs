// Stand-in of the maker's ItfTools library: the barcode reader's settings and event, and a small
// stand-in of Android's broadcast intents, to which the device stand-in sends the scanner's broadcasts.
using System;
using System.Collections.Generic;

namespace ItfTools
{
    public interface IConfigBarcode
    {
        bool BarcodeEnable { get; set; }
        string BarcodeBroadcast { get; set; }
        string BarcodeData { get; set; }
    }

    public class BarcodeEventArgs : EventArgs
    {
        public string Barcode { get; }

        public BarcodeEventArgs(string ABarcode)
        {
            Barcode = ABarcode;
        }
    }

    /// <summary>
    /// Android's broadcast intents: each registered receiver gets the action and the extras of
    /// every broadcast sent.
    /// </summary>
    public static class BroadcastIntent
    {
        public static event Action<string, IDictionary<string, string>> Received;

        public static void SendBroadcast(string AAction, IDictionary<string, string> AExtras)
        {
            Received?.Invoke(AAction, AExtras);
        }
    }
}
