/*
 * Signs the user in by posting the trimmed user name and password as a form to the login URL. A
 * 200 reply whose body is neither empty nor "null" is deserialized into the shared current user,
 * and the menu page replaces the main page. The busy frame is shown while the request is pending.
 * Text changes keep the sign-in button enabled only when both fields have text, and the return key
 * moves from user name to password and then submits.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using MIVOTOR.Common;
using MIVOTOR.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MIVOTOR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : BaseContentPage
    {
        public SignInPage()
        {
            InitializeComponent();
            // Pairs with EditUsername_Completed, which moves focus to the password field.
            this.editUserName.ReturnType = ReturnType.Next;
        }

        protected override void OnAppearing()
        {
            
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this,false);
            // Reset on each appearance so the busy frame is hidden when the page opens.
            this.frameBusy.IsVisible = false;
        }

        async void BtnSignIn_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                this.frameBusy.IsVisible = true;
                using (var client = new HttpClient())
                {
                    var form = new FormUrlEncodedContent(new Dictionary<String, String> { { "UserName", this.editUserName.Text.Trim() }, { "Password", this.editPassword.Text.Trim() } });
                    var result = await client.PostAsync(Constants.LOGIN_URL, form);
                    this.frameBusy.IsVisible = false;
                    if (result.StatusCode == HttpStatusCode.OK)//200
                    {
                        string data = result.Content.ReadAsStringAsync().Result;
                        // A body of "null" in any letter case counts as rejected credentials, the
                        // same as an empty body.
                        if (!String.IsNullOrEmpty(data) && !data.ToLower().Equals("null"))
                        {
                            var user = JsonConvert.DeserializeObject<User>(data);
                            Constants.getInstance().CurrentUser = user;
                            // Replacing the root page rather than pushing leaves no sign-in page
                            // to go back to.
                            App.Current.MainPage = new NavigationPage(new MenuPage());

                        }
                        else
                        {
                            showMessage("Warning","Invalid Username or Password","Close");

                        }
                        
                    }
                    else
                    {
                        // Every status other than 200 gets this message.
                        showMessage("Warning", "Please check your internet connection", "Close");
                    }
                }
            }
            catch(Exception ex)
            {
                this.frameBusy.IsVisible = false;
                showMessage("Warning", ex.StackTrace, "Close");

            }
        }

        void EditUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEnabledSignInButton();
        }

        void EditPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEnabledSignInButton();
        }

        void EditUsername_Completed(object sender, EventArgs e)
        {
            this.editPassword.Focus();
        }

        void EditPassword_Completed(object sender, EventArgs e)
        {
            if (this.editUserName.Text.Length > 0 && this.editPassword.Text.Length > 0)
            {
                // Passing null sender and arguments is harmless because the handler reads neither.
                this.BtnSignIn_ClickedAsync(null, null);
            }
        }

        private void SetEnabledSignInButton(){
            // A user name "a" with an empty password disables the button.
            this.btnSignIn.IsEnabled = this.editUserName.Text.Length > 0 && this.editPassword.Text.Length > 0;
        }

        private async void Btnforgot_ClickedAsync(object sender, EventArgs e)
        {
            // Replaces the root page, as a successful sign-in does.
            App.Current.MainPage = new NavigationPage(new ForgotPage());
        }
    }
}
