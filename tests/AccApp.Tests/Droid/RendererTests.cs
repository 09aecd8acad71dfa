/*
 * Runs one test case per ExportRenderer attribute in the SharedUI assembly whose element type is a
 * VisualElement, read by reflection as (element type, renderer type) pairs. Each case builds the
 * element, sets it up as screens use it, asks Forms for its renderer on the current activity, then
 * detaches the element.
 */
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
		/// <summary>SharedUI の ExportRenderer のうち画面の部品 (VisualElement) のもの: (要素の型, レンダラーの型)。</summary>
		public static IEnumerable<object[]> Exports => typeof(DropShadowView).Assembly.GetCustomAttributesData()
			.Where(a => a.AttributeType == typeof(ExportRendererAttribute) && typeof(VisualElement).IsAssignableFrom((Type)a.ConstructorArguments[0].Value))
			.Select(a => new[] { a.ConstructorArguments[0].Value, a.ConstructorArguments[1].Value });

		[Theory]
		[MemberData(nameof(Exports))]
		public void 新しい要素に登録したレンダラーが要素を持って作られ外されると手放す(Type elementType, Type rendererType)
		{
			// Needs a public parameterless constructor, otherwise this throws and the case fails.
			var element = (VisualElement)Activator.CreateInstance(elementType);
			// カード (CardBehavior.IsCard) の部品なら題名と罫線の描画まで通る
			element.SetValue(CardBehavior.IsCardProperty, true);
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

			// Passes only on the exact registered renderer type, not a subclass of it.
			Assert.IsType(rendererType, renderer);
			Assert.Same(element, renderer.Element);

			// 要素を外されても (新しい要素が null) 落ちずに手放す
			renderer.SetElement(null);
			// Detaching must leave the renderer holding no element.
			Assert.Null(renderer.Element);
		}
	}
}
