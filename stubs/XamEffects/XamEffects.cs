// Stand-in for the XamEffects library (touch effects for Xamarin.Forms), which no registry here serves.
// Only the members the app calls: the touch colour is stored for a phone to draw, and a tap command
// runs through a TapGestureRecognizer.
using System.Windows.Input;
using Xamarin.Forms;

namespace XamEffects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(TouchEffect), Color.Default);

        public static Color GetColor(BindableObject view)
        {
            return (Color)view.GetValue(ColorProperty);
        }

        public static void SetColor(BindableObject view, Color value)
        {
            view.SetValue(ColorProperty, value);
        }
    }

    public static class Commands
    {
        public static void SetTap(View view, ICommand command)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = command });
        }
    }
}
