using System;
using System.Collections.Generic;
using System.Linq;
using AccApp.Tests.SharedUITests;
using SharedUI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace AccApp.Tests.DroidTests
{
	/// <summary>
	/// SharedUI が ExportRenderer で登録したレンダラー。MainActivity からの起動は Start/StartTests が確かめる。
	/// </summary>
	public class RendererTests : SharedUIState
	{
		/// <summary>SharedUI の ExportRenderer のうち画面の部品 (VisualElement) のもの: (要素の型, レンダラーの型, カードか)。</summary>
		public static IEnumerable<object[]> Exports => typeof(DropShadowView).Assembly.GetCustomAttributesData()
			.Where(a => a.AttributeType == typeof(ExportRendererAttribute) && typeof(VisualElement).IsAssignableFrom((Type)a.ConstructorArguments[0].Value))
			.SelectMany(a => new[] { false, true }.Select(isCard => new[] { a.ConstructorArguments[0].Value, a.ConstructorArguments[1].Value, isCard }));

		[Theory]
		[MemberData(nameof(Exports))]
		public void 新しい要素に登録したレンダラーが要素を持って作られる(Type elementType, Type rendererType, bool isCard)
		{
			var element = (VisualElement)Activator.CreateInstance(elementType);
			element.SetValue(CardBehavior.IsCardProperty, isCard);
			// 画面での使われ方のとおり: ContentView には中身があり、入力欄の文字は空 (InputNumView.xaml の Text="")
			if (element is ContentView view)
			{
				view.Content = new Label();
			}
			if (element is InputView input && input.Text == null)
			{
				input.Text = string.Empty;
			}

			var renderer = Platform.CreateRendererWithContext(element, Xamarin.Essentials.Platform.CurrentActivity);

			Assert.IsType(rendererType, renderer);
			Assert.Same(element, renderer.Element);
		}
	}
}
