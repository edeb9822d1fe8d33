/*
 * Shows a sign-in page inside a NavigationPage, so later pages can be pushed over it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MIVOTOR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new SignInPage());
        }
    }
}
