// Stand-in of the maker's ItfTools library: the app's configuration, its log, its dialogs and the
// barcode receiver. The configuration and the log live in LocalApplicationData/<app's assembly>/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ItfTools.Resources;
using Xamarin.Forms;

namespace ItfTools
{
    public class BaseConfig
    {
        private static readonly string FData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        private static string FSlozka = FData;
        private static string SouborKonfigurace => Path.Combine(FSlozka, "config.xml");
        private static string SouborLogu => Path.Combine(FSlozka, "log.txt");

        private Action<string, IDictionary<string, string>> FBarcodeReceiver;

        public string XGateAdresa { get; set; }
        public int XGatePort { get; set; }
        public bool XGateEncrypt { get; set; }
        public string _XGateEncryptionKey { get; set; }
        public string DeviceName { get; set; }
        public string _HesloNastaveni { get; set; }
        public bool Logovani { get; set; }

        [XmlIgnore]
        public PrihlasenyUzivatelEx ActiveUser { get; set; }

        [XmlIgnore]
        public PohodaXGate Pohoda { get; }

        public BaseConfig()
        {
            Pohoda = new PohodaXGate(this);
        }

        #region Configuration
        /// <summary>
        /// Reads the configuration from the app's data folder; defaults when there is no file,
        /// throws on a file that cannot be read.
        /// </summary>
        public static Task<T> CreateAndLoad<T>() where T : BaseConfig, new()
        {
            FSlozka = Path.Combine(FData, typeof(T).Assembly.GetName().Name);
            return Task.Run(() =>
            {
                if (!File.Exists(SouborKonfigurace))
                    return new T();
                using (FileStream oSoubor = File.OpenRead(SouborKonfigurace))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(oSoubor);
            });
        }

        public void SaveConfig()
        {
            Directory.CreateDirectory(FSlozka);
            using (FileStream oSoubor = File.Create(SouborKonfigurace))
                new XmlSerializer(GetType()).Serialize(oSoubor, this);
        }

        public static Task Wait(int AMilisekundy)
        {
            return Task.Delay(AMilisekundy);
        }
        #endregion

        #region Log and dialogs
        private static void ZapisLog(string ATag, string AMessage, Exception AException = null)
        {
            Directory.CreateDirectory(FSlozka);
            File.AppendAllText(SouborLogu, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {ATag}: {AMessage}" + ((AException != null) ? $" {AException}" : "") + Environment.NewLine);
        }

        /// <summary>
        /// Always logged, whatever Logovani says.
        /// </summary>
        public static void LogCrash(string ATag, Exception AException)
        {
            ZapisLog(ATag, "crash", AException);
        }

        public void DoLogInfo(string ATag, string AMessage)
        {
            if (Logovani)
                ZapisLog(ATag, AMessage);
        }

        /// <summary>
        /// A log line when Logovani is on, and an alert on the shown page that the task waits for.
        /// </summary>
        public Task<DialogResult> DoLogError(string ATag, string AMessage, Exception AException = null, LogMessageType AType = LogMessageType.Error,
            MessageBoxButtons AButtons = MessageBoxButtons.OK, MessageBoxIcon AIcon = MessageBoxIcon.Error, string ATitle = null)
        {
            if (Logovani)
                ZapisLog(ATag, AMessage, AException);
            return Zobraz(ATitle ?? ((AType == LogMessageType.Error) ? Strings.dlg_error : Strings.dlg_info), AMessage, AButtons);
        }

        public Task<DialogResult> DoLogQuestion(string ATag, string AQuestion, MessageBoxButtons AButtons)
        {
            return DoLogError(ATag, AQuestion, null, LogMessageType.Question, AButtons, MessageBoxIcon.Question, Strings.dlg_question);
        }

        public void ClearLogs()
        {
            if (File.Exists(SouborLogu))
                File.Delete(SouborLogu);
        }

        /// <summary>
        /// Sends the log file's text with DeviceName to the gateway's log table.
        /// </summary>
        public async Task SendLogs()
        {
            try
            {
                string sText = File.Exists(SouborLogu) ? File.ReadAllText(SouborLogu) : "";
                await Pohoda.OdesliLogAsync(DeviceName, sText);
                await Zobraz(Strings.dlg_info, Strings.txt_logs_sent, MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                await DoLogError(nameof(SendLogs), $"{Strings.err_connection}: {ex.Message}", ex);
            }
        }

        private static async Task<DialogResult> Zobraz(string ATitle, string AMessage, MessageBoxButtons AButtons)
        {
            Page oPage = Application.Current?.MainPage;
            if (oPage is NavigationPage oNavigace)
                oPage = oNavigace.CurrentPage;
            if (oPage == null)
                return DialogResult.None;
            if (AButtons == MessageBoxButtons.YesNo)
                return await oPage.DisplayAlert(ATitle, AMessage, Strings.txt_yes, Strings.txt_no) ? DialogResult.Yes : DialogResult.No;
            await oPage.DisplayAlert(ATitle, AMessage, Strings.txt_ok);
            return DialogResult.OK;
        }
        #endregion

        #region Pohoda
        /// <summary>
        /// True when the server answers; else false, with the connection error shown unless silent.
        /// </summary>
        public async Task<bool> CheckConnectionToPohodaAsync(bool ASilent)
        {
            try
            {
                await Pohoda.OverSpojeniAsync();
                return true;
            }
            catch (Exception ex)
            {
                if (ASilent)
                    DoLogInfo(nameof(CheckConnectionToPohodaAsync), ex.Message);
                else
                    await DoLogError(nameof(CheckConnectionToPohodaAsync), $"{Strings.err_connection}: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Finds the user by PIN, or by the chip serial when ANfc; sets ActiveUser.
        /// </summary>
        public bool CheckLogin(string APin, bool ANfc)
        {
            ActiveUser = Pohoda.NajdiUzivatele(APin, ANfc);
            return ActiveUser != null;
        }
        #endregion

        #region Barcode
        /// <summary>
        /// The handler gets the extra ADataKey of each broadcast whose action is AAction; nothing is
        /// registered while the reader is off.
        /// </summary>
        public void RegisterBarcodeReceiver(EventHandler<BarcodeEventArgs> AHandler, string AAction, string ADataKey)
        {
            UnregisterBarcodeReceiver();
            if (!((this as IConfigBarcode)?.BarcodeEnable ?? false))
                return;
            FBarcodeReceiver = (sAction, oExtras) =>
            {
                if (sAction == AAction)
                {
                    oExtras.TryGetValue(ADataKey, out string sData);
                    AHandler(this, new BarcodeEventArgs(sData));
                }
            };
            BroadcastIntent.Received += FBarcodeReceiver;
        }

        public void UnregisterBarcodeReceiver()
        {
            BroadcastIntent.Received -= FBarcodeReceiver;
            FBarcodeReceiver = null;
        }
        #endregion
    }

    public class PrihlasenyUzivatelEx
    {
        public string celeJmeno { get; set; }
    }
}
