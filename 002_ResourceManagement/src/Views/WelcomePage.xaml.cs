/*
 * Loads its XAML-defined layout and adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace ResourceManagement.Views
{
	public partial class WelcomePage : ContentPage
	{
		public WelcomePage()
		{
			InitializeComponent();
		}
	}
}
