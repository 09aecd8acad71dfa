// 代役 (stand-in): Xamarin.Forms の BindableProperty / BindableObject / Binding (値の保持、既定値、変更コールバック、BindingContext、バインディング)。
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
	public sealed class BindableProperty
	{
		public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
		public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
		public delegate object CoerceValueDelegate(BindableObject bindable, object value);

		BindableProperty() { }

		public string PropertyName { get; private set; }
		public Type ReturnType { get; private set; }
		public object DefaultValue { get; private set; }
		public BindingMode DefaultBindingMode { get; private set; }
		internal BindingPropertyChangedDelegate PropertyChanged;
		internal BindingPropertyChangingDelegate PropertyChanging;
		internal CoerceValueDelegate CoerceValue;

		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
			BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null,
			BindingPropertyChangingDelegate propertyChanging = null, CoerceValueDelegate coerceValue = null)
		{
			// The default value is converted to returnType through XamlConvert, whereas
			// Xamarin.Forms throws ArgumentException when the default does not match the return
			// type.
			return new BindableProperty
			{
				PropertyName = propertyName, ReturnType = returnType, DefaultValue = XamlConvert.To(defaultValue, returnType),
				DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
				PropertyChanged = propertyChanged, PropertyChanging = propertyChanging, CoerceValue = coerceValue,
			};
		}

		/// <summary>添付プロパティ (Grid.Row など)。</summary>
		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
			=> Create(propertyName, returnType, declaringType, defaultValue);
	}

	/// <summary>プロパティパスでソースの値を指すバインディング。</summary>
	public sealed class Binding
	{
		public Binding(string path = ".", BindingMode mode = BindingMode.Default)
		{
			Path = path; Mode = mode;
		}

		public string Path { get; set; }
		public BindingMode Mode { get; set; }
	}

	public abstract class BindableObject : INotifyPropertyChanged
	{
		public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject),
			propertyChanged: (b, o, n) => b.BindingContextChangedCore());

		readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
		readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
		bool _contextSet;

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler BindingContextChanged;

		public object BindingContext
		{
			get => GetValue(BindingContextProperty);
			set
			{
				_contextSet = true;
				SetValue(BindingContextProperty, value);
			}
		}

		public object GetValue(BindableProperty property) => _values.TryGetValue(property, out var value) ? value : property.DefaultValue;

		/// <summary>
		/// Setting a value by hand leaves any binding on the property in place, so the next Apply
		/// overwrites the value; Xamarin.Forms instead removes a OneWay or OneTime binding when
		/// SetValue is called.
		/// </summary>
		public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, false);

		internal void SetValueCore(BindableProperty property, object value, bool fromBinding)
		{
			value = XamlConvert.To(value, property.ReturnType);
			if (property.CoerceValue != null) value = property.CoerceValue(this, value);

			var old = GetValue(property);
			if (!Equals(old, value))
			{
				property.PropertyChanging?.Invoke(this, old, value);
				_values[property] = value;
				if (!fromBinding && _bindings.TryGetValue(property, out var binding)) binding.PushToSource(value);
				OnPropertyChanged(property.PropertyName);
				property.PropertyChanged?.Invoke(this, old, value);
			}
		}

		/// <summary>バインディングを設定し、すぐに適用する。</summary>
		public void SetBinding(BindableProperty targetProperty, Binding binding)
		{
			if (_bindings.Remove(targetProperty, out var previous)) previous.Detach();
			var expression = new BindingExpression(this, targetProperty, binding);
			_bindings[targetProperty] = expression;
			expression.Apply();
		}

		/// <summary>明示的に設定されていなければ、親から BindingContext を受け継ぐ。</summary>
		public static void SetInheritedBindingContext(BindableObject bindable, object value)
		{
			if (bindable._contextSet) return;
			bindable.SetValue(BindingContextProperty, value);
		}

		void BindingContextChangedCore()
		{
			foreach (var binding in _bindings.Values.ToList()) binding.Apply();
			OnBindingContextChanged();
		}

		protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>1 つのバインディングの実行: パスをたどり、途中の INotifyPropertyChanged を購読する。</summary>
	sealed class BindingExpression
	{
		readonly BindableObject _target;
		readonly BindableProperty _property;
		readonly Binding _binding;
		readonly string[] _parts;
		readonly List<INotifyPropertyChanged> _listening = new List<INotifyPropertyChanged>();

		public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
		{
			_target = target; _property = property; _binding = binding;
			// The path is split only on dots, so an indexer step such as Items[0] finds no
			// property and the target falls back to its default value; Xamarin.Forms resolves
			// indexers.
			_parts = (binding.Path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		}

		BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

		public void Apply()
		{
			Detach();
			if (Mode == BindingMode.OneWayToSource)
			{
				PushToSource(_target.GetValue(_property));
				return;
			}
			var found = Walk(_parts.Length, Mode != BindingMode.OneTime, out var value);
			_target.SetValueCore(_property, found ? XamlConvert.To(value, _property.ReturnType) : _property.DefaultValue, true);
		}

		public void PushToSource(object value)
		{
			if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource || _parts.Length == 0) return;
			if (!Walk(_parts.Length - 1, false, out var owner) || owner == null) return;
			var prop = XamlConvert.Property(owner.GetType(), _parts[^1]);
			if (prop == null || !prop.CanWrite) return;
			prop.SetValue(owner, XamlConvert.To(value, prop.PropertyType));
		}

		public void Detach()
		{
			foreach (var source in _listening) source.PropertyChanged -= OnSourceChanged;
			_listening.Clear();
		}

		/// <summary>パスの先頭 count 個をたどる。途中で null または名前が無ければ false。</summary>
		bool Walk(int count, bool listen, out object value)
		{
			value = _target.BindingContext;
			for (int i = 0; i < count; i++)
			{
				if (value == null) return false;
				if (listen && value is INotifyPropertyChanged npc)
				{
					npc.PropertyChanged += OnSourceChanged;
					_listening.Add(npc);
				}
				var prop = XamlConvert.Property(value.GetType(), _parts[i]);
				if (prop == null) return false;
				value = prop.GetValue(value);
			}
			return true;
		}

		void OnSourceChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.PropertyName) || _parts.Contains(e.PropertyName)) Apply();
		}
	}
}
