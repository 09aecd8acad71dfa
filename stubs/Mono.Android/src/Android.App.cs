// 代役 (stand-in): Mono.Android の Android.App (Activity, Application, Instrumentation, Dialog, AlertDialog)。
// ホストは Instrumentation で Activity を Android と同じ順に動かす (OnCreate → OnStart → OnResume …)。
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Activity : Context
	{
		public Activity()
		{
			Window = new Window(this);
		}

		public Window Window { get; }

		/// <summary>入力フォーカスのあるビュー。この端末では誰もフォーカスを持たない。</summary>
		public View CurrentFocus => null;

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnDestroy() { }

		/// <summary>StartActivityForResult の結果。アプリの外の Activity は結果を返さないので、呼ばれない。</summary>
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		/// <summary>
		/// Finish here calls OnDestroy at once, so going back skips OnPause and OnStop. On Android,
		/// finish only asks the system, which runs the teardown later.
		/// </summary>
		public virtual void OnBackPressed() => Finish();

		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		/// <summary>キー操作を配る。戻るキーを離したときの既定は、Android と同じく OnBackPressed。</summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			// Only a released Back key is handled. Other keys return false without reaching any
			// view, whereas Android first offers keys to the window's views.
			if (e.KeyCode != Keycode.Back || e.Action != KeyEventActions.Up) return false;
			OnBackPressed();
			return true;
		}

		/// <summary>オプションメニューを作り直す: 新しいメニューを OnPrepareOptionsMenu に渡す。</summary>
		public void InvalidateOptionsMenu() => OnPrepareOptionsMenu(new MenuBuilder());

		/// <summary>アプリの外の Activity を起こす: 記録だけする (Intent.Started)。</summary>
		public void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

		/// <summary>Activity を終える (OnDestroy まで進む)。</summary>
		public void Finish() => OnDestroy();
	}

	public class Application : Context
	{
		/// <summary>アプリのコンテキスト (Activity が無くても使える)。</summary>
		public static Context Context { get; } = new Application();
	}

	/// <summary>Activity のライフサイクルを呼ぶ (Android ではシステムが、ここではホストが呼ぶ)。</summary>
	public class Instrumentation : Java.Lang.Object
	{
		public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
		public void CallActivityOnStart(Activity activity) => activity.OnStart();
		public void CallActivityOnResume(Activity activity) => activity.OnResume();
		public void CallActivityOnPause(Activity activity) => activity.OnPause();

		/// <summary>メインスレッドが片付くのを待つ。この代役ではホストの出来事は呼んだときに済んでいるので、待っている IdleHandler を呼ぶ。</summary>
		public void WaitForIdleSync() => Looper.MyQueue().Idle();
	}

	public class Dialog : Java.Lang.Object
	{
		public bool IsShowing { get; private set; }

		public event EventHandler CancelEvent;

		/// <summary>外側に触れる人がいないので、何もしない。</summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }

		public virtual void Show() => IsShowing = true;

		public void Dismiss() => IsShowing = false;

		public void Cancel()
		{
			Dismiss();
			CancelEvent?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// 表示するとタイトル、メッセージ、選択肢をコンソールに書き、AlertAnswer が返す文字のボタンか項目を押す。
	/// AlertAnswer が未設定か null を返すと取り消す (CancelEvent)。
	/// </summary>
	public class AlertDialog : Dialog
	{
		readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> m_Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
		string m_Title;
		string m_Message;
		string[] m_Items = new string[0];
		EventHandler<DialogClickEventArgs> m_ItemsHandler;

		/// <summary>代役だけのもの: (タイトル, メッセージ, 選択肢) → 押す選択肢の文字。ホストやテストが設定する。</summary>
		public static Func<string, string, string[], string> AlertAnswer { get; set; }

		public void SetTitle(string title) => m_Title = title;

		public void SetMessage(string message) => m_Message = message;

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => m_Buttons[whichButton] = (text, handler);

		public override void Show()
		{
			base.Show();
			var choices = m_Items.Concat(m_Buttons.Values.Select(b => b.Text)).ToArray();
			// Unlike Android, where Show returns at once and a handler runs on a later tap, the
			// handler here runs before Show returns.
			var answer = AlertAnswer?.Invoke(m_Title, m_Message, choices);
			Console.WriteLine($"[AlertDialog] {m_Title}: {m_Message} [{string.Join(" / ", choices)}] -> {answer ?? "(cancel)"}");

			var item = Array.IndexOf(m_Items, answer);
			var button = m_Buttons.FirstOrDefault(b => b.Value.Text == answer);
			if (answer == null || (item < 0 && button.Value.Text == null))
			{
				Cancel();
				return;
			}
			Dismiss();
			if (item >= 0) m_ItemsHandler?.Invoke(this, new DialogClickEventArgs(item));
			else button.Value.Handler?.Invoke(this, new DialogClickEventArgs(button.Key));
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog m_Dialog = new AlertDialog();

			public Builder(Context context) { }

			public Builder SetTitle(string title)
			{
				m_Dialog.SetTitle(title);
				return this;
			}

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				m_Dialog.m_Items = items;
				m_Dialog.m_ItemsHandler = handler;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				m_Dialog.SetButton((int)DialogButtonType.Positive, text, handler);
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				m_Dialog.SetButton((int)DialogButtonType.Negative, text, handler);
				return this;
			}

			/// <summary>
			/// Returns the same dialog on every call, unlike Android, where each Create builds a
			/// new dialog.
			/// </summary>
			public AlertDialog Create() => m_Dialog;
		}
	}
}
