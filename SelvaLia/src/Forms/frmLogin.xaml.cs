/*
 * Runs a login page where a PIN is typed on an on-screen keypad or taken from an NFC tag's serial
 * number. The PIN is checked against the loaded configuration, and on success the guide page opens
 * for the active user. Keypad keys go through KeypadCommand into KeypadPressed, and NFC reads call
 * the same method with the NFC flag set. IsWorking is shared state that blocks keypad and settings
 * actions while one is running, and it stays raised while OnAppearing waits for the configuration.
 * NFC listening starts when the page appears and stops when it disappears.
 */
using ItfTools;
using Plugin.NFC;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelvaLia.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmLogin : ContentPage
    {
        /// <summary>
        /// Created once on first access; every keypad key goes to KeypadPressed with the NFC flag
        /// false.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<string> KeypadCommand => FKeypadCommand ?? (FKeypadCommand = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand<string>(AData => KeypadPressed(AData, false)));
        private CommunityToolkit.Mvvm.Input.AsyncRelayCommand<string> FKeypadCommand;

        /// <summary>
        /// Raises change notification so bindings update, and also serves as the guard that the
        /// settings handler and KeypadPressed check before doing anything.
        /// </summary>
        public bool IsWorking
        {
            get => FIsWorking;
            set
            {
                FIsWorking = value;
                OnPropertyChanged(nameof(IsWorking));
            }
        }

        private bool FIsWorking;

        public bool LoginEnabled
        {
            get => FLoginEnabled;
            set
            {
                FLoginEnabled = value;
                OnPropertyChanged(nameof(LoginEnabled));
            }
        }

        private bool FLoginEnabled = true;

        public frmLogin()
        {
            InitializeComponent();
            // The page is its own binding source, so bindings resolve against KeypadCommand,
            // IsWorking and LoginEnabled.
            BindingContext = this;
        }

        private async void itmSettings_Clicked(object sender, EventArgs e)
        {
            // Ignored while another action runs or before the configuration exists.
            if (IsWorking || App.Conf == null)
                return;
            IsWorking = true;
            try {
                // A settings password is asked for only when one is set; an empty password opens
                // settings directly.
                if
                (
                    App.Conf._HesloNastaveni.ToStringDef("") != ""
                    &&
                    ! await MessageBoxEx.CheckPassword(this, App.Conf, App.Conf._HesloNastaveni, true)
                )
                    return;
                var wndNastaveni = new frmNastaveni();
                await Navigation.PushAsync(wndNastaveni);
            } finally {
                // Runs even after the early return on a wrong password, so the page never stays
                // locked.
                IsWorking = false;
            }
        }

        /// <summary>
        /// Recognises "login", "clear" and "backspace"; any other string is appended to the PIN, so
        /// "7" after "12" gives "127".
        /// </summary>
        private async Task KeypadPressed(string AData, bool ANfc)
        {
            if (!IsWorking) {
                switch (AData) {
                    case "login":
                        // Each failed check breaks out of the switch, and the finally block still
                        // clears the PIN and resets IsWorking.
                        try {
                            IsWorking = true;
                            if (App.Conf == null) {
                                await DisplayAlert(ItfTools.Resources.Strings.dlg_error, ItfTools.Resources.Strings.err_null_config, ItfTools.Resources.Strings.txt_ok);
                                break;
                            }
                            if (!await App.Conf.CheckConnectionToPohodaAsync(false))
                                break;
                            if ((edtPin.Text?.ToStringDef("") ?? "") == "") {
                                App.Conf.DoLogError("btnLogin_Click", ItfTools.Resources.Strings.err_login_pin_empty, null, LogMessageType.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, null);
                                break;
                            }
                            // ANfc tells CheckLogin whether the text is a tag serial number or a
                            // typed PIN.
                            if (!App.Conf.CheckLogin(edtPin.Text, ANfc)) {
                                App.Conf.DoLogError("btnLogin_Click", ItfTools.Resources.Strings.err_login_pin_wrong, null, LogMessageType.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, null);
                                break;
                            }
                            await Navigation.PushAsync(new frmPruvodce(App.Conf.ActiveUser));
                            // The guide page has already received the user through its
                            // constructor, so the active user is cleared afterwards.
                            App.Conf.ActiveUser = null;
                        } finally {
                            edtPin.Text = null;
                            IsWorking = false;
                        }
                        break;
                    case "clear":
                        edtPin.Text = "";
                        break;
                    case "backspace":
                        // Drops the last character, so "127" becomes "12"; null or empty text
                        // becomes "".
                        edtPin.Text = edtPin.Text.ToStringDef("") == "" ? "" : edtPin.Text.Substring(0, edtPin.Text.Length - 1);
                        break;
                    default:
                        edtPin.Text += AData;
                        break;
                }
            }
        }

        private async void OnNfcMessageReceived(ITagInfo tagInfo)
        {
            // The tag serial replaces any typed digits and is submitted at once; a read during a
            // running login is ignored by KeypadPressed.
            edtPin.Text = tagInfo.SerialNumber;
            await KeypadPressed("login", true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            IsWorking = true;
            try {
                // Polls once a second until the configuration is loaded, and keys are ignored
                // meanwhile.
                while (!App.IsConfigLoaded)
                    await BaseConfig.Wait(1000);
                if (CrossNFC.IsSupported) {
                    try {
                        // Errors while starting NFC are swallowed, so the page still works with
                        // the keypad.
                        CrossNFC.Current.StartListening();
                        CrossNFC.Current.OnMessageReceived += OnNfcMessageReceived;
                    } catch { }
                }
            } finally {
                IsWorking = false;
            }
        }

        protected override void OnDisappearing()
        {
            if (CrossNFC.IsSupported) {
                try {
                    // Detaching the handler mirrors OnAppearing, so repeated appearances do not
                    // attach it twice.
                    CrossNFC.Current.OnMessageReceived -= OnNfcMessageReceived;
                    CrossNFC.Current.StopListening();
                } catch { }
            }
            base.OnDisappearing();
        }
    }
}
