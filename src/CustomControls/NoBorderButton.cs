/*
 * A Xamarin.Forms Button subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace MobileApp.CustomControls
{
    public class NoBorderButton : Button
    {
    }
}
