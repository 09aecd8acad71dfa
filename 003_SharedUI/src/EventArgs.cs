using System;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// 再描画が必要になったことを知らせるイベントのデータ。
    /// </summary>
    public class InvalidatedEventArgs : EventArgs
    {
        /// <summary>
        /// 全体の再描画を表す InvalidatedEventArgs のインスタンスを初期化します。
        /// </summary>
        public InvalidatedEventArgs()
            : this(Rectangle.Zero)
        {
        }

        /// <summary>
        /// 指定の範囲の再描画を表す InvalidatedEventArgs のインスタンスを初期化します。
        /// </summary>
        /// <param name="bounds">再描画する範囲 (Rectangle.Zero は全体)。</param>
        public InvalidatedEventArgs(Rectangle bounds)
        {
            this.Bounds = bounds;
        }

        /// <summary>
        /// 再描画する範囲 (Rectangle.Zero は全体) を取得します。
        /// </summary>
        public Rectangle Bounds { get; private set; }
    }

    /// <summary>
    /// 参照画面で選ばれた項目を知らせるイベントのデータ。
    /// </summary>
    public class RefItemSelectedEventArgs<T> : EventArgs
    {
        public RefItemSelectedEventArgs(T entity)
        {
            this.Entity = entity;
        }

        /// <summary>
        /// 選ばれたエンティティを取得します。
        /// </summary>
        public T Entity { get; private set; }
    }
}
