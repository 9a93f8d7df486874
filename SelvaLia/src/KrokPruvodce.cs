namespace SelvaLia
{
    /// <summary>
    /// Wizard steps in their order, with consecutive values (DataPrijmu compares them and steps
    /// with ++ and --).
    /// </summary>
    public enum KrokPruvodce
    {
        Rezim,
        Farma,
        Produkt,
        Vaha,
        Obal,
        PocetObalu,
        TiskShrnuti
    }
}
