/*
 * Checks the login page: the start screen with the version and keypad, quitting on an unreadable
 * configuration, how the keypad edits the masked PIN, and logins by PIN and by NFC chip that end
 * on the wizard page showing the user's full name. Screen i of a script is the one after step i,
 * and screen 0 is the one before any step.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SelvaLia.Tests
{
    public class PrihlaseniTests
    {
        private const string PinPrazdny = "[PIN nebo NFC čip: ]";

        [Fact]
        public void Start_ShowsVersionAndKeypad_AndQuitsOnAnUnreadableConfig()
        {
            using Zarizeni oZarizeni = new Zarizeni();
            string sStart = oZarizeni.Spust()[0];
            Assert.Contains("Verze:  1.0.0.0", sStart);
            Assert.Contains("<backspace>  <0>  <times-circle>", sStart);

            oZarizeni.Nastav();
            // An unclosed root element makes config.xml unreadable, so screen 0 is already the
            // quit and the crash is written to the log.
            File.WriteAllText(oZarizeni.Soubor("config.xml"), "<cConfiguration>");
            Assert.Equal("(app quit)\n", oZarizeni.Spust("tap 1")[0]);
            Assert.Contains("crash", File.ReadAllText(oZarizeni.Soubor("log.txt")));
        }

        [Fact]
        public void Keypad_DigitsBackspaceAndClearEditThePin()
        {
            using Zarizeni oZarizeni = new Zarizeni();
            // Traced: backspace on an empty PIN keeps it empty (screen 1); 1, 2, backspace and 3
            // leave two digits, shown as ** (screen 5); times-circle clears them (screen 6);
            // backspace on an empty PIN stays empty (screen 7).
            string[] aObrazovky = oZarizeni.Spust("tap backspace", "tap 1", "tap 2", "tap backspace", "tap 3", "tap times-circle", "tap backspace");
            Assert.Contains(PinPrazdny, aObrazovky[1]);
            Assert.Contains("[PIN nebo NFC čip: **]", aObrazovky[5]);
            Assert.Contains(PinPrazdny, aObrazovky[6]);
            Assert.Contains(PinPrazdny, aObrazovky[7]);
        }

        [Fact]
        public void LoginByPin_RefusesUnreachableServerEmptyAndWrongPin_ThenOpensTheWizard()
        {
            Pohoda.Nahraj();
            using Zarizeni oZarizeni = new Zarizeni();
            // No gateway answers on port 1, so the login gives the connection error, and the
            // entered PIN is cleared after its OK (screen 3).
            oZarizeni.Nastav(c => c.XGatePort = 1);
            string[] aObrazovky = oZarizeni.Spust("tap 1", "tap Přihlásit", "OK");
            Assert.Contains("!! Chyba: Nepodařilo se připojit k serveru XGate", aObrazovky[2]);
            Assert.Contains(PinPrazdny, aObrazovky[3]);

            oZarizeni.Nastav();
            // Steps 1 and 2 try an empty PIN, and steps 3 to 5 try the wrong PIN 9, which is
            // cleared after OK; the steps of Zarizeni.Prihlaseni then end on the wizard, checked
            // on the last screen, [^1].
            aObrazovky = oZarizeni.Spust(new[] { "tap Přihlásit", "OK", "tap 9", "tap Přihlásit", "OK" }.Concat(Zarizeni.Prihlaseni).ToArray());
            Assert.Contains("!! Chyba: Zadejte PIN nebo přiložte NFC čip! [OK]", aObrazovky[1]);
            Assert.Contains("!! Chyba: Neplatný PIN nebo NFC čip! [OK]", aObrazovky[4]);
            Assert.Contains(PinPrazdny, aObrazovky[5]);
            Assert.Contains("== frmPruvodce ==\nJana Nováková\n", aObrazovky[^1]);
        }

        [Fact]
        public void LoginByNfc_OpensTheWizard_WhichDoesNotListen()
        {
            Pohoda.Nahraj();
            using Zarizeni oZarizeni = new Zarizeni();
            oZarizeni.Nastav();
            // The second nfc step reads the same chip while the wizard is open, and "back"
            // followed by "Ano" leaves the wizard, so screen 4 shows the login page.
            string[] aObrazovky = oZarizeni.Spust("nfc 04A1B2C3D4", "nfc 04A1B2C3D4", "back", "Ano");
            Assert.Contains("Jana Nováková", aObrazovky[1]);
            // A second wizard, pushed by a login page still listening, would be left after the logout.
            Assert.Contains("== frmLogin ==", aObrazovky[4]);
        }
    }
}
