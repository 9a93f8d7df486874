// Stand-in of the maker's ItfTools library: the icon controls and the logo of its XAML.
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ItfTools
{
    /// <summary>
    /// An image showing a glyph of the icon font "ico".
    /// </summary>
    public class itfAwesomeImage : Image
    {
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(itfAwesomeImage), null, propertyChanged: ObnovIkonu);
        public static readonly BindableProperty GlyphSizeProperty = BindableProperty.Create(nameof(GlyphSize), typeof(double), typeof(itfAwesomeImage), 24.0, propertyChanged: ObnovIkonu);
        public static readonly BindableProperty GlyphColorProperty = BindableProperty.Create(nameof(GlyphColor), typeof(Color), typeof(itfAwesomeImage), Color.Default, propertyChanged: ObnovIkonu);

        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public double GlyphSize { get => (double)GetValue(GlyphSizeProperty); set => SetValue(GlyphSizeProperty, value); }
        public Color GlyphColor { get => (Color)GetValue(GlyphColorProperty); set => SetValue(GlyphColorProperty, value); }

        private static void ObnovIkonu(BindableObject AImage, object AOld, object ANew)
        {
            itfAwesomeImage oImage = (itfAwesomeImage)AImage;
            oImage.Source = Ikona(oImage.Glyph, oImage.GlyphSize, oImage.GlyphColor);
        }

        internal static FontImageSource Ikona(string AGlyph, double ASize, Color AColor)
        {
            return (AGlyph == null) ? null : new FontImageSource { FontFamily = "ico", Glyph = AGlyph, Size = ASize, Color = AColor };
        }
    }

    /// <summary>
    /// A button whose image is a glyph of the icon font "ico".
    /// </summary>
    public class itfAwesomeButton : Button
    {
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(itfAwesomeButton), null, propertyChanged: ObnovIkonu);
        public static readonly BindableProperty GlyphSizeProperty = BindableProperty.Create(nameof(GlyphSize), typeof(double), typeof(itfAwesomeButton), 24.0, propertyChanged: ObnovIkonu);
        public static readonly BindableProperty GlyphColorProperty = BindableProperty.Create(nameof(GlyphColor), typeof(Color), typeof(itfAwesomeButton), Color.Default, propertyChanged: ObnovIkonu);

        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public double GlyphSize { get => (double)GetValue(GlyphSizeProperty); set => SetValue(GlyphSizeProperty, value); }
        public Color GlyphColor { get => (Color)GetValue(GlyphColorProperty); set => SetValue(GlyphColorProperty, value); }

        private static void ObnovIkonu(BindableObject AButton, object AOld, object ANew)
        {
            itfAwesomeButton oButton = (itfAwesomeButton)AButton;
            oButton.ImageSource = itfAwesomeImage.Ikona(oButton.Glyph, oButton.GlyphSize, oButton.GlyphColor);
        }
    }

    /// <summary>
    /// The maker's logo; here a blank placeholder image.
    /// </summary>
    public class itfLogoExtension : IMarkupExtension<ImageSource>
    {
        public bool Colored { get; set; }

        public ImageSource ProvideValue(IServiceProvider AServiceProvider)
        {
            return ImageSource.FromStream(() => new MemoryStream(new byte[0]));
        }

        object IMarkupExtension.ProvideValue(IServiceProvider AServiceProvider) => ProvideValue(AServiceProvider);
    }
}
