/*
 * Parses text with printf-style field specifiers by rewriting the specifier string into a regular
 * expression in which each recognized field becomes one capture group, then reading the groups of
 * the first match and converting them to .NET values. One Scan returns values for fields written
 * as %{n}x, typed by their conversion suffix. The other fills the caller's array for fields
 * written as %n$x, typed by the runtime type of each element already there. Any failure, including
 * text that does not match, is rethrown as FtdiException with the original as inner exception.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace ValneVio.SystemUtils
{
	public class Scanf
	{
		/// <summary>
		/// Maps a CLR type name to a one-group regex; having a single group per type is what lets
		/// field i be read as group i+1. The floating-point patterns accept no sign, and the
		/// Boolean one is case-insensitive through (?i).
		/// </summary>
		protected readonly Hashtable typePatterns;

		public Scanf()
		{
			typePatterns = new Hashtable();
			typePatterns.Add("Double", @"(\d+\.?\d*)");
			typePatterns.Add("Int16", @"(-?\d+)");
			typePatterns.Add("UInt16", @"(\d+)");
			typePatterns.Add("Int32", @"(-?\d+)");
			typePatterns.Add("UInt32", @"(\d+)");
			typePatterns.Add("Int64", @"(-?\d+)");
			typePatterns.Add("UInt64", @"(\d+)");
			typePatterns.Add("String", @"([^\s]+)");
			typePatterns.Add("Char", @"([^\s])");
			typePatterns.Add("Boolean", @"((?i)true|false)");
			typePatterns.Add("Byte", @"(\d+)");
			typePatterns.Add("SByte", @"(-?\d+)");
			typePatterns.Add("Single", @"(\d+\.?\d*)");
			typePatterns.Add("Decimal", @"(\d+\.?\d*)");
		}

		public object[] Scan(string text, string fieldSpecification)
		{
			object[] ret = null;

			try
			{
				ArrayList argPos = new ArrayList();
				ArrayList argDirs = new ArrayList();
				string full_pattern = string.Empty;
				MatchCollection matches = null;
				string format = fieldSpecification.Trim();

				// Literal %% is parked as a placeholder so the field patterns cannot take it for a
				// field; it is turned back into % just before the final regex is built.
				full_pattern = "%%";
				format = Regex.Replace(format, full_pattern, @"{{PERCENTAGE}}");

				// Matches any field: an optional width or {n} marker, an optional precision, an
				// optional h or l size prefix and one conversion character.
				full_pattern = @"%([-+]?\d+|\{[-+]?\d+\})?\.?(\d+)?([hl])?(\S)";

				Regex fieldRegEx = new Regex(full_pattern);
				matches = fieldRegEx.Matches(format);

				for (int i = 0; i < matches.Count; i++)
				{
					string directionStr = matches[i].Groups[1].Value;

					// Only {n}-marked fields are returned. Each one keeps its index i among all
					// fields, and its type comes from parsing the spec starting at this match.
					if (directionStr.IndexOf('{') >= 0)
					{
						argPos.Add(i);
						directionStr = Regex.Replace(directionStr, @"[{}]", "");
						argDirs.Add(_fieldType(format.Substring(matches[i].Index)));
					}
				}

				// After the marker is stripped, each spec is replaced by its type's pattern, so
				// "id %{1}d name %s" becomes "id (-?\d+) name ([^\s]+)".
				format = Regex.Replace(format, @"%\{[-+]?\d+\}", "%");
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)s", typePatterns["String"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)hd", typePatterns["Int16"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)hu", typePatterns["UInt16"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)d", typePatterns["Int32"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)u", typePatterns["UInt32"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)ld", typePatterns["Int64"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)lu", typePatterns["UInt64"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)f", typePatterns["Single"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)lf", typePatterns["Double"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)b", typePatterns["Boolean"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)hhu", typePatterns["Byte"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)hhd", typePatterns["SByte"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)c", typePatterns["Char"].ToString());
				format = Regex.Replace(format, @"%(\d*)[.]?(\d*)m", typePatterns["Decimal"].ToString());
				format = Regex.Replace(format, @"{{PERCENTAGE}}", "%");

				fieldRegEx = new Regex(format);
				matches = fieldRegEx.Matches(text);
				ret = new object[argPos.Count];

				// With the example above and text "id 7 name bob", group 1 is "7" and group 2 is
				// "bob"; only field 0 was marked, so the result is [7]. Values are ordered by the
				// marked fields' positions in the spec.
				for (int i = 0; i < argPos.Count; i++)
				{
					int pos = (int)argPos[i];
					string type = (string)argDirs[i];
					if (pos < matches[0].Groups.Count)
					{
						string value = matches[0].Groups[pos + 1].Captures[0].Value;
						ret[i] = _convert(type, value);
					}
				}
			}
			catch (Exception e)
			{
				throw new FtdiException("Parsing failed", e);
			}

			return ret;
		}

		public void Scan(string text, string fieldSpecification, params object[] targets)
		{
			try
			{
				string full_pattern = string.Empty;
				MatchCollection matches = null;
				string format = fieldSpecification.Trim();
				ArrayList argPos = new ArrayList();

				full_pattern = "%%";
				format = Regex.Replace(format, full_pattern, @"{{PERCENTAGE}}");

				full_pattern = @"%([-+]?\d+|\{[-+]?\d+\})?\.?(\d+)?([hl])?(\S)";
				Regex fieldRegEx = new Regex(full_pattern);

				matches = fieldRegEx.Matches(format);

				for (int i = 0; i < matches.Count; i++)
				{
					// Group 4 is the conversion character, which is "$" for positional fields such
					// as %0$d, because the digit before it lands in group 1.
					if (matches[i].Groups[4].Value == "$")
					{
						argPos.Add(i);
					}
				}

				full_pattern = @"%([-+]?\d+|\{[-+]?\d+\})?\.?(\d+)?([hl])?(\S)";
				fieldRegEx = new Regex(full_pattern);

				matches = fieldRegEx.Matches(format);

				// Field numbers are zero-based here: target i replaces "%i$..." with the pattern
				// for targets[i]'s type. Targets therefore need placeholder values of the wanted
				// type, such as 0 for Int32 or "" for String, and a null target makes GetType
				// throw.
				for (int i = 0; i < targets.Length && i < matches.Count; i++)
				{
					string a = string.Format("%{0}", i + 1);
					string rep = string.Empty;
					Type type = targets[i].GetType();

					rep = _convert(type.Name);

					string fld = @"%" + i + @"\$([-+]?)(\d*)([.]?)(\d*)([dufFcbso])";
					format = Regex.Replace(format, fld, rep);
				}

				format = Regex.Replace(format, @"{{PERCENTAGE}}", "%");

				fieldRegEx = new Regex(format);

				matches = fieldRegEx.Matches(text);

				// The i-th "$" field feeds targets[i]. Text "x=5 y=abc" with spec "x=%0$d y=%1$s"
				// and targets {0, ""} builds "x=(-?\d+) y=([^\s]+)" and leaves targets as {5,
				// "abc"}. Results are written into the array itself, so the caller must keep a
				// reference to it.
				for (int i = 0; i < argPos.Count; i++)
				{
					int pos = (int)argPos[i];
					if (pos < matches[0].Groups.Count)
					{
						string value = matches[0].Groups[pos + 1].Captures[0].Value;
						Type type = targets[i].GetType();
						targets[i] = _convert(type.Name, value);
					}
				}
			}
			catch (Exception e)
			{
				throw new FtdiException("Parsing failed", e);
			}
		}

		private object _convert(string type, string value)
		{
			object ret = null;

			// The Parse methods use the current culture, so the decimal separator follows it.
			// Char.Parse needs exactly one character, and an unknown type name yields null.
			switch (type)
			{
				case "String":
					ret = value;
					break;
				case "Int16":
					ret = Int16.Parse(value);
					break;
				case "UInt16":
					ret = UInt16.Parse(value);
					break;
				case "Int32":
					ret = Int32.Parse(value);
					break;
				case "UInt32":
					ret = UInt32.Parse(value);
					break;
				case "Int64":
					ret = Int64.Parse(value);
					break;
				case "UInt64":
					ret = UInt64.Parse(value);
					break;
				case "Single":
					ret = Single.Parse(value);
					break;
				case "Double":
					ret = Double.Parse(value);
					break;
				case "Boolean":
					ret = Boolean.Parse(value);
					break;
				case "Byte":
					ret = Byte.Parse(value);
					break;
				case "SByte":
					ret = SByte.Parse(value);
					break;
				case "Char":
					ret = Char.Parse(value);
					break;
				case "Decimal":
					ret = Decimal.Parse(value);
					break;
			}

			return ret;
		}

		private static string _fieldType(string rest)
		{
			// Anchored at the start of the substring, with hh and the other two-letter forms tried
			// before single letters: "%{2}hu" gives group 3 "hu" and so "UInt16". Anything else
			// gives an empty string, which _convert turns into null.
			Match m = Regex.Match(rest, @"^%(\{[-+]?\d+\}|[-+]?\d+)?\.?(\d+)?(hh[ud]|h[du]|l[duf]|[sdufbcm])");
			switch (m.Groups[3].Value)
			{
				case "s": return "String";
				case "hd": return "Int16";
				case "hu": return "UInt16";
				case "d": return "Int32";
				case "u": return "UInt32";
				case "ld": return "Int64";
				case "lu": return "UInt64";
				case "f": return "Single";
				case "lf": return "Double";
				case "b": return "Boolean";
				case "hhu": return "Byte";
				case "hhd": return "SByte";
				case "c": return "Char";
				case "m": return "Decimal";
			}
			return string.Empty;
		}

		private string _convert(string type)
		{
			string ret = string.Empty;

			// An unknown type name, such as a target of a type missing from the table, yields an
			// empty pattern, which adds no capture group.
			switch (type)
			{
				case "String":
					ret = (string)typePatterns["String"];
					break;
				case "Int16":
					ret = (string)typePatterns["Int16"];
					break;
				case "UInt16":
					ret = (string)typePatterns["UInt16"];
					break;
				case "Int32":
					ret = (string)typePatterns["Int32"];
					break;
				case "UInt32":
					ret = (string)typePatterns["UInt32"];
					break;
				case "Int64":
					ret = (string)typePatterns["Int64"];
					break;
				case "UInt64":
					ret = (string)typePatterns["UInt64"];
					break;
				case "Single":
					ret = (string)typePatterns["Single"];
					break;
				case "Double":
					ret = (string)typePatterns["Double"];
					break;
				case "Boolean":
					ret = (string)typePatterns["Boolean"];
					break;
				case "Byte":
					ret = (string)typePatterns["Byte"];
					break;
				case "SByte":
					ret = (string)typePatterns["SByte"];
					break;
				case "Char":
					ret = (string)typePatterns["Char"];
					break;
				case "Decimal":
					ret = (string)typePatterns["Decimal"];
					break;
			}

			return ret;
		}

		/// <summary>
		/// Console dump of every match, group and capture, with each captured character's code, for
		/// inspecting how a generated regex matched.
		/// </summary>
		private static void printMatchCollection(MatchCollection matches)
		{
			Console.WriteLine("");
			// Print the properties of each data set.

			int i = 0;
			Console.WriteLine("matches count " + matches.Count);
			foreach (Match match in matches)
			{
				if (match == Match.Empty)
				{
					Console.WriteLine("\t\tEmpty");
				}

				Console.WriteLine("\t\tMatch #" + ++i);

				for (int j = 0; j < match.Groups.Count; j++)
				{
					Group group = match.Groups[j];

					Console.WriteLine("\t\t  Group " + j + "#: \"" + group + "\"");

					CaptureCollection cc = group.Captures;

					for (int k = 0; k < cc.Count; k++)
					{
						Capture capture = cc[k];

						Console.Write("\t\t      Capture " + k + "#: \"" + capture + "\"  at " + capture.Index + " char codes: ");
						for (int u = 0; u < capture.ToString().Length; u++)
						{
							Console.Write((int)capture.ToString()[u]);
						}
						Console.WriteLine("");
					}
				}
			}
		}
	}
}
