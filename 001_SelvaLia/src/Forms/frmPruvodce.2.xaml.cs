using QuateviaCommon;
using ItfTools;
using Plugin.NFC;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelvaLia.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmPruvodce : ContentPage
    {
    }
}
