/*
 * Wraps Newtonsoft.Json with shared settings for streams, byte arrays and files: dates are left as
 * strings and null values are omitted. It calls the ISerializable hooks on the root object around
 * each write and after each read. It also has a small character-level formatter that re-indents or
 * compacts JSON text.
 */
using Newtonsoft.Json;
using System.IO;
using System.Text;

namespace ObveNor
{
	public static class JsonHelper
	{
		public static void Serialize<T>(T obj, Stream stream)
		{
			(obj as ISerializable)?.BeforeSerialization();
			// Disposing the writer also closes the given stream. The byte-array overload still
			// works because MemoryStream.ToArray is allowed on a closed stream.
			using (var sw = new StreamWriter(stream))
			{
				var serializer = new JsonSerializer
				{
					DateParseHandling = DateParseHandling.None,
					NullValueHandling = NullValueHandling.Ignore
				};
				serializer.Serialize(sw, obj, typeof(T));
			}
			(obj as ISerializable)?.AfterSerialization();
		}

		public static byte[] Serialize<T>(T obj)
		{
			using (var stream = new MemoryStream())
			{
				Serialize<T>(obj, stream);
				return stream.ToArray();
			}
		}

		public static void Serialize<T>(T obj, string fileName)
		{
			using (var stream = File.Create(fileName))
				Serialize<T>(obj, stream);
		}

		public static void Serialize<T>(T obj, string fileName, int bufferSize, FileOptions fileOptions)
		{
			using (var stream = File.Create(fileName, bufferSize, fileOptions))
				Serialize<T>(obj, stream);
		}

		public static T Deserialize<T>(Stream stream)
		{
			T obj = default(T);
			using (var sr = new StreamReader(stream))
			{
				var serializer = new JsonSerializer
				{
					DateParseHandling = DateParseHandling.None,
					NullValueHandling = NullValueHandling.Ignore
				};
				obj = (T)serializer.Deserialize(sr, typeof(T));
			}
			(obj as ISerializable)?.AfterDeserialization();
			return obj;
		}

		public static T Deserialize<T>(byte[] data)
		{
			using (var stream = new MemoryStream(data))
				return Deserialize<T>(stream);
		}

		public static T Deserialize<T>(byte[] data, int offset, int length)
		{
			using (var stream = new MemoryStream(data, offset, length))
				return Deserialize<T>(stream);
		}

		public static T Deserialize<T>(string fileName)
		{
			using (var stream = File.OpenRead(fileName))
				return Deserialize<T>(stream);
		}

		#region Formating

		private static void FormatIndent(StringBuilder sb, int indent, string indentString)
		{
			while (indent-- > 0)
				sb.Append(indentString);
		}

		/// <summary>
		/// Walks the text once. Outside strings it drops whitespace, breaks the line after { [ and
		/// , and before } ], indents by nesting depth and adds a space after a colon. Inside
		/// strings it copies every character and tracks backslash escapes. With format false no
		/// breaks or spaces are added, which is how Clean compacts.
		/// </summary>
		public static string Format(string json, string indentString = "    ", bool format = true)
		{
			int indent = 0;
			bool escaped = false;
			bool quoted = false;
			bool newline = false;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < json.Length; i++)
			{
				char ch = json[i];
				if (!quoted)
				{
					if ((ch != ' ') && (ch != '\t') && (ch != '\r') && (ch != '\n'))
					{
						if ((ch == '}') || (ch == ']'))
						{
							indent--;
							// After an opening bracket newline is true, so a bracket that closes
							// right away flips it to false and an empty {} or [] stays on one
							// line. Any other closing bracket starts its own line.
							newline = !newline;
						}
						if (newline && format)
						{
							sb.AppendLine();
							FormatIndent(sb, indent, indentString);
						}
						newline = false;
						sb.Append(ch);
						if ((ch == '{') || (ch == '['))
						{
							indent++;
							newline = true;
						}
						else if (ch == '\"')
						{
							// Inside a string literal characters are copied as they are until the
							// closing quote.
							quoted = true;
						}
						else if (ch == ',')
						{
							newline = true;
						}
						else if (ch == ':')
						{
							if (format)
								sb.Append(' ');
						}
					}
				}
				else
				{
					sb.Append(ch);
					if (ch == '\\')
					{
						// Toggling lets two backslashes cancel out, so the quote after \\ still
						// ends the string.
						escaped = !escaped;
					}
					else
					{
						if ((ch == '\"') && (!escaped))
							quoted = false;
						escaped = false;
					}
				}
			}
			return sb.ToString();
		}

		public static string Clean(string json)
		{
			return Format(json, null, false);
		}

		#endregion Formating
	}
}
