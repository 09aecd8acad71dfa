/*
 * Declares a string-keyed store for Android Typeface objects, with store, remove and retrieve
 * operations.
 */
using Android.Content;
using Android.Graphics;
using Java.Lang;

namespace SharedUI.Droid.Renderers
{
    public interface ITypefaceCache
    {
        void StoreTypeface(string key, Typeface typeface);
        void RemoveTypeface(string key);
        Typeface RetrieveTypeface(string key);
    }
}
