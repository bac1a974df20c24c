/*
 * Reads an XML file of item records with the LanbeRa XmlReader in one of three modes and prints
 * each record on its own line. In "list" mode the records are appended to a list, and in "dict"
 * mode they are keyed by the field named in the third argument. In "serialize" mode they come back
 * as a list, with an optional "color" flag. Each record is printed by walking ItemRecord's public
 * fields through reflection. Any other argument pattern prints the usage text and returns 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LanbeRa;

namespace Example
{
	public class ItemRecord
	{
		public int id;
		public string name;
		public float price;
		public bool tradable;
		public int[] costs;
		public string[] tags;
	}

	public class Program
	{
		public static int Main(string[] args)
		{
			// With no arguments the mode is empty, which matches no branch and ends in the usage
			// message.
			string mode = args.Length > 0 ? args[0] : "";
			if (mode == "list" && args.Length == 2) {
				List<ItemRecord> list = new List<ItemRecord>();
				XmlReader.ReadXmlData(File.ReadAllText(args[1]), list);
				list.ForEach(record => Console.WriteLine(Line(record)));
			}
			else if (mode == "dict" && args.Length == 3) {
				// The keys are typed int, so the named key field has to be an int field of
				// ItemRecord, such as id.
				Dictionary<int, ItemRecord> dict = new Dictionary<int, ItemRecord>();
				XmlReader.ReadXmlData(File.ReadAllText(args[1]), args[2], dict);
				foreach (KeyValuePair<int, ItemRecord> pair in dict) {
					Console.WriteLine(pair.Key + ": " + Line(pair.Value));
				}
			}
			else if (mode == "serialize" && (args.Length == 2 || (args.Length == 3 && args[2] == "color"))) {
				// Only a third argument spelled exactly "color" is accepted, and it turns on the
				// colour flag.
				List<ItemRecord> list = XmlReader.ReadXmlTest_SerializeData<ItemRecord>(File.ReadAllText(args[1]), args.Length == 3);
				list.ForEach(record => Console.WriteLine(Line(record)));
			}
			else {
				Console.Error.WriteLine("usage: list FILE | dict FILE KEY | serialize FILE [color]");
				return 1;
			}
			return 0;
		}

		// The record's public fields in order as field=value, an array as its values joined by commas.
		private static string Line(ItemRecord record)
		{
			List<string> parts = new List<string>();
			foreach (FieldInfo fi in typeof(ItemRecord).GetFields()) {
				object value = fi.GetValue(record);
				Array array = value as Array;
				// A null field goes through Convert.ToString and prints as empty, for example
				// "costs=" when the costs array is unset.
				parts.Add(fi.Name + "=" + (array != null ? string.Join(",", array.Cast<object>()) : Convert.ToString(value)));
			}
			return string.Join(" ", parts);
		}
	}
};
