/*
 * Runs the app as a child dotnet process, feeding one gesture per line on standard input and
 * splitting standard output into one screen per gesture. Each Zarizeni owns a temporary folder set
 * as XDG_DATA_HOME, where Nastav writes config.xml before Spust runs the app. Pohoda resets and
 * queries the PostgreSQL database that the app is configured to reach. Test parallelization is
 * disabled because all tests share that one database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelvaLia.Tests
{
    /// <summary>
    /// The device: runs the app in DroidHost with its own data folder, one gesture a line.
    /// </summary>
    public sealed class Zarizeni : IDisposable
    {
        /// <summary>
        /// Typing the sample PIN 1234 and tapping Přihlásit leads to the wizard; PoPrihlaseni skips
        /// the screens of these five gestures.
        /// </summary>
        public static readonly string[] Prihlaseni = { "tap 1", "tap 2", "tap 3", "tap 4", "tap Přihlásit" };

        /// <summary>
        /// A fresh, uniquely named temp folder for each device, removed in Dispose.
        /// </summary>
        public string Slozka { get; } = Directory.CreateTempSubdirectory("selvalia").FullName;

        /// <summary>
        /// The app keeps its files under SelvaLia in the data home, which Spust points at Slozka.
        /// </summary>
        public string Soubor(string AJmeno) => Path.Combine(Slozka, "SelvaLia", AJmeno);

        /// <summary>
        /// Writes the app's config: the local Pohoda stand-in, changed by AZmena.
        /// </summary>
        public void Nastav(Action<cConfiguration> AZmena = null)
        {
            // Port 5432 is the same database that Pohoda connects to.
            cConfiguration oConf = new cConfiguration { XGateAdresa = "localhost", XGatePort = 5432 };
            AZmena?.Invoke(oConf);
            // File.Create needs the folder to exist.
            Directory.CreateDirectory(Path.GetDirectoryName(Soubor("config.xml")));
            // File.Create truncates, so each call replaces the previous config.
            using (FileStream oSoubor = File.Create(Soubor("config.xml")))
                new XmlSerializer(typeof(cConfiguration)).Serialize(oSoubor, oConf);
        }

        public cConfiguration Konfigurace()
        {
            using (FileStream oSoubor = File.OpenRead(Soubor("config.xml")))
                return (cConfiguration)new XmlSerializer(typeof(cConfiguration)).Deserialize(oSoubor);
        }

        /// <summary>
        /// The screens: [0] at the start, [i] after the i-th gesture.
        /// </summary>
        public string[] Spust(params string[] AGesta)
        {
            ProcessStartInfo oStart = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "DroidHost.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Redirects the app's data folder into Slozka, so devices do not share config.
            oStart.Environment["XDG_DATA_HOME"] = Slozka;
            using (Process oProces = Process.Start(oStart))
            {
                oProces.StandardInput.Write(string.Join("\n", AGesta) + "\n");
                // Closing input signals the end of the gestures, so the app can exit.
                oProces.StandardInput.Close();
                // Reading errors asynchronously while output is read keeps either pipe from
                // filling and stalling the child.
                var oChyby = oProces.StandardError.ReadToEndAsync();
                string sVystup = oProces.StandardOutput.ReadToEnd();
                oProces.WaitForExit();
                // Any text on standard error fails the test.
                Assert.Equal("", oChyby.Result);
                // The app prints "> " before each gesture, so n gestures give n+1 screens.
                return sVystup.Split("\n> ");
            }
        }

        public void Dispose() => Directory.Delete(Slozka, true);
    }

    /// <summary>
    /// The Pohoda stand-in's database, started by stubs/pohoda/start.sh.
    /// </summary>
    public static class Pohoda
    {
        /// <summary>
        /// Search Path dbo lets the queries name tables without a schema.
        /// </summary>
        private const string Spojeni = "Host=localhost;Port=5432;Database=xgate;Username=xgate;Password=xgate;Search Path=dbo";

        /// <summary>
        /// Empty tables, the sample, then ASql.
        /// </summary>
        public static void Nahraj(string ASql = "")
        {
            string sSlozka = Path.Combine(AppContext.BaseDirectory, "pohoda");
            // Schema, sample and ASql are run as one command, so ASql can rely on the sample rows.
            Hodnota(File.ReadAllText(Path.Combine(sSlozka, "schema.sql")) + File.ReadAllText(Path.Combine(sSlozka, "sample.sql")) + ASql);
        }

        /// <summary>
        /// Returns the first column of the first row. Statements that return no rows, such as
        /// updates, are run only for their effect.
        /// </summary>
        public static object Hodnota(string ASql)
        {
            using (NpgsqlConnection oSpojeni = new NpgsqlConnection(Spojeni))
            {
                oSpojeni.Open();
                using (NpgsqlCommand oPrikaz = new NpgsqlCommand(ASql, oSpojeni))
                    return oPrikaz.ExecuteScalar();
            }
        }
    }
}
