/*
 * Names four coordinate unit kinds: Forms, Platform, Control and Point.
 */
namespace SharedUI.Drawing
{
    public enum GraphicsUnit
    {
        Forms,
        Platform,
        Control,
        Point,
    }
}
