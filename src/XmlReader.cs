/*
 * Builds records of any type with a parameterless constructor from XML text, by reflection over
 * the type's public fields. The two ReadXmlData overloads turn each child of the root element into
 * one record, filling fields from attributes of the same name through GetData and SetField.
 * ReadXmlTest_SerializeData instead reads fields from child elements; elements that have their own
 * children fill array fields through SetFieldArray, and RecoverString can turn brace colour markup
 * into angle-bracket tags. Parse failures are logged through Logger.Error and not thrown, so a bad
 * field never drops its record.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security;
using Mono.Xml;
using System.Reflection;

using System;
using System.Collections;
using System.Globalization;

namespace LanbeRa
{
	public class XmlReader
	{
        private static string color_pre = "{color=#";
        private static string color_next = "{/color}";
        /// <summary>
        /// Both markers are 8 characters long, and 7 covers six hex digits plus the closing '}', so
        /// this is 23. A string of 23 characters or fewer cannot hold a tag pair with any text
        /// between the tags.
        /// </summary>
        private static int color_require_len = color_pre.Length + 7 + color_next.Length;
		
		/// <summary>
		/// Each public field is filled from the attribute with the same name. A missing attribute
		/// becomes "", which SetField accepts without writing, so the field keeps its initial
		/// value. A field that fails is logged, but the record is still returned.
		/// </summary>
		private static TRECORD GetData<TRECORD>(SecurityElement elem) where TRECORD : new()
		{
			Type rt = typeof(TRECORD);
			FieldInfo[] fis = rt.GetFields();
			int length = fis.Length;
			TRECORD record = new TRECORD();
			for (int i = 0; i < length; ++i) {
				string fieldName = fis[i].Name;
				string attribute = elem.Attribute(fieldName);
				if (attribute == null)
					attribute = string.Empty;
				if(!SetField(record, rt.GetField(fieldName), attribute)) {
					Logger.Error("fieldName = "+fieldName);
					continue;
				}
			}
			return record;
		}


		public static void ReadXmlData<TRECORD>(string xmlText, List<TRECORD> listRecord) where TRECORD : new()
		{
			SecurityParser securityParser = new SecurityParser();
			securityParser.LoadXml(xmlText);
			SecurityElement root = securityParser.ToXml();

			// A root with no children gives no records, not an exception.
			foreach (SecurityElement elem in root.Children ?? new ArrayList()) {
				TRECORD record = GetData<TRECORD>(elem);

				try {
					listRecord.Add(record);
				} catch (Exception e) {
					Logger.Error("parse xml error : " + e.Message);
				}
			}
		}


		/// <summary>
		/// The key is read from the field named keyName after the record is filled. If keyName is
		/// not a field, or its value is not a TKEY, the exception is caught, logged and the record
		/// skipped. A duplicate key also throws from Add, so the record read first is kept.
		/// </summary>
		public static void ReadXmlData<TKEY, TRECORD> (string xmlText, string keyName, Dictionary<TKEY, TRECORD> dictRecord)
			where TRECORD : new()
		{
			SecurityParser securityParser = new SecurityParser ();
			securityParser.LoadXml (xmlText);
			SecurityElement root = securityParser.ToXml ();
			Type rt = typeof(TRECORD);
			
			foreach (SecurityElement elem in root.Children ?? new ArrayList()) {
				TRECORD record = GetData<TRECORD> (elem);				
				try {
					dictRecord.Add ((TKEY)rt.GetField(keyName).GetValue(record), record);
				} catch (Exception e) { 
					Logger.Error ("parse xml error : " + e.Message); 
				}
			}
		}


		/// <summary>
		/// Each grandchild's tag names a field, and unknown tags fail in SetField because GetField
		/// returns null. A tag that fails is collected once and logged after all records are built,
		/// not once per record.
		/// </summary>
		public static List<TRECORD> ReadXmlTest_SerializeData<TRECORD> (string xmlText, bool hasColor = false) where TRECORD:new()
		{
            List<TRECORD> ret = new List<TRECORD>();
			
			SecurityParser securityParser = new SecurityParser();
			securityParser.LoadXml(xmlText);
			SecurityElement root = securityParser.ToXml();
			List<string> lstData = new List<string>();
			List<string> errors = new List<string>();
			
			foreach (SecurityElement elem in root.Children ?? new ArrayList()) {
				Type rt  = typeof(TRECORD);
				TRECORD record = new TRECORD();
				
				foreach (SecurityElement com in elem.Children ?? new ArrayList()) {
					FieldInfo field  = rt.GetField(com.Tag);
					// lstData is shared across fields; SetFieldArray copies it into a new array,
					// so clearing it here does not change earlier fields.
					lstData.Clear();
					
					bool bRet = false;
					if (com.Children == null || com.Children.Count == 0) {
						bRet = SetField(record, field, hasColor ? RecoverString(com.Text) : com.Text);
					}
					else {
						foreach (SecurityElement data in com.Children) {
							lstData.Add(hasColor ? RecoverString(data.Text) : data.Text);
						}
						bRet = SetFieldArray(record, field, lstData);
					}
					
					if (!bRet && !errors.Contains(com.Tag)) {
						errors.Add(com.Tag);
					}
				}	
				ret.Add(record);
			}
			
			for (int i = 0; i < errors.Count; i++) {
				Logger.Error("fieldName = " + errors[i]);
			}
			
            return ret;
		}
		
		/// <summary>
		/// Example: "{color=#ff0000}Hi{/color}" becomes "&lt;color=#ff0000&gt;Hi&lt;/color&gt;".
		/// The '}' at offset 14 is checked, then offsets 0 and 14 are rewritten, and offsets 17 and
		/// 24 for the closing tag. The search runs on the unchanged data while the edits go into
		/// the copy.
		/// </summary>
		private static string RecoverString(string data)
		{
			if (data == null) {
				return null;
			}
			
			if (data.Length <= color_require_len) {
				return data;
			}
			
			char[] charArray = data.ToCharArray();
			for(int index = data.IndexOf(color_pre);index >= 0; index = data.IndexOf(color_pre, index + 1)) {
				// An opening tag with no '}' six characters after "{color=#" is left as it is.
				if (index + color_pre.Length + 6 >= data.Length || data[index + color_pre.Length + 6] != '}') {
					continue;
				}
				charArray[index] = '<';
				// Turns the trailing '}' of "{color=#" plus six hex digits into '>', giving
				// "<color=#RRGGBB>"; the '{' at index becomes '<'.
				charArray[index + color_pre.Length + 6] = '>';
			}
			// Unlike opening tags, every closing marker is rewritten with no further check.
			for(int index = data.IndexOf(color_next);index >= 0; index = data.IndexOf(color_next, index + 1)) {
				charArray[index] = '<';
				charArray[index + color_next.Length - 1] = '>';
			}
			
			return  new string(charArray);
		}
		
		
		/// <summary>
		/// Returns true if at least one element parsed. Elements that fail stay 0 or false, and a
		/// string array always returns true. An empty list still sets a zero-length array, but it
		/// returns false for the non-string types, and an unlisted array type leaves the field
		/// untouched and returns false.
		/// </summary>
		private static bool SetFieldArray(object obj, FieldInfo fi, List<string> data)
		{
			bool bRet = false;
			
			if (fi == null) {
				return false;
			}
			
			if (fi.FieldType == typeof(int[])) {
				int[] value = new int[data.Count];
				for (int i = 0; i < data.Count; i++) {
					bRet |= int.TryParse(data[i], out value[i]);
				}
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(string[])) {			
				bRet = true;
				fi.SetValue(obj, data.ToArray());
			}
			else if (fi.FieldType == typeof(float[])) {
				float[] value = new float[data.Count];
				for (int i = 0; i < data.Count; i++) {
					bRet |= float.TryParse(data[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value[i]);
				}
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(bool[])) {
				bool[] value = new bool[data.Count];
				for (int i = 0; i < data.Count; i++) {
					// Text that is not "true" or "false" falls back to an integer, so "2" gives
					// true; "abc" gives false and adds no success.
					if (!bool.TryParse(data[i], out value[i])) {
						int tmpValue = 0;
						bRet |= int.TryParse(data[i], out tmpValue);
						value[i] = (tmpValue != 0);
					} else {
						bRet = true;
					}
				}
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(short[])) {
				short[] value = new short[data.Count];
				for (int i = 0; i < data.Count; i++) {
					bRet |= short.TryParse(data[i], out value[i]);
				}
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(double[])) {
				double[] value = new double[data.Count];
				for (int i = 0; i < data.Count; i++) {
					bRet |= double.TryParse(data[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value[i]);
				}
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(byte[])) {
				byte[] value = new byte[data.Count];
				for (int i = 0; i < data.Count; i++) {
					bRet |= byte.TryParse(data[i], out value[i]);
				}
				fi.SetValue(obj, value);
			}
			
			return bRet;
		}
		
		
		/// <summary>
		/// Null field or text fails. Empty text succeeds with no write, so the field keeps its
		/// default. Otherwise a failed parse still writes 0 or false and returns false. Floats and
		/// doubles use the invariant culture with thousands separators, so "1,234.5" gives 1234.5,
		/// while the integer types parse with the current culture.
		/// </summary>
		private static bool SetField(object obj, FieldInfo fi, string data)
		{
			if ((fi == null) || (data == null)) {
				return false;
			}
            if("" == data)
            {
                return true;
            }

			bool bRet = false;
			
			if (fi.FieldType == typeof(int)) {
				int value = 0;
				bRet = int.TryParse(data, out value);
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(uint)) {
				uint value = 0;
				bRet = uint.TryParse(data, out value);
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(string)) {
				fi.SetValue(obj, data);
				bRet = true;
			}
			else if (fi.FieldType == typeof(float)) {
				float value = 0.0f;
				bRet = float.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(bool)) {
				bool value = false;
				// As in SetFieldArray, an integer is accepted as a boolean, so "0" gives false and
				// "5" gives true.
				if (!bool.TryParse(data, out value)) {
					int tmpValue = 0;
					bRet = int.TryParse(data, out tmpValue);
					value = (tmpValue != 0);
					fi.SetValue(obj, value);
				} else {
					bRet = true;
					fi.SetValue(obj, value);
				}
			}
			else if (fi.FieldType == typeof(short)) {
				short value = 0;
				bRet = short.TryParse(data, out value);
				fi.SetValue(obj, value);
			}
            else if(fi.FieldType == typeof(ushort))
            {
                ushort value = 0;
                bRet = ushort.TryParse(data, out value);
                fi.SetValue(obj, value);
            }
			else if (fi.FieldType == typeof(double)) {
				double value = 0;
				bRet = double.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(byte)) {
				byte value = 0;
				bRet = byte.TryParse(data, out value);
				fi.SetValue(obj, value);
			}
			else if (fi.FieldType == typeof(sbyte)) {
				sbyte value = 0;
				bRet = sbyte.TryParse(data, out value);
				fi.SetValue(obj, value);
			}
			
			return bRet;
		}
	}
};
