/*
 * Shows a lockout countdown. The constructor reads the lock start time from AppLockSettings and
 * starts a timer that fires at once and then every second. Each tick works out the remaining lock
 * time and writes it to Text as whole minutes. When the time reaches zero, the timer is stopped
 * and, two seconds later on the main thread, the activation page moves on with the view type that
 * was shown before the lock. Dispose stops the timer if the page closes early.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedUI
{
	/// <summary>
	/// AppLock 画面の ViewModel クラスです。
	/// </summary>
	public class AppLockViewModel : ViewModelBase, IDisposable
	{
		// プロパティストレージ
		private string m_Text;

		// タイマーオブジェクト
		private Timer _Timer;

		/// <summary>
		/// ロック開始時刻を取得してセットし、タイマーを開始します。
		/// </summary>
		public AppLockViewModel(ActivationViewType oldViewType)
		{
			var settings = AppLockSettings.Instance;
			this.LockStartTime = settings.LockStartTime;
			this.OldViewType = oldViewType;
			// A due time of 0 fills Text right away. Ticks run on a thread-pool thread, not the UI
			// thread.
			this._Timer = new Timer(this.OnTimer, null, 0, 1000);
		}

		/// <summary>
		/// ロック開始時刻を取得します。
		/// </summary>
		public DateTime LockStartTime { get; private set; }

		/// <summary>
		/// 表示テキストを取得または設定します。
		/// </summary>
		public string Text
		{
			get => this.m_Text;
			set
			{
				if (this.m_Text == value)
				{
					return;
				}
				this.m_Text = value;
				this.OnPropertyChanged(nameof(this.Text));
			}
		}

		/// <summary>
		/// ロック画面を表示する前に表示されていた画面の型を取得します。
		/// </summary>
		public ActivationViewType OldViewType { get; private set; }

		/// <summary>
		/// タイマーのイベントハンドラです。
		/// </summary>
		/// <param name="state"></param>
		private void OnTimer(object state)
		{
			var contentView = this.View as ActivationContentView;
			var remainTime = this.GetRemainTime();
			this.UpdateText(remainTime);
			if (remainTime.TotalSeconds <= 0d)
			{
				// タイマーを止める
				if (this._Timer != null)
				{
					// Stopping the timer here keeps later ticks from scheduling the page change
					// again.
					this._Timer.Dispose();
				}
				this._Timer = null;

				// 2 秒後にメインページを再起動する
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Task.Delay(2000);
					// ロック画面が表示できる状態なら次へ
					if (contentView.ActivationPage != null)
					{
						await contentView.ActivationPage.NextAsync(false, 0, this.OldViewType);
					}
				});
			}
		}

		/// <summary>
		/// 残り時間を取得します。
		/// </summary>
		/// <returns></returns>
		private TimeSpan GetRemainTime()
		{
			var now = DateTime.Now;
			var diffTime = now - this.LockStartTime;
			var remainTime = AppLockSettings.LockTime - diffTime;
			// If the clock reads earlier than LockStartTime, zero is returned, so the lock ends
			// instead of showing a wrong countdown.
			if (remainTime.TotalSeconds > 0 && now >= this.LockStartTime)
			{
				return remainTime;
			}
			return TimeSpan.Zero;
		}

		/// <summary>
		/// テキストを更新します。
		/// </summary>
		/// <param name="remainTime"></param>
		private void UpdateText(TimeSpan remainTime)
		{
			// This rounds up to whole minutes: 61 s gives (61+59)/60 = 2, 60 s gives 1, and 0 s
			// gives 0, which the next line raises to 1.
			var remainMinute = ((int)remainTime.TotalSeconds + 59) / 60;
			remainMinute = Math.Max(remainMinute, 1);
			this.Text = string.Format("このアプリはロックアウトされています。\nロックアウト解除まであと {0} 分です。", remainMinute);
		}


		/// <summary>
		/// リソースを破棄します。
		/// </summary>
		public void Dispose()
		{
			if (this._Timer != null)
			{
				this._Timer.Dispose();
			}
			this._Timer = null;
		}
	}
}
