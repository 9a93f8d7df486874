/*
 * Drives the harvest wizard end to end through scripted gestures and checks both the screens it
 * shows and the rows it leaves in the database. Each test first reloads the database with
 * Pohoda.Nahraj, writes a device config, then replays login plus wizard gestures. Every assertion
 * on a screen indexes the screens that remain after the login ones are dropped. Expected document
 * numbers and batches are built from today's date, so they match what the app generates on the
 * same day.
 */
using System;
using System.Linq;
using Xunit;

namespace SelvaLia.Tests
{
    public class PruvodceTests
    {
        /// <summary>
        /// Two-digit year; in the expected document number it follows the PR prefix, e.g.
        /// PR{Rok}0003.
        /// </summary>
        private static readonly string Rok = DateTime.Today.ToString("yy");
        /// <summary>
        /// Day then month, two digits each, as it appears in batch strings such as FB{Den}/BC02.
        /// </summary>
        private static readonly string Den = DateTime.Today.ToString("ddMM");

        /// <summary>
        /// Gestures from the wizard's first screen up to the weight step, with the first product
        /// chosen.
        /// </summary>
        private static readonly string[] NaVahu = { "tap Další", "tap Další", "pick Bez černý plody", "tap Další" };

        /// <summary>
        /// Logs in with the sample PIN, then makes the gestures; the screens from the wizard's first on.
        /// </summary>
        private static string[] PoPrihlaseni(Zarizeni AZarizeni, params string[] AGesta) =>
            AZarizeni.Spust(Zarizeni.Prihlaseni.Concat(AGesta).ToArray()).Skip(Zarizeni.Prihlaseni.Length).ToArray();

        /// <summary>
        /// Rewrites the default config, then walks to the summary with a scanned weight and the
        /// default packaging and count. Skip(7) drops the screens of those seven gestures, so [0]
        /// is the summary and [i] follows the i-th gesture in AGesta.
        /// </summary>
        private static string[] Prijem(Zarizeni AZarizeni, params string[] AGesta)
        {
            AZarizeni.Nastav();
            return PoPrihlaseni(AZarizeni, NaVahu.Concat(new[] { "scan <HM:012345>", "tap Další", "tap Další" }).Concat(AGesta).ToArray())
                .Skip(7).ToArray();
        }

        [Fact]
        public void Receipt_StepsRefuseMissingValues_AndTheSentDocumentIsNumberedAndPrinted()
        {
            // Today one receipt of code BC and one of BK already: the next batch of each is 02.
            Pohoda.Nahraj($"insert into SKPP (Datum, Cislo) values (current_date, 'PR{Rok}0001'), (current_date, 'PR{Rok}0002');" +
                "insert into SKPPpol (RefAg, RefSKz, Mnozstvi) values (1, 1, 5), (2, 2, 5);");
            using Zarizeni oZarizeni = new Zarizeni();
            oZarizeni.Nastav();
            // Screen [i] follows the i-th gesture here. The scan at gesture 9 moves straight to
            // the packaging step, so screen [9] already shows the default packaging.
            string[] aObrazovky = PoPrihlaseni(oZarizeni, "tap Další", "tap Další", "tap Další", "OK", "pick Bez černý plody", "tap Další",
                "tap Další", "OK", "scan <HM:012345>", "tap Další", "type Počet přepravek=0", "tap Další", "OK", "type Počet přepravek=3", "tap Další", "tap Odeslat");
            // After two taps the product picker opens with nothing chosen, so the tap at [3] is
            // refused.
            Assert.Contains("{Vyberte...} of: Bez černý plody, Bez černý květ  <rotate>", aObrazovky[2]);
            Assert.Contains("!! Chyba: Produkt není vybrán!", aObrazovky[3]);
            Assert.Contains("{Vyberte...}", aObrazovky[4]);
            Assert.Contains("!! Chyba: Chybná hmotnost", aObrazovky[7]);
            Assert.Contains("[Zadejte/načtěte hmotnost: 0]", aObrazovky[8]);
            Assert.Contains("{Přepravka malá} of: Přepravka malá, Přepravka velká", aObrazovky[9]);
            Assert.Contains("[Počet přepravek: 3]", aObrazovky[10]);
            Assert.Contains("!! Chyba: Chybný počet přepravních obalů", aObrazovky[12]);
            Assert.Contains("[Počet přepravek: 0]", aObrazovky[13]);
            // Two receipts already exist today, so this one is PR{Rok}0003. The expected quantity
            // 10.845 is 1.5 below the scanned 12.345, with three small crates.
            Assert.Contains($"Šarže:  FB{Den}/BC02", aObrazovky[15]);
            // After sending, the wizard is back on its first step.
            Assert.Contains("(o) Příjem  ( ) Vrácení/Třídění\n<Odhlásit>  <Další>", aObrazovky[16]);
            Assert.Equal($"PR{Rok}0003|10.845|FB{Den}/BC02|Jana Nováková|12.345|4|3|10.845|101 Zebra FB 1", Pohoda.Hodnota(
                "select concat_ws('|', Cislo, Mnozstvi, P.VCislo, VPrPHUser, VPrVahaBrutto, VPrRefSKzObal, VPrPocetObal, PohPMJ, Sestava || ' ' || Tiskarna || ' ' || Kopie) " +
                "from SKPP join SKPPpol P on P.RefAg = SKPP.ID join SKzPoh on SKzPoh.VCislo = P.VCislo join XGTisk T on T.RefAg = SKPP.ID where Datum = current_date and SKPP.ID = 3"));

            // Grams are taken as scanned; with two packagings marked default none is chosen.
            Pohoda.Hodnota("update SKz set VPrObalVych = true");
            // The config is not rewritten, so this run reuses the one written above.
            aObrazovky = PoPrihlaseni(oZarizeni, "tap Další", "tap Další", "pick Bez černý květ", "tap Další", "scan <HM:012345>", "tap Další", "OK",
                "pick Přepravka velká", "tap Další", "type Počet přepravek=2", "tap Další", "tap Odeslat");
            Assert.Contains("{Vyberte...} of: Přepravka malá, Přepravka velká", aObrazovky[5]);
            Assert.Contains("!! Chyba: Přepravní obal není vybrán", aObrazovky[6]);
            // RefAg 4 is the fourth receipt. The quantity 12342.6 is 2.4 below the scanned 12345,
            // with two large crates.
            Assert.Equal($"12342.6|FB{Den}/BK02", Pohoda.Hodnota("select Mnozstvi || '|' || VCislo from SKPPpol where RefAg = 4"));
        }

        [Fact]
        public void Return_RefusesAnUnknownBatch_AndRebooksAScannedOne()
        {
            Pohoda.Nahraj();
            using Zarizeni oZarizeni = new Zarizeni();
            oZarizeni.Nastav();
            // The lowercase batch is typed, shown uppercased at [4], and refused at [5]. After OK,
            // a known batch and then a weight are scanned.
            string[] aObrazovky = PoPrihlaseni(oZarizeni, "tap Vrácení/Třídění", "tap Další", "tap Další", "type Zadejte/načtěte šarži=fb0000/bc01",
                "enter Zadejte/načtěte šarži", "OK", "scan FB0112/BC01", "scan 18.5", "tap Další", "tap Další", "tap Odeslat");
            Assert.Contains("[Zadejte/načtěte šarži: FB0000/BC01]", aObrazovky[4]);
            Assert.Contains("!! Chyba: Šarže nebyla v Pohodě nalezena", aObrazovky[5]);
            Assert.Contains("Produkt:  Bez černý plody\nŠarže:  FB0112/BC01", aObrazovky[7]);
            Assert.Contains("[ ] cheTisk", aObrazovky[10]);
            // Rows for the batch in ID order: a -20.5 row and a 17 row, whose movements total 17.
            Assert.Equal("-20.5|17", Pohoda.Hodnota("select string_agg(Mnozstvi::text, '|' order by ID) from SKPPpol where VCislo = 'FB0112/BC01'"));
            Assert.Equal(17.0m, Pohoda.Hodnota("select sum(PohPMJ) from SKzPoh where VCislo = 'FB0112/BC01'"));
        }

        [Fact]
        public void Back_StepsBack_AndOnTheFirstStepAsksToLogOut()
        {
            Pohoda.Nahraj();
            using Zarizeni oZarizeni = new Zarizeni();
            oZarizeni.Nastav();
            // Zpět and the hardware back both go one step back. Back on the first step asks to log
            // out, like Odhlásit does. Ne stays in the wizard; Ano returns to login.
            string[] aObrazovky = PoPrihlaseni(oZarizeni, "tap Další", "tap Zpět", "tap Další", "back", "tap Odhlásit", "Ne", "back", "Ano");
            Assert.Contains("(o) Příjem", aObrazovky[2]);
            Assert.Contains("(o) Příjem", aObrazovky[4]);
            Assert.Contains("!! Dotaz: Chcete se odhlásit? [Ano] [Ne]", aObrazovky[5]);
            Assert.Contains("== frmPruvodce ==", aObrazovky[6]);
            Assert.Contains("!! Dotaz: Chcete se odhlásit?", aObrazovky[7]);
            Assert.Contains("== frmLogin ==", aObrazovky[8]);
        }

        [Fact]
        public void Scan_ChangesNothing_WithTheReaderOffOrAnotherAction()
        {
            Pohoda.Nahraj();
            using Zarizeni oZarizeni = new Zarizeni();
            // Each change is applied alone to a freshly written config.
            foreach (Action<cConfiguration> oZmena in new Action<cConfiguration>[] { c => c.BarcodeEnable = false, c => c.BarcodeBroadcast = "com.jiny.broadcast" })
            {
                oZarizeni.Nastav(oZmena);
                // [^1] is the screen after the scan. The weight stays 0, so the scan was ignored.
                Assert.Contains("[Zadejte/načtěte hmotnost: 0]", PoPrihlaseni(oZarizeni, NaVahu.Append("scan <HM:012345>").ToArray())[^1]);
            }
        }

        [Fact]
        public void SettingsTable_MissingPrintSendsWithoutPrint_AndAFailedImportKeepsTheSummary()
        {
            // Without the print settings row, sending still writes the document but adds no print
            // job, hence counts 1 and 0.
            Pohoda.Nahraj("delete from VTbFBConf where VPrKey = 'TiskarnaFB';");
            using Zarizeni oZarizeni = new Zarizeni();
            string[] aObrazovky = Prijem(oZarizeni, "tap Odeslat");
            Assert.Contains("!! Chyba: Tisk není správně nakonfigurován!", aObrazovky[1]);
            Assert.Equal("1|0", Pohoda.Hodnota("select (select count(*) from SKPP) || '|' || (select count(*) from XGTisk)"));

            // The series makes a document number longer than its column.
            Pohoda.Nahraj("update VTbFBConf set VPrValue = 'PRIJEM-FARMA-FB-yyyy' where VPrKey = 'CRadaPriFB';");
            aObrazovky = Prijem(oZarizeni, "tap Odeslat", "OK");
            Assert.Contains("!! Chyba: Zápis dokladu do Pohody selhal: ", aObrazovky[1]);
            // After OK the summary is shown again, and no document row remains.
            Assert.Contains("<Zpět>  <Odeslat>", aObrazovky[2]);
            Assert.Equal(0L, Pohoda.Hodnota("select count(*) from SKPP"));
        }
    }
}
