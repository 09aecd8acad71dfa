/*
 * Declares shared enums for button image placement, named sizes, indicator styles, length limits,
 * video quality, camera choice, profile scopes, image orientation and passcode view modes.
 * TormetoButtonImageAlignment and ProfileUnit are bit flags; the others are plain lists.
 */
using System;

namespace SharedUI
{
    /// <summary>
    /// Each member is a distinct bit, so alignments combine; for example, ImageToLeft |
    /// ImageAtCenter is 33.
    /// </summary>
    [Flags]
    public enum TormetoButtonImageAlignment
    {
        None = 0,
        ImageToLeft = 1,
        ImageOnTop = 2,
        ImageToRight = 4,
        ImageOnBottom = 8,
        ImageAtSide = 16,
        ImageAtCenter = 32
    }

    public enum TormetoNamedSize
    {
        Micro,
        Small,
        Medium,
        Large,
        Xlarge
    }

    public enum TormetoIndicatorStyles
    {
        BusyIndicator,
        ProgressBar
    }

    public enum MaxLengthType
    {
        Byte,
        Count
    }


    /// <summary>
    /// ビデオの画質を定義する列挙体
    /// </summary>
    public enum VideoQuality
    {
        /// <summary>
        /// 低画質
        /// </summary>
        Low,
        /// <summary>
        /// 中画質
        /// </summary>
        Medium,
        /// <summary>
        /// 高画質
        /// </summary>
        High,
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    [Flags]
    public enum ProfileUnit
    {
        ServiceUser     = 0b_001,
        DataArea        = 0b_010,
        SystemUser      = 0b_100,

        /// <summary>
        /// All is 7, the three low bits. PerDB, Page, SearchCondition and DisplayMode equal All, so
        /// their values cannot be told apart at run time.
        /// </summary>
        All = ServiceUser | DataArea | SystemUser,
        Company         = 0b_1000,
        PerDB = All,
        /// <summary>
        /// Company (8) lies outside All, so PerCompany is 1 | 8 | 4 = 13, which drops DataArea.
        /// Session is 16 | 7 = 23, the only value with bit 16.
        /// </summary>
        PerCompany = ServiceUser | Company | SystemUser,
        Page = All,
        SearchCondition = All,
        DisplayMode = All,
        Session = 0b_1_0000 | All,
    }

    public enum ImageOrientation
    {
        ImageToLeft,
        ImageOnTop,
        ImageToRight,
        ImageOnBottom,
        ImageCentered
    }

    public enum PasscodeLockViewMode
    {
        UnLock,
        Enable,
        Disable,
        UnLockWithChange,
        Change,
        Confirm
    }
}
