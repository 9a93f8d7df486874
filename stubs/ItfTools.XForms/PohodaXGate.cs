// Stand-in of the maker's XGate gateway to Pohoda: it runs the app's SQL, unchanged, on PostgreSQL
// (host and port from XGateAdresa and XGatePort, role and password "xgate", search path dbo), and
// imports documents into the tables of stubs/pohoda/schema.sql. A statement that names
// <unit>.dbo.<table> runs in the database <unit> (lower-cased), as SQL Server runs three-part
// names; others run in the gateway's own database "xgate".
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;

namespace ItfTools
{
    public class PohodaXGate
    {
        private static readonly Regex FJednotka = new Regex(@"(\w+)\.dbo\.", RegexOptions.IgnoreCase);
        private static readonly Regex FSloupec = new Regex(@"^\w+$");

        internal BaseConfig Config { get; }

        internal PohodaXGate(BaseConfig AConfig)
        {
            Config = AConfig;
        }

        internal NpgsqlConnection Pripojeni(string AJednotka)
        {
            NpgsqlConnectionStringBuilder oSpojeni = new NpgsqlConnectionStringBuilder
            {
                Host = Config.XGateAdresa,
                Port = Config.XGatePort,
                Database = (AJednotka ?? "xgate").ToLowerInvariant(),
                Username = "xgate",
                Password = "xgate",
                SearchPath = "dbo"
            };
            return new NpgsqlConnection(oSpojeni.ConnectionString);
        }

        internal NpgsqlConnection PripojeniPro(string ASql)
        {
            Match oJednotka = FJednotka.Match(ASql);
            return Pripojeni(oJednotka.Success ? oJednotka.Groups[1].Value : null);
        }

        private static NpgsqlCommand Prikaz(NpgsqlConnection ASpojeni, string ASql, params object[] AHodnoty)
        {
            NpgsqlCommand oPrikaz = new NpgsqlCommand(ASql, ASpojeni);
            foreach (object oHodnota in AHodnoty)
                oPrikaz.Parameters.Add(new NpgsqlParameter { Value = oHodnota ?? DBNull.Value });
            return oPrikaz;
        }

        private static object Proved(NpgsqlConnection ASpojeni, string ASql, params object[] AHodnoty)
        {
            using (NpgsqlCommand oPrikaz = Prikaz(ASpojeni, ASql, AHodnoty))
                return oPrikaz.ExecuteScalar();
        }

        /// <summary>
        /// Throws when the gateway's database does not answer.
        /// </summary>
        internal async Task OverSpojeniAsync()
        {
            using (NpgsqlConnection oSpojeni = Pripojeni(null))
                await oSpojeni.OpenAsync();
        }

        /// <summary>
        /// The gateway's user with that PIN, or with that chip serial when ANfc; null when none.
        /// </summary>
        internal PrihlasenyUzivatelEx NajdiUzivatele(string AKod, bool ANfc)
        {
            try
            {
                using (NpgsqlConnection oSpojeni = Pripojeni(null))
                {
                    oSpojeni.Open();
                    object oJmeno = Proved(oSpojeni, "select CeleJmeno from XGUzivatel where " + (ANfc ? "NFC" : "PIN") + " = $1", AKod);
                    return (oJmeno == null) ? null : new PrihlasenyUzivatelEx { celeJmeno = oJmeno.ToStringDef() };
                }
            }
            catch (Exception ex)
            {
                Config.DoLogInfo(nameof(NajdiUzivatele), ex.Message);
                return null;
            }
        }

        internal async Task OdesliLogAsync(string AZarizeni, string AText)
        {
            using (NpgsqlConnection oSpojeni = Pripojeni(null))
            {
                await oSpojeni.OpenAsync();
                using (NpgsqlCommand oPrikaz = Prikaz(oSpojeni, "insert into XGLog (Zarizeni, Cas, Text) values ($1, now(), $2)", AZarizeni, AText))
                    await oPrikaz.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// The first value of the query's result; null when it fails.
        /// </summary>
        public async Task<object> SqlToOneAsync(string ASql)
        {
            try
            {
                using (NpgsqlConnection oSpojeni = PripojeniPro(ASql))
                {
                    await oSpojeni.OpenAsync();
                    using (NpgsqlCommand oPrikaz = new NpgsqlCommand(ASql, oSpojeni))
                        return await oPrikaz.ExecuteScalarAsync();
                }
            }
            catch (Exception ex)
            {
                Config.DoLogInfo(nameof(SqlToOneAsync), $"{ASql}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Imports the document into the unit in one transaction: an SKPP numbered from its series,
        /// per line an SKPPpol and an SKzPoh movement, and a print row for each TiskInfo.
        /// </summary>
        public StavImportuDokladu odesliDoklad(PohodaDoklad ADoklad, string sAdresarUlozeni = null)
        {
            StavImportuDokladu oStav = new StavImportuDokladu { stav = StavImportu.chyba };
            NpgsqlConnection oSpojeni = Pripojeni(sAdresarUlozeni);
            try
            {
                oSpojeni.Open();
            }
            catch (Exception ex)
            {
                // The server cannot be reached: an error without details.
                Config.DoLogInfo(nameof(odesliDoklad), ex.Message);
                oSpojeni.Dispose();
                return oStav;
            }
            try
            {
                using (oSpojeni)
                using (NpgsqlTransaction oTransakce = oSpojeni.BeginTransaction())
                {
                    oStav.detailImportu = ADoklad.polozky
                        .Select((oPolozka, i) => new { oPolozka, i })
                        .Where(x => Convert.ToInt64(Proved(oSpojeni, "select count(*) from SKz where ID = $1", x.oPolozka.refSKz)) == 0)
                        .Select(x => new DetailImportu { state = "error", errno = 101, note = $"Zásoba {x.oPolozka.refSKz} neexistuje", XPath = $"/doklad/polozky/polozka[{x.i + 1}]" })
                        .ToList();
                    if (oStav.detailImportu.Count > 0)
                        return oStav;

                    string sRada = ADoklad.ciselnaRada?.ids ?? "";
                    long iPoradi = Convert.ToInt64(Proved(oSpojeni, "select count(*) from SKPP where Cislo like $1", sRada + "%")) + 1;
                    object oDoklad = Proved(oSpojeni, "insert into SKPP (Datum, Cislo, Text) values ($1, $2, $3) returning ID",
                        ADoklad.datumVystaveni.Date, sRada + iPoradi.ToString("D4"), ADoklad.textDokladu);
                    foreach (PolozkaDokladu oPolozka in ADoklad.polozky)
                    {
                        List<object> oHodnoty = new List<object> { oDoklad, oPolozka.refSKz, oPolozka.mnozstvi, oPolozka.vCislo };
                        string sSloupce = "RefAg, RefSKz, Mnozstvi, VCislo";
                        foreach (VolitelnyParametr oParametr in oPolozka.volitelneParametry.Where(x => FSloupec.IsMatch(x.nazev)))
                        {
                            sSloupce += ", " + oParametr.nazev;
                            oHodnoty.Add(Hodnota(oParametr));
                        }
                        Proved(oSpojeni, $"insert into SKPPpol ({sSloupce}) values ({string.Join(", ", oHodnoty.Select((x, i) => "$" + (i + 1)))})", oHodnoty.ToArray());
                        Proved(oSpojeni, "insert into SKzPoh (RefSKz, VCislo, PohPMJ) values ($1, $2, $3)", oPolozka.refSKz, oPolozka.vCislo, oPolozka.mnozstvi);
                    }
                    foreach (TiskInfo oTisk in ADoklad.tisk)
                        Proved(oSpojeni, "insert into XGTisk (RefAg, Sestava, Tiskarna, Kopie) values ($1, $2, $3, $4)", oDoklad, oTisk.sestava, oTisk.tiskarna, oTisk.pocetKopii);
                    oTransakce.Commit();
                    oStav.stav = StavImportu.ok;
                }
            }
            catch (Exception ex)
            {
                Config.DoLogInfo(nameof(odesliDoklad), ex.ToString());
                oStav.exception = ex.Message;
                oStav.detailImportu = null;
            }
            return oStav;
        }

        private static object Hodnota(VolitelnyParametr AParametr)
        {
            if (AParametr.hodnota.ToStringDef() == "")
                return null;
            if (AParametr.typ == DatovyTyp.duble.GetPohodaXML(true))
                return AParametr.hodnota.ParseAsDouble();
            if (AParametr.typ == DatovyTyp.integer.GetPohodaXML(true))
                return AParametr.hodnota.ParseAsInt();
            return AParametr.hodnota;
        }
    }

    /// <summary>
    /// A table filled by a query through the gateway.
    /// </summary>
    public class itfDataTable : DataTable
    {
        private readonly PohodaXGate FPohoda;

        public itfDataTable(PohodaXGate APohoda)
        {
            FPohoda = APohoda;
        }

        /// <summary>
        /// Fills the table; true on success, a failed query is logged and gives false.
        /// </summary>
        public async Task<bool> DBLoadSQLAsync(string ASql)
        {
            Reset();
            try
            {
                using (NpgsqlConnection oSpojeni = FPohoda.PripojeniPro(ASql))
                {
                    await oSpojeni.OpenAsync();
                    using (NpgsqlCommand oPrikaz = new NpgsqlCommand(ASql, oSpojeni))
                    using (DbDataReader oCtecka = await oPrikaz.ExecuteReaderAsync())
                    {
                        for (int i = 0; i < oCtecka.FieldCount; i++)
                            Columns.Add(oCtecka.GetName(i), oCtecka.GetFieldType(i));
                        object[] aHodnoty = new object[oCtecka.FieldCount];
                        while (await oCtecka.ReadAsync())
                        {
                            oCtecka.GetValues(aHodnoty);
                            Rows.Add(aHodnoty);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                FPohoda.Config.DoLogInfo(nameof(DBLoadSQLAsync), $"{ASql}: {ex.Message}");
                return false;
            }
        }
    }
}
