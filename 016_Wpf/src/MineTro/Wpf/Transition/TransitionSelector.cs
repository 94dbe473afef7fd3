/*
 * Base for picking the transition used when the displayed content changes; this default returns
 * null for every pair, and subclasses override SelectTransition to choose one.
 */
using System.Windows;

namespace MineTro.Wpf.Transition
{
    /// <summary>
    /// 遷移クラスを決定する機能を提供するベースクラス
    /// </summary>
    public class TransitionSelector : DependencyObject
    {
        /// <summary>
        /// 遷移クラスを決定する
        /// </summary>
        /// <param name="oldContent">以前の表示コンテンツ</param>
        /// <param name="newContent">変更の表示コンテンツ</param>
        /// <returns>遷移クラス</returns>
        public virtual Transition SelectTransition(object oldContent, object newContent)
        {
            return null;
        }
    }
}
