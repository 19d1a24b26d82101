/*
 * Builds one code page entry from split text: the first field is parsed as CodePage (0 if it is
 * missing or not a number) and the second becomes name.
 */
namespace プチダンプ
{
	// 文字コード
	public class Encdata
	{
		public int no { get; set; }
		public int CodePage { get; set; }
		public string name { get; set; }

		public Encdata(string[] ss)
		{
			this.CodePage = 0;
			this.name = "";
			if (ss.Length > 0) {
				int rr;
				int.TryParse(ss[0], out rr);
				this.CodePage = rr;
			}
			if (ss.Length > 1) {
				this.name = ss[1];
			}
		}
	}
}
