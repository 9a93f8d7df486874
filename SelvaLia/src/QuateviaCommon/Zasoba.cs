namespace QuateviaCommon
{
  /// <summary>
  /// A stock item of Pohoda: a product, a packaging, or a batch found in the stock movements.
  /// </summary>
  public class Zasoba
  {
    public int RefSKz { get; }
    public string Nazev { get; }
    public string MJ { get; }
    public double Skladem { get; }
    public double Hmotnost { get; }
    public string KodSarze { get; }
    public bool VychoziObal { get; }
    public int PocetObalu { get; }

    /// <summary>
    /// The last four values have no reader: they are accepted and not stored.
    /// </summary>
    public Zasoba(int ARefSKz, string ANazev, string AMJ, double ASkladem, double AHmotnost, string AKodSarze,
      bool AVychoziObal = false, int APocetObalu = 0,
      object ARezerva1 = null, object ARezerva2 = null, double ARezerva3 = 0.0, object ARezerva4 = null)
    {
      RefSKz = ARefSKz;
      Nazev = ANazev;
      MJ = AMJ;
      Skladem = ASkladem;
      Hmotnost = AHmotnost;
      KodSarze = AKodSarze;
      VychoziObal = AVychoziObal;
      PocetObalu = APocetObalu;
    }

    /// <summary>
    /// The pickers and the summary labels show the object itself.
    /// </summary>
    public override string ToString()
    {
      return Nazev;
    }
  }
}
