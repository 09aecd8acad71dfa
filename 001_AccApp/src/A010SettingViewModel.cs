/*
 * Backs the display settings for the A010 list, holding one switch that controls whether Kmk
 * details are shown. Changing IsShowKmk pushes the value to the list view model, which is held
 * only weakly, and writes it to the "A010" display-mode profile.
 */
using PCA.CloudLib;
using SharedUI;
using System;
using Xamarin.Forms;


namespace AccApp
{
    public class A010SettingViewModel : ViewModelBase
    {
        bool _IsShowKmk;
        public bool IsShowKmk
        {
            get { return _IsShowKmk; }
            set
            {
                if (_IsShowKmk == value)
                {
                    return;
                }
                _IsShowKmk = value;
                OnPropertyChanged(nameof(IsShowKmk));

                // ListViewModel must already be set when this runs. The constructor assigns it
                // before the first IsShowKmk write.
                ListViewModel.IsShowKmk = value;

                // Each real change is saved at once, so the switch state survives the next launch.
                using (var profile = SharedUI.PcaAppContext.Instance.OpenProfile("A010", ProfileUnit.DisplayMode))
                {
                    profile.SetBoolean("IsShowKmk", IsShowKmk);                    
                }
            }
        }

        /// <summary>
        /// The weak reference lets the list view model be collected while this settings view model
        /// still exists.
        /// </summary>
        WeakReference _ListViewModel;
        public A010ListViewModel ListViewModel
        {
            get
            {
                if(_ListViewModel == null)
                {
                    return null;
                }
                return _ListViewModel.Target as A010ListViewModel;
            }
            private set
            {
                _ListViewModel = new WeakReference(value);
            }
        }

        public A010SettingViewModel(A010ListViewModel listViewModel)
        {
            // If the list's value is false, the setter returns early because the field already
            // defaults to false. Only true is echoed back to the list and written to the profile.
            this.ListViewModel = listViewModel;
            this.IsShowKmk = listViewModel.IsShowKmk;
        }
    }
}
