/*
 * Holds the app-wide configuration and a key/value settings table, and starts the app on the login
 * page. OnStart shows the login page and then loads the configuration into Conf, quitting if that
 * load fails. Later, LoadNastaveni uses Conf to connect and query the settings rows into
 * Nastaveni. The SET_ accessors then read single values by key, returning null or -1 when a key is
 * absent.
 */
using ItfTools;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

#pragma warning disable CA1416 // Validate platform compatibility
namespace SelvaLia
{
    public partial class App : Application
    {
        public static cConfiguration Conf { get; private set; } = null;
        public static bool IsConfigLoaded { get; private set; } = false;

        internal static bool FFirstTime = true;

        /// <summary>
        /// Filled only by LoadNastaveni and read by the SET_ accessors.
        /// </summary>
        public static itfXmlDictionary<string, string> Nastaveni { get; private set; } = new itfXmlDictionary<string, string>();

        public static string SET_Jednotka(QuateviaCommon.TypFarmy AFarma)
        {
            // The enum value is formatted by its name, so farm type X reads key JednotkaX; a
            // missing key yields null instead of an exception.
            string sKey = $"Jednotka{AFarma}";
            if (!Nastaveni.ContainsKey(sKey)) return null;

            return Nastaveni[sKey];
        }

        public static int SET_Sestava(QuateviaCommon.TypFarmy AFarma)
        {
            string sKey = $"Sestava{AFarma}";
            if (!Nastaveni.ContainsKey(sKey)) return -1;
            
            // A missing key gives -1, and a present value is parsed with -1 as its fallback.
            return Nastaveni[sKey].ParseAsInt(-1);
        }

        public static string SET_Tiskarna(QuateviaCommon.TypFarmy AFarma)
        {
            string sKey = $"Tiskarna{AFarma}";
            if (!Nastaveni.ContainsKey(sKey)) return null;

            return Nastaveni[sKey];
        }

        public static string SET_CRadaPri(QuateviaCommon.TypFarmy AFarma)
        {
            string sKey = $"CRadaPri{AFarma}";
            if (!Nastaveni.ContainsKey(sKey)) return null;

            return Nastaveni[sKey];
        }

        public static string SET_SqlProdukt(QuateviaCommon.TypFarmy AFarma)
        {
            string sKey = $"SqlProdukt{AFarma}";
            if (!Nastaveni.ContainsKey(sKey)) return null;

            return Nastaveni[sKey];
        }

        public static string SET_SqlObal()
        {
            // Unlike the other accessors, this key has no farm suffix, so one value serves every
            // farm type.
            string sKey = $"SqlPrepravky";
            if (!Nastaveni.ContainsKey(sKey)) return null;

            return Nastaveni[sKey];
        }

        public App()
        {
            InitializeComponent();
        }

        protected override async void OnStart()
        {
            // Handle when your app starts
			MainPage = new NavigationPage(new SelvaLia.Forms.frmLogin());
            // The login page appears before the configuration finishes loading, so Conf can still
            // be null while it is on screen.
            await LoadConfig();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        private static async Task LoadConfig()
        {
            try
            {
                Conf = await cConfiguration.CreateAndLoad<cConfiguration>();
                IsConfigLoaded = true;
            }
            catch (System.Exception ex)
            {
                cConfiguration.LogCrash(nameof(App) + "."  + nameof(LoadConfig), ex);
                // IsConfigLoaded is set only after Conf is assigned, so the app quits when no
                // configuration could be loaded.
                if (!IsConfigLoaded) Current.Quit();
            }
        }

        public static async Task<bool> LoadNastaveni(bool ASilent = true)
        {
            bool bResult = false;
            if ((Conf != null) && (await Conf.CheckConnectionToPohodaAsync(ASilent)))
            {
                itfDataTable oNastaveni = new itfDataTable(Conf.Pohoda);
                // Only rows with nonzero VPrUse are read; if the query fails or returns no rows,
                // the old settings stay and false is returned.
                if (await oNastaveni.DBLoadSQLAsync("select * from VTbFBConf where (VPrUse <> 0)") && (oNastaveni.Rows.Count > 0))
                {
                    Nastaveni.Clear();
                    foreach (System.Data.DataRow r in oNastaveni.Rows)
                    {
                        // TryAdd keeps the first value when a key repeats in the result.
                        Nastaveni.TryAdd(r["VPrKey"].ToStringDef(""), r["VPrValue"].ToStringDef(""));
                    }
                    bResult = true;
                }
            }
            return bResult;
        }

    }
}
#pragma warning restore CA1416 // Validate platform compatibility
