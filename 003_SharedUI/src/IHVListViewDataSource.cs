/*
 * Declares a data source contract that supplies binding contexts by part, section and row, and
 * receives taps by part, pane and index path.
 */
namespace SharedUI
{
    public interface IHVListViewDataSource
    {
        object RequestBindingContext(HVListView sender, HVParts part, int section, int row);
        void OnTapped(HVParts part, HVPane pane, HVIndexPath indexPath);
    }
}
