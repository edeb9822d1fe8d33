// Stand-in for the Xfx.Controls library, which no registry here serves: its XfxEntry, a
// floating-label entry on a phone, is a plain Entry here.
using Xamarin.Forms;

namespace Xfx
{
    public class XfxEntry : Entry
    {
    }
}
