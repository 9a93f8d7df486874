using System.Diagnostics;

// XamlC reads the toolkit's xmlns (frmLogin.xaml) only from assemblies that the app's code
// references; naming the toolkit's type here keeps that reference.
[assembly: DebuggerDisplay("{Id}", Target = typeof(Xamarin.CommunityToolkit.Extensions.ImageResourceExtension))]
