/*
 * Declares renderer operations that mark a part and index paths for redraw, clear caches, and
 * suspend or resume updates.
 */
using System.Collections.Generic;

namespace SharedUI
{
    public interface IHVListViewRenderer
    {
        /// <summary>
        /// The part is nullable, so a call can pass no specific HVParts value.
        /// </summary>
        void SetNeedsRedraw(HVParts? part, IEnumerable<HVIndexPath> indexPaths);
        void ClearCache();
        void SuspendUpdate();
        void ResumeUpdate();
    }
}
