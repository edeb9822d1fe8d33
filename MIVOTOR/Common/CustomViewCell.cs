using Xamarin.Forms;

namespace MIVOTOR.Common
{
    /// <summary>
    /// A ViewCell whose background a phone's renderer paints with SelectedBackgroundColor while the
    /// row is selected.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(CustomViewCell), Color.Default);

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }
}
