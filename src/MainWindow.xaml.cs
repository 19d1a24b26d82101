/*
 * A hex dump viewer window. It reads a file on a BackgroundWorker into rows of 16 bytes
 * (ColumnRecode) and binds them to a DataGrid, and it shows each row's bytes as text in the
 * selected code page. A file longer than i初期値 is first loaded only up to that size. button15 then
 * continues the load to the end or up to i最大値, building the rows in DataRecode2 and swapping that
 * in when the worker completes. Hex search turns the text box into a byte pattern, scans the rows
 * on a thread-pool task and highlights hits with SetFlag2. Mouse handlers track the byte under the
 * pointer, which a double-click hands to Window35, and pending edits in 修正List go to Window30. The
 * busy flags worker1.IsBusy and CodePageBusy stop a load, a code-page switch or a search from
 * overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using プチダンプ.Properties;

namespace プチダンプ
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Column 0–15 of the byte under the mouse inside CurrentRecode, or -1 when no byte is
        /// hovered; MyMouseEnter sets it and MyMouseLeave resets it to -1.
        /// </summary>
        private int SelectHexPos = -1;
        /// <summary>
        /// Absolute file offset of the current search hit or chosen start byte, -1 when there is
        /// none; because row i starts at offset i*16, the row is SearchPos / 16 and the column
        /// SearchPos % 16.
        /// </summary>
        private int SearchPos;
        /// <summary>
        /// 1 while the cells of the current hit are flagged through SetFlag2(1), 0 after they were
        /// cleared; SearchReset only clears when this is 1.
        /// </summary>
        private int SearchSwitch;
        /// <summary>
        /// Byte length of the last matched pattern, written by Compare and used by SetFlag2 to know
        /// how many cells to flag.
        /// </summary>
        private int SearchCnt;
        /// <summary>
        /// The sixteen column header cells hx00–hx15, looked up in the constructor; the hovered
        /// column's header gets a SkyBlue background.
        /// </summary>
        private TextBlock[] HexHeaderPtr = new TextBlock[16];

        /// <summary>
        /// Reads the file off the UI thread; its IsBusy flag is checked before loading, searching,
        /// switching code page or applying edits.
        /// </summary>
        public BackgroundWorker worker1 = new BackgroundWorker();
        public string fileName;
        /// <summary>
        /// Full file length taken from FileInfo in DataSet; chooses readType and is shown in the
        /// status text.
        /// </summary>
        private long fileLength;
        /// <summary>
        /// Number of bytes the current read pass reads, set by Worker1_DoWork for each readMode.
        /// </summary>
        public int fileSize;
        /// <summary>
        /// Size of the first partial read, from the settings.
        /// </summary>
        public int i初期値;
        /// <summary>
        /// Upper limit of bytes loaded in total, from the settings; also the progress denominator
        /// cap.
        /// </summary>
        public int i最大値;
        /// <summary>
        /// Code page used by Encode for every row's text column and for the tooltip text.
        /// </summary>
        public int CurrentCodePage;
        /// <summary>
        /// Rows bound to the grid; row i holds the bytes from offset i*16, which the seek in
        /// Worker1_DoWork, search and the tooltip all depend on.
        /// </summary>
        public ObservableCollection<ColumnRecode> DataRecode;
        /// <summary>
        /// DataSet creates a new instance for each continuation, and Worker1_RunWorkerCompleted
        /// makes it the new DataRecode.
        /// </summary>
        public ObservableCollection<ColumnRecode> DataRecode2; // 続きを読み込む際にダンプデータを保存しておくための一時的なバッファ
        /// <summary>
        /// Entries read from CodePageList.txt in file order; it is the combo box's ItemsSource, so
        /// comboBox.SelectedIndex indexes it directly.
        /// </summary>
        private List<Encdata> コードList;
        /// <summary>
        /// Pending edits; while it has entries, closing, opening or dropping a file asks before
        /// discarding them, and button30 is shown.
        /// </summary>
        public List<UpdateLog> 修正List;
        /// <summary>
        /// The row under the mouse, or null; set by MyMouseEnter and cleared by MyMouseLeave.
        /// </summary>
        private ColumnRecode CurrentRecode;
        /// <summary>
        /// 1 while ComboBox_SelectionChanged re-encodes all rows; DataSet, FileOpenExecute and
        /// another code-page change refuse to start while it is 1.
        /// </summary>
        public int CodePageBusy;
        /// <summary>
        /// Also passed as the worker argument and read again in Worker1_RunWorkerCompleted to
        /// decide whether DataRecode2 replaces DataRecode.
        /// </summary>
        private int readType; // ファイルリードの種類 0:全体 1:先頭を初期値まで　2:2回目以降 3:2回目最大値まで

        /// <summary>
        /// Win32 call that moves the mouse pointer to screen coordinates; used to put the pointer
        /// back after Window35 closes.
        /// </summary>
        [DllImport("USER32.dll", EntryPoint = "SetCursorPos", CallingConvention = CallingConvention.StdCall)]
        private static extern void SetCursorPos(int X, int Y);
        /// <summary>
        /// Win32 call that returns the pointer position in screen pixels; used to place Window35 at
        /// the pointer.
        /// </summary>
        [DllImport("USER32.dll", EntryPoint = "GetCursorPos", CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetCursorPos(out POINT lpPoint);
        /// <summary>
        /// Same layout as the Win32 POINT: two sequential 32-bit integers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }
        /// <summary>
        /// Same layout as the Win32 RECT: four sequential 32-bit integers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;        // 左上隅（X座標）
            public int Top;         // 左上隅（Y座標）
            public int Right;       // 右下隅（X座標）
            public int Bottom;      // 右下隅（Y座標）

            public RECT(int left, int top, int right, int bottom)
            {
                this.Left = left;
                this.Top = top;
                this.Right = right;
                this.Bottom = bottom;
            }
        }
        //Windowの位置を保存
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Must hold the structure size before GetWindowPlacement or SetWindowPlacement is
            /// called.
            /// </summary>
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }
        /// <summary>
        /// Win32 call that applies a saved show state and normal position to a window handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        internal static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
        /// <summary>
        /// Win32 call that reads a window's show state and its minimized, maximized and normal
        /// positions.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        internal static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
        private const int SW_SHOWNORMAL = 1;     // ウィンドウをアクティブにして表示。最小化または最大化されていた場合は、元の大きさに戻る
        private const int SW_SHOWMINIMIZED = 2;  // ウィンドウをアクティブにして、アイコン化して表示


        /// <summary>
        /// Fills the combo box with the code pages listed in CodePageList.txt next to the
        /// executable and selects the one saved in the settings. If the list ends up empty, a
        /// single 932 entry is used. A missing file or a read error is reported but not thrown.
        /// </summary>
        private void GetCodeList()
        {
            コードList = new List<Encdata>();

            // The folder of the running assembly, with a trailing backslash so the file name can
            // be appended.
            string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\"; // 実行ファイルのあるフォルダ
            string fn = dir + "CodePageList.txt";

            int savedCodePage = 0;
            if (File.Exists(fn) == false)
            {
                Custom.MessageBoxEx.Show(this, "カレントディレクトリにCodePageList.txtが見つかりません。", "コードページロード", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                try
                {
                    int index = 0;
                    // The file is read as UTF-8; every line becomes one Encdata from its
                    // comma-separated fields, numbered from 0 in file order.
                    using (StreamReader r = new StreamReader(fn, System.Text.Encoding.GetEncoding("UTF-8")))
                    {
                        string line = "";
                        while ((line = r.ReadLine()) != null)
                        {
                            Encdata enc = new Encdata(line.Split(','))
                            {
                                no = index++
                            };
                            コードList.Add(enc);
                        }
                    }
                }
                catch (Exception e)
                {
                    // On a read error the entries read before the failure stay in the list.
                    Custom.MessageBoxEx.Show(this, e.Message, "コードページロード", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Empty after a missing file, an empty file or an error on the first line: fall back
            // to one entry for code page 932 so Encode always has a code page.
            if (コードList.Count == 0)
            {
                Encdata enc = new Encdata(new string[] { "932", "日本語 (シフト JIS)" });
                コードList.Add(enc);
                CurrentCodePage = 932;
                comboBox.SelectedIndex = 0;
                comboBox.ItemsSource = コードList;
            }
            else
            {
                // Items are bound before the saved code page is searched so SelectedItem can point
                // at one of them.
                comboBox.ItemsSource = コードList;

                savedCodePage = Properties.Settings.Default.CodePage; //前回起動時のコードページ

                // The first entry whose CodePage equals the saved value wins, and the early return
                // skips the fallback below.
                foreach (var enc in コードList)
                {
                    if (enc.CodePage == savedCodePage)
                    {
                        comboBox.SelectedItem = enc;
                        CurrentCodePage = savedCodePage;
                        return;
                    }
                }
                // No entry matches the saved value, for example on first run: take the first
                // entry.
                comboBox.SelectedIndex = 0;
                CurrentCodePage = コードList[0].CodePage;
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            // The loading column starts collapsed; DataSet widens it to 70 pixels when a file is
            // loaded only in part.
            column.Width = new GridLength(0, GridUnitType.Pixel);
            button30.Visibility = Visibility.Hidden;

            i初期値 = Properties.Settings.Default.初期値;
            i最大値 = Properties.Settings.Default.最大値;

            DataRecode = new ObservableCollection<ColumnRecode>();
            // With a lock object registered, the worker thread can add rows to this collection
            // while the grid is bound to it.
            BindingOperations.EnableCollectionSynchronization(DataRecode, new object()); // コレクションの複数スレッドから操作を許可する
            修正List = new List<UpdateLog>();

            // All sixteen header cells must exist because the mouse handlers index HexHeaderPtr by
            // column; if one is missing the window closes.
            for (int i = 0; i < 16; i++)
            {
                HexHeaderPtr[i] = (TextBlock)dataGrid.FindName(string.Format("hx{0:00}", i));
                if (HexHeaderPtr[i] == null)
                {
                    this.Close();
                    return;
                }
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The worker events are wired once here, before any load can start.
            worker1.DoWork += new DoWorkEventHandler(Worker1_DoWork);
            worker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker1_RunWorkerCompleted);
            worker1.ProgressChanged += new ProgressChangedEventHandler(Worker1_ProgressChanged);
            worker1.WorkerReportsProgress = true;
            worker1.WorkerSupportsCancellation = true;

            // The code page list must be loaded before a file given on the command line is read,
            // because Encode uses CurrentCodePage.
            GetCodeList();

            fileName = "";

            // 外部から起動されていた場合のファイル名
            if (App.CommandLineArgs != null)
            {
                // Only the first argument starting with "CD " (any case) counts, for example "cd
                // C:\data.bin" gives "C:\data.bin"; the length test needs at least one character
                // after the prefix.
                foreach (string line in App.CommandLineArgs)
                {
                    if (line.Length > 3 && string.Compare(line.Substring(0, 3), "CD ", true) == 0) // 大文字小文字区別しない
                    {
                        fileName = line.Substring(3).Trim();
                        break;
                    }
                }

                // No argument carried a file name, so the window opens empty.
                if (fileName == "")
                {
                    return;
                }
                DataSet(0, fileName); // 指定ファイルの表示
            }
        }

        //Windowの位置を保存
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            //Windowの位置を再現
            string str = プチダンプ.Properties.Settings.Default.WindowPosition;
            // Runs at SourceInitialized because the window handle exists by then while the window
            // is not yet shown, so the restored position is used from the first frame.
            MainWindow.SetWindowPlacement1(this, str);
        }
        /// <summary>
        /// Restores a placement from the nine comma-separated integers SaveWindowPlacement1 writes:
        /// showCmd, minimized X and Y, maximized X and Y, then normal Left, Top, Right, Bottom.
        /// With fewer than nine fields, as with an empty setting, it returns without a message; a
        /// field that does not parse shows the error and changes nothing.
        /// </summary>
        public static void SetWindowPlacement1(Window mainWnd, string str)
        {
            string[] s = str.Split(',');
            if (s.Length < 9)
                return;
            WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
            try
            {
                // SetWindowPlacement needs the structure size in length.
                wp.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                wp.flags = 0;
                wp.showCmd = int.Parse(s[0]);
                wp.minPosition.X = int.Parse(s[1]);
                wp.minPosition.Y = int.Parse(s[2]);
                wp.maxPosition.X = int.Parse(s[3]);
                wp.maxPosition.Y = int.Parse(s[4]);
                wp.normalPosition.Left = int.Parse(s[5]);
                wp.normalPosition.Top = int.Parse(s[6]);
                wp.normalPosition.Right = int.Parse(s[7]);
                wp.normalPosition.Bottom = int.Parse(s[8]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Windows位置復元");
                return;
            }
            // A window saved while minimized is restored in normal state, so the program does not
            // start minimized.
            wp.showCmd = (wp.showCmd == SW_SHOWMINIMIZED) ? SW_SHOWNORMAL : wp.showCmd;
            MainWindow.SetWindowPlacement(new WindowInteropHelper(mainWnd).Handle, ref wp);
        }
        /// <summary>
        /// Reads the window's placement and joins its nine fields with commas, in the order
        /// SetWindowPlacement1 parses. On an exception it returns "", which SetWindowPlacement1
        /// later ignores because splitting it gives only one field.
        /// </summary>
        public static string SaveWindowPlacement1(Window mainWnd)
        {
            //Windowの位置を保存
            string str;
            try
            {
                WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
                wp.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                MainWindow.GetWindowPlacement(new WindowInteropHelper(mainWnd).Handle, out wp);
                str = wp.showCmd.ToString() + "," +
                    wp.minPosition.X.ToString() + "," +
                    wp.minPosition.Y.ToString() + "," +
                    wp.maxPosition.X.ToString() + "," +
                    wp.maxPosition.Y.ToString() + "," +
                    wp.normalPosition.Left.ToString() + "," +
                    wp.normalPosition.Top.ToString() + "," +
                    wp.normalPosition.Right.ToString() + "," +
                    wp.normalPosition.Bottom.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Windows位置保存");
                return "";
            }
            return str;
        }


        /// <summary>
        /// With unapplied edits, anything other than Yes cancels the close. Otherwise it saves the
        /// window placement and the selected code page.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (修正List.Count != 0)
            {
                if (Custom.MessageBoxEx.Show(this, "修正データが適用されずに残っていますが\n適用せずこのまま終了しますか?", "終了", MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // SelectedIndex is -1 when nothing is selected; 0 is used so the list index stays
            // valid.
            int lst = comboBox.SelectedIndex;
            if (lst < 0)
            {
                lst = 0;
            }
            //Windowの位置を保存
            string wp = SaveWindowPlacement1(this);
            プチダンプ.Properties.Settings.Default.WindowPosition = wp;

            // Index into コードList works because that list is the combo box's ItemsSource.
            プチダンプ.Properties.Settings.Default.CodePage = コードList[lst].CodePage;
            プチダンプ.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Starts a file read on worker1. mode 0 loads a new file; any other mode continues the
        /// current one. readType picks how much to read. With i初期値 0x10000, i最大値 0x100000 and a
        /// 0x30000-byte file, mode 0 gives readType 1 and reads 0x10000 bytes, and button15 reads
        /// "全部"; pressing it runs mode 1, which gives readType 2 and reads the rest. It refuses
        /// while a read or code-page switch is running.
        /// </summary>
        private void DataSet(int mode, string fn)
        {
            if (worker1 != null)
            {
                if (worker1.IsBusy)
                {
                    Custom.MessageBoxEx.Show(this, "読込中です。\n終わってからもう一度お願いします♪");
                    return;
                }
            }
            if (this.CodePageBusy == 1)
            {
                Custom.MessageBoxEx.Show(this, "文字列切り替え中です。\n 終わるまでお待ちください。♪");
                return;
            }
            // fileName is set before the length check, so a failed check still leaves the new name
            // and title.
            fileName = fn;
            Title = "プチダンプ [ " + Path.GetFileName(fn) + " ]";
            progressBar1.Value = 0;
            // Lets the new title and the reset progress bar render before the read begins.
            DoEvents();
            try
            {
                FileInfo fi = new FileInfo(fileName);
                fileLength = fi.Length;
            }
            catch (Exception ex)
            {
                Custom.MessageBoxEx.Show(ex.Message, "ファイル読込失敗 01", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // 初期データの読込
            if (mode == 0)
            {
                column.Width = new GridLength(70, GridUnitType.Pixel);
                // The grid is unbound and a new collection is created, so the worker appends the
                // new file's rows to an empty list.
                dataGrid.ItemsSource = null;
                DataRecode = new ObservableCollection<ColumnRecode>();
                // The whole file fits in the first read: no continuation, so the loading column
                // stays collapsed.
                if (fileLength <= i初期値)
                {
                    column.Width = new GridLength(0, GridUnitType.Pixel);
                    readType = 0;
                }
                else
                {
                    // The button shows "全部" when the rest of the file fits under i最大値, otherwise
                    // "最大".
                    if (fileLength < i最大値)
                    {
                        button15.Content = "全部";
                        button15.ToolTip = "全体を読み込みます。";
                    }
                    else
                    {
                        button15.Content = "最大";
                        button15.ToolTip = "最大値までデータを読み込みます。";
                    }
                    // ボタンを点滅させる
                    button15.Background = new SolidColorBrush(Colors.Transparent);
                    // The button fades from Chartreuse to transparent over four seconds to draw
                    // attention.
                    ColorAnimation animation = new ColorAnimation(Colors.Chartreuse, Colors.Transparent, TimeSpan.FromSeconds(4));
                    button15.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                    readType = 1;
                }
            }
            // つづきの読込
            else
            {
                // The existing rows stay bound to the grid while the continuation builds the full
                // list in this collection.
                DataRecode2 = new ObservableCollection<ColumnRecode>();
                if (fileLength <= i最大値)
                {
                    readType = 2;
                }
                else
                {
                    readType = 3;
                }
            }

            // Offsets of an earlier hit would point into different data after reloading.
            SearchPos = -1;
            worker1.RunWorkerAsync(readType);
        }

        /// <summary>
        /// Runs on the worker thread. readMode 0 reads the whole file and 1 reads its first i初期値
        /// bytes. 2 and 3 seek to DataRecode.Count * 16, the end of the rows already loaded, and
        /// read to the end or to i最大値. The bytes are cut into 16-byte ColumnRecode rows with their
        /// offset and decoded text. e.Result stays 0 on success and becomes 9 after any reported
        /// error; cancellation sets e.Cancel.
        /// </summary>
        private void Worker1_DoWork(object sender, DoWorkEventArgs e) // 別スレッド
        {
            e.Result = 0;

            int readMode = (int)e.Argument; // DataSetの渡されたデータ
            FileStream fs = null;
            byte[] arr;

            try
            {
                // FileShare.ReadWrite lets the file be opened even when another process holds it
                // open for writing.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                if (readMode == 0)
                {
                    fileSize = (int)fs.Length;
                }
                else if (readMode == 1)
                {
                    fileSize = i初期値;
                }
                else if (readMode == 2)
                {
                    // Every loaded row holds 16 bytes, so for example 4096 rows put the next read
                    // at offset 0x10000.
                    int kk = DataRecode.Count() * 16; // 1行16桁で構成
                    fs.Seek(kk, SeekOrigin.Begin);
                    fileSize = (int)(fs.Length - kk);
                }
                else if (readMode == 3)
                {
                    int kk = DataRecode.Count() * 16; // 1行16桁で構成
                    fs.Seek(kk, SeekOrigin.Begin);
                    // Reads only as far as offset i最大値.
                    fileSize = i最大値 - kk;
                }
                else
                {
                    return; // ここには来ない
                }

                // Progress denominator: the file length, capped at i最大値.
                int fsize = 0;
                if (fs.Length < i最大値)
                {
                    fsize = (int)fs.Length;
                }
                else
                {
                    fsize = i最大値;
                }

                // 2回目の読込なら まず先に一時的なバッファ(ファイル読込用)からダンプ用のデータをコピー
                // その後に新たらしいデータを読込開始
                if (readMode == 2 || readMode == 3)
                {
                    // The old rows are copied first so DataRecode2 ends up holding the whole dump
                    // in file order. Progress is reported every 16384 rows in tenths of a percent;
                    // at i = 16384 with fsize 1048576 that is 262144 * 1000 / 1048576 = 250, shown
                    // as 25.0%.
                    for (int i = 0; i < DataRecode.Count(); i++)
                    {
                        DataRecode2.Add(DataRecode[i]);
                        if (i % 16384 == 0)
                        {
                            worker1.ReportProgress((int)(i * 16 * 1000.0 / fsize)); // 0.1%単位
                        }
                    }
                }

                int fsize2 = fileSize;
                int p = 0;
                int adr = 0;
                // New rows continue the offsets after the rows already held.
                if (readMode == 2 || readMode == 3)
                {
                    adr = DataRecode.Count() * 16; // アドレス再計算
                }
                while (fsize2 > 0)
                {
                    try
                    {
                        arr = new byte[16]; // 配列を毎回新規に作成
                        // Reads at most 16 bytes and never more than remain in this pass; p is the
                        // number actually read, and Count = p marks how many bytes of the row are
                        // real, so the tail of a short last row is ignored by Compare, Encode and
                        // the tooltip.
                        p = fs.Read(arr, 0, Math.Min(16, fsize2));
                        ColumnRecode columnRecode = new ColumnRecode(adr, arr, Encode(CurrentCodePage, arr, p))
                        {
                            Count = p
                        };
                        // readMode 0 and 1 append straight to the collection DataSet just created;
                        // 2 and 3 append after the copied rows in DataRecode2.
                        if (readMode < 2)
                        {
                            DataRecode.Add(columnRecode);
                        }
                        else
                        {
                            DataRecode2.Add(columnRecode);
                        }
                        adr += p;
                        fsize2 -= p;

                        // adr grows by 16 per full row, so this fires at every 16 KiB boundary; at
                        // adr 0x8000 with fsize 0x10000 it reports 500, shown as 50.0%.
                        if (adr % 16384 == 0)
                        {
                            worker1.ReportProgress((int)(adr * 1000.0 / fsize)); // 0.1%単位
                        }

                        // Checked after every row; on cancel the rows read so far are kept.
                        if (worker1.CancellationPending == true)
                        {
                            e.Cancel = true;
                            fs.Close();
                            break;
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        // The message shows how far the read got, formatted by ConvHex.
                        Custom.MessageBoxEx.Show(ConvHex(adr) + "バイトまで読めましたが　\nメモリが不足でこれ以上読み込めません\n\n最大読込数を調整してください。", "ファイル読込失敗 01", MessageBoxButton.OK, MessageBoxImage.Error);
                        // 9 marks an error for Worker1_RunWorkerCompleted.
                        e.Result = 9;
                        break;
                    }
                    catch (Exception ex)
                    {
                        Custom.MessageBoxEx.Show(ex.Message, "ファイル読込失敗 02", MessageBoxButton.OK, MessageBoxImage.Error);
                        e.Result = 9;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures opening or seeking the file land here.
                Custom.MessageBoxEx.Show(ex.Message, "ファイル読込失敗 03", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Result = 9;
            }
            finally
            {
                if (fs != null)
                {
                    // The stream is released whether the read ended normally, by cancel or by an
                    // error.
                    fs.Dispose();
                }
            }
        }

        // 別スレッドの処理状況を掲示している数値（進捗状況）が変更時に発生するイベントハンドラ
        private void Worker1_ProgressChanged(object sender, ProgressChangedEventArgs e) // 処理のメインスレッド
        {
            // Progress arrives in tenths of a percent: 257 sets the bar to 25 and the text to
            // "25.7%".
            progressBar1.Value = e.ProgressPercentage / 10;
            textBlock99.Text = (e.ProgressPercentage / 10.0).ToString("F1") + "%";
        }

        // 別スレッドの処理が完了したときに発生するイベントハンドラ
        private void Worker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) // 処理のメインスレッド
        {
            // Runs on the UI thread after DoWork ends, whatever the outcome.
            try
            {
                // The swap comes before the outcome checks, so a cancelled or failed continuation
                // still keeps the rows read up to that point.
                if (readType == 2 || readType == 3) // 2回目以降の読込なら リストを更新
                {
                    // Only the reference moves; DataRecode2 already holds the old rows plus the
                    // new ones.
                    DataRecode = DataRecode2; // データコピーするだけだからメモリは食わないし高速
                    SystemSounds.Hand.Play();
                }
                // Cancelled is tested first because e.Result cannot be read for a cancelled run.
                // The button15 label, which Button15_Click set to "キャンセル", goes back to "全部" or
                // "最大" so the user can continue again, and the partial rows are shown.
                if (e.Cancelled == true) //キャンセル時
                {
                    if (readType == 2) // 「全部」に戻す
                    {
                        button15.Content = "全部";
                    }
                    if (readType == 3) // 「最大」に戻す
                    {
                        button15.Content = "最大";
                    }
                    column.Width = new GridLength(70, GridUnitType.Pixel);
                    dataGrid.ItemsSource = DataRecode;
                    dataGrid.Items.Refresh();
                }
                else if ((int)e.Result == 9) // エラー時
                {
                    // The DoWork catch blocks set 9 and have already shown a message; the status
                    // shows Error and the loading column is hidden.
                    textBlock99.Text = "Error";
                    column.Width = new GridLength(0, GridUnitType.Pixel);
                }
                else if (e.Error != null) // エラー時
                {
                    textBlock99.Text = "Error";
                    column.Width = new GridLength(0, GridUnitType.Pixel);
                }

                else // 完了
                {
                    // フォームにあるデータグリッドのデータソースに値を渡す
                    dataGrid.ItemsSource = DataRecode;
                    // After a continuation there is nothing more for button15 to do, so the
                    // loading column is collapsed.
                    if (readType == 2 || readType == 3) // 2回目追加読込なら
                    {
                        column.Width = new GridLength(0, GridUnitType.Pixel);
                    }
                    // An empty file gives no rows, so there is nothing to scroll to.
                    if (DataRecode.Count > 0)
                    {
                        dataGrid.ScrollIntoView(DataRecode[0]);
                    }
                    dataGrid.Items.Refresh();
                    // readType 0 and 2 mean the whole file is now loaded, so the status shows its
                    // total size, for example 0x30000 as "3,0000 バイト"; readType 1 keeps the bar
                    // and loading column for the next step.
                    if (readType == 0 || readType == 2)
                    {
                        progressBar1.Value = 0;
                        textBlock99.Text = ConvHex(fileLength) + " バイト";
                        column.Width = new GridLength(0, GridUnitType.Pixel);
                    }
                    else if (readType == 3) // 追加読込
                    {
                        progressBar1.Value = 0;
                        // Only the first i最大値 bytes are loaded, so the status shows loaded size
                        // over file size.
                        textBlock99.Text = ConvHex(i最大値) + " / " + ConvHex(fileLength) + " バイト";
                        column.Width = new GridLength(0, GridUnitType.Pixel);
                    }
                }
            }
            catch (Exception ex)
            {
                Custom.MessageBoxEx.Show(ex.Message, "完了イベント 04", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Open-file command: blocked while loading or switching code pages. With unapplied edits
        /// it asks before discarding them, then shows a file dialog. On OK the edits are cleared,
        /// button30 is hidden and the file is loaded from the start.
        /// </summary>
        private void FileOpenExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (worker1 != null)
            {
                if (worker1.IsBusy == true)
                {
                    System.Media.SystemSounds.Beep.Play();
                    Custom.MessageBoxEx.Show(this, "読込中です。\n終わってからもう一度お願いします♪");
                    return;
                }
            }
            if (this.CodePageBusy == 1)
            {
                System.Media.SystemSounds.Beep.Play();
                Custom.MessageBoxEx.Show(this, "文字列を変更中です。\n 終わるまでお待ちください。♪");
                return;
            }

            if (修正List.Count != 0)
            {
                if (Custom.MessageBoxEx.Show(this, "修正データが適用されずに残っていますが\n適用せず無効にしますか?", "開く", MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "すべてのファイル|*.*";
            dlg.InitialDirectory = "";

            if (dlg.ShowDialog() == true)
            {
                button30.Visibility = Visibility.Hidden;
                修正List.Clear();
                DataSet(0, dlg.FileName);
            }
            // Resets the search start even when the dialog was cancelled.
            SearchPos = -1;
        }
        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Re-decodes the text column of every loaded row with the newly selected code page on a
        /// thread-pool task while CodePageBusy blocks other operations. The cursor shows a wait
        /// state during the work, and the grid is redrawn afterwards. Out-of-memory and other
        /// exceptions are shown in a message box.
        /// </summary>
        private async void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (worker1 != null)
            {
                if (worker1.IsBusy == true)
                {
                    System.Media.SystemSounds.Beep.Play();
                    Custom.MessageBoxEx.Show(this, "読込中はご遠慮ください。♪");
                    return;
                }
            }

            if (this.CodePageBusy == 1)
            {
                System.Media.SystemSounds.Beep.Play();
                Custom.MessageBoxEx.Show(this, "処理中です。♪");
                return;
            }
            // A cleared selection gives -1; 0 keeps the index valid.
            int lst = comboBox.SelectedIndex;
            if (lst < 0)
            {
                lst = 0;
            }
            CurrentCodePage = コードList[lst].CodePage;
            this.Cursor = Cursors.Wait;
            try
            {
                // Awaiting keeps the window responsive, and the code after the await runs back on
                // the UI thread so it can touch the grid and cursor.
                await System.Threading.Tasks.Task.Run(() =>
                    {
                        this.CodePageBusy = 1;
                        foreach (ColumnRecode columnRecode in this.DataRecode)
                        {
                            // Count limits decoding to the real bytes of each row.
                            columnRecode.moji = this.Encode(this.CurrentCodePage, columnRecode.hex1, columnRecode.Count);
                        }
                        this.CodePageBusy = 0;
                    });
            }
            catch (OutOfMemoryException ex)
            {
                MessageBox.Show(ex.Message, "変換失敗", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                Custom.MessageBoxEx.Show(ex.Message, "変換失敗", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Cleared again here so an exception inside the task cannot leave the flag set.
                this.CodePageBusy = 0;
            }
            // Redraws the rows so the new text is shown.
            dataGrid.Items.Refresh();
            this.Cursor = null;
        }

        //################# 表示関連　かもしれない ここから #####################################
        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Only file drops are accepted; Handled stops the default handling from replacing the
            // chosen effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }
        private void Window_Drop(object sender, DragEventArgs e)
        {
            // Only the first dropped item is used; a folder is rejected.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                if (Directory.Exists(files[0]) == true)
                {
                    Custom.MessageBoxEx.Show(this, "ファイル以外は指定できません。", "ドラッグ＆ドロップ", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // Unapplied edits are discarded only after Yes.
                if (修正List.Count != 0)
                {
                    if (Custom.MessageBoxEx.Show(this, "修正データが適用されずに残っていますが\n適用せず無効にしますか?", "ドロップ", MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    button30.Visibility = Visibility.Hidden;
                    修正List.Clear();
                }
                DataSet(0, files[0]);
            }
        }

        //################# 表示関連　ここから #####################################
        private void Button20_Click(object sender, RoutedEventArgs e)
        {
            // Opens the Window20 dialog with the current search text. On OK it copies the text
            // back, and for returnMode 1 or 2 it starts a search by invoking button22 or button21.
            // returnMode 0 only focuses the search box.
            Window20 w2 = new Window20();
            w2.mainWindow = this;
            w2.searchText = textBox.Text;
            w2.Owner = Window.GetWindow(this);
            if (w2.ShowDialog() == true)
            {
                textBox.Text = w2.searchText;
                if (w2.returnMode != 0) // 0は検索しないでリターン
                {
                    if (w2.returnMode == 2) // 検索方向を前にして検索実行
                    {
                        // Invoking the button through its automation peer raises its Click event
                        // as if it were pressed, so Button21_Click runs with this button as
                        // sender.
                        ButtonAutomationPeer peer = new ButtonAutomationPeer(button21);
                        IInvokeProvider provider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                        provider.Invoke();
                    }
                    else // 検索方向を後ろにして検索実行
                    {
                        ButtonAutomationPeer peer = new ButtonAutomationPeer(button22);
                        IInvokeProvider provider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                        provider.Invoke();
                    }
                }
                else
                {
                    Keyboard.Focus(textBox); // 検索文字列をアクティブ
                }
            }
        }
        /// <summary>
        /// Search handler for both buttons: button22 searches backward and button21 forward. It
        /// clears the previous highlight, parses the pattern and picks a start next to the last
        /// hit. It then tests each (row, column) with Compare on a thread-pool task. On a hit
        /// Compare has already stored SearchPos and SearchCnt, and SearchSet highlights and scrolls
        /// to it.
        /// </summary>
        private async void Button21_Click(object sender, RoutedEventArgs e)
        {
            int forwardBackward = 0; // 検索方向
            if (sender == button22)
            {
                forwardBackward = 1;
            }

            // 処理 ここから
            if (worker1 != null)
            {
                if (worker1.IsBusy == true)
                {
                    SystemSounds.Beep.Play();
                    Custom.MessageBoxEx.Show(this, "読込中はご遠慮ください。♪");
                    return;
                }
            }
            // Nothing loaded, nothing to search.
            if (DataRecode.Count == 0)
            {
                SystemSounds.Beep.Play();
                return;
            }

            // The old highlight must be removed while SearchPos still points at it.
            SearchReset();

            byte[] arr = GetSearchText();
            if (arr == null)
            {
                return;
            }
            int DataLength = arr.Length;

            int i = 0;
            int j = 0;
            if (forwardBackward == 0) // 次を検索
            {
                // Forward search starts one byte after the last hit, or at offset 0 when there is
                // none; a hit at 0x25 starts at 0x26, which is row 2, column 6.
                if (SearchPos >= 0)
                {
                    SearchPos++;
                    i = SearchPos / 16;
                    j = SearchPos % 16;
                }
            }
            else
            {
                // 現在のポインタのひとつ前から開始
                if (SearchPos < 0) // 最終位置から
                {
                    // Backward search with no previous hit starts at the last real byte: the last
                    // row's Count - 1, for example column 4 when that row holds 5 bytes.
                    i = this.DataRecode.Count - 1;
                    j = this.DataRecode[i].Count - 1;
                }
                else // 前を検索
                {
                    // From a hit at 0 this gives -1, then i = 0 and j = -1 because C# division
                    // truncates toward zero; the inner loop is skipped, i drops to -1 and the
                    // search ends with no hit.
                    SearchPos--;
                    i = SearchPos / 16;
                    j = SearchPos % 16;
                }
            }
            this.Cursor = Cursors.Wait;
            int find = 0;
            // The task only reads the rows; the sole shared write is SearchPos and SearchCnt
            // inside Compare on a match.
            await System.Threading.Tasks.Task.Run(() =>
            {
                if (forwardBackward == 0) // 次を検索
                {
                    // Every column 0–15 is tried, and Compare rejects a start at or past a row's
                    // Count.
                    while (i < DataRecode.Count)
                    {
                        while (j < 16)
                        {
                            if (Compare(i, j, arr, DataLength) != -1)
                            {
                                find = 1;
                                break;
                            }
                            j++;
                        }
                        if (find == 1)
                        {
                            break;
                        }
                        // The next row is searched from its first column.
                        j = 0;
                        i++;
                    }
                }
                else
                {
                    while (i >= 0)
                    {
                        while (j >= 0)
                        {
                            if (Compare(i, j, arr, DataLength) != -1)
                            {
                                find = 1;
                                break;
                            }
                            j--;
                        }
                        if (find == 1)
                        {
                            break;
                        }
                        // The previous row is searched from its last column.
                        j = 15;
                        i--;
                    }
                }
            });
            this.Cursor = null;
            // find is set inside the task and read here after the await has completed.
            if (find == 1)
            {
                SearchSet();
            }
            else
            {
                if (forwardBackward == 0) // 次を検索
                {
                    Custom.MessageBoxEx.Show(this, "最後尾まで検索しましたが \nデータが見つかりませんでした", "検索", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    Custom.MessageBoxEx.Show(this, "先頭まで検索しましたが \nデータが見つかりませんでした", "検索", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Tests whether the pattern starts at byte p of row ad; returns 0 on a match and -1
        /// otherwise. A pattern of up to 10 bytes can run on into the next row, but never past it.
        /// A byte at or past its row's Count is not in the file and never matches.
        /// </summary>
        private int Compare(int ad, int p, byte[] soc, int count)
        {
            // A zero-length pattern counts as a match without moving SearchPos; GetSearchText
            // never returns an empty pattern.
            if (count == 0)
            {
                return 0; // ありえない
            }
            // A row past the end cannot match.
            if (ad >= DataRecode.Count)
            {
                return -1;
            }

            try
            {
                for (int i = 0; i < count; i++)
                {
                    // Bytes that stay inside column 15 are compared in row ad, the rest in row ad
                    // + 1 shifted by 16; with p = 14 and count 4, pattern bytes 0 and 1 are
                    // columns 14 and 15 of row ad, and bytes 2 and 3 are columns 0 and 1 of the
                    // next row.
                    if (p + i < 16)
                    {
                        if (p + i >= DataRecode[ad].Count || DataRecode[ad].hex1[p + i] != soc[i])
                        {
                            return -1; //同じでない ポインタはインクリメント(次のデータ)
                        }
                    }
                    else
                    {
                        if (ad + 1 >= DataRecode.Count)
                        {
                            return -1; // ポインタが末尾に到達
                        }

                        if (p + i - 16 >= DataRecode[ad + 1].Count || DataRecode[ad + 1].hex1[p + i - 16] != soc[i])
                        {
                            return -1; //同じでない ポインタはインクリメント(次のデータ)
                        }
                    }
                }
                // Only a full match records the absolute offset and length that SearchSet and
                // SetFlag2 use.
                SearchPos = DataRecode[ad].adress + p;
                SearchCnt = count;
                return 0;
            }
            catch
            {
                // Any exception during the comparison is treated as no match.
                return -1;
            }
        }

        /// <summary>
        /// Turns the search box into a byte pattern: every character must be a hex digit, an odd
        /// count gets a trailing "0", and input is cut to 20 digits, which is 10 bytes. The
        /// normalized upper-case text is written back and each digit pair becomes one byte; "a1b"
        /// becomes "A1B0" and the bytes A1, B0. It returns null after showing a message when the
        /// text is empty or not hex.
        /// </summary>
        private byte[] GetSearchText()
        {
            byte[] arr;
            string w = textBox.Text;
            if (w == "")
            {
                Keyboard.Focus(textBox);
                Custom.MessageBoxEx.Show(this, "データを入力してください。", "検索", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            // Uri.IsHexDigit accepts 0–9, a–f and A–F.
            foreach (char ch in w.ToCharArray())
            {
                if (Uri.IsHexDigit(ch) == false)
                {
                    Keyboard.Focus(textBox);
                    Custom.MessageBoxEx.Show(this, "16進数で入力してください。", "検索", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return null;
                }
            }

            // Padding makes the last byte's low nibble zero.
            if (w.Length % 2 == 1)
            {
                w = w + "0";
            }
            // The 10-byte cap matches Compare, which lets a pattern run into the next row but no
            // further.
            if (w.Length > 20)
            {
                w = w.Substring(0, 20);
            }
            textBox.Text = w.ToUpper();

            int lng = w.Length / 2;

            arr = new byte[lng];

            int i = 0;
            for (int m = 0; m < w.Length; m += 2)
            {
                byte b;
                // After the digit check above this always parses; a failure would still be
                // reported instead of thrown.
                if (byte.TryParse(w.Substring(m, 2), NumberStyles.HexNumber, null, out b) == false)
                {
                    Keyboard.Focus(textBox);
                    Custom.MessageBoxEx.Show(this, "16進数で入力してください。", "検索", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return null;
                }
                arr[i++] = b;
            }
            return arr;
        }

        /// <summary>
        /// Removes the highlight of the previous hit, only when one is shown. It must run before
        /// SearchPos changes, because SetFlag2 finds the cells through SearchPos and SearchCnt.
        /// </summary>
        private void SearchReset()
        {
            if (SearchPos >= 0)
            {
                if (SearchSwitch == 1)
                {
                    // Turns the flag off on the cells of the last hit.
                    SetFlag2(0); // こうしないと安定しない
                }
            }
        }
        /// <summary>
        /// Highlights the hit at SearchPos and scrolls its first row into view.
        /// </summary>
        private void SearchSet()
        {
            if (SearchPos >= 0)
            {
                SetFlag2(1);
                int i = SearchPos / 16;
                dataGrid.ScrollIntoView(DataRecode[i]);
            }
        }

        /// <summary>
        /// Sets or clears the flag on the SearchCnt cells starting at SearchPos, moving into the
        /// next row after column 15. SearchPos 0x1E with SearchCnt 3 flags row 1 columns 14 and 15
        /// and row 2 column 0. SearchSwitch then records whether a highlight is shown.
        /// </summary>
        private void SetFlag2(int sw)
        {
            int i = SearchPos / 16;
            int j = SearchPos % 16;

            for (int k = j; k < j + SearchCnt; k++)
            {
                if (k <= 15)
                {
                    DataRecode[i].SetFlag2(k, sw);
                }
                else
                {
                    DataRecode[i + 1].SetFlag2(k - 16, sw);
                }
            }
            SearchSwitch = sw;
        }

        /// <summary>
        /// Opens Window30 modally for the pending edits, refused while reading or when no edits are
        /// registered.
        /// </summary>
        private void Button30_Click(object sender, RoutedEventArgs e)
        {
            if (worker1 != null)
            {
                if (worker1.IsBusy == true)
                {
                    Custom.MessageBoxEx.Show(this, "読込中はご遠慮ください。♪");
                    return;
                }
            }
            if (修正List.Count == 0)
            {
                Custom.MessageBoxEx.Show("修正データが登録されていません。", "修正適用", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            Window30 w30 = new Window30();
            // The same list object is handed over, so the dialog and this window see one set of
            // edits.
            w30.修正List = 修正List;
            w30.Owner = Window.GetWindow(this);
            w30.mainWnd = this;
            w30.ShowDialog();
        }

        private void Button90_Click(object sender, RoutedEventArgs e)
        {
            // Opens Window90 modally with a reference to this window.
            Window90 w90 = new Window90();
            w90.mainWnd = this;
            w90.Owner = Window.GetWindow(this);
            w90.ShowDialog();
        }

        /// <summary>
        /// button15 has two roles: while the worker runs it requests cancellation, and otherwise it
        /// starts a continuation read. Its label becomes "キャンセル" during the read, and
        /// Worker1_RunWorkerCompleted puts "全部" or "最大" back after a cancel.
        /// </summary>
        private void Button15_Click(object sender, RoutedEventArgs e)
        {
            if (worker1 != null && worker1.IsBusy == true)
            {
                worker1.CancelAsync(); //読込中ならキャンセルフラグをOnにする
            }
            else
            {
                button15.Content = "キャンセル";
                DataSet(1, fileName); // 引數1=続きを読む
            }
        }

        //########### ヘックス関連 ここから #####################################
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens Window35 at the pointer for the hovered byte, kept inside the screen that
            // holds the main window. After the dialog closes, button30 is shown flashing if edits
            // are pending or hidden if not, and the pointer returns to where it was.
            if (DataRecode == null)
            {
                return;
            }
            //マルチディスプレイの名時にウインドサイズからディスプレイを取得
            System.Drawing.Rectangle r = System.Windows.Forms.Screen.GetBounds(new System.Drawing.Rectangle((int)Left, (int)Top, (int)Width, (int)Height));

            if (CurrentRecode == null)
            {
                return;
            }
            // A double-click only acts when a byte cell is hovered.
            if (SelectHexPos < 0 || SelectHexPos > 15)
            {
                return;
            }
            int p = SelectHexPos; // 高速化&待避
            // Columns at or past Count are not part of the file.
            if (CurrentRecode.Count <= SelectHexPos)
            {
                return;
            }
            // The old search highlight is removed before SearchPos moves to the clicked byte, so
            // the next search starts from it.
            SearchReset();
            SearchPos = CurrentRecode.adress + SelectHexPos;

            POINT ptMouse;
            if (!GetCursorPos(out ptMouse))
                return;

            Window35 w35 = new Window35();
            w35.mainWindow = this;
            w35.Top = ptMouse.Y;
            // r is the display bounds from Screen.GetBounds for the window's rectangle; with a
            // bottom of 1080, a dialog height of 200 and the pointer at Y 1000, Top becomes 880.
            if (w35.Top > (r.Bottom - w35.Height))
            {
                w35.Top = r.Bottom - w35.Height;
            }
            w35.Left = ptMouse.X;
            if (w35.Left > (r.Right - w35.Width))
            {
                w35.Left = r.Right - w35.Width;
            }
            w35.Owner = Window.GetWindow(this);
            // The dialog receives the absolute file offset of the clicked byte.
            w35.adrs = CurrentRecode.adress + p;
            w35.ShowDialog();
            if (修正List.Count > 0)
            {
                button30.Visibility = Visibility.Visible;
                button30.Background = new SolidColorBrush(Colors.Transparent);
                // The apply button fades from Chartreuse to transparent over three seconds to draw
                // attention.
                ColorAnimation animation = new ColorAnimation(Colors.Chartreuse, Colors.Transparent, TimeSpan.FromSeconds(3));
                button30.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
            }
            else
            {
                button30.Visibility = Visibility.Hidden;
            }
            // Puts the pointer back where it was before the dialog opened.
            SetCursorPos(ptMouse.X, ptMouse.Y);
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only when a search pattern is entered does a grid selection move the search start,
            // to the hovered byte; a forward search then begins just after it.
            if (textBox.Text == "")
            {
                return;
            }

            if (CurrentRecode == null)
            {
                return;
            }
            if (SelectHexPos < 0 || SelectHexPos > 15)
            {
                return;
            }
            // Clears the old highlight while SearchPos still points at it.
            SearchReset();
            SearchPos = CurrentRecode.adress + SelectHexPos;
        }

        //########### ヘックスデータ 背景色関連 ここから ##################################################
        private void MyMouseEnter00(object sender, MouseEventArgs e)
        {
            // Each of the sixteen cell handlers passes its fixed column index, 0–15, to
            // MyMouseEnter.
            MyMouseEnter(0, sender, e);
        }
        private void MyMouseEnter01(object sender, MouseEventArgs e)
        {
            MyMouseEnter(1, sender, e);
        }
        private void MyMouseEnter02(object sender, MouseEventArgs e)
        {
            MyMouseEnter(2, sender, e);
        }
        private void MyMouseEnter03(object sender, MouseEventArgs e)
        {
            MyMouseEnter(3, sender, e);
        }
        private void MyMouseEnter04(object sender, MouseEventArgs e)
        {
            MyMouseEnter(4, sender, e);
        }
        private void MyMouseEnter05(object sender, MouseEventArgs e)
        {
            MyMouseEnter(5, sender, e);
        }
        private void MyMouseEnter06(object sender, MouseEventArgs e)
        {
            MyMouseEnter(6, sender, e);
        }
        private void MyMouseEnter07(object sender, MouseEventArgs e)
        {
            MyMouseEnter(7, sender, e);
        }
        private void MyMouseEnter08(object sender, MouseEventArgs e)
        {
            MyMouseEnter(8, sender, e);
        }
        private void MyMouseEnter09(object sender, MouseEventArgs e)
        {
            MyMouseEnter(9, sender, e);
        }
        private void MyMouseEnter10(object sender, MouseEventArgs e)
        {
            MyMouseEnter(10, sender, e);
        }
        private void MyMouseEnter11(object sender, MouseEventArgs e)
        {
            MyMouseEnter(11, sender, e);
        }
        private void MyMouseEnter12(object sender, MouseEventArgs e)
        {
            MyMouseEnter(12, sender, e);
        }
        private void MyMouseEnter13(object sender, MouseEventArgs e)
        {
            MyMouseEnter(13, sender, e);
        }
        private void MyMouseEnter14(object sender, MouseEventArgs e)
        {
            MyMouseEnter(14, sender, e);
        }
        private void MyMouseEnter15(object sender, MouseEventArgs e)
        {
            MyMouseEnter(15, sender, e);
        }
        /// <summary>
        /// Walks up the visual tree from the element under the pointer to its DataGridRow and, for
        /// a byte that exists, marks it as current. The row's address turns SkyBlue, the matching
        /// character in the text column and the column header are marked, and CurrentRecode and
        /// SelectHexPos are set. A row that is already current is left alone, so a new column in
        /// the same row is taken only after MyMouseLeave has cleared CurrentRecode.
        /// </summary>
        private void MyMouseEnter(int coloum, object sender, MouseEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            while (obj != null && !(obj is DataGridRow))
                obj = VisualTreeHelper.GetParent(obj);
            if (obj == null)
            {
                return;
            }
            if (obj is DataGridRow)
            {
                DataGridRow row = obj as DataGridRow;

                if (row.IsMouseOver)
                {
                    ColumnRecode columnRecode = (ColumnRecode)row.Item;
                    if (CurrentRecode == columnRecode)
                    {
                        return;
                    }
                    // Hovering past the real bytes of a short last row selects nothing.
                    if (columnRecode.Count <= coloum)
                    {
                        return;
                    }

                    columnRecode.adrBG = "SkyBlue";

                    //固定長フォントではない場合、サロゲートペアなどを考慮しない場合の文字位置取得方法
                    string s = Encode(CurrentCodePage, columnRecode.hex1, coloum + 1);
                    columnRecode.SetMojiPos(s.Length - 1);

                    CurrentRecode = columnRecode;
                    HexHeaderPtr[coloum].Background = Brushes.SkyBlue;
                    SelectHexPos = coloum;
                }
            }
        }

        /// <summary>
        /// Undoes what MyMouseEnter set: the address colour goes back to LightCyan, the character
        /// mark and header highlight are removed, and the current row and column are cleared.
        /// </summary>
        private void MyMouseLeave(object sender, MouseEventArgs e)
        {
            if (CurrentRecode != null)
            {
                // The column is kept before SelectHexPos is reset so the right header can be
                // restored.
                int xx = SelectHexPos; // 待避

                CurrentRecode.adrBG = "LightCyan";
                CurrentRecode.SetMojiPos(-1);
                CurrentRecode = null;
                if (xx >= 0 && xx <= 15)
                {
                    HexHeaderPtr[xx].Background = Brushes.Transparent;
                }
                SelectHexPos = -1;
            }
        }
        //########### 表示関連 ここから ##################################################
        private void MyMouseEnter99(object sender, MouseEventArgs e)
        {
            // Builds a tooltip for the hovered row by decoding the bytes of that row and up to
            // three following rows, 64 bytes at most, with the current code page. Characters that
            // cross a row boundary therefore appear whole.
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            while (obj != null && !(obj is DataGridRow))
                obj = VisualTreeHelper.GetParent(obj);
            if (obj == null)
            {
                return;
            }
            if (obj is DataGridRow)
            {
                DataGridRow row = obj as DataGridRow;

                if (row.IsMouseOver)
                {
                    ColumnRecode columnRecode = (ColumnRecode)row.Item;

                    // Row i starts at offset i*16, so the address divided by 16 is this row's
                    // index.
                    int rr = columnRecode.adress / 16;
                    byte[] arr = new byte[16 * 4];
                    for (int i = 0; i < columnRecode.Count; i++)
                    {
                        arr[i] = columnRecode.hex1[i];
                    }
                    // ttt counts only real bytes, so zero padding at the end of a short row is
                    // left out.
                    int ttt = columnRecode.Count;
                    // Each nested test makes sure the next row exists before copying it, so near
                    // the end fewer rows are joined.
                    if (rr < DataRecode.Count - 1)
                    {
                        for (int i = 0; i < DataRecode[rr + 1].Count; i++)
                        {
                            arr[i + 16] = DataRecode[rr + 1].hex1[i];
                        }
                        ttt += DataRecode[rr + 1].Count;
                        if (rr < DataRecode.Count - 2)
                        {
                            for (int i = 0; i < DataRecode[rr + 2].Count; i++)
                            {
                                arr[i + 32] = DataRecode[rr + 2].hex1[i];
                            }
                            ttt += DataRecode[rr + 2].Count;
                            if (rr < DataRecode.Count - 3)
                            {
                                for (int i = 0; i < DataRecode[rr + 3].Count; i++)
                                {
                                    arr[i + 48] = DataRecode[rr + 3].hex1[i];
                                }
                                ttt += DataRecode[rr + 3].Count;
                            }
                        }
                    }
                    // A row with no bytes gets no tooltip.
                    if (ttt == 0)
                    {
                        return;
                    }
                    string s = System.Text.Encoding.GetEncoding(CurrentCodePage).GetString(arr, 0, ttt); //おもい

                    // The sender is the cell whose event fired, and the tooltip is attached to it.
                    DataGridCell cell = sender as DataGridCell;
                    cell.ToolTip = s;
                }
            }
        }
        private void MyMouseLeave99(object sender, MouseEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            // The tooltip is cleared so the next hover builds it again from current data.
            cell.ToolTip = null;
        }
        //########### 表示関連　共通 ここから ##################################################
        public static void DoEvents()
        {
            // Pushes a nested dispatcher frame that ends when a Background-priority callback runs,
            // so queued work of higher priority, such as layout and rendering, is processed first.
            Func<object, object> f = (_) => { ((DispatcherFrame)_).Continue = false; return null; };
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f), frame);
            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// Formats an address in hex without running past four digits per group: values below
        /// 0x10000 give four digits (255 gives "00FF"), and larger values split into the high part
        /// and the low 16 bits (0x12345 gives "1,2345").
        /// </summary>
        public static string ConvHex(Int32 adress)  //アドレス表示用などHexで桁あふれさせない 
        {
            if (adress < 65536) // FFFF
            {
                return adress.ToString("X4");
            }
            else
            {
                return string.Format("{0:X},{1:X4}", adress / 65536, adress % 65536);
            }
        }
        /// <summary>
        /// Same as the Int32 version, plus a third group above 32 bits: 0x100000000 gives
        /// "1,0000,0000" and 0x30000 gives "3,0000".
        /// </summary>
        public static string ConvHex(Int64 adress)  //アドレス表示用などHexで桁あふれさせない 
        {
            if (adress < 65536) // FFFF
            {
                return adress.ToString("X4");
            }
            else if (adress < 4294967296) // FFFFFFFF
            {
                return string.Format("{0:X},{1:X4}", adress / 65536, adress % 65536);
            }
            else
            {
                return string.Format("{0:X},{1:X4},{2:X4}", adress / 4294967296, adress / 65536 % 65536, adress % 65536);
            }
        }
        /// <summary>
        /// Decodes the first cnt bytes with the given code page and replaces every character below
        /// U+0020 with a space, so control bytes do not break the grid text; the bytes 41 0A 42
        /// give "A B".
        /// </summary>
        public string Encode(int codepage, byte[] arr, int cnt)
        {
            string s = Encoding.GetEncoding(codepage).GetString(arr, 0, cnt);
            string s2 = "";
            for (int i = 0; i < s.Length; i++)
            {
                char sss = s[i];
                if (sss < 0x20)
                {
                    sss = '\x0020';
                }
                s2 += sss;
            }
            return s2;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With Ctrl held, select all, copy, paste and cut are run directly and every other
            // Ctrl key is swallowed; pasted text is not filtered here, but GetSearchText rejects
            // non-hex characters when a search starts.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) == true ||
                e.KeyboardDevice.IsKeyDown(Key.RightCtrl) == true)
            {
                switch (e.Key)
                {
                    case Key.A: // Ctrl + A
                        ((TextBox)sender).SelectAll();
                        break;
                    case Key.C: // Ctrl + C
                        ((TextBox)sender).Copy();
                        break;
                    case Key.V: // Ctrl + V
                        ((TextBox)sender).Paste();
                        break;
                    case Key.X: // Ctrl + X
                        ((TextBox)sender).Cut();
                        break;
                }
                e.Handled = true; // ペーストされるのを防ぐ
                return;
            }
            // Letters G through Z are rejected, while A–F and digits pass.
            if (e.Key >= Key.G && e.Key <= Key.Z) // G-Z
            {
                SystemSounds.Beep.Play();
                Custom.MessageBoxEx.Show(this, "16進で入力してください。");
                e.Handled = true;
                return;
            }
            // Punctuation and numeric-keypad operator keys are rejected as well.
            if (e.Key == Key.Add || e.Key == Key.OemComma || e.Key == Key.OemMinus
                || e.Key == Key.OemPeriod || e.Key == Key.OemPlus
                || e.Key == Key.Oem2 || e.Key == Key.Oem7 || e.Key == Key.Oem1
                || e.Key == Key.Oem102 || e.Key == Key.Oem5
                || e.Key == Key.Oem3 || e.Key == Key.Oem6
                || e.Key == Key.Oem4 || e.Key == Key.Subtract
                || e.Key == Key.Multiply || e.Key == Key.Divide
                )
            {
                SystemSounds.Beep.Play();
                Custom.MessageBoxEx.Show(this, "16進で入力してください。");
                e.Handled = true;
                return;
            }
        }
    }
}
