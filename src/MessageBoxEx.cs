using System.Windows;

namespace Custom {
  /// <summary>
  /// The message box that the windows show: a System.Windows.MessageBox, owned by the given window
  /// so that it shows over it.
  /// </summary>
  public static class MessageBoxEx {
    public static MessageBoxResult Show(Window owner, string text) {
      return MessageBox.Show(owner, text);
    }
    public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon) {
      return MessageBox.Show(owner, text, caption, button, icon);
    }
    // The reading worker thread calls this form, with no owner.
    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) {
      return MessageBox.Show(text, caption, button, icon);
    }
  }
}
