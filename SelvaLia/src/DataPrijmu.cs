/*
 * Runs a step-by-step wizard that records a product receipt or return, with the current step held
 * in AktualniKrok. Next checks the input of the current step, loads the data the following step
 * needs and moves forward one step, while GoBack moves back one step or asks about logging out at
 * the first step. OnBarcode writes scanned values into the weight or batch step and then calls
 * Next. At the summary step, Next builds a document and sends it through App.Conf.Pohoda, and on
 * success resets the wizard. IsWorking keeps Next and GoBack from running twice at once, and the
 * Show* properties work out what is visible from the step and the mode.
 */
using QuateviaCommon;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ItfTools;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelvaLia
{
  public partial class DataPrijmu : ObservableObject
  {
    #region Properties - private
    /// <summary>
    /// Logged-in user, whose celeJmeno is shown through Uzivatel and also written into the
    /// VPrPHUser parameter of the sent item.
    /// </summary>
    private PrihlasenyUzivatelEx FUzivatel;
    /// <summary>
    /// Used only to pop this page when the user confirms logout at the first step.
    /// </summary>
    private INavigation FNavigation;
    #endregion

    #region Properties - public
    /// <summary>
    /// Changing the mode runs OnRezimChanged, which clears the batch and the product.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RezimTxt))]
    private RezimOperace rezim;
    public string RezimTxt { get { return Rezim.GetDescription(); } }

    [ObservableProperty]
    private TypFarmy farma;

    /// <summary>
    /// In return mode this is built in Next from the batch lookup; in receipt mode it is the item
    /// picked from SeznamProduktu.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MJ))]
    private Zasoba produkt;
    public string MJ { get { return Produkt?.MJ; } }

    [ObservableProperty]
    private string sarze;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HmotnostNetto))]
    private double hmotnostBrutto;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HmotnostNetto))]
    private Zasoba obaly;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HmotnostNetto))]
    private int? obalyPocet;
    /// <summary>
    /// Net weight is brutto minus package count times package weight, for example 25.0 - 3 * 0.5 =
    /// 23.5. It stays null until both the package and the count are set.
    /// </summary>
    public double? HmotnostNetto
    {
      get
      {
        if (ObalyPocet.HasValue && (Obaly != null))
        {
          return HmotnostBrutto - ObalyPocet.Value * Obaly.Hmotnost;
        }
        return null;
      }
    }

    /// <summary>
    /// Starts as true; OnRezimChanged sets it to true only for the Prijem mode.
    /// </summary>
    [ObservableProperty]
    private bool tisknout = true;

    public ObservableCollection<Zasoba> SeznamProduktu { get; } = new ObservableCollection<Zasoba>();
    public ObservableCollection<Zasoba> SeznamObalu { get; } = new ObservableCollection<Zasoba>();

    public string Uzivatel { get { return FUzivatel.celeJmeno; } }

    /// <summary>
    /// Set by Next and GoBack while they work. A second call made while this is true returns at
    /// once.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ControlsEnabled))]
    private bool isWorking;
    public bool ControlsEnabled { get { return !IsWorking; } }

    /// <summary>
    /// Every step-dependent label and visibility flag is listed so that the UI re-reads all of them
    /// whenever the step changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BackPopis))]
    [NotifyPropertyChangedFor(nameof(NextPopis))]
    [NotifyPropertyChangedFor(nameof(ShowProdukt))]
    [NotifyPropertyChangedFor(nameof(ShowSarze))]
    [NotifyPropertyChangedFor(nameof(ShowEditRezim))]
    [NotifyPropertyChangedFor(nameof(ShowEditFarma))]
    [NotifyPropertyChangedFor(nameof(ShowEditProdukt))]
    [NotifyPropertyChangedFor(nameof(ShowEditSarze))]
    [NotifyPropertyChangedFor(nameof(ShowEditVaha))]
    [NotifyPropertyChangedFor(nameof(ShowEditObal))]
    [NotifyPropertyChangedFor(nameof(ShowEditPocetObalu))]
    [NotifyPropertyChangedFor(nameof(ShowTisk))]
    [NotifyPropertyChangedFor(nameof(ShowSumRezim))]
    [NotifyPropertyChangedFor(nameof(ShowSumFarma))]
    [NotifyPropertyChangedFor(nameof(ShowSumProdukt))]
    [NotifyPropertyChangedFor(nameof(ShowSumVaha))]
    [NotifyPropertyChangedFor(nameof(ShowSumObal))]
    [NotifyPropertyChangedFor(nameof(ShowSumMnozstviObalu))]
    private KrokPruvodce aktualniKrok;
    /// <summary>
    /// At the first step the back button means logging out.
    /// </summary>
    public string BackPopis => (AktualniKrok == KrokPruvodce.Rezim) ? "Odhlásit" : "Zpět";
    public string NextPopis => (AktualniKrok == KrokPruvodce.TiskShrnuti) ? "Odeslat" : "Další";
    public bool ShowEditRezim => AktualniKrok == KrokPruvodce.Rezim;
    public bool ShowEditFarma => AktualniKrok == KrokPruvodce.Farma;
    /// <summary>
    /// The Produkt step shows a product picker in receipt mode and a batch entry in return mode.
    /// </summary>
    public bool ShowEditProdukt => (AktualniKrok == KrokPruvodce.Produkt) && (Rezim == RezimOperace.Prijem);
    public bool ShowEditSarze => (AktualniKrok == KrokPruvodce.Produkt) && (Rezim == RezimOperace.Vraceni);
    public bool ShowEditVaha => AktualniKrok == KrokPruvodce.Vaha;
    public bool ShowEditObal => AktualniKrok == KrokPruvodce.Obal;
    public bool ShowEditPocetObalu => AktualniKrok == KrokPruvodce.PocetObalu;
    public bool ShowProdukt => ShowEditProdukt || ShowSumProdukt;
    /// <summary>
    /// Once the wizard is past Produkt, both the product and the batch are shown in the summary,
    /// whatever the mode.
    /// </summary>
    public bool ShowSarze => ShowEditSarze || ShowSumProdukt;
    public bool ShowTisk => AktualniKrok == KrokPruvodce.TiskShrnuti;
    /// <summary>
    /// Each summary flag turns on once the wizard has moved past that step, so these flags depend
    /// on the declared order of KrokPruvodce.
    /// </summary>
    public bool ShowSumRezim => AktualniKrok > KrokPruvodce.Rezim;
    public bool ShowSumFarma => AktualniKrok > KrokPruvodce.Farma;
    public bool ShowSumProdukt => AktualniKrok > KrokPruvodce.Produkt;
    public bool ShowSumVaha => AktualniKrok > KrokPruvodce.Vaha;
    public bool ShowSumObal => AktualniKrok > KrokPruvodce.Obal;
    public bool ShowSumMnozstviObalu => AktualniKrok > KrokPruvodce.PocetObalu;
    #endregion

    #region Methods - public
    /// <summary>
    /// Only the weight step and the return-mode Produkt step take scans; any other step ignores
    /// them. After the value is stored, Next is called, so a single scan both fills and confirms
    /// the step.
    /// </summary>
    public async void OnBarcode(string ABarcode)
    {
      if (AktualniKrok == KrokPruvodce.Vaha)
      {
        // The tag may stand anywhere in the scanned text.
        if (Regex.IsMatch(ABarcode, @"<HM:\d{6}>"))
        {
          // Reads the six digits of the "<HM:" tag, wherever it stands in the code. They are grams,
          // so they are used as they are when the unit is "g" and divided by 1000 otherwise:
          // "<HM:012345>" gives 12.345.
          HmotnostBrutto = Regex.Match(ABarcode, @"<HM:(\d{6})>").Groups[1].Value.ParseAsDouble() / (Produkt?.MJ.ToStringDef("").ToLower() == "g" ? 1.0 : 1000.0);
        }
        else
        {
          // Without the weight tag, the whole scanned text is parsed as the weight.
          HmotnostBrutto = ABarcode.ParseAsDouble();
        }
      }
      else if ((AktualniKrok == KrokPruvodce.Produkt) && (Rezim == RezimOperace.Vraceni))
      {
        Sarze = ABarcode;
      }
      else
      {
        return;
      }
      await Next();
    }

    public async Task GoBack(bool AIsBackKey)
    {
      if (IsWorking)
        return;
      IsWorking = true;
      try
      {
        if (AktualniKrok == KrokPruvodce.Rezim)
        {
          // The page is popped only if the user answers Yes; any other answer keeps the wizard at
          // the first step.
          if (await App.Conf.DoLogQuestion("BackCommand", "Chcete se odhlásit?", MessageBoxButtons.YesNo) == DialogResult.Yes)
          {
            await FNavigation.PopAsync();
          }
        }
        else
        {
          // Moves back to the previous enum value.
          AktualniKrok--;
        }
      }
      finally
      {
        IsWorking = false;
      }
    }
    #endregion

    #region Methods - commands
    [RelayCommand]
    private async Task Back()
    {
      await GoBack(false);
    }

    /// <summary>
    /// Each case either sets sMsg, which shows the error and keeps the current step, or leaves it
    /// empty so the step advances. The summary case returns from inside the switch and never
    /// reaches that check.
    /// </summary>
    [RelayCommand]
    private async Task Next()
    {
      if (IsWorking)
        return;
      IsWorking = true;
      try
      {
        string sMsg = "";
        switch (AktualniKrok)
        {
          // There is no check here, so the step advances even when no products were loaded;
          // LoadProdukty only logs that case.
          case KrokPruvodce.Farma:
            await LoadProdukty();
            break;
          case KrokPruvodce.Produkt:
            if ((Rezim == RezimOperace.Vraceni) && (Sarze.ToStringDef("") == ""))
              sMsg = "Šarže není zadána! ";
            else
            {
              // The batch is looked up in stock movements, and the first matching row becomes
              // Produkt, carrying its ID, name, unit and PohPMJ.
              if (Rezim == RezimOperace.Vraceni)
              {
                itfDataTable oZasoby = await LoadZasoby(true, Sarze);
                if ((oZasoby?.Rows?.Count).GetValueOrDefault() > 0)
                {
                  Produkt = new Zasoba(
                    oZasoby.Rows[0]["ID"].ParseAsInt(-1),
                    oZasoby.Rows[0]["Nazev"].ToStringDef(""),
                    oZasoby.Rows[0]["MJ"].ToStringDef(""),
                    oZasoby.Rows[0]["PohPMJ"].ParseAsDouble(),
                    0.0,
                    null,
                    false, 0, null, null,
                    0.0, null
                  );
                }
                else
                {
                  sMsg = "Šarže nebyla v Pohodě nalezena, zkontrolujte zadání! ";
                }
              }
              else
              {
                if (Produkt == null)
                  sMsg = "Produkt není vybrán!";
              }
            }
            break;
          case KrokPruvodce.Vaha:
            // Only a positive weight moves on; the package list is loaded at this point so the
            // next step can preselect a default.
            if (HmotnostBrutto <= 0)
              sMsg = "Chybná hmotnost, vyžadováno kladné nenulové číslo!";
            else
              await LoadObaly();
            break;
          case KrokPruvodce.Obal:
            if (Obaly == null)
              sMsg = "Přepravní obal není vybrán, nelze pokračovat!";
            break;
          case KrokPruvodce.PocetObalu:
            // The count is checked first, then the connection. Only in receipt mode is a new batch
            // number generated.
            if ((ObalyPocet == null) || (ObalyPocet <= 0))
              sMsg = "Chybný počet přepravních obalů, vyžadováno kladné nenulové číslo!";
            else if (!await App.Conf.CheckConnectionToPohodaAsync(true))
              sMsg = "Nepodařilo se připojit k serveru, zkontrolujte připojení!";
            else if (Rezim == RezimOperace.Prijem)
            {
              // Counts today's documents of the farm's unit whose number starts with the receipt
              // series (year filled in by FixCRada) and that hold a positive-quantity item with
              // this product's batch code. Adding 1 gives the next sequence number.
              int iPoradi = (await App.Conf.Pohoda.SqlToOneAsync("select count(SKPP.ID) " +
                "from " + App.SET_Jednotka(Farma) + ".dbo.SKPP " +
                "inner join " + App.SET_Jednotka(Farma) + ".dbo.SKPPpol P on (SKPP.ID = P.RefAg) " +
                "inner join " + App.SET_Jednotka(Farma) + ".dbo.SKz Z on (Z.ID = P.RefSKz) " +
                "where (SKPP.Datum = " + DateTime.Today.ToDateMSSQL() + ") " +
                    "and (SKPP.Cislo like '" + (FixCRada(App.SET_CRadaPri(Farma)) + "%") + "') " +
                    "and (P.Mnozstvi > 0) " +
                    "and (coalesce(Z.VPrKodSarze, '') = " + Produkt.KodSarze.ToStringMSSQL() + ") "))
                .ParseAsInt(-1) + 1;
              // With Farma CENT, the day 07, the month 03, KodSarze "AB" and sequence 3, the
              // result is "CENT0703/AB03". D2 pads to two digits only, so 100 and above take
              // three.
              Sarze = ($"{Farma}{DateTime.Today:ddMM}/{Produkt.KodSarze}{iPoradi:D2}");
            }
            break;
          case KrokPruvodce.TiskShrnuti:
            PohodaDoklad oDoklad = new PohodaDoklad();
            oDoklad.typDokladu = TypDokladu.zpav;
            oDoklad.datumVystaveni = DateTime.Today;
            oDoklad.ciselnaRada = new IdIdsPair(-1, FixCRada(App.SET_CRadaPri(Farma)));
            oDoklad.textDokladu = $"Příjem {Farma}";

            PolozkaDokladu oPolozka = null;
            // For a return, a first item with the negated Skladem of the product and the same
            // batch comes before the net-weight item.
            if (Rezim == RezimOperace.Vraceni)
            {
              oPolozka = new PolozkaDokladu(Produkt.RefSKz, -Produkt.Skladem);
              oPolozka.vCislo = Sarze;
              oDoklad.polozky.Add(oPolozka);
              oPolozka = null;
            }
            // Reaching this step needs a package and a count, so HmotnostNetto has a value here.
            oPolozka = new PolozkaDokladu(Produkt.RefSKz, HmotnostNetto.GetValueOrDefault());
            oPolozka.vCislo = Sarze;
            oPolozka.volitelneParametry.Add(new VolitelnyParametr("VPrPHUser", DatovyTyp.varchar.GetPohodaXML(true),
              FUzivatel.celeJmeno ?? "-bezejmenný-"));
            oPolozka.volitelneParametry.Add(new VolitelnyParametr("VPrVahaBrutto", DatovyTyp.duble.GetPohodaXML(true),
              HmotnostBrutto.ToMSSQL("")));
            oPolozka.volitelneParametry.Add(new VolitelnyParametr("VPrRefSKzObal", DatovyTyp.integer.GetPohodaXML(true),
              Obaly.RefSKz.ToString()));
            oPolozka.volitelneParametry.Add(new VolitelnyParametr("VPrPocetObal", DatovyTyp.integer.GetPohodaXML(true),
              ObalyPocet.ToString()));
            oDoklad.polozky.Add(oPolozka);

            // The print request is added only when the report number is positive and a printer
            // name is set. Otherwise the error is logged and the document is still sent.
            if (Tisknout)
            {
              int iSestava = App.SET_Sestava(Farma);
              string sTiskarna = App.SET_Tiskarna(Farma);
              if ((iSestava > 0) && (sTiskarna.ToStringDef("") != ""))
              {
                oDoklad.tisk.Add(new TiskInfo(iSestava, sTiskarna, 1));
              }
              else
              {
                App.Conf.DoLogError("Next", "Tisk není správně nakonfigurován!");
              }
            }

            string sJednotka = App.SET_Jednotka(Farma);
            // The document is stored under the farm's unit, the same one used in the queries.
            StavImportuDokladu oResult = App.Conf.Pohoda.odesliDoklad(oDoklad, sAdresarUlozeni: sJednotka);
            // On failure the wizard stays at the summary step, so Odeslat can be pressed again.
            if (oResult.stav == StavImportu.chyba)
            {
              string sText = "Zápis dokladu do Pohody selhal";
              if (oResult.exception != null)
              {
                sText += $": {oResult.exception}!";
              }
              else if (oResult.detailImportu == null)
              {
                sText += $": zkontrolujte připojení k Pohodě!";
              }
              else if (oResult.detailImportu.Any(x => x.state.ToLower() == "error"))
              {
                // Each item marked "error" adds " (errno): note (XPath)!", or just "!" when XPath
                // is empty, and the items are joined with new lines.
                sText += oResult.detailImportu
                  .Where(x=>x.state.ToLower() == "error")
                  .Select(x => $" ({x.errno}): {x.note}" + ((x.XPath != "") ? $" ({x.XPath})!" : "!"))
                  .ToArray()
                  .JoinToString(Environment.NewLine, false);
              }
              else
              {
                sText += ": neznámá chyba!";
              }
              await App.Conf.DoLogError("Next", sText);
            }
            else
            {
              // The mode, the farm and Tisknout are kept, so the next entry starts with the same
              // choices.
              App.Conf.DoLogInfo("Next", "Odesláno do Pohody...");

              // reset editacniho dialogu
              AktualniKrok = KrokPruvodce.Rezim;
              Produkt = null;
              Sarze = null;
              HmotnostBrutto = 0;
              Obaly = null;
              ObalyPocet = null;
            }
            // Returns before the shared sMsg check, so the step is not increased here; finally
            // still clears IsWorking.
            return;
        }
        if (sMsg != "")
        {
          await App.Conf.DoLogError("Next", sMsg);
        }
        else
        {
          // pokracovat dale
          AktualniKrok++;
        }
      }
      finally
      {
        IsWorking = false;
      }
    }

    /// <summary>
    /// The list is cleared first, so a failed load leaves it empty and not stale.
    /// </summary>
    [RelayCommand]
    private async Task LoadProdukty()
    {
      SeznamProduktu.Clear();
      itfDataTable oZasoby = await LoadZasoby(true);
      if ((oZasoby?.Rows?.Count).GetValueOrDefault() > 0)
      {
        foreach (DataRow rZasoba in oZasoby.Rows)
        {
          SeznamProduktu.Add(new Zasoba(
            rZasoba["ID"].ParseAsInt(-1),
            rZasoba["Nazev"].ToStringDef(""), rZasoba["MJ"].ToStringDef(""),
            0.0, 0.0,
            rZasoba["VPrKodSarze"].ToStringDef("")));
        }
      }
      else
      {
        App.Conf.DoLogError("LoadProdukty", "Nepodařilo se načíst žádný produkt, zkontrolujte připojení, popř. nastavení v Pohodě!");
      }
    }

    [RelayCommand]
    private async Task LoadObaly()
    {
      SeznamObalu.Clear();
      itfDataTable oZasoby = await LoadZasoby(false);
      if ((oZasoby?.Rows?.Count).GetValueOrDefault() > 0)
      {
        foreach (DataRow rZasoba in oZasoby.Rows)
        {
          SeznamObalu.Add(new Zasoba(
            rZasoba["ID"].ParseAsInt(-1),
            rZasoba["Nazev"].ToStringDef(""),
            null, 0.0,
            rZasoba["Hmotnost"].ParseAsDouble(),
            null,
            rZasoba["VPrObalVych"].ParseAsBool(),
            rZasoba["VPrObalPocet"].ParseAsInt()
          ));
        }
        // A default package is preselected only when exactly one package carries the flag, and its
        // PocetObalu fills in the count.
        if (SeznamObalu.Count(x => x.VychoziObal) == 1)
        {
          Obaly = SeznamObalu.First(x => x.VychoziObal);
          ObalyPocet = Obaly.PocetObalu;
        }
      }
      else
      {
        App.Conf.DoLogError("LoadObaly", "Nepodařilo se načíst žádný obal, zkontrolujte připojení, popř. nastavení v Pohodě!");
      }
    }
    #endregion

    #region Methods - private
    /// <summary>
    /// Returns null when there is no connection, or when the settings are empty and cannot be
    /// loaded, because &amp;&amp; binds tighter than ||. Products come from the farm's unit with
    /// the farm's product filter, and packages from the CENT unit with the package filter. Passing
    /// AVCislo switches to a join over stock movements filtered by batch, which selects PohPMJ in
    /// place of Hmotnost.
    /// </summary>
    private async Task<itfDataTable> LoadZasoby(bool AIsProdukt, string AVCislo = null)
    {
      string sSql;
      if ((App.Conf?.Pohoda == null) || (App.Nastaveni.Count == 0) && (!await App.LoadNastaveni(true)))
        return null;
      itfDataTable oResult = new itfDataTable(App.Conf.Pohoda);

      string sFiltrZasoby = AIsProdukt ? App.SET_SqlProdukt(Farma) : App.SET_SqlObal();
      string sJednotka = AIsProdukt ? App.SET_Jednotka(Farma) : App.SET_Jednotka(TypFarmy.CENT);
      if (AVCislo != null)
      {
        sSql = "select SKz.ID, SKz.Nazev, SKz.MJ, SKzPoh.PohPMJ, SKz.VPrObalVych, SKz.VPrObalPocet, SKz.VPrKodSarze " +
          "from " + sJednotka + ".dbo.SKzPoh " +
          $"inner join {sJednotka}.dbo.SKz on (SKz.ID = SKzPoh.RefSKz) " +
          $"where (coalesce(SKzPoh.VCislo, '') = {AVCislo.ToStringMSSQL()}) " + sFiltrZasoby.ToSQLWhereIfNotEmpty("and");
      }
      else
      {
        sSql = "select SKz.ID, SKz.Nazev, SKz.MJ, SKz.Hmotnost, SKz.VPrObalVych, SKz.VPrObalPocet, SKz.VPrKodSarze " +
          $"from {sJednotka}.dbo.SKz " +
          "where (1 = 1) " + sFiltrZasoby.ToSQLWhereIfNotEmpty("and");
      }

      await oResult.DBLoadSQLAsync(sSql);
      return oResult;
    }

    /// <summary>
    /// "yyyy" must be replaced before "yy"; in the other order a "yyyy" would turn into two copies
    /// of the two-digit year.
    /// </summary>
    private static string FixCRada(string ACRada)
    {
      return ACRada.Replace("yyyy", DateTime.Today.Year.ToString()).Replace("yy", DateTime.Today.Year.ToString().Substring(2));
    }
    #endregion

    #region Constructor
    public DataPrijmu(INavigation ANavigation, PrihlasenyUzivatelEx AUzivatel)
    {
      FNavigation = ANavigation;
      FUzivatel = AUzivatel;
    }
    #endregion

    #region Notifiers
    /// <summary>
    /// The batch and the product are cleared because each mode fills them in a different way.
    /// </summary>
    partial void OnRezimChanged(RezimOperace value)
    {
      Tisknout = value == RezimOperace.Prijem;
      Sarze = null;
      Produkt = null;
    }
    #endregion
  }
}
