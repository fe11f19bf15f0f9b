// Stands in for NGUI's Localization: texts by key from the CSV text asset Resources/Localization
// (first line "KEY,English,Deutsch,...", then one row per key, one column per language).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization {
	static string[] mLanguages;
	static Dictionary<string, string[]> mTexts;
	static string mLanguage;
	static int mIndex;
	static bool mLoaded;

	/// The languages named in the file's first line.
	public static string[] knownLanguages {
		get { Load(false); return mLanguages; }
	}

	/// The current language, the file's first by default. Setting it reloads the file, selects that
	/// language's column (if the file has it) and sends OnLocalize to every object in the scene.
	public static string language {
		get {
			if (string.IsNullOrEmpty(mLanguage)) {
				Load(false);
				mLanguage = mLanguages.Length > 0 ? mLanguages[0] : "English";
			}
			return mLanguage;
		}
		set {
			if (mLanguage == value) return;
			mLanguage = value;
			Load(true);
			int i = System.Array.IndexOf(mLanguages, value);
			if (i >= 0) mIndex = i;
			foreach (Transform t in Object.FindObjectsOfType<Transform>()) {
				if (t != null && t.parent == null) t.gameObject.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// The key's text in the current language (the first language's when that cell is empty), or the key itself.
	public static string Get(string key) {
		if (string.IsNullOrEmpty(key)) return key;
		Load(false);
		string[] row;
		if (!mTexts.TryGetValue(key, out row)) return key;
		if (mIndex < row.Length && row[mIndex].Length > 0) return row[mIndex];
		if (row.Length > 0 && row[0].Length > 0) return row[0];
		return key;
	}

	static void Load(bool reload) {
		if (mLoaded && !reload) return;
		mLanguages = new string[0];
		mTexts = new Dictionary<string, string[]>();
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset == null) return;
		mLoaded = true;
		List<string[]> rows = ReadCSV(asset.text);
		if (rows.Count == 0) return;
		mLanguages = new string[rows[0].Length - 1];
		for (int i = 0; i < mLanguages.Length; i++) mLanguages[i] = rows[0][i + 1].Trim();
		for (int r = 1; r < rows.Count; r++) {
			string[] fields = rows[r];
			if (fields[0].Length == 0) continue;
			string[] texts = new string[fields.Length - 1];
			for (int i = 0; i < texts.Length; i++) texts[i] = fields[i + 1].Replace("\\n", "\n");
			mTexts[fields[0]] = texts;
		}
	}

	/// Splits CSV text into rows of fields; a quoted field may hold commas, line breaks and "" for a quote.
	static List<string[]> ReadCSV(string text) {
		List<string[]> rows = new List<string[]>();
		List<string> fields = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		text = text.TrimStart('\uFEFF');
		for (int i = 0; i < text.Length; i++) {
			char c = text[i];
			if (quoted) {
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else quoted = false;
			} else if (c == '"') {
				quoted = true;
			} else if (c == ',') {
				fields.Add(field.ToString());
				field.Length = 0;
			} else if (c == '\n' || c == '\r') {
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				EndRow(rows, fields, field);
			} else {
				field.Append(c);
			}
		}
		EndRow(rows, fields, field);
		return rows;
	}

	static void EndRow(List<string[]> rows, List<string> fields, StringBuilder field) {
		fields.Add(field.ToString());
		field.Length = 0;
		if (fields.Count > 1 || fields[0].Length > 0) rows.Add(fields.ToArray());
		fields.Clear();
	}
}
