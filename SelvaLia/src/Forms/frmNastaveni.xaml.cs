/*
 * Settings page that saves the shared configuration whenever the page leaves the screen, reveals
 * the password only while a button is held, lets a tapped label flip a switch, and passes password
 * changes and log actions to App.Conf.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using ItfTools;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelvaLia.Forms;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class frmNastaveni : ContentPage {
  /// <summary>
  /// The flag lives in the page's resource dictionary under "HidePassword", so markup that refers
  /// to that resource follows each change.
  /// </summary>
  private bool FHidePassword { set => Resources["HidePassword"] = value; get => (bool)Resources["HidePassword"]; }

  public frmNastaveni() {
    InitializeComponent();
    FHidePassword = true;
  }

  protected override void OnDisappearing() {
    // Settings are saved on every exit from the page.
    App.Conf.SaveConfig();
    base.OnDisappearing();
  }

  private void btnPasswordShow_Pressed(object sender, EventArgs e) {
    FHidePassword = false;
  }

  private void btnPasswordShow_Released(object sender, EventArgs e) {
    FHidePassword = true;
  }

  private void lblSwitch_Tapped(object sender, EventArgs e) {
    try {
      if (sender is Label)
        if (((sender as Label).GestureRecognizers?.FirstOrDefault(x => x is TapGestureRecognizer) as TapGestureRecognizer)?.CommandParameter.ToStringDef() != "") {
          Switch LoSwitch = (Switch)FindByName(((sender as Label).GestureRecognizers?.FirstOrDefault(x => x is TapGestureRecognizer) as TapGestureRecognizer)?.CommandParameter.ToStringDef());
          if (LoSwitch != null) LoSwitch.IsToggled = !LoSwitch.IsToggled;
        }
    } catch { }
  }

  private async void lblChangePassword_Tapped(object sender, EventArgs e) {
    Tuple<bool, string> LoRes = await MessageBoxEx.ChangePassword(this, App.Conf, edtPswdSetup.Text, false);
    // The entry text changes only when the dialog reports success.
    if (LoRes.Item1) edtPswdSetup.Text = LoRes.Item2;
  }

  private void btnLogClear_Pressed(object sender, EventArgs e) => App.Conf.ClearLogs();
  private async void btnLogSend_Pressed(object sender, EventArgs e) => await App.Conf.SendLogs();
}
