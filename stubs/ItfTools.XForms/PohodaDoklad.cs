// Stand-in of the maker's ItfTools library: the Pohoda document that the app sends through XGate,
// and the gateway's answer to it.
using System;
using System.Collections.Generic;

namespace ItfTools
{
    public enum TypDokladu { zpav }

    public enum DatovyTyp { varchar, duble, integer }

    public enum StavImportu { ok, chyba }

    public class IdIdsPair
    {
        public int id { get; set; }
        public string ids { get; set; }

        public IdIdsPair(int AId, string AIds)
        {
            id = AId;
            ids = AIds;
        }
    }

    public class VolitelnyParametr
    {
        public string nazev { get; set; }
        public string typ { get; set; }
        public string hodnota { get; set; }

        public VolitelnyParametr(string ANazev, string ATyp, string AHodnota)
        {
            nazev = ANazev;
            typ = ATyp;
            hodnota = AHodnota;
        }
    }

    public class PolozkaDokladu
    {
        public int refSKz { get; set; }
        public double mnozstvi { get; set; }
        public string vCislo { get; set; }
        public List<VolitelnyParametr> volitelneParametry { get; } = new List<VolitelnyParametr>();

        public PolozkaDokladu(int ARefSKz, double AMnozstvi)
        {
            refSKz = ARefSKz;
            mnozstvi = AMnozstvi;
        }
    }

    public class TiskInfo
    {
        public int sestava { get; set; }
        public string tiskarna { get; set; }
        public int pocetKopii { get; set; }

        public TiskInfo(int ASestava, string ATiskarna, int APocetKopii)
        {
            sestava = ASestava;
            tiskarna = ATiskarna;
            pocetKopii = APocetKopii;
        }
    }

    public class PohodaDoklad
    {
        public TypDokladu typDokladu { get; set; }
        public DateTime datumVystaveni { get; set; }
        public IdIdsPair ciselnaRada { get; set; }
        public string textDokladu { get; set; }
        public List<PolozkaDokladu> polozky { get; } = new List<PolozkaDokladu>();
        public List<TiskInfo> tisk { get; } = new List<TiskInfo>();
    }

    public class DetailImportu
    {
        public string state { get; set; }
        public int errno { get; set; }
        public string note { get; set; }
        public string XPath { get; set; }
    }

    public class StavImportuDokladu
    {
        public StavImportu stav { get; set; }
        public string exception { get; set; }
        public List<DetailImportu> detailImportu { get; set; }
    }

    public static class DatovyTypExtensions
    {
        /// <summary>
        /// The type's name in Pohoda's XML: the value element ("numberValue") when AHodnota, else
        /// the type itself ("number").
        /// </summary>
        public static string GetPohodaXML(this DatovyTyp ATyp, bool AHodnota)
        {
            string sTyp = (ATyp == DatovyTyp.duble) ? "number" : (ATyp == DatovyTyp.integer) ? "integer" : "text";
            return AHodnota ? sTyp + "Value" : sTyp;
        }
    }
}
