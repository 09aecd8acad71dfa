/*
 * An Editor subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace SharedUI
{
    public class InputNumViewEditor
        :Editor
    {
    }
}
