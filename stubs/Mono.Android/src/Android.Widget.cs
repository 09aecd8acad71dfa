// 代役 (stand-in): Mono.Android の Android.Widget / Android.Text と AndroidX (SwipeRefreshLayout, FileProvider)。
// Toast はコンソールに書く。文字の変更は TextChanged / AfterTextChanged を起こす。
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;

namespace Android.Widget
{
	public class TextView : View
	{
		static readonly int[] s_EnabledState = { Android.Resource.Attribute.StateEnabled };
		string m_Text = string.Empty;

		public TextView(Context context) : base(context) { }

		public string Text
		{
			get => m_Text;
			set
			{
				var before = m_Text;
				m_Text = value ?? string.Empty;
				TextChanged?.Invoke(this, new TextChangedEventArgs(m_Text, 0, before.Length, m_Text.Length));
				AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new EditableText(this)));
			}
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		public Paint Paint { get; } = new Paint();
		public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);
		public GravityFlags Gravity { get; set; }
		public InputTypes InputType { get; set; }
		public bool ShowSoftInputOnFocus { get; set; }

		public void SetTextColor(Color color) => CurrentTextColor = color;

		/// <summary>有効で押されていない状態の色にする。</summary>
		public void SetTextColor(ColorStateList colors) => CurrentTextColor = colors.GetColorForState(s_EnabledState, CurrentTextColor);

		/// <summary>
		/// The unit is ignored and the number goes straight into Paint.TextSize, whereas Android
		/// converts it to pixels (for example from sp using the display's scaled density).
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => Paint.TextSize = size;

		/// <summary>
		/// This and the two setters below do nothing here, whereas Android changes line wrapping,
		/// shows or hides the cursor, and loads the drawables.
		/// </summary>
		public void SetSingleLine(bool singleLine) { }

		public void SetCursorVisible(bool visible) { }

		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }

		/// <summary>TextView の文字を直接書き換える IEditable。</summary>
		sealed class EditableText : IEditable
		{
			readonly TextView m_Owner;

			public EditableText(TextView owner)
			{
				m_Owner = owner;
			}

			public IEditable Delete(int st, int en)
			{
				m_Owner.Text = m_Owner.Text.Remove(st, en - st);
				return this;
			}

			public override string ToString() => m_Owner.Text;
		}
	}

	public class EditText : TextView
	{
		int m_Selection;

		public EditText(Context context) : base(context)
		{
			Focusable = true;
		}

		public int SelectionStart => Math.Min(m_Selection, Text.Length);

		/// <summary>
		/// Any index is stored without a check, whereas Android throws IndexOutOfBoundsException
		/// when the index lies outside the text.
		/// </summary>
		public void SetSelection(int index) => m_Selection = index;
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public enum ToastLength
	{
		Short = 0,
	}

	public class Toast : Java.Lang.Object
	{
		string m_Text;

		Toast(string text)
		{
			m_Text = text;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		public void SetText(string s) => m_Text = s;

		public void Show() => Console.WriteLine("[Toast] " + m_Text);
	}

	/// <summary>スクロールの動き。この端末では時間を追う動きはなく、いつも止まっている。</summary>
	public class Scroller : Java.Lang.Object
	{
		public Scroller(Context context, IInterpolator interpolator) { }

		public int CurrX { get; }
		public int CurrY { get; }

		public void ForceFinished(bool finished) { }

		public void Fling(int startX, int startY, int velocityX, int velocityY, int minX, int maxX, int minY, int maxY) { }

		public bool ComputeScrollOffset() => false;
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		TextFlagNoSuggestions = 524288,
	}

	public interface IEditable
	{
		IEditable Delete(int st, int en);
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable)
		{
			Editable = editable;
		}

		public IEditable Editable { get; }
	}
}

namespace Android.Text.Util
{
	[Flags]
	public enum MatchOptions
	{
		All = 15,
	}

	/// <summary>文字の中の URL や電話番号をリンクにする。押す人がいないので、リンクは作らない。</summary>
	public static class Linkify
	{
		public static bool AddLinks(Android.Widget.TextView text, MatchOptions mask) => false;
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	/// <summary>引き下げて更新するレイアウト。引き下げる人がいないので、リスナーは呼ばれない。</summary>
	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }

		public interface IOnRefreshListener
		{
			void OnRefresh();
		}

		public bool Refreshing { get; set; }

		public void SetOnRefreshListener(IOnRefreshListener listener) { }

		public void SetColorSchemeResources(params int[] colorResIds) { }
	}
}

namespace AndroidX.Core.Content
{
	/// <summary>
	/// The raw file path is appended to the authority, whereas AndroidX maps the file through the
	/// provider's configured paths and throws IllegalArgumentException for a file outside them.
	/// </summary>
	public class FileProvider : Java.Lang.Object
	{
		/// <summary>ほかのアプリに渡す content:// の URI (authority の後にファイルの場所)。</summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
			=> Android.Net.Uri.Parse("content://" + authority + file.Path);
	}
}
