/*
 * Declares five attached bindable properties that mark a view as a card, a card row or a card
 * parent, choose whether a row's underline shows, and give the card its title. Only getters are
 * declared, so values are written through SetValue with these property fields.
 */
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// カード (題名と罫線のある入力欄) の添付プロパティ。Droid の Card*Renderer と CardDrawable が読みます。
    /// </summary>
    public static class CardBehavior
    {
        /// <summary>
        /// The three flags IsCard, IsRow and IsParent default to false, so a view that sets none of
        /// them is not treated as part of a card.
        /// </summary>
        public static readonly BindableProperty IsCardProperty = BindableProperty.CreateAttached("IsCard", typeof(bool), typeof(CardBehavior), false);
        public static readonly BindableProperty IsRowProperty = BindableProperty.CreateAttached("IsRow", typeof(bool), typeof(CardBehavior), false);
        public static readonly BindableProperty IsParentProperty = BindableProperty.CreateAttached("IsParent", typeof(bool), typeof(CardBehavior), false);
        /// <summary>
        /// Unlike the other flags this defaults to true: a row shows its underline unless it is
        /// turned off.
        /// </summary>
        public static readonly BindableProperty IsRowUnderLineVisibleProperty = BindableProperty.CreateAttached("IsRowUnderLineVisible", typeof(bool), typeof(CardBehavior), true);
        /// <summary>
        /// Defaults to the empty string rather than null, so an untitled view reads back empty
        /// text.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.CreateAttached("Title", typeof(string), typeof(CardBehavior), string.Empty);

        /// <summary>カードとして描くか</summary>
        public static bool GetIsCard(BindableObject view) => (bool)view.GetValue(IsCardProperty);

        /// <summary>カードの行か (表示が変わると親のカードの罫線を描き直す)</summary>
        public static bool GetIsRow(BindableObject view) => (bool)view.GetValue(IsRowProperty);

        /// <summary>カードの親 (枠で囲み、太い下線を引く) か</summary>
        public static bool GetIsParent(BindableObject view) => (bool)view.GetValue(IsParentProperty);

        /// <summary>行の下線を引くか</summary>
        public static bool GetIsRowUnderLineVisible(BindableObject view) => (bool)view.GetValue(IsRowUnderLineVisibleProperty);

        /// <summary>カードの左に描く題名</summary>
        public static string GetTitle(BindableObject view) => (string)view.GetValue(TitleProperty);
    }
}
