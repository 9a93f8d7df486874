// Stand-in of Xamarin.CommunityToolkit (not served): an image embedded in the app's assembly, named
// by its resource id.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Extensions")]

namespace Xamarin.CommunityToolkit.Extensions
{
    [ContentProperty(nameof(Id))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Id { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            return (Id == null) ? null : ImageSource.FromResource(Id, Application.Current.GetType().Assembly);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
