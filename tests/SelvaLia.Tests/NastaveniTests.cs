/*
 * Checks the settings page end to end. One test edits the fields and sets a settings password,
 * then reads the saved configuration and checks that the next opening asks for that password. The
 * other makes a login fail with logging on, then checks that the error reaches the log file and
 * the gateway's XGLog table, and that clearing deletes the file. In each script, screen i is the
 * one shown after step i, and screen 0 is the one before any step.
 */
using System.IO;
using Xunit;

namespace SelvaLia.Tests
{
    public class NastaveniTests
    {
        [Fact]
        public void Settings_AreSavedOnBack_AndTheirPasswordIsAskedNextTime()
        {
            using Zarizeni oZarizeni = new Zarizeni();
            oZarizeni.Nastav();
            // The new password is typed twice, once for each prompt of the change, and "back"
            // leaves the page, after which the saved values are read.
            string[] aObrazovky = oZarizeni.Spust("tap Nastavení", "type Adresa serveru=pohoda.local", "type Port=1433",
                "type Název zařízení=H7", "tap Povolit čtečku", "tap Heslo nastavení (změnit)", "ab", "ab", "back");
            Assert.Contains("== Nastavení ==", aObrazovky[1]);
            // Screen 5 follows the tap on Povolit čtečku, so the tap has switched the reader off,
            // and it is saved as BarcodeEnable false.
            Assert.Contains("[off] cheReaderEnable", aObrazovky[5]);
            cConfiguration oConf = oZarizeni.Konfigurace();
            Assert.Equal(("pohoda.local", 1433, "H7", false, "ab"), (oConf.XGateAdresa, oConf.XGatePort, oConf.DeviceName, oConf.BarcodeEnable, oConf._HesloNastaveni));

            // The wrong entry "xx" gives the error on screen 2, its OK returns to the login page
            // on screen 3, and the right entry "ab" opens the settings on screen 5.
            aObrazovky = oZarizeni.Spust("tap Nastavení", "xx", "OK", "tap Nastavení", "ab");
            Assert.Contains("?? Heslo: Zadejte heslo", aObrazovky[1]);
            Assert.Contains("!! Chyba: Chybné heslo!", aObrazovky[2]);
            Assert.Contains("== frmLogin ==", aObrazovky[3]);
            Assert.Contains("== Nastavení ==", aObrazovky[5]);
        }

        [Fact]
        public void Logs_AnErrorIsLogged_ClearRemovesTheFile_AndSendReachesTheGateway()
        {
            Pohoda.Nahraj();
            using Zarizeni oZarizeni = new Zarizeni();
            oZarizeni.Nastav(c => { c.Logovani = true; c.DeviceName = "H7"; });
            // PIN 9 is refused, and with Logovani on that error is written to the log; screen 5 is
            // the one after the tap on Odeslat logy.
            string[] aObrazovky = oZarizeni.Spust("tap 9", "tap Přihlásit", "OK", "tap Nastavení", "tap Odeslat logy");
            Assert.Contains("!! Informace: Logy byly odeslány.", aObrazovky[5]);
            Assert.Contains("Neplatný PIN", File.ReadAllText(oZarizeni.Soubor("log.txt")));
            // The sent log row is found by the device name H7 set above.
            Assert.Contains("Neplatný PIN", (string)Pohoda.Hodnota("select Text from XGLog where Zarizeni = 'H7'"));

            oZarizeni.Spust("tap Nastavení", "tap Smazat logy");
            Assert.False(File.Exists(oZarizeni.Soubor("log.txt")));
        }
    }
}
