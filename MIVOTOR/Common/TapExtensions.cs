/*
 * Adds a SetTap extension that hands a view and a command to XamEffects' tap support.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MIVOTOR.Common
{
    public static class TapExtensions
    {
        public static void SetTap(this View view, ICommand command)
        {
            XamEffects.Commands.SetTap(view, command);
        }
    }
}
