/*
 * Dialog that collects up to ten search bytes, either as two-digit hex in ten text boxes or as
 * text encoded with the main window's current code page. Custom key, caret and on-screen button
 * handling keeps each box to two hex digits and moves texboxNo between boxes. Moji and
 * TextBox_TextChanged show each input in the other form as a preview. On OK the bytes go back into
 * searchText as an uppercase hex string, and returnMode records which button closed the dialog;
 * the chosen tab is saved to settings whenever it changes. The caller sets mainWindow and may
 * preset searchText before showing the dialog.
 */
using System;
using System.Windows;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace プチダンプ
{
    /// <summary>
    /// Window20.xaml の相互作用ロジック
    /// </summary>
    public partial class Window20 : Window
    {
		// 親Window
		public MainWindow mainWindow;

		// 検索文字列
		public string searchText = "";
		/// <summary>
		/// Bytes of the text-tab input; Window_Loaded fills them and TextBox_TextChanged replaces
		/// them on each edit.
		/// </summary>
		private byte[] hx = new byte[10];

        public Window20()
        {
			InitializeComponent();
			texbox[0] = tx1;
			texbox[1] = tx2;
			texbox[2] = tx3;
			texbox[3] = tx4;
			texbox[4] = tx5;
			texbox[5] = tx6;
			texbox[6] = tx7;
			texbox[7] = tx8;
			texbox[8] = tx9;
			texbox[9] = tx10;
		}

		// フォーカス操作用変数
		private int texboxNo;
		// Tabモード用
		private int initialFlag;
		// 戻り値モード(0 16進検索 1 文字検索 2 正規表現
		public int returnMode;
        private TextBox[] texbox = new TextBox[10];

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			// タブ有効
			int tabmode = プチダンプ.Properties.Settings.Default.検索入力モード;
			// Only 0 (hex) and 1 (text) are valid tabs. initialFlag is set afterwards, so the
			// SelectionChanged raised here does not write back to settings.
			tabControl.SelectedIndex = (tabmode % 2);
			initialFlag = 1;

			texboxNo = 0;
			for ( int i = 0; i < 10; i++ ) {
				texbox[i].Text = "";
			}
			if ( "" == searchText) return;

			// The preset is split into two-character boxes. An odd length gets a trailing 0, so
			// "ABC" becomes "AB" and "C0", and more than 20 characters are cut so that at most ten
			// boxes are filled.
			if ( (searchText.Length % 2) != 0 ) {
				searchText += "0";
			}
			if ( searchText.Length > 20 ) {
				searchText = searchText.Substring(0, 20);
			}
			for ( int i = 0; i < searchText.Length/2; i++ ) {
				texbox[i].Text = searchText.Substring(i*2, 2);
			}
			Moji();
			// Only the leading run of valid hex boxes is decoded into the text tab; the first
			// empty or invalid box ends it.
			int nn = 0;
			for (int i = 0; i < 10; i++) {
				string tt = texbox[i].Text;
				if ( "" == tt) break;
				if (! byte.TryParse(tt, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out byte xx)) {
					break;
				}
				hx[i] = xx;
				nn++;
			}
			if ( nn <= 0 ) return;

			string xn =	mainWindow.Encode(mainWindow.CurrentCodePage, hx, nn);
			textBox50.Text = xn;
		}

		private void Window_ContentRendered(object sender, EventArgs e)
        {
			Keyboard.Focus(texbox[0]);
			Keyboard.Focus(textBox50);
        }

		// OKボタンを押した時
		private void Button1_Click(object sender, RoutedEventArgs e)
		{
			returnMode = 0;
			if ( sender == button5 ) returnMode = 2;
			if ( sender == button6 ) returnMode = 1;
			string aa = "";

			// Hex tab: boxes are read up to the first empty one, and each is re-formatted as two
			// uppercase digits, so "a" becomes "0A". An invalid box shows a message and keeps the
			// dialog open.
			if ( tabControl.SelectedIndex == 0 ) {
				for (int i = 0; i < 10; i++) {
					string ss = texbox[i].Text;
					if ( "" == ss ) break;

					if ( ! byte.TryParse(ss , System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture,  out byte ba )) {
						Custom.MessageBoxEx.Show(this, "16進数で入力してください。", "検索入力", MessageBoxButton.OK, MessageBoxImage.Hand);
						Keyboard.Focus(texbox[texboxNo]);
						return;
					}

					aa += ba.ToString("X2");
				}
			} else {
				string sss = textBox50.Text;
				// Text tab: only the first ten encoded bytes are kept, the same limit as the hex
				// tab.
				byte[] ba = System.Text.Encoding.GetEncoding(mainWindow.CurrentCodePage).GetBytes(sss);
				aa = "";

				for (int i = 0; i < ba.Length; i++) {
					if ( i == 10 ) break;
					aa += (ba[i].ToString("X2"));
				}
			}

			searchText = aa;
			DialogResult = true;
		}
		// キーボードボタン
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			string ss = ((Button)sender).Content as string;
			SetKey(ss[0]);

		}
		// レ ボタン
		private void Button_Click_CLR(object sender, RoutedEventArgs e)
		{
			texbox[texboxNo].Text = "";
			Keyboard.Focus(texbox[texboxNo]);
		}
		private void Button20_Click(object sender, RoutedEventArgs e)
		{
			KeyBackSpace();
		}
		// ← ボタン
		private void Button_ClickTab1(object sender, RoutedEventArgs e)
		{
			KeyLeft();
		}
		// → ボタン
		private void Button_ClickTab2(object sender, RoutedEventArgs e)
		{
			KeyRight();
		}
		// カーソル変更時
		private void Tx_GotFocus(object sender, RoutedEventArgs e)
		{
			Moji();

			// Tracks which box is being edited. Focus arriving from any other element resets
			// editing to the first box.
			for ( int i = 0; i < 10; i++ ) {
				if ( sender == texbox[i] ) {
					texboxNo = i;
					return;
				}
			}
			texboxNo = 0;
			Keyboard.Focus(texbox[texboxNo]);
		}
		// 全クリボタン
		private void Button10_Click(object sender, RoutedEventArgs e)
		{
			for ( int i = 0; i < 10; i++ ) {
				texbox[i].Text = "";
			}
			Keyboard.Focus(texbox[0]);
		}

		// キー入力関連
		private void Tx_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			int nn = 0;
			if (e.Key == Key.Back) {
				KeyBackSpace();
				e.Handled = true;
				return;
			}
			if (e.Key == Key.Right) {
				KeyRight();
				e.Handled = true;
				return;
			}
			if (e.Key == Key.Left) {
				KeyLeft();
				e.Handled = true;
				return;
			}
			// Delete keeps the text box's default handling. Return and Tab only move on to the
			// next box.
			if ( e.Key == Key.Delete ) {
				return;
			}
			if (e.Key == Key.Return ) {
                nn = 1;
            }
			if ( e.Key == Key.Tab ) {
				nn = 1;
			}

			// Virtual key codes for digit and letter keys equal their ASCII characters, so 0–9 and
			// A–F pass the hex test; numpad keys are mapped by hand. Any other key is swallowed.
			char cc = (char)KeyInterop.VirtualKeyFromKey(e.Key);
			if ( e.Key == Key.NumPad0 ) cc = '0';
			if ( e.Key == Key.NumPad1 ) cc = '1';
			if ( e.Key == Key.NumPad2 ) cc = '2';
			if ( e.Key == Key.NumPad3 ) cc = '3';
			if ( e.Key == Key.NumPad4 ) cc = '4';
			if ( e.Key == Key.NumPad5 ) cc = '5';
			if ( e.Key == Key.NumPad6 ) cc = '6';
			if ( e.Key == Key.NumPad7 ) cc = '7';
			if ( e.Key == Key.NumPad8 ) cc = '8';
			if ( e.Key == Key.NumPad9 ) cc = '9';

			if ( Uri.IsHexDigit( cc )) {
				nn = 2;
			}

			if ( nn == 2 ) {
				// 16進数
				SetKey(cc);
				e.Handled = true;
				return;
			}
			if ( nn == 1 ) {
				// カーソルを進める
				if ( texboxNo < 9 ) texboxNo++;
				Keyboard.Focus(texbox[texboxNo]);
				e.Handled = true;
				return;
			}
			e.Handled = true;
			return;
		}
		// カーソル右キー
		private void KeyRight()
        {
			// With the caret at the end of a box, it moves to the start of the next box; in the
			// last box it stays where it is.
			if ( texbox[texboxNo].Text.Length <= texbox[texboxNo].SelectionStart ) {
				// 最後の場合は次に移動する
				if ( texboxNo < 9 ) {
					texboxNo++;
					texbox[texboxNo].SelectionStart = 0;
				}
			} else {
				texbox[texboxNo].SelectionStart++;
			}
			Keyboard.Focus(texbox[texboxNo]);
		}
		// カーソル左キー
		private void KeyLeft()
        {
			if ( texbox[texboxNo].SelectionStart == 0 ) {
				// 最初のカーソル位置なら前へ
				if ( texboxNo > 0 ) {
					texboxNo--;
					texbox[texboxNo].SelectionStart = texbox[texboxNo].Text.Length;
				}

            }else if ( texbox[texboxNo].SelectionStart > 0 ) {
				texbox[texboxNo].SelectionStart--;
            }
			Keyboard.Focus(texbox[texboxNo]);
		}
		// backspace
		private void KeyBackSpace()
		{
			// A box with fewer than two digits is cleared and the caret goes to the end of the
			// previous box. With the caret at 0, only the second digit is kept before moving back.
			// Otherwise only the first digit is kept.
			string ss = texbox[texboxNo].Text;

			if (ss.Length < 2) {
				texbox[texboxNo].Text = "";
				// カーソルを前へ
				if ( texboxNo > 0 ) texboxNo--;
				texbox[texboxNo].SelectionStart = texbox[texboxNo].Text.Length;

			}else if ( texbox[texboxNo].SelectionStart == 0 ) {
				texbox[texboxNo].Text = ss.Substring(1, 1);
				// カーソルを前へ
				if ( texboxNo > 0 ) texboxNo--;
				texbox[texboxNo].SelectionStart = texbox[texboxNo].Text.Length;

			}
			else {
				texbox[texboxNo].Text = ss.Substring(0, 1);
				texbox[texboxNo].SelectionStart = 1;
			}
			Keyboard.Focus(texbox[texboxNo]);
		}

		// カーソル位置に入力
		private void SetKey(char key)
		{
			// Typing overwrites: the digit replaces the character at the caret, and filling the
			// second position moves on to the start of the next box. For example, box "4" with the
			// caret at 1 and key '1' gives "41" and moves to the next box. With the caret at 2,
			// the digit becomes the first character of the next box.
			string ss = texbox[texboxNo].Text;
			string sx = key.ToString();

			if (ss.Length < 1) {
				// 空テキストボックス
				texbox[texboxNo].Text = sx;
				texbox[texboxNo].SelectionStart = 1;

			} else if (ss.Length == 1 ) {
				// 文字が１つの場合
				if (texbox[texboxNo].SelectionStart == 0) {
					// 前に寄せて表示
					texbox[texboxNo].Text = sx;
					texbox[texboxNo].SelectionStart = 1;
				} else {
					texbox[texboxNo].Text = ss + sx;
					// カーソルを進める
					if (texboxNo < 9) {
						texboxNo++;
						texbox[texboxNo].SelectionStart = 0;
					} else {
						texbox[texboxNo].SelectionStart = 2;
					}
				}
			}else {
				if (texbox[texboxNo].SelectionStart == 0) {
					texbox[texboxNo].Text = sx + ss.Substring(1, 1);
					texbox[texboxNo].SelectionStart = 1;
				} else if (texbox[texboxNo].SelectionStart == 1) {
					texbox[texboxNo].Text = ss.Substring(0, 1) + sx;
					// カーソルを進める
					if (texboxNo < 9) {
						texboxNo++;
						texbox[texboxNo].SelectionStart = 0;
					} else {
						texbox[texboxNo].SelectionStart = 2;
					}

				} else {
					// カーソルを進める
					if (texboxNo < 9) {
						texboxNo++;
						texbox[texboxNo].SelectionStart = 0;
						ss = texbox[texboxNo].Text;
						if ( ss.Length <= 1 ) {
							texbox[texboxNo].Text = sx;
							texbox[texboxNo].SelectionStart = 1;
						} else {
							texbox[texboxNo].Text = sx + ss.Substring(1, 1);
							texbox[texboxNo].SelectionStart = 1;
						}
					}
				}

			}
			Keyboard.Focus(texbox[texboxNo]);
		}

		// 16進数から文字へ変換
		private void Moji()
		{
			// Decodes the leading valid boxes with mainWindow.Encode for the preview shown with
			// the hex tab.
			byte[] db = new byte[20];

			int ni = 0;
			for (int i = 0; i < 10; i++) {
				string ss = texbox[i].Text;
				if ( "" == ss) break;
				if (! byte.TryParse(ss, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out byte ba )) {
					break;
				}
				db[i] = ba;
				ni++;
			}

			textBlock.Text = mainWindow.Encode(mainWindow.CurrentCodePage, db, ni);

		}
		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			string src = textBox50.Text;
			hx = System.Text.Encoding.GetEncoding(mainWindow.CurrentCodePage).GetBytes(src);
			string sHex = "";
			// Shows at most ten bytes as dash-separated hex, for example "41-42-43"; the trailing
			// dash is removed.
			for (int i = 0; i < hx.Length; i++) {
				if ( i == 10 ) break;
				sHex += hx[i].ToString("X2") + "-";
			}
			if ( sHex.Length > 0) {
				sHex = sHex.Substring(0, sHex.Length - 1);
			}
			textBlock50.Text = sHex;
		}
		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignored until Window_Loaded has applied the saved tab. Any index other than 0 or 1
			// is not saved.
			if ( this.initialFlag == 0 ) return;

			int tg = tabControl.SelectedIndex;
			if ( tg < 0 || tg > 1 ) return;
			プチダンプ.Properties.Settings.Default.検索入力モード = tg;

		}
    }
}
