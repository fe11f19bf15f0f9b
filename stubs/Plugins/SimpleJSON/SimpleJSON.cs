// Stands in for SimpleJSON: a JSON tree with lazy creation of missing keys; parsing and writing are done by Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON {
	public static class JSON {
		/// The tree of the text, or null for an empty text.
		public static JSONNode Parse(string aJSON) {
			if (string.IsNullOrEmpty(aJSON) || aJSON.Trim().Length == 0) return null;
			using (JsonTextReader reader = new JsonTextReader(new StringReader(aJSON))) {
				reader.DateParseHandling = DateParseHandling.None;
				return JSONNode.FromToken(JToken.ReadFrom(reader));
			}
		}
	}

	public abstract class JSONNode {
		/// A missing key gives a node that compares equal to null; assigning into it creates it.
		public virtual JSONNode this[string aKey] { get { return null; } set { } }
		public virtual JSONNode this[int aIndex] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual JSONNode Remove(string aKey) { return null; }

		/// True for a missing key and for a JSON null: such nodes are == null.
		internal virtual bool IsNull { get { return false; } }
		internal abstract JToken ToToken();
		internal virtual void Add(string aKey, JSONNode aItem) { }

		/// Compact JSON.
		public override string ToString() {
			return ToToken().ToString(Formatting.None);
		}

		internal static JSONNode FromToken(JToken token) {
			JObject obj = token as JObject;
			if (obj != null) {
				JSONClass c = new JSONClass();
				foreach (JProperty p in obj.Properties()) c.Add(p.Name, FromToken(p.Value));
				return c;
			}
			JArray arr = token as JArray;
			if (arr != null) {
				JSONArray a = new JSONArray();
				foreach (JToken t in arr) a.Add(null, FromToken(t));
				return a;
			}
			return new JSONData((JValue)token);
		}

		public static implicit operator JSONNode(string s) {
			return new JSONData(s);
		}

		public static implicit operator string(JSONNode d) {
			return d == null ? null : d.Value;
		}

		public static bool operator ==(JSONNode a, object b) {
			bool aNull = ReferenceEquals(a, null) || a.IsNull;
			JSONNode nb = b as JSONNode;
			bool bNull = b == null || (nb != null && nb.IsNull);
			if (aNull && bNull) return true;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}

	/// A JSON object; keys keep their order.
	public class JSONClass : JSONNode {
		List<KeyValuePair<string, JSONNode>> mItems = new List<KeyValuePair<string, JSONNode>>();

		int IndexOf(string aKey) {
			for (int i = 0; i < mItems.Count; i++) {
				if (mItems[i].Key == aKey) return i;
			}
			return -1;
		}

		public override JSONNode this[string aKey] {
			get {
				int i = IndexOf(aKey);
				return i >= 0 ? mItems[i].Value : new JSONLazyCreator(this, aKey);
			}
			set { Add(aKey, value); }
		}

		public override JSONNode this[int aIndex] {
			get { return aIndex >= 0 && aIndex < mItems.Count ? mItems[aIndex].Value : null; }
			set { if (aIndex >= 0 && aIndex < mItems.Count) mItems[aIndex] = new KeyValuePair<string, JSONNode>(mItems[aIndex].Key, value); }
		}

		public override int Count { get { return mItems.Count; } }

		internal override void Add(string aKey, JSONNode aItem) {
			if (ReferenceEquals(aItem, null)) aItem = new JSONData(JValue.CreateNull());
			int i = aKey == null ? -1 : IndexOf(aKey);
			if (i >= 0) mItems[i] = new KeyValuePair<string, JSONNode>(aKey, aItem);
			else mItems.Add(new KeyValuePair<string, JSONNode>(aKey ?? "", aItem));
		}

		public override JSONNode Remove(string aKey) {
			int i = IndexOf(aKey);
			if (i < 0) return null;
			JSONNode old = mItems[i].Value;
			mItems.RemoveAt(i);
			return old;
		}

		internal override JToken ToToken() {
			JObject obj = new JObject();
			foreach (KeyValuePair<string, JSONNode> item in mItems) obj[item.Key] = item.Value.ToToken();
			return obj;
		}
	}

	/// A JSON array; an index past its end gives a lazy node that appends when assigned into.
	public class JSONArray : JSONNode {
		List<JSONNode> mItems = new List<JSONNode>();

		public override JSONNode this[int aIndex] {
			get { return aIndex >= 0 && aIndex < mItems.Count ? mItems[aIndex] : new JSONLazyCreator(this, null); }
			set {
				if (aIndex >= 0 && aIndex < mItems.Count) mItems[aIndex] = value;
				else Add(null, value);
			}
		}

		public override int Count { get { return mItems.Count; } }

		internal override void Add(string aKey, JSONNode aItem) {
			mItems.Add(ReferenceEquals(aItem, null) ? new JSONData(JValue.CreateNull()) : aItem);
		}

		internal override JToken ToToken() {
			JArray arr = new JArray();
			foreach (JSONNode item in mItems) arr.Add(item.ToToken());
			return arr;
		}
	}

	/// A string, number, boolean or null; Value is its text (a null's is "").
	public class JSONData : JSONNode {
		JValue mValue;

		public JSONData(string aData) : this(aData == null ? JValue.CreateNull() : new JValue(aData)) { }

		internal JSONData(JValue aValue) {
			mValue = aValue;
		}

		public override string Value {
			get {
				if (mValue.Type == JTokenType.Null) return "";
				if (mValue.Type == JTokenType.String) return (string)mValue.Value;
				return mValue.ToString(Formatting.None);
			}
			set { mValue = value == null ? JValue.CreateNull() : new JValue(value); }
		}

		internal override bool IsNull { get { return mValue.Type == JTokenType.Null; } }

		internal override JToken ToToken() {
			return new JValue(mValue);
		}
	}

	/// What a missing key or index gives: == null, Value "", and assigning into it creates it in its parent.
	internal class JSONLazyCreator : JSONNode {
		JSONNode mParent;
		string mKey;
		JSONNode mNode;

		internal JSONLazyCreator(JSONNode aParent, string aKey) {
			mParent = aParent;
			mKey = aKey;
		}

		/// The object (or array) made in the parent on the first assignment.
		JSONNode Make(bool array) {
			if (ReferenceEquals(mNode, null)) {
				mNode = array ? (JSONNode)new JSONArray() : new JSONClass();
				mParent.Add(mKey, mNode);
			}
			return mNode;
		}

		public override JSONNode this[string aKey] {
			get { return ReferenceEquals(mNode, null) ? new JSONLazyCreator(this, aKey) : mNode[aKey]; }
			set { Make(false)[aKey] = value; }
		}

		public override JSONNode this[int aIndex] {
			get { return ReferenceEquals(mNode, null) ? new JSONLazyCreator(this, null) : mNode[aIndex]; }
			set { Make(true)[aIndex] = value; }
		}

		internal override bool IsNull { get { return true; } }

		internal override void Add(string aKey, JSONNode aItem) {
			Make(aKey == null).Add(aKey, aItem);
		}

		public override string ToString() {
			return ReferenceEquals(mNode, null) ? "" : mNode.ToString();
		}

		internal override JToken ToToken() {
			return ReferenceEquals(mNode, null) ? JValue.CreateString("") : mNode.ToToken();
		}
	}
}
