/*
 * Checks two SharedUI views without a server. CreateGroups must order companies by company code
 * and each company's terms by term number. A group's heading must take the company name from its
 * latest term. The calculator view must load its XAML, so that each named element is the same
 * object as its private field, and must show its initial number with thousands separators.
 */
using System.Linq;
using System.Reflection;
using PCA.CloudLib;
using SharedUI;
using Xamarin.Forms;
using Xunit;

namespace AccApp.Tests.SharedUITests
{
	/// <summary>
	/// データ領域の一覧の並びと、XAML の画面の読み込み。
	/// </summary>
	public class ViewTests : SharedUIState
	{
		private static DataAreaViewModel Area(string name, string chainId, string code, string companyName, int termStart, int term)
		{
			return new DataAreaViewModel(new DataAreaInfo { Name = name, CompanyChainId = chainId, CompanyCode = code, CompanyName = companyName, CompanyTermStart = termStart, CompanyTerm = term });
		}

		[Fact]
		public void データ領域は会社コード順の会社ごとに期の順で並ぶ()
		{
			// A comparison that treats every pair as equal is set on the context, so any ordering
			// seen below comes from CreateGroups itself.
			PcaAppContext.Instance.DataAreaInfoComparison = (a, b) => 0;
			var areas = new[]
			{
				Area("b2", "C2", "001", "乙社", 20240401, 2),
				Area("a1", "C1", "002", "旧甲社", 20230401, 1),
				Area("b1", "C2", "001", "乙社", 20230401, 1),
				Area("a3", "C1", "002", "甲社", 20240401, 2),
				Area("a2", "C1", "002", "甲社", 20240401, 2),
			};

			var groups = DataAreaGroupViewModel.CreateGroups(areas).ToList();

			// Company 001 comes before 002 even though it is listed later. Within a company, term
			// 1 comes before term 2, and the tied a3 and a2 come out as a2 then a3.
			Assert.Equal(new[] { "b1 b2", "a1 a2 a3" }, groups.Select(g => string.Join(" ", g.Select(area => area.DatabaseName))));
			// 会社の見出しは最新の期のもの
			Assert.Equal(new[] { "001 乙社", "002 甲社" }, groups.Select(g => g.CompanyCode + " " + g.CompanyName));
		}

		[Fact]
		public void 電卓のXAMLが読み込まれ名前付きの要素がフィールドに入る()
		{
			var view = new InputNumView(new InputNumViewCondition { InitNumString = "1234567" });

			foreach (var name in new[] { "MainGrid", "LabelGrid", "KeyboardEditor", "DesignLabel", "ButtonGrid", "BackSpaceButton", "Image" })
			{
				// Reflection reads the private field with the element's name. It must be set and
				// must match FindByName, which shows the XAML loader filled it.
				var field = typeof(InputNumView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
				Assert.NotNull(field);
				Assert.Same(view.FindByName<object>(name), field);
			}
			var buttons = view.FindByName<Grid>("ButtonGrid");
			Assert.Equal(InputNumView.ButtonGridPadding, buttons.Padding);
			Assert.Equal(22, buttons.Children.Count);
			// The initial string "1234567" is displayed as "1,234,567".
			Assert.Equal("1,234,567", view.FindByName<InputNumViewLabel>("DesignLabel").Text);
		}
	}
}
