// Stand-in for the Lua serializer library that the client uses (namespace Lua): no package
// registry serves it. It reads the Lua table syntax that the game writes into saved-variables
// files and fills the client's models by reflection, with only the members the client calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Lua
{
	/// <summary>
	/// Names the Lua key that a property or field is read from.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class LuaMemberAttribute : Attribute
	{
		public string Name { get; set; }
	}

	public class LuaSerializer
	{
		private string _text;
		private int _pos;

		public T Deserialize<T>(string lua)
		{
			_text = lua;
			_pos = 0;
			return (T)ConvertTo(ParseValue(), typeof(T));
		}

		#region Parser

		// A table keeps its entries in the order read: keys are strings or doubles.
		private object ParseValue()
		{
			char c = Peek();
			if (c == '{')
				return ParseTable();
			if (c == '"' || c == '\'')
				return ParseString();
			if (c == '-' || c == '.' || char.IsDigit(c))
				return ParseNumber();
			string word = ParseName();
			switch (word)
			{
				case "true": return true;
				case "false": return false;
				case "nil": return null;
			}
			throw Error("unexpected '" + word + "'");
		}

		private List<KeyValuePair<object, object>> ParseTable()
		{
			var table = new List<KeyValuePair<object, object>>();
			double index = 1;
			Expect('{');
			while (Peek() != '}')
			{
				object key;
				if (Peek() == '[')
				{
					_pos++;
					key = ParseValue();
					Expect(']');
					Expect('=');
				}
				else
					key = index++;
				table.Add(new KeyValuePair<object, object>(key, ParseValue()));
				char sep = Peek();
				if (sep != ',' && sep != ';')
					break;
				_pos++;
			}
			Expect('}');
			return table;
		}

		private string ParseString()
		{
			char quote = _text[_pos++];
			var sb = new StringBuilder();
			while (true)
			{
				if (_pos >= _text.Length)
					throw Error("unfinished string");
				char c = _text[_pos++];
				if (c == quote)
					return sb.ToString();
				if (c == '\\')
				{
					c = _text[_pos++];
					switch (c)
					{
						case 'n': sb.Append('\n'); break;
						case 't': sb.Append('\t'); break;
						case 'r': sb.Append('\r'); break;
						default:
							if (char.IsDigit(c))
							{
								int start = _pos - 1;
								while (_pos < _text.Length && _pos - start < 3 && char.IsDigit(_text[_pos]))
									_pos++;
								sb.Append((char)int.Parse(_text.Substring(start, _pos - start)));
							}
							else
								sb.Append(c);
							break;
					}
				}
				else
					sb.Append(c);
			}
		}

		private double ParseNumber()
		{
			int start = _pos;
			if (_text[_pos] == '-')
				_pos++;
			while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '.'
				|| ((_text[_pos] == '-' || _text[_pos] == '+') && char.ToLower(_text[_pos - 1]) == 'e')))
				_pos++;
			return double.Parse(_text.Substring(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private string ParseName()
		{
			int start = _pos;
			while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
				_pos++;
			return _text.Substring(start, _pos - start);
		}

		private void Expect(char c)
		{
			if (Peek() != c)
				throw Error("'" + c + "' expected");
			_pos++;
		}

		// Skips white space, then returns the next character ('\0' at the end).
		private char Peek()
		{
			while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
				_pos++;
			return _pos < _text.Length ? _text[_pos] : '\0';
		}

		private FormatException Error(string what)
		{
			return new FormatException("Lua: " + what + " at " + _pos);
		}

		#endregion

		#region Conversion

		private static object ConvertTo(object value, Type type)
		{
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			var table = value as List<KeyValuePair<object, object>>;

			if (target.IsEnum)
				return value is string ? Enum.Parse(target, (string)value) : Enum.ToObject(target, Convert.ToInt64(value));
			if (table == null)
				return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);

			if (target.IsArray)
			{
				var items = Ordered(table, target.GetElementType());
				Array array = Array.CreateInstance(target.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(items[i], i);
				return array;
			}
			if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(target);
				foreach (var item in Ordered(table, target.GetGenericArguments()[0]))
					list.Add(item);
				return list;
			}
			if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var dictionary = (IDictionary)Activator.CreateInstance(target);
				foreach (var entry in table)
					dictionary[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ConvertTo(entry.Value, target.GetGenericArguments()[1]);
				return dictionary;
			}

			object result = Activator.CreateInstance(target);
			foreach (var entry in table)
			{
				string key = entry.Key as string;
				MemberInfo member = key == null ? null : target.GetMembers(BindingFlags.Public | BindingFlags.Instance)
					.Where(m => m is PropertyInfo || m is FieldInfo)
					.FirstOrDefault(m => m.Name == key || (m.GetCustomAttribute<LuaMemberAttribute>() ?? new LuaMemberAttribute()).Name == key);
				if (member is PropertyInfo)
					((PropertyInfo)member).SetValue(result, ConvertTo(entry.Value, ((PropertyInfo)member).PropertyType));
				else if (member is FieldInfo)
					((FieldInfo)member).SetValue(result, ConvertTo(entry.Value, ((FieldInfo)member).FieldType));
			}
			return result;
		}

		// The values of the numeric keys, in the order of those keys.
		private static List<object> Ordered(List<KeyValuePair<object, object>> table, Type elementType)
		{
			return table.Where(e => e.Key is double).OrderBy(e => (double)e.Key)
				.Select(e => ConvertTo(e.Value, elementType)).ToList();
		}

		#endregion
	}
}
