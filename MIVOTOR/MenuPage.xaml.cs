/*
 * Shows a menu screen whose two tap targets each push a new page onto the navigation stack, and
 * hides the navigation bar whenever it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace MIVOTOR {
	public partial class MenuPage : ContentPage {
		
		public MenuPage ()
		{
			InitializeComponent ();
			
			// Each tap builds a fresh page instance, so no page state carries over between visits.
			Commands.SetTap (btnAttendance, new Command (() => {
				Navigation.PushAsync(new AttendancePage());
			}));

			Commands.SetTap (btnTrainer, new Command (() => {
				Navigation.PushAsync(new TrainerPage());
			}));
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			NavigationPage.SetHasNavigationBar (this, false);
		}
	}
}
