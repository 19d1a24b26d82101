using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Media;
using System.Reflection;
using プチダンプ.Properties;
using Custom;

namespace プチダンプ {
  /// <summary>
  /// Window90 セッティング.xaml の相互作用ロジック
  /// </summary>
  public partial class Window90 : Window {
    public Window90() {
      InitializeComponent();
    }
    public MainWindow mainWnd;
    private void Window_Loaded(object sender, RoutedEventArgs e) {
      // Integer division truncates. A stored 100000 puts the slider at 1, and applying then stores
      // 65536.
      this.slider1.Value = mainWnd.i初期値 / 65536;
      this.textBlock11.Text = MainWindow.ConvHex(mainWnd.i初期値);
      this.slider2.Value = mainWnd.i最大値 / 8388608;
      this.textBlock12.Text = MainWindow.ConvHex(mainWnd.i最大値);
      FileVersionInfo ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
      this.Label_Product.Content = ver.ProductName;
      this.Label_Version.Content = "Ver."+ver.ProductVersion;
      this.Label_Copyright.Content = ver.LegalCopyright;
    }

    private void button1_Click(object sender, RoutedEventArgs e) {
      int wk = (int)this.slider1.Value;
      // The window field and the saved setting get the same product, so the running value matches
      // what loads next time.
      mainWnd.i初期値 = wk * 65536;
      Settings.Default.初期値 = wk * 65536;
      wk = (int)this.slider2.Value;
      mainWnd.i最大値 = wk * 8388608;
      Settings.Default.最大値 = wk * 8388608;
      Settings.Default.Save();
      SystemSounds.Beep.Play();
      MessageBoxEx.Show(this, "適用しました。♪");
    }
    private void button_Click(object sender, RoutedEventArgs e) {
      DialogResult = true;
    }
    private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      // ValueChanged may fire while InitializeComponent is still building the window, before
      // textBlock11 exists, so the update is skipped then.
      if (this.textBlock11 == null) {
        return;
      }
      int wk = (int)this.slider1.Value;
      this.textBlock11.Text = MainWindow.ConvHex(wk * 65536);
    }
    private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      if (this.textBlock12 == null) {
        return;
      }
      int wk = (int)this.slider2.Value;
      this.textBlock12.Text = MainWindow.ConvHex(wk * 8388608);
    }

    private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
      // Opens the link in the system's default handler. Marking the event handled stops the
      // hyperlink from navigating on its own.
      Process.Start(e.Uri.AbsoluteUri);
      e.Handled = true;
    }
  }
}
