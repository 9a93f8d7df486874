// Stand-in of Plugin.NFC (not served): the device's NFC reader. The device stand-in reads a tag with
// NFCImplementation.ReadTag; the handlers get it only while the app listens.
namespace Plugin.NFC
{
    public interface ITagInfo
    {
        string SerialNumber { get; }
    }

    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public interface INFC
    {
        event NdefMessageReceivedEventHandler OnMessageReceived;
        void StartListening();
        void StopListening();
    }

    public static class CrossNFC
    {
        public static bool IsSupported => true;

        public static INFC Current { get; } = new NFCImplementation();
    }

    public class NFCImplementation : INFC
    {
        private class TagInfo : ITagInfo
        {
            public string SerialNumber { get; set; }
        }

        private bool FListening;

        public event NdefMessageReceivedEventHandler OnMessageReceived;

        public void StartListening() => FListening = true;

        public void StopListening() => FListening = false;

        public void ReadTag(string serialNumber)
        {
            if (FListening)
                OnMessageReceived?.Invoke(new TagInfo { SerialNumber = serialNumber });
        }
    }
}
