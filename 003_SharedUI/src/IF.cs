/*
 * Declares view-model and platform-support contracts: iOS media-picker and modal-bar-button
 * queries, demand-loading of cell entities, slidable content hosting, toasts, profile loading,
 * entity lookup by row index, and an Android menu accessor in the Droid namespace.
 */
using SharedUI.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SharedUI
{
    public interface IMediaSupport_iOS
    {
        bool IsMediaPickerActive { get; }
        void DismissMediaPicker();
    }

    public interface IPopModalBarButtonSupport_iOS
    {
        bool PopModalBarButtonVisible { get; }
        string PopModalBarButtonText { get; }
    }

    public interface ICachedCellViewModel
    {
        void DemandSetEntity();
    }

    /// <summary>
    /// It has the same single member as ICachedCellViewModel, but the two types are distinct and
    /// not interchangeable.
    /// </summary>
    public interface IRefCellViewModel
    {
        void DemandSetEntity();
    }

    /// <summary>
    /// With no access modifier, this interface and the two after it are internal to the assembly.
    /// </summary>
    interface ISlidableContentView
    {
        SlidableContentView HostView { get; set; }
        string Title { get; }
    }

    interface IToastManager
    {
        void Show(string message);
    }

    interface IRefLoadProfile
    {
        void LoadProfile();
        void OnProfileLoaded();
    }

    public interface IRefViewModel
    {
        object GetEntity(int rowIndex);
        string Title { get; }
        Command CloseCommand { get; }
    }
}

namespace SharedUI.Droid
{
    public interface IAndroidMenuProxy
    {
        Android.Views.IMenu Menu { get; }
    }
}
