/*
 * OnStart and OnResume both ask PcaAppContext to show the activation page. Each first marks
 * whether this is the initial start and passes a count of resumes.
 */
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// アプリの基底クラス。起動と再開のたびに、必要ならログイン・ロックの画面 (ActivationPage) をメニューの上にモーダルで出します。
    /// </summary>
    public class ApplicationBase : Application
    {
        /// <summary>
        /// 再開した回数。
        /// </summary>
        private int m_ActivatedCount;

        protected override async void OnStart()
        {
            base.OnStart();
            var context = PcaAppContext.Instance;
            context.OnStarting = true;
            await context.ShowActivationPageAsync(true, 0);
        }

        protected override async void OnResume()
        {
            base.OnResume();
            var context = PcaAppContext.Instance;
            context.OnStarting = false;
            // Pre-increment makes the first resume pass 1, which leaves 0 to mean the initial
            // start.
            await context.ShowActivationPageAsync(true, ++this.m_ActivatedCount);
        }
    }
}
