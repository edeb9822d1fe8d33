/*
 * Sends a forgotten-password request for the typed username and reacts to the server's
 * one-character reply. The button and the entry's Completed event both go through
 * BtnSignIn_ClickedAsync, which shows the busy frame, issues a GET and hides the frame once the
 * response arrives. A reply of "1" leads to the sign-in page, "0" reloads this page, and any other
 * body leaves the page unchanged.
 */
using Newtonsoft.Json;
using MIVOTOR.Common;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MIVOTOR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPage : ContentPage
    {
        public ForgotPage()
        {
            InitializeComponent();
            editUserName1.ReturnType = ReturnType.Next;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetHasNavigationBar(this, false);
            // Reset on each appearance so a page shown again never starts busy.
            frameBusy.IsVisible = false;
        }
        private async void BtnSignIn_ClickedAsync(System.Object sender, System.EventArgs e)
        {
            try
            {
             
                frameBusy.IsVisible = true;
               

                using (HttpClient client = new HttpClient())
                {
                  
                    // The trimmed name goes right after the constant with no separator added, so "
                    // bob " becomes FORGOT_URL + "UserName=bob".
                    string url = string.Format("{0}UserName={1}", Constants.FORGOT_URL, editUserName1.Text.Trim());
                   
                    var result = await client.GetAsync(url);
                    frameBusy.IsVisible = false;
                    if (result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var cont = result.Content.ReadAsStringAsync().Result;
                        // Both empty bodies and the literal text null (in any case) are ignored
                        // silently.
                        if (!string.IsNullOrEmpty(cont) && !cont.ToLower().Equals("null") )

                        {
                            if (cont == "1")
                            {
                                await DisplayAlert("Alert", "Password shared on registered email id", "OK");
                                Application.Current.MainPage = new NavigationPage(new SignInPage());
                            }
                            else if (cont == "0")
                            {
                                await DisplayAlert("Warning", "You have entered the wrong Username", "OK");
                                // Replacing the root with a fresh page clears the entered name and
                                // rebuilds the navigation stack.
                                Application.Current.MainPage = new NavigationPage(new ForgotPage());
                            }
                        }
                    }
                    else
                    {

                        showMessage("Warning", "Please check your internet connection", "Close");
                    }
                }
            }

            catch (Exception ex)
            {
                frameBusy.IsVisible = false;

                // Shows the exception's stack trace text, not its message.
                showMessage("Warning", ex.StackTrace, "Close");
            }

        }

        private void showMessage(string title, string message, string cancel)
        {
            // Not awaited, so this returns before the alert is dismissed.
            DisplayAlert(title, message, cancel);
        }

        private void EditUsername1_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            SetEnabledSignInButton();
        }

        private void EditUsername1_Completed(System.Object sender, System.EventArgs e)
        {
            if (editUserName1.Text.Length > 0)
            {
                // Sender and args are unused by the handler, so nulls are accepted.
                BtnSignIn_ClickedAsync(null, null);
            }
        }

        private void SetEnabledSignInButton()
        {

            // Whitespace-only text still enables the button, since only length is checked.
            btnSignIn1.IsEnabled = editUserName1.Text.Length > 0;

        }

        private async void Btnforgot_ClickedAsync(System.Object sender, System.EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new SignInPage());
        }
    }
}
