/*
 * Runs xUnit tests on XmlReader, parsing XML strings into small records. Attribute rows are read
 * with ReadXmlData into a list or dictionary, and child-element rows with
 * ReadXmlTest_SerializeData. The tests check each field type's conversion, the colour markup and
 * the errors logged. Logged text is captured by pointing Console.Error at a StringWriter for the
 * length of one call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LanbeRa;
using Xunit;

namespace LanbeRa.Tests
{
	public class Row
	{
		public int id;
		public string name;
		public float price;
		public string[] tags;
	}

	public class Scalars
	{
		public int i;
		public uint u;
		public string s;
		public float f;
		public bool b;
		public bool n;
		public short sh;
		public ushort us;
		public double d;
		public byte by;
		public sbyte sb;
	}

	public class Arrays
	{
		public int[] i;
		public float[] f;
		public bool[] b;
		public short[] sh;
		public double[] d;
		public byte[] by;
	}

	public class XmlReaderTests
	{
		/// <summary>
		/// The XML declaration and the comment node must not become rows, so only two rows are
		/// expected. The second row has no price attribute.
		/// </summary>
		private const string Rows = "<?xml version=\"1.0\"?>\n<rows>\n\t<!-- items -->\n\t<row id=\"1\" name=\"a &amp; b\" price=\"2.5\"/>\n\t<row id=\"2\" name=\"c\"/>\n</rows>";

		// Runs the action and returns what the Logger wrote to standard error.
		private static string Errors(Action action)
		{
			// The old writer is put back in finally, so a throwing action doesn't leave later
			// tests writing into this StringWriter.
			TextWriter saved = Console.Error;
			StringWriter writer = new StringWriter();
			Console.SetError(writer);
			try {
				action();
			} finally {
				Console.SetError(saved);
			}
			return writer.ToString();
		}

		[Fact]
		public void ReadXmlDataFillsListFromAttributesAndLeavesMissingOnesDefault()
		{
			List<Row> list = new List<Row>();
			// An empty capture means nothing was logged.
			Assert.Equal("", Errors(() => XmlReader.ReadXmlData(Rows, list)));
			Assert.Equal(2, list.Count);
			Assert.Equal(1, list[0].id);
			Assert.Equal("a & b", list[0].name);
			Assert.Equal(2.5f, list[0].price);
			Assert.Equal("c", list[1].name);
			Assert.Equal(0f, list[1].price);
			// A root with no rows leaves the two earlier entries, showing the call appends rather
			// than clears.
			XmlReader.ReadXmlData("<rows/>", list);
			Assert.Equal(2, list.Count);
		}

		[Fact]
		public void ReadXmlDataFillsDictionaryByKeyField()
		{
			Dictionary<int, Row> dict = new Dictionary<int, Row>();
			XmlReader.ReadXmlData(Rows, "id", dict);
			// The keys are expected in row order, 1 then 2.
			Assert.Equal(new[] { 1, 2 }, dict.Keys);
			Assert.Equal("c", dict[2].name);
			XmlReader.ReadXmlData("<rows/>", "id", dict);
			Assert.Equal(2, dict.Count);
		}

		[Fact]
		public void SerializeDataReadsChildElementsArraysAndColour()
		{
			// The second, empty row should leave name null. With the colour flag, each
			// {color=…}{/color} pair should become Unity's <color=…></color> markup.
			string xml = "<rows><row><id>7</id><name>{color=#FF0000}red{/color} and {color=#00FF00}green{/color}</name><tags><v>a</v><v>b</v></tags></row><row/></rows>";
			List<Row> rows = null;
			Assert.Equal("", Errors(() => rows = XmlReader.ReadXmlTest_SerializeData<Row>(xml, true)));
			Assert.Equal(2, rows.Count);
			Assert.Equal(7, rows[0].id);
			Assert.Null(rows[1].name);
			Assert.Equal("<color=#FF0000>red</color> and <color=#00FF00>green</color>", rows[0].name);
			Assert.Equal(new[] { "a", "b" }, rows[0].tags);
			Assert.Empty(XmlReader.ReadXmlTest_SerializeData<Row>("<rows/>"));
		}

		[Fact]
		public void SetFieldConvertsEachScalarTypeAndBoolFromNumber()
		{
			List<Scalars> list = new List<Scalars>();
			// The value of u is above int.MaxValue and the value of us is above short.MaxValue.
			// The attribute n="5" is expected to read as true.
			string xml = "<rows><row i=\"-3\" u=\"4000000000\" s=\"x\" f=\"1.5\" b=\"true\" n=\"5\" sh=\"-7\" us=\"65000\" d=\"0.25\" by=\"200\" sb=\"-100\"/></rows>";
			Assert.Equal("", Errors(() => XmlReader.ReadXmlData(xml, list)));
			Scalars r = list[0];
			Assert.Equal(-3, r.i);
			Assert.Equal(4000000000u, r.u);
			Assert.Equal("x", r.s);
			Assert.Equal(1.5f, r.f);
			Assert.True(r.b);
			Assert.True(r.n);
			Assert.Equal((short)-7, r.sh);
			Assert.Equal((ushort)65000, r.us);
			Assert.Equal(0.25, r.d);
			Assert.Equal((byte)200, r.by);
			Assert.Equal((sbyte)-100, r.sb);
		}

		[Fact]
		public void SetFieldArrayConvertsEachArrayType()
		{
			// The bool array mixes a word and numbers: "2" reads as true and "0" as false.
			string xml = "<rows><row><i><v>3</v><v>-4</v></i><f><v>0.5</v></f><b><v>true</v><v>2</v><v>0</v></b><sh><v>-1</v></sh><d><v>1.25</v></d><by><v>9</v></by></row></rows>";
			Arrays r = null;
			Assert.Equal("", Errors(() => r = XmlReader.ReadXmlTest_SerializeData<Arrays>(xml)[0]));
			Assert.Equal(new[] { 3, -4 }, r.i);
			Assert.Equal(new[] { 0.5f }, r.f);
			Assert.Equal(new[] { true, true, false }, r.b);
			Assert.Equal(new short[] { -1 }, r.sh);
			Assert.Equal(new[] { 1.25 }, r.d);
			Assert.Equal(new byte[] { 9 }, r.by);
		}

		[Fact]
		public void DotDecimalNumbersAreReadAlikeInACommaDecimalCulture()
		{
			// de-DE writes decimals with a comma. Rerunning the two conversion tests shows that
			// "1.5" still reads as 1.5. The culture is restored in finally so it doesn't leak into
			// other tests on this thread.
			CultureInfo saved = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try {
				SetFieldConvertsEachScalarTypeAndBoolFromNumber();
				SetFieldArrayConvertsEachArrayType();
			} finally {
				CultureInfo.CurrentCulture = saved;
			}
		}

		[Fact]
		public void FieldThatFailsIsLoggedAndRecordStillAdded()
		{
			List<Row> list = new List<Row>();
			string errors = Errors(() => XmlReader.ReadXmlData("<rows><row id=\"x\" name=\"a\"/></rows>", list));
			// Only the failing id is logged, once, and the record is still added with its name
			// set.
			Assert.Equal("fieldName = id" + Environment.NewLine, errors);
			Assert.Single(list);
			Assert.Equal("a", list[0].name);
		}

		[Fact]
		public void DictionaryRowWithBadKeyIsLoggedAndSkipped()
		{
			Dictionary<int, Row> dict = new Dictionary<int, Row>();
			// For the duplicate key, the first row is kept and the second is logged and dropped.
			string duplicate = Errors(() => XmlReader.ReadXmlData("<rows><row id=\"1\" name=\"a\"/><row id=\"1\" name=\"b\"/></rows>", "id", dict));
			Assert.StartsWith("parse xml error : ", duplicate);
			Assert.Equal("a", Assert.Single(dict).Value.name);

			Dictionary<int, Row> missing = new Dictionary<int, Row>();
			// No row has a "key" field, so nothing is added.
			Assert.StartsWith("parse xml error : ", Errors(() => XmlReader.ReadXmlData(Rows, "key", missing)));
			Assert.Empty(missing);

			Dictionary<string, Row> otherType = new Dictionary<string, Row>();
			// The id field is an int and can't serve as a string key.
			Assert.StartsWith("parse xml error : ", Errors(() => XmlReader.ReadXmlData(Rows, "id", otherType)));
			Assert.Empty(otherType);
		}

		[Fact]
		public void TagThatFailsInSeveralRowsIsLoggedOnce()
		{
			// Row has no field called "other". Both tags fail in both rows, yet each is logged
			// once.
			string xml = "<rows><row><id>x</id><other>1</other></row><row><id>y</id><other>2</other></row></rows>";
			string errors = Errors(() => XmlReader.ReadXmlTest_SerializeData<Row>(xml));
			string nl = Environment.NewLine;
			Assert.Equal("fieldName = id" + nl + "fieldName = other" + nl, errors);
		}

		[Fact]
		public void ColourMarkupIsKeptWithoutHasColorOrWhenNoLongerThanOneTag()
		{
			// Without the flag the braces stay as written. The second name holds only the two tags
			// with nothing between them, and it stays unchanged even with the flag.
			string xml = "<rows><row><name>{color=#FF0000}red{/color}</name></row><row><name>{color=#FF0000}{/color}</name></row></rows>";
			List<Row> plain = XmlReader.ReadXmlTest_SerializeData<Row>(xml);
			Assert.Equal("{color=#FF0000}red{/color}", plain[0].name);
			List<Row> coloured = XmlReader.ReadXmlTest_SerializeData<Row>(xml, true);
			Assert.Equal("{color=#FF0000}{/color}", coloured[1].name);
		}
	}
};
