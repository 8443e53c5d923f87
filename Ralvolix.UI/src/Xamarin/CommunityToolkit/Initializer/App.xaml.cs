/*
 * Provides a hook that initializes the Xamarin Community Toolkit, and the application class whose
 * constructor loads its compiled XAML.
 */
using Xamarin.CommunityToolkit.Helpers;

[assembly: Xamarin.Forms.Xaml.XamlCompilation (Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit ()
			=> XCT.Init ();
	}
}
namespace Ralvolix.UI
{
    public partial class App : Xamarin.Forms.Application
    {

        public App()
        {
            InitializeComponent();
        }
    }
}
