// Stand-in for Xamarin.CommunityToolkit: the initialisation the app calls and the XAML namespace.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>
        /// Nada a preparar.
        /// </summary>
        public static void Init()
        {
        }
    }
}
