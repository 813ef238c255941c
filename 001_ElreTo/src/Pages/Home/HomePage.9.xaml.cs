using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElreTo.Pages.Home
{
	public partial class HomePage : ContentPage
	{
	}
}
