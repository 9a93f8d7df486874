/*
 * Binds the page to a DataPrijmu built from its navigation and the signed-in user, then relays
 * hardware input to it: a barcode receiver is registered only while the page is visible, and back
 * presses and non-null scans are forwarded.
 */
using QuateviaCommon;
using ItfTools;
using Plugin.NFC;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelvaLia.Forms {
	
	/// <summary>
	/// Průvodce přebírky bezinek
	/// </summary>
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class frmPruvodce : Xamarin.Forms.ContentPage {
		
		public DataPrijmu PrijemData { get; private set; }

		public frmPruvodce(PrihlasenyUzivatelEx AUzivatel) {
			InitializeComponent();
			PrijemData = new DataPrijmu(Navigation, AUzivatel);
			BindingContext = PrijemData;
		}

		protected override void OnAppearing() {
			base.OnAppearing();
			try {
				// Registration failures are swallowed so the page still opens without a scanner;
				// OnDisappearing unregisters to pair with this.
				App.Conf.RegisterBarcodeReceiver(OnBarcode, App.Conf.BarcodeBroadcast, App.Conf.BarcodeData);
			} catch { }
		}

		protected override void OnDisappearing() {
			try {
				App.Conf.UnregisterBarcodeReceiver();
			} catch { }
			base.OnDisappearing();
		}

		protected override bool OnBackButtonPressed() {
			PrijemData.GoBack(true);
			// Returning true suppresses default back navigation, leaving it entirely to GoBack.
			return true;
		}
		
		void OnBarcode(object sender, BarcodeEventArgs e) {
			if (e.Barcode != null) {
				PrijemData.OnBarcode(e.Barcode);
			}
		}
	}
}
