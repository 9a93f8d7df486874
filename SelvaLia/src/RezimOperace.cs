using System.ComponentModel;

namespace SelvaLia
{
    /// <summary>
    /// Mode of the wizard; the first value is the one it starts with.
    /// </summary>
    public enum RezimOperace
    {
        [Description("Příjem")]
        Prijem,
        [Description("Vrácení/Třídění")]
        Vraceni
    }
}
