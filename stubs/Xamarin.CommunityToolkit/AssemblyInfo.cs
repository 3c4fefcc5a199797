// Stand-in for Xamarin.CommunityToolkit's XAML namespace (Xamarin.CommunityToolkit): maps the 2020 toolkit xmlns to the stand-in's behaviours and converters.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]
