/*
 * Holds the status-bar message for binding.
 */
using Prism.Mvvm;

namespace BottomStatusBar.ViewModels
{
    public class BottomStatusBarViewModel : BindableBase
    {
        /// <summary>
        /// ステータスバーに表示するメッセージ。
        /// </summary>
        private string _message;
        public string Message
        {
            get { return _message; }
            // SetProperty notifies bindings only when the value actually changes.
            set { SetProperty(ref _message, value); }
        }
    }
}
