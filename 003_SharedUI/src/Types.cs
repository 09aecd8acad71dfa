/*
 * Declares an app context contract, built on TORMETO.CloudLib types, for partial master
 * initialization, the permanent database file info and partial clearing of app data. It also
 * declares small enums for activation views, binary search preference, shadow and slide direction,
 * and the pane and part identifiers that the HV list view interfaces take as parameters.
 */
using TORMETO.CloudLib;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace SharedUI
{
    public interface IContextByApp
    {
        void InitializeMastersPartial(ExecuteTargetSpecify targetSpec, string target, bool needClearDataAreaCaches);
        SqliteFileInfo PermanentDBFileInfo { get; }
        void ClearAppDataPartial();
    }


    public enum ActivationViewType
    {
        None,
        AppLock,
        PasscodeEnter,
        ServiceLogin,
        DataAreaLogin,
    }

    public enum BinarySearchOption
    {
        PreferSmaller,
        PreferLarger,
        ExceptionNotFound,
    }

    public enum DropShadowDirection
    {
        Up,
        Down,
    }

    /// <summary>
    /// Both is a third value, not a flag combination of Left and Right.
    /// </summary>
    public enum HVPane
    {
        Left,
        Right,
        Both,
    }

    public enum HVParts
    {
        Header,
        SectionHeader,
        Row,
        Footer,
    }

    public enum SlideDirection
    {
        None,
        RightToLeft,
        LeftToRight,
        Up,
        Down,
    }
}
