// 代役 (stand-in): Xamarin.Forms の Device / MessagingCenter / DependencyService / Command。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public static class Device
	{
		public const string iOS = "iOS";
		public const string Android = "Android";

		/// <summary>
		/// Idiom is always Phone and RuntimePlatform is always Android in this stub, while
		/// Xamarin.Forms reports the device actually running. BeginInvokeOnMainThread below runs
		/// the action inline instead of posting it to the UI thread.
		/// </summary>
		public static TargetIdiom Idiom => TargetIdiom.Phone;
		public static string RuntimePlatform => Android;

		/// <summary>UI スレッドの代わりに、その場で実行する。</summary>
		public static void BeginInvokeOnMainThread(Action action) => action();
	}

	public static class MessagingCenter
	{
		sealed class Subscription
		{
			public WeakReference Subscriber;
			public string Message;
			public Type SenderType;
			public Action<object> Callback;
		}

		static readonly List<Subscription> s_subscriptions = new List<Subscription>();

		public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
		{
			lock (s_subscriptions)
			{
				s_subscriptions.Add(new Subscription
				{
					Subscriber = new WeakReference(subscriber), Message = message, SenderType = typeof(TSender),
					Callback = sender => callback((TSender)sender),
				});
			}
		}

		public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
		{
			lock (s_subscriptions)
			{
				s_subscriptions.RemoveAll(s => s.Message == message && s.SenderType == typeof(TSender) && s.Subscriber.Target == subscriber);
			}
		}

		/// <summary>送り手の型とメッセージが合う購読者に届ける。</summary>
		public static void Send<TSender>(TSender sender, string message) where TSender : class
		{
			List<Subscription> targets;
			lock (s_subscriptions)
			{
				s_subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
				targets = s_subscriptions.Where(s => s.Message == message && s.SenderType == typeof(TSender)).ToList();
			}
			foreach (var s in targets) s.Callback(sender);
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class DependencyAttribute : Attribute
	{
		public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
		public Type Implementor { get; }
	}

	/// <summary>読み込まれたアセンブリの [assembly: Dependency(typeof(X))] から実装を探す。</summary>
	public static class DependencyService
	{
		static readonly Dictionary<Type, object> s_globals = new Dictionary<Type, object>();

		public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
		{
			var type = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
				.Select(d => d.Implementor)
				.FirstOrDefault(typeof(T).IsAssignableFrom);
			if (type == null) return null;
			if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(type);
			lock (s_globals)
			{
				if (!s_globals.TryGetValue(type, out var instance)) s_globals[type] = instance = Activator.CreateInstance(type);
				return (T)instance;
			}
		}
	}

	public class Command : ICommand
	{
		readonly Action<object> _execute;
		readonly Func<object, bool> _canExecute;

		public Command(Action<object> execute, Func<object, bool> canExecute = null)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		public Command(Action execute) : this(o => execute()) { }
		public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { }

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
		public void Execute(object parameter) => _execute(parameter);
		public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}

	public sealed class Command<T> : Command
	{
		/// <summary>
		/// Xamarin.Forms skips a parameter that is not a T, but the cast here throws
		/// InvalidCastException on Execute.
		/// </summary>
		public Command(Action<T> execute) : base(o => execute((T)o)) { }
	}
}
