/*
 * A ContentPage base whose showMessage raises an alert without waiting for it to close.
 */
using Xamarin.Forms;

namespace MIVOTOR.Common
{
    public class BaseContentPage : ContentPage
    {
        protected void showMessage(string title, string message, string cancel)
        {
            DisplayAlert(title, message, cancel);
        }
    }
}
