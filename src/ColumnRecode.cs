/*
 * Holds one row of a hex dump for a WPF ListView: an address, up to sixteen bytes and their text,
 * each exposed as a string property that the view binds to. d00–d15 give each byte as hex text.
 * c00–c15 give each byte's background colour, read from two 16-bit flag masks: one marks edited
 * bytes and one marks search matches. Methods such as SetHex1, SetFlag2 and SetMojiPos change this
 * state and then raise PropertyChanged with the matching property name, so the bound cell
 * refreshes.
 */
using System.ComponentModel;

namespace プチダンプ
{
	// ListViewの行データ
	public class ColumnRecode : INotifyPropertyChanged
	{
		public int adress { get; set; }
		public string moji { get; set; }
		/// <summary>
		/// Number of valid bytes in hex1. ToHex shows an empty cell for any index at or past it, so
		/// with the default of 0 every d property is blank.
		/// </summary>
		public int Count = 0;
		public byte[] hex1;

		public string strAdr => MainWindow.ConvHex(adress);
		public string _adrBG;
		/// <summary>
		/// Background of the address cell as a colour name. The setter raises "adrBG" so that a
		/// change shows at once.
		/// </summary>
		public string adrBG
		{
			get
			{
				return _adrBG;
			}
			set
			{
				_adrBG = value;
				OnPropertyChanged("adrBG");
			}
		}

        /// <summary>
        /// moji1, moji2 and moji3 split moji around SelectPos into the text before the selected
        /// character, the character itself, and the text after it. For example, moji "ABCD" with
        /// SelectPos 1 gives "A", "B" and "CD". SelectPos -1 puts the whole string in moji1 and
        /// leaves the other two empty.
        /// </summary>
        public string moji1
        {
			get
			{
				if (SelectPos == -1) return moji;
				if (SelectPos == 0) return "";
				if (moji.Length <= SelectPos) return "";
				return (moji.Substring(0, SelectPos));
			}
		}
		public string moji2
		{
			get
			{
				if (SelectPos == -1) return "";
				if (moji.Length <= SelectPos) return "";
				return moji.Substring(SelectPos, 1);
			}
		}
		public string moji3
		{
			get
			{
				if (SelectPos == -1) return "";
				if (moji.Length <= (SelectPos + 1)) return "";
				return moji.Substring(SelectPos + 1);
			}
		}

		public string d00 => ToHex(0);
		public string d01 => ToHex(1);
		public string d02 => ToHex(2);
		public string d03 => ToHex(3);
		public string d04 => ToHex(4);
		public string d05 => ToHex(5);
		public string d06 => ToHex(6);
		public string d07 => ToHex(7);
		public string d08 => ToHex(8);
		public string d09 => ToHex(9);
		public string d10 => ToHex(10);
		public string d11 => ToHex(11);
		public string d12 => ToHex(12);
		public string d13 => ToHex(13);
		public string d14 => ToHex(14);
		public string d15 => ToHex(15);

		public string c00 => BGColor(0);
		public string c01 => BGColor(1);
		public string c02 => BGColor(2);
		public string c03 => BGColor(3);
		public string c04 => BGColor(4);
		public string c05 => BGColor(5);
		public string c06 => BGColor(6);
		public string c07 => BGColor(7);
		public string c08 => BGColor(8);
		public string c09 => BGColor(9);
		public string c10 => BGColor(10);
		public string c11 => BGColor(11);
		public string c12 => BGColor(12);
		public string c13 => BGColor(13);
		public string c14 => BGColor(14);
		public string c15 => BGColor(15);

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
		/// <summary>
		/// -1 means no character is selected. Change it through SetMojiPos so that the three moji
		/// parts are read again.
		/// </summary>
		public int SelectPos = -1;

		// フラグカウント用
		private ushort flag1;
		private ushort flag2;
		/// <summary>
		/// One mask bit per byte index: index 0 is the high bit 0x8000 and index 15 is the low bit
		/// 0x0001, so pos must be 0 to 15.
		/// </summary>
		private ushort[] BitPatten = new ushort[] { 0x8000, 0x4000, 0x2000, 0x1000, 0x0800, 0x0400, 0x0200, 0x0100,
											0x0080, 0x0040, 0x0020, 0x0010, 0x0008, 0x0004, 0x0002, 0x0001 };

		public ColumnRecode()
		{
			this.adrBG = "LightCyan";
		}

		public ColumnRecode(int ad, byte[] dx, string m)
		{
			this.adress = ad;
			this.hex1 = dx;
			this.moji = m;
			this.adrBG = "LightCyan";
			flag1 = 0;
			flag2 = 0;
		}

		// SelectPosの文字化まで変更を通知する
		public void SetMojiPos(int i)
		{
			this.SelectPos = i;
			OnPropertyChanged("moji1");
			OnPropertyChanged("moji2");
			OnPropertyChanged("moji3");
		}

        private string ToHex(int i)
        {
			string ss = "";
			if ( i < Count ) {
				ss = hex1[i].ToString("X2");
			}
			return ss;
        }
		/// <summary>
		/// The edited flag is checked first, so an edited byte shows LightCoral even when it also
		/// matches a search.
		/// </summary>
		private string BGColor(int i)
		{
			if ( FlagCheck(1, i) ) {
				// 書きかえた
				return "LightCoral";
			}
			if (FlagCheck(2, i)) {
				// 検索一致
				return "Pink";
			}
			return "White";
		}
		private bool FlagCheck(int type, int pos)
        {
			if ( type == 1 ) {
				return ((flag1 & BitPatten[pos]) != 0);
			} else {
				if (type == 2) {
					return ((flag2 & BitPatten[pos]) != 0);
				}
			}
			return true;
        }
		private bool FlagSet(int type, int pos)
        {
			if (type == 1) {
				flag1 |= BitPatten[pos];
			}
			if (type == 2) {
				flag2 |= BitPatten[pos];
			}
			return true;
		}
		private bool FlagReSet(int type, int pos)
		{
			if (type == 1) {
				flag1 &= (ushort)~BitPatten[pos];
			}
			if (type == 2) {
				flag2 &= (ushort)~BitPatten[pos];
			}
			return true;
		}

		// 検索一致フラグ
		public void SetFlag2(int i, int sw)
        {
			if (sw == 0) {
				FlagReSet(2, i);
			}else {
				FlagSet(2, i);
			}
			// The two-digit index builds the property name, for example 3 gives "c03", so it must
			// match the names c00–c15.
			string nn = i.ToString("00");
			OnPropertyChanged("c" + nn);
		}
		// 値変更フラグ
		public void SetHex1(int i, byte data)
		{
			hex1[i] = data;
			FlagSet(1, i);
			string nn = i.ToString("00");
			OnPropertyChanged("d" + nn);
			OnPropertyChanged("c" + nn);
		}
		/// <summary>
		/// Writes the byte as SetHex1 does but clears its edited flag, so the cell falls back to
		/// the search-match colour or to white.
		/// </summary>
		public void ResetHex1(int i, byte data)
		{
			hex1[i] = data;
			FlagReSet(1, i);
			string nn = i.ToString("00");
			OnPropertyChanged("d" + nn);
			OnPropertyChanged("c" + nn);
		}
		// 文字列を変更
		public void SetMoji(string data)
        {
			moji = data;
			OnPropertyChanged("moji1");
			OnPropertyChanged("moji2");
			OnPropertyChanged("moji3");
		}
	}
}
