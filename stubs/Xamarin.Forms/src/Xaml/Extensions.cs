// 代役 (stand-in): Xamarin.Forms.Xaml の LoadFromXaml (埋め込みリソースの .xaml から要素をリフレクションで作る)。
// 対応: Xamarin.Forms と clr-namespace の xmlns、属性 (型変換)、添付プロパティ (Grid.Row)、{Binding Path, Mode=…}、
// {x:Static}、プロパティ要素、[ContentProperty]、コレクションへの追加、DataTemplate、x:Name。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
	public class XamlParseException : Exception
	{
		public XamlParseException(string message) : base(message) { }
	}

	public static class Extensions
	{
		static readonly Dictionary<Type, string> s_xaml = new Dictionary<Type, string>();

		/// <summary>callingType のアセンブリの埋め込み .xaml のうち、x:Class が callingType のものを view に読み込む。</summary>
		public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
		{
			string xaml;
			lock (s_xaml)
			{
				if (!s_xaml.TryGetValue(callingType, out xaml)) s_xaml[callingType] = xaml = FindXaml(callingType);
			}
			new XamlLoader(callingType.Assembly).Fill(view, XElement.Parse(xaml));
			return view;
		}

		static string FindXaml(Type type)
		{
			var asm = type.Assembly;
			foreach (var name in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
			{
				using var reader = new StreamReader(asm.GetManifestResourceStream(name));
				var text = reader.ReadToEnd();
				if ((string)XElement.Parse(text).Attribute(XamlLoader.X + "Class") == type.FullName) return text;
			}
			throw new XamlParseException($"{type.FullName} の XAML が {asm.GetName().Name} の埋め込みリソースにありません。");
		}
	}

	sealed class XamlLoader
	{
		public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
		static readonly XNamespace Forms = "http://xamarin.com/schemas/2014/forms";

		readonly Assembly _local;
		NameScope _names;

		public XamlLoader(Assembly local) { _local = local; }

		object Create(XElement e)
		{
			var type = ResolveType(e.Name);
			if (type == typeof(DataTemplate))
			{
				var content = e.Elements().Single();
				return new DataTemplate(() => new XamlLoader(_local).Create(content));
			}
			var obj = Activator.CreateInstance(type);
			Fill(obj, e);
			return obj;
		}

		/// <summary>要素の属性と子を target に設定する。最初の要素が名前スコープを持つ。</summary>
		public void Fill(object target, XElement e)
		{
			if (_names == null && target is Element root) root.NameScope = _names = new NameScope();

			foreach (var a in e.Attributes())
			{
				if (a.IsNamespaceDeclaration) continue;
				if (a.Name == X + "Name") _names.RegisterName(a.Value, target);
				else if (a.Name.Namespace != X) SetAttribute(target, a, e);
			}

			foreach (var child in e.Elements())
			{
				var local = child.Name.LocalName;
				if (local.Contains('.'))
				{
					var name = local[(local.IndexOf('.') + 1)..];
					var prop = XamlConvert.Property(target.GetType(), name) ?? throw new XamlParseException($"{target.GetType()}.{name} がありません。");
					foreach (var item in child.Elements()) Assign(target, prop, Create(item));
				}
				else
				{
					var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
					if (content != null) Assign(target, XamlConvert.Property(target.GetType(), content.Name), Create(child));
					else if (target is IList list) list.Add(Create(child));
					else throw new XamlParseException($"{target.GetType()} は子要素を持てません。");
				}
			}
		}

		/// <summary>プロパティの型に合えば設定し、合わなければコレクションとみなして追加する。</summary>
		static void Assign(object target, PropertyInfo prop, object value)
		{
			if (prop.PropertyType.IsInstanceOfType(value) && prop.CanWrite) prop.SetValue(target, value);
			else if (prop.GetValue(target) is IList list) list.Add(value);
			else throw new XamlParseException($"{target.GetType()}.{prop.Name} に {value?.GetType()} は設定できません。");
		}

		void SetAttribute(object target, XAttribute a, XElement e)
		{
			var name = a.Name.LocalName;
			var ownerType = target.GetType();
			var attached = name.Contains('.');
			if (attached)
			{
				var ns = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
				ownerType = ResolveType(ns + name[..name.IndexOf('.')]);
				name = name[(name.IndexOf('.') + 1)..];
			}
			var bp = ownerType.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
			var clr = attached ? null : XamlConvert.Property(ownerType, name);

			object value = a.Value;
			var markup = a.Value.Trim();
			if (markup.StartsWith("{"))
			{
				value = Markup(markup[1..^1].Trim(), e);
				if (value is Binding binding)
				{
					if (bp == null || !(target is BindableObject bindable)) throw new XamlParseException($"{ownerType}.{name} はバインドできません。");
					bindable.SetBinding(bp, binding);
					return;
				}
			}

			if (clr != null && clr.CanWrite) clr.SetValue(target, XamlConvert.To(value, clr.PropertyType));
			else if (bp != null && target is BindableObject bindable) bindable.SetValue(bp, XamlConvert.To(value, bp.ReturnType));
			else throw new XamlParseException($"{ownerType}.{name} は設定できません。");
		}

		/// <summary>{Binding …}、{x:Static …}。</summary>
		object Markup(string body, XElement e)
		{
			var space = body.IndexOf(' ');
			var head = space < 0 ? body : body[..space];
			var args = space < 0 ? "" : body[(space + 1)..].Trim();
			// Only {Binding} and {x:Static} are handled, and {Binding} takes only a path and Mode.
			// Xamarin.Forms also accepts markup such as {StaticResource} and Binding settings such
			// as Converter or Source, which throw XamlParseException here.
			switch (head)
			{
				case "Binding":
					var binding = new Binding();
					foreach (var part in args.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
					{
						var kv = part.Split('=', 2, StringSplitOptions.TrimEntries);
						if (kv.Length == 1) binding.Path = kv[0];
						else if (kv[0] == "Mode") binding.Mode = Enum.Parse<BindingMode>(kv[1]);
						else throw new XamlParseException($"{{Binding}} の {kv[0]} には対応していません。");
					}
					return binding;
				case "x:Static":
					var dot = args.LastIndexOf('.');
					var colon = args.IndexOf(':');
					var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(args[..colon]);
					var type = ResolveType(ns + args[(colon + 1)..dot]);
					var member = type.GetMember(args[(dot + 1)..], BindingFlags.Public | BindingFlags.Static).FirstOrDefault()
						?? throw new XamlParseException($"{args} がありません。");
					return XamlConvert.StaticValue(member);
				default:
					throw new XamlParseException($"{{{head}}} には対応していません。");
			}
		}

		/// <summary>xmlns と名前から型: Xamarin.Forms の xmlns、clr-namespace:NS[;assembly=A]。</summary>
		Type ResolveType(XName name)
		{
			if (name.Namespace == Forms) return Find(typeof(Element).Assembly, "Xamarin.Forms." + name.LocalName);
			var uri = name.NamespaceName;
			if (!uri.StartsWith("clr-namespace:")) throw new XamlParseException($"xmlns {uri} には対応していません。");
			var parts = uri["clr-namespace:".Length..].Split(';');
			var asmName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?["assembly=".Length..];
			return Find(asmName == null ? _local : Assembly.Load(asmName), parts[0] + "." + name.LocalName);
		}

		static Type Find(Assembly asm, string fullName)
			=> asm.GetType(fullName) ?? throw new XamlParseException($"型 {fullName} が {asm.GetName().Name} にありません。");
	}
}
