/*
 * Tests the display model of one dump row, ColumnRecode, and the code page list entry, Encdata.
 * Each row test builds a row, subscribes to PropertyChanged, then calls a setter and checks both
 * the shown hex, colour and text properties and the exact order of change notifications. Colours
 * follow a priority: a rewritten byte's LightCoral shows over a search hit's Pink, which shows
 * over White.
 */
using System.Collections.Generic;
using プチダンプ;
using Xunit;

namespace プチダンプ.Tests
{
	public class RowModelTests
	{
		// A row as Worker1_DoWork builds it: a new 16-byte array, Count bytes read into it.
		private static ColumnRecode Row(int adress, string moji, params byte[] read)
		{
			byte[] arr = new byte[16];
			read.CopyTo(arr, 0);
			// Count marks how many bytes are real; from Count to 15 the hex text is empty, as the
			// first test checks with three bytes giving "" at d03 and d15.
			return new ColumnRecode(adress, arr, moji) { Count = read.Length };
		}

		private static List<string> Changes(ColumnRecode row)
		{
			List<string> names = new List<string>();
			// The handler is attached after construction, so only changes made by the calls under
			// test are recorded.
			row.PropertyChanged += (s, e) => names.Add(e.PropertyName);
			return names;
		}

		[Fact]
		public void ShortLastRowShowsHexOnlyBelowCount()
		{
			ColumnRecode row = Row(0x20, "ABC", 0x41, 0x42, 0x43);

			Assert.Equal(new[] { "41", "42", "43", "", "" }, new[] { row.d00, row.d01, row.d02, row.d03, row.d15 });
			Assert.Equal("White", row.c00);
			Assert.Equal("White", row.c15);
			Assert.Equal("ABC", row.moji1);
		}

		[Fact]
		public void ByteEditShowsNewValueUntilReset()
		{
			ColumnRecode row = Row(0, "", 0x00, 0x11, 0x22);
			List<string> names = Changes(row);

			row.SetHex1(1, 0xAB);
			Assert.Equal("AB", row.d01);
			Assert.Equal("LightCoral", row.c01);
			Assert.Equal(new[] { "d01", "c01" }, names);
			Assert.Equal("White", row.c02);

			names.Clear();
			row.ResetHex1(1, 0x11);
			Assert.Equal("11", row.d01);
			Assert.Equal("White", row.c01);
			Assert.Equal(new[] { "d01", "c01" }, names);
		}

		[Fact]
		public void SearchHitIsPinkAndARewriteWinsOverIt()
		{
			ColumnRecode row = Row(0, "", new byte[16]);
			List<string> names = Changes(row);

			row.SetFlag2(12, 1);
			Assert.Equal("Pink", row.c12);
			Assert.Equal(new[] { "c12" }, names);

			row.SetHex1(12, 0x7F);
			Assert.Equal("LightCoral", row.c12);
			// Resetting drops only the edit colour, so the search hit's Pink comes back.
			row.ResetHex1(12, 0x00);
			Assert.Equal("Pink", row.c12);

			row.SetFlag2(12, 0);
			Assert.Equal("White", row.c12);
		}

		[Fact]
		public void HoveredCharacterSplitsTheText()
		{
			ColumnRecode row = Row(0, "ABCDE", 0x41, 0x42, 0x43, 0x44, 0x45);
			List<string> names = Changes(row);

			// Position 2 of "ABCDE" gives the characters before it, the hovered one, and the rest;
			// -1 puts all text in moji1.
			row.SetMojiPos(2);
			Assert.Equal(new[] { "AB", "C", "DE" }, new[] { row.moji1, row.moji2, row.moji3 });
			Assert.Equal(new[] { "moji1", "moji2", "moji3" }, names);

			row.SetMojiPos(0);
			Assert.Equal(new[] { "", "A", "BCDE" }, new[] { row.moji1, row.moji2, row.moji3 });

			row.SetMojiPos(-1);
			Assert.Equal(new[] { "ABCDE", "", "" }, new[] { row.moji1, row.moji2, row.moji3 });
		}

		[Fact]
		public void CodePageListLineIsParsed()
		{
			Encdata sjis = new Encdata("932,日本語 (シフト JIS)".Split(','));
			Assert.Equal(932, sjis.CodePage);
			Assert.Equal("日本語 (シフト JIS)", sjis.name);

			// A non-numeric code page field gives 0 rather than an exception.
			Assert.Equal(0, new Encdata("sjis,name".Split(',')).CodePage);

			// With only one field the name is empty.
			Encdata bare = new Encdata("65001".Split(','));
			Assert.Equal(65001, bare.CodePage);
			Assert.Equal("", bare.name);
		}
	}
}
