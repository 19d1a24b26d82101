/*
 * Shows the pending byte edits held in 修正List and lets the user write them all to the open file,
 * discard them all, or drop one. Each edit's address is split into a 16-byte row index (adr / 16)
 * and column (adr % 16) to update the matching row in mainWnd.DataRecode with ResetHex1. It uses
 * dst after writing and soc when discarding. When the list ends up empty, mainWnd.button30 is
 * hidden and the dialog closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Custom;

namespace プチダンプ {
  /// <summary>
  /// Window30 修正適用.xaml の相互作用ロジック
  /// </summary>
  public partial class Window30 : Window {
    public Window30() {
      InitializeComponent();
    }
    /// <summary>
    /// The caller sets this before showing the dialog. Window_Loaded binds this same list object,
    /// so Clear and RemoveAt change what the ListView shows.
    /// </summary>
    public List<UpdateLog> 修正List;
    public MainWindow mainWnd;

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      listView.ItemsSource = 修正List;
    }

    private void Button2_Click(object sender, RoutedEventArgs e) {
      MessageBoxResult messageBoxResult = MessageBoxEx.Show(this, "適用しますか?", "修正適用", MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (messageBoxResult == MessageBoxResult.Yes) {
        // 修正
        try {
          // The file is opened without truncation, so only the listed bytes change. Each edit is a
          // seek plus a one-byte write: adr 0x25 writes at offset 37 and updates row 2, column 5.
          using (FileStream fs = new FileStream(mainWnd.fileName, FileMode.Open, FileAccess.ReadWrite)) {
            byte[] wbyte = new byte[1];
            for (int i = 0; i < 修正List.Count; i++) {
              UpdateLog log = 修正List[i];
              fs.Seek(log.adr, SeekOrigin.Begin);
              wbyte[0] = log.dst;
              fs.Write(wbyte, 0, 1);
              int a = (log.adr / 16);
              int b = (log.adr % 16);
              mainWnd.DataRecode[a].ResetHex1(b, wbyte[0]);
            }
          }
          MessageBoxEx.Show(this, "完了", "ファイル書込み", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          // The list is cleared only after the loop finishes. If a write throws, the list stays as
          // it is, rows already updated keep their new values, and the error is shown.
          修正List.Clear();
          DialogResult = true;
          mainWnd.button30.Visibility = Visibility.Hidden;
        } catch (Exception ex) {
          MessageBoxEx.Show(this, ex.Message, "ファイル書き込み失敗", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }
    private void Button1_Click(object sender, RoutedEventArgs e) {
      MessageBoxResult messageBoxResult = MessageBoxEx.Show(this, "消します?", "修正適用", MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (messageBoxResult == MessageBoxResult.Yes) {
        // 消します
        int a, b;
        for (int i = 0; i < 修正List.Count; i++) {
          UpdateLog log = 修正List[i];
          a = (log.adr / 16);
          b = (log.adr % 16);
          mainWnd.DataRecode[a].ResetHex1(b, log.soc);    // 戻す
        }
        修正List.Clear();
        listView.ItemsSource = 修正List;
        mainWnd.button30.Visibility = Visibility.Hidden;
        DialogResult = false;
      }
    }

    private void MenuItem_Click(object sender, RoutedEventArgs e) {
      if (listView.Items.Count == 0) {
        return;
      }
      int index = listView.SelectedIndex;
      if (index < 0) {
        return;
      }
      UpdateLog log = 修正List[index];
      string strLog = log.strAdr + ": " + log.soc.ToString("X2") + " → " + log.dst.ToString("X2");
      MessageBoxResult messageBoxResult = MessageBoxEx.Show(this, strLog + "\n消します?", "修正削除", MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (messageBoxResult == MessageBoxResult.Yes) {
        // 削除
        int a, b;
        a = (log.adr / 16);
        b = (log.adr % 16);
        mainWnd.DataRecode[a].ResetHex1(b, log.soc);    // 戻す

        // Removing by the ListView's selected index relies on the view listing 修正List in its own
        // order.
        修正List.RemoveAt(index);
        listView.Items.Refresh();
      }
      if(修正List.Count == 0) {
        mainWnd.button30.Visibility = Visibility.Hidden;
        DialogResult = false;
      }
    }
  }
}
