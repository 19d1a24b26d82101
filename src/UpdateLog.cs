/*
 * Records one byte write as its address, with a hex string of that address, plus the soc and dst
 * byte values.
 */
namespace プチダンプ
{
	// 書込みログ
	public class UpdateLog
	{
		public int adr { get; set; }
		public string strAdr => MainWindow.ConvHex(adr);
		public byte soc { get; set; }
		public byte dst { get; set; }

		public UpdateLog(int adr, byte soc, byte dst)
		{
			this.adr = adr;
			this.soc = soc;
			this.dst = dst;
		}
	}
}
