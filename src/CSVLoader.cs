/*
 * Overwrites balance values in the loaded definitions with those from a downloaded CSV bundle.
 * blockForModifiedData reuses the cached file when its MD5 matches dataHash. Otherwise it
 * downloads, verifies, caches and imports, applying the bytes directly if the file cannot be
 * written. Apply maps each section to a table found by reflection over dataToModify and hands
 * every row to ApplyRow. ApplyRow finds the matching definition, parses each cell into its field,
 * and builds the column list fresh per definition from Balanced fields, including nested blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Patches the loaded definitions with the balance data bundle downloaded from dataUrl (cached by
/// its hash). The bundle is CSV text in sections: a "[TypeName]" line names the definition type,
/// the next line holds the column keys (the Balanced keys, nested blocks as "Block.Key"), and each
/// row after it patches the definition with the same unique column value, or the one at the same
/// position when the type has no unique column. Blocks whose BalancedCondition flag is off and
/// empty cells are left alone; array cells separate their values with ';'.
/// </summary>
public class CSVLoader : IStaticDataModificationLoader
{
	public string dataUrl { get; set; }
	public string dataHash { get; set; }
	public StaticDataLoader.DataNeededToFinishLoading dataToModify { get; set; }
	public string ImportPath { get; private set; }

	/// <summary>
	/// Holds one balanced field with its full dotted key. owner is the definition or nested block
	/// that holds the field, so SetValue writes to the right object.
	/// </summary>
	class Column
	{
		public string key;
		public FieldInfo field;
		public object owner;
		public BalancedAttribute balanced;
	}

	public void setup()
	{
		// The hash is part of the file name, so each bundle version has its own cache file.
		// Without a hash the name is always "balance.csv".
		ImportPath = Path.Combine(Application.persistentDataPath, string.IsNullOrEmpty(dataHash) ? "balance.csv" : "balance_" + dataHash + ".csv");
	}

	public IEnumerator blockForModifiedData()
	{
		if (ImportPath == null) setup();
		// With no URL the built-in data is left untouched.
		if (string.IsNullOrEmpty(dataUrl)) yield break;

		if (!File.Exists(ImportPath) || !HashMatches(File.ReadAllBytes(ImportPath)))
		{
			CSVDataDownloader downloader = new CSVDataDownloader { dataUrl = dataUrl, dataHash = dataHash };
			downloader.startCSVDownload();
			IEnumerator download = downloader.getCSVDownload();
			while (download.MoveNext()) yield return download.Current;

			if (downloader.dataReturned == null || !HashMatches(downloader.dataReturned))
			{
				Warning.Log("Balance data missing or not matching its hash, keeping the built-in data");
				yield break;
			}
			if (!new WriteToFileHelper { filePath = ImportPath }.writeDataToFile(downloader.dataReturned))
			{
				Apply(Encoding.UTF8.GetString(downloader.dataReturned), false);
				yield break;
			}
		}
		ImportAllBalanceData(ImportPath);
	}

	/// <summary>
	/// Applies the bundle at fpath (or the cached one); a test run only checks that every section
	/// and row finds its definition.
	/// </summary>
	public bool ImportAllBalanceData(string fpath = null, bool test = false)
	{
		if (ImportPath == null) setup();
		string path = fpath ?? ImportPath;
		// Importing requires dataToModify to be set.
		if (dataToModify == null || !File.Exists(path))
		{
			Error.Log("No balance data to import from " + path);
			return false;
		}
		return Apply(File.ReadAllText(path), test);
	}

	bool HashMatches(byte[] data)
	{
		// With no hash, any data passes. Otherwise the MD5 bytes become dashless hex, e.g. "0A-FF"
		// becomes "0AFF", compared ignoring case.
		if (string.IsNullOrEmpty(dataHash)) return true;
		using (MD5 md5 = MD5.Create())
		{
			string hash = BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
			return hash.Equals(dataHash, StringComparison.OrdinalIgnoreCase);
		}
	}

	bool Apply(string text, bool test)
	{
		Dictionary<string, IList> tables = Tables(dataToModify);
		bool ok = true;
		IList table = null;
		List<string> header = null;
		int rowIndex = 0;
		foreach (string rawLine in text.Split('\n'))
		{
			string line = rawLine.TrimEnd('\r');
			// Blank lines and lines starting with "#" are skipped.
			if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
			if (line.StartsWith("[") && line.TrimEnd().EndsWith("]"))
			{
				string name = line.Trim().Trim('[', ']');
				header = null;
				rowIndex = 0;
				// For an unknown section TryGetValue sets table to null, so its rows are skipped
				// until the next section, and the result becomes false.
				if (!tables.TryGetValue(name, out table))
				{
					Warning.Log("Balance data names an unknown definition type " + name);
					ok = false;
				}
				continue;
			}
			if (table == null) continue;
			List<string> cells = SplitCsvLine(line);
			// The first line after a section line is its header. rowIndex counts only the data
			// rows after it.
			if (header == null)
			{
				header = cells;
				continue;
			}
			Dictionary<string, string> row = new Dictionary<string, string>();
			// Cells beyond the header, and header keys with no cell, are ignored. Empty cells are
			// dropped, so their fields keep their values.
			for (int i = 0; i < header.Count && i < cells.Count; i++)
			{
				if (cells[i].Length > 0) row[header[i]] = cells[i];
			}
			// The &= keeps processing after a failed row, so every row is tried and the result is
			// false if any failed.
			ok &= ApplyRow(table, row, rowIndex++, test);
		}
		return ok;
	}

	static bool ApplyRow(IList table, Dictionary<string, string> row, int rowIndex, bool test)
	{
		List<Column> target = null;
		foreach (object definition in table)
		{
			// Columns are rebuilt for each definition because nested blocks and conditions can
			// differ per object.
			List<Column> columns = Columns(definition);
			Column unique = columns.Find(c => c.balanced.IsUnique);
			string key;
			// Without a unique column, row n patches table entry n. With one, the first definition
			// whose value, written in invariant culture, equals the row's cell wins.
			if (unique == null ? table.IndexOf(definition) == rowIndex
				: row.TryGetValue(unique.key, out key) && key == Convert.ToString(unique.field.GetValue(unique.owner), CultureInfo.InvariantCulture))
			{
				target = columns;
				break;
			}
		}
		if (target == null)
		{
			Warning.Log("Balance data row " + rowIndex + " matches no definition");
			return false;
		}
		foreach (Column column in target)
		{
			string cell;
			// The unique column is never written, and columns missing from the row are skipped.
			if (column.balanced.IsUnique || !row.TryGetValue(column.key, out cell)) continue;
			try
			{
				object value = Parse(cell, column.field.FieldType, column.balanced.ArrayLength);
				if (!test) column.field.SetValue(column.owner, value);
			}
			catch (Exception e)
			{
				// A bad cell stops this row, but fields already set earlier in the row keep their
				// new values.
				Warning.Log("Bad balance value '" + cell + "' for " + column.key + ": " + e.Message);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The tables of the loaded data by element type name: its lists, its BalancedExport
	/// definitions and their BalancedExport list fields.
	/// </summary>
	static Dictionary<string, IList> Tables(object data)
	{
		Dictionary<string, IList> tables = new Dictionary<string, IList>();
		foreach (PropertyInfo property in data.GetType().GetProperties())
		{
			object value = property.GetValue(data, null);
			if (value == null) continue;
			if (value is IList)
			{
				AddTable(tables, (IList)value);
				continue;
			}
			if (value.GetType().IsDefined(typeof(BalancedExportAttribute), true))
			{
				// A BalancedExport object becomes a one-element table under its type name.
				tables[value.GetType().Name] = new object[] { value };
			}
			foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				// Tables are keyed by element type name, so a later list with the same element
				// name replaces an earlier one.
				if (field.IsDefined(typeof(BalancedExportAttribute), false)) AddTable(tables, field.GetValue(value) as IList);
			}
		}
		return tables;
	}

	static void AddTable(Dictionary<string, IList> tables, IList list)
	{
		if (list == null) return;
		Type type = list.GetType();
		// A list that is neither an array nor generic has no element type and is not added.
		Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
		if (element != null) tables[element.Name] = list;
	}

	static List<Column> Columns(object definition)
	{
		List<Column> columns = new List<Column>();
		AddColumns(definition, string.Empty, columns, 0);
		return columns;
	}

	static void AddColumns(object owner, string prefix, List<Column> columns, int depth)
	{
		foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			BalancedAttribute balanced = (BalancedAttribute)Attribute.GetCustomAttribute(field, typeof(BalancedAttribute));
			Type type = field.FieldType;
			// Value and value-array fields become columns only with a Balanced attribute. Other
			// serializable class fields are descended into as blocks.
			if (IsValue(type) || (type.IsArray && IsValue(type.GetElementType())))
			{
				if (balanced != null) columns.Add(new Column { key = prefix + balanced.ColumnKey, field = field, owner = owner, balanced = balanced });
			}
			else if (depth < 4 && type.IsClass && type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type))
			{
				object block = field.GetValue(owner);
				if (block != null && ConditionMet(block))
				{
					// The prefix uses the block's Balanced key or else its field name, e.g. a
					// "Weapon" block's "Damage" column becomes "Weapon.Damage".
					AddColumns(block, prefix + (balanced != null ? balanced.ColumnKey : field.Name) + ".", columns, depth + 1);
				}
			}
		}
	}

	static bool ConditionMet(object block)
	{
		foreach (FieldInfo field in block.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// A single false BalancedCondition bool hides the whole block and everything inside
			// it.
			if (field.FieldType == typeof(bool) && field.IsDefined(typeof(BalancedConditionAttribute), false) && !(bool)field.GetValue(block)) return false;
		}
		return true;
	}

	static bool IsValue(Type type)
	{
		return type.IsPrimitive || type.IsEnum || type == typeof(string);
	}

	static object Parse(string cell, Type type, int arrayLength)
	{
		if (type.IsArray)
		{
			Type element = type.GetElementType();
			string[] parts = cell.Split(';');
			// A set ArrayLength fixes the size: extra parts are dropped and blank parts keep the
			// default. For example, length 3 with "1;;2;5" gives [1, 0, 2].
			Array array = Array.CreateInstance(element, arrayLength > 0 ? arrayLength : parts.Length);
			for (int i = 0; i < array.Length && i < parts.Length; i++)
			{
				if (parts[i].Trim().Length > 0) array.SetValue(Parse(parts[i].Trim(), element, 0), i);
			}
			return array;
		}
		if (type == typeof(string)) return cell;
		// Enum names match ignoring case.
		if (type.IsEnum) return Enum.Parse(type, cell, true);
		// Only "1", "true" and "yes" count as true; any other text is false rather than an error.
		if (type == typeof(bool)) return cell == "1" || cell.Equals("true", StringComparison.OrdinalIgnoreCase) || cell.Equals("yes", StringComparison.OrdinalIgnoreCase);
		// Invariant culture means a value like "1.5" uses a decimal point on every device.
		return Convert.ChangeType(cell, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Splits one CSV line; a quoted cell may hold commas and doubled quotes.
	/// </summary>
	static List<string> SplitCsvLine(string line)
	{
		// A quote outside quoting starts a quoted run anywhere in the cell, and cells are trimmed.
		// For example, a,"b,""c""",d gives a, b,"c" and d.
		List<string> cells = new List<string>();
		StringBuilder cell = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (quoted)
			{
				if (c != '"') cell.Append(c);
				else if (i + 1 < line.Length && line[i + 1] == '"') cell.Append(line[++i]);
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',')
			{
				cells.Add(cell.ToString().Trim());
				cell.Length = 0;
			}
			else cell.Append(c);
		}
		cells.Add(cell.ToString().Trim());
		return cells;
	}
}
