/*
 * Edits one byte at address adrs, with buttons to step backward or forward. Display loads the
 * original value (data1) and the current value (data2), taking both from an existing 修正List entry
 * for that address, otherwise from the row's hex1. Each button first validates the text with
 * DataCheck and records it with Update before moving or closing. mx, computed on load, is the
 * total byte count, so stepping stops at the last byte.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using Custom;

namespace プチダンプ {
  /// <summary>
  /// Window35 修正入力.xaml の相互作用ロジック
  /// </summary>
  public partial class Window35 : Window {
    public Window35() {
      InitializeComponent();
    }
    public MainWindow mainWindow;
    public int adrs;
    private byte data1;
    private byte data2;
    private int mx;

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      int i = mainWindow.DataRecode.Count;
      // Every row but the last holds 16 bytes. For example, 3 rows with 5 bytes in the last give
      // mx = 2*16 + 5 = 37, so addresses run 0..36.
      mx = (i - 1) * 16 + mainWindow.DataRecode[i-1].Count;
      Display();
    }
    private void Button1_Click(object sender, RoutedEventArgs e) {
      if (!DataCheck()) {
        return;
      }
      Update();
      DialogResult = true;
    }
    private void Button10_Click(object sender, RoutedEventArgs e) {
      if (!DataCheck()) {
        return;
      }
      Update();
      if (adrs > 0) {
        adrs--;
      } else {
        System.Media.SystemSounds.Beep.Play();
      }
      Display();
    }
    private void Button11_Click(object sender, RoutedEventArgs e) {
      if (!DataCheck()) {
        return;
      }
      Update();
      if (adrs < mx - 1) {
        adrs++;
      } else {
        System.Media.SystemSounds.Beep.Play();
      }
      Display();
    }
    private void Button_Click(object sender, RoutedEventArgs e) {
      byte.TryParse(this.textBox.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture.NumberFormat, out byte b);
      this.textBox.Text = b.ToString("X2");
      // Shifts the pressed hex digit in from the right. The current text is parsed (0 if
      // unparsable) and formatted as two digits; the low digit is kept and the button's digit
      // appended. For example, "3A" followed by "F" gives "AF".
      this.textBox.Text = this.textBox.Text.Substring(1, 1) + ((Button)sender).Content;
    }
    private void Button_Click_CLR(object sender, RoutedEventArgs e) {
      this.textBox.Text = "";
      Keyboard.Focus(textBox);
    }

    private bool DataCheck() {
      if (byte.TryParse(this.textBox.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture.NumberFormat, out data2)) {
        return true;
      }
      // When parsing fails, TryParse leaves data2 at 0, so the box is reset to "00" before the
      // error is shown.
      this.textBox.Text = data2.ToString("X2");
      MessageBoxEx.Show(this, "16進数で入力してください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
      Keyboard.Focus(textBox);
      return false;
    }
    private int Search() {
      int r = -1;
      for (int i = 0; i < mainWindow.修正List.Count; i++) {
        if (mainWindow.修正List[i].adr == adrs) {
          r = i;
          break;
        }
      }
      return r;
    }
    private void Update() {
      int a = adrs / 16;
      int b = adrs % 16;
      var recode = mainWindow.DataRecode[a];
      // With no entry yet, an unchanged value is ignored; otherwise the row is updated and a new
      // log is added, keeping the list sorted by address. With an existing entry, going back to
      // the original soc removes the entry; any other value replaces dst. The text column is then
      // re-encoded from hex1.
      int c = Search();
      if (c == -1) {
        if (data1 == data2) {
          return;
        }
        recode.SetHex1(b, data2);
        recode.SetMoji(mainWindow.Encode(mainWindow.CurrentCodePage, recode.hex1, recode.Count));
        UpdateLog log = new UpdateLog(adrs, data1, data2);
        mainWindow.修正List.Add(log);
        mainWindow.修正List.Sort((x, y) => x.adr - y.adr);
      } else {
        if (mainWindow.修正List[c].soc == data2) {
          mainWindow.修正List.RemoveAt(c);
          recode.ResetHex1(b, data2);
        } else {
          mainWindow.修正List[c].dst = data2;
          recode.SetHex1(b, data2);
        }
        recode.SetMoji(mainWindow.Encode(mainWindow.CurrentCodePage, recode.hex1, recode.Count));
      }
    }
    private void Display() {
      int a = adrs / 16;
      int b = adrs % 16;
      var recode = mainWindow.DataRecode[a];
      int c = Search();
      if (c < 0) {
        this.data1 = recode.hex1[b];
        this.data2 = recode.hex1[b];
      } else {
        this.data1 = mainWindow.修正List[c].soc;
        this.data2 = mainWindow.修正List[c].dst;
      }
      this.label2.Content = MainWindow.ConvHex(this.adrs);
      this.label4.Content = this.data1.ToString("X2");
      this.textBox.Text = this.data2.ToString("X2");
      Keyboard.Focus(textBox);
    }
  }
}
