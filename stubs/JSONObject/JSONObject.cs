// Stand-in for the JSONObject class (third-party JSON value) the scripts use: a small replacement
// written from its callers. Parsing hands on to System.Text.Json; Print writes compact JSON.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;   // values of an array or object, null otherwise
    public List<string> keys;       // field names of an object, null otherwise
    public string str;              // string content, null for other types
    public double n;
    public bool b;
    public float f { get { return (float)n; } }
    public int Count { get { return list == null ? 0 : list.Count; } }

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.ARRAY || t == Type.OBJECT) list = new List<JSONObject>();
        if (t == Type.OBJECT) keys = new List<string>();
    }

    // maxDepth and storeExcessLevels are accepted for the callers' sake; depth is not limited.
    // Text that does not parse (or, when strict, is not an object or array) gives a NULL object.
    public JSONObject(string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json ?? "", new JsonDocumentOptions
                { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 1024 }))
            {
                JsonValueKind k = doc.RootElement.ValueKind;
                if (!strict || k == JsonValueKind.Object || k == JsonValueKind.Array) Load(doc.RootElement);
            }
        }
        catch (JsonException) { }
    }

    public static JSONObject Create(Type t) { return new JSONObject(t); }

    void Load(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
            case JsonValueKind.Number: type = Type.NUMBER; n = e.GetDouble(); break;
            case JsonValueKind.True: case JsonValueKind.False: type = Type.BOOL; b = e.GetBoolean(); break;
            case JsonValueKind.Array:
                type = Type.ARRAY; list = new List<JSONObject>();
                foreach (JsonElement v in e.EnumerateArray()) list.Add(From(v));
                break;
            case JsonValueKind.Object:
                type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>();
                foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(From(p.Value)); }
                break;
        }
    }

    static JSONObject From(JsonElement e) { JSONObject o = new JSONObject(); o.Load(e); return o; }

    static JSONObject Val(string s) { return s == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = s }; }
    static JSONObject Num(double d) { return new JSONObject { type = Type.NUMBER, n = d }; }
    // via the float's shortest text, so 0.1f stays 0.1 rather than 0.100000001490116
    static JSONObject Val(float v) { return Num(double.Parse(v.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)); }
    static JSONObject Val(bool v) { return new JSONObject { type = Type.BOOL, b = v }; }

    public JSONObject this[int index]
    {
        get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
    }

    public JSONObject GetField(string name)
    {
        int i = keys == null ? -1 : keys.IndexOf(name);
        return i < 0 ? null : list[i];
    }

    public void Add(string v) { Add(Val(v)); }
    public void Add(int v) { Add(Num(v)); }
    public void Add(long v) { Add(Num(v)); }
    public void Add(float v) { Add(Val(v)); }
    public void Add(bool v) { Add(Val(v)); }
    public void Add(JSONObject v)
    {
        if (list == null) { type = Type.ARRAY; list = new List<JSONObject>(); }
        // In this stub a null argument is added as a NULL element, unlike the library's
        // JSONObject, which ignores a null argument.
        list.Add(v ?? new JSONObject());
    }

    public void AddField(string name, string v) { AddField(name, Val(v)); }
    public void AddField(string name, int v) { AddField(name, Num(v)); }
    public void AddField(string name, long v) { AddField(name, Num(v)); }
    public void AddField(string name, float v) { AddField(name, Val(v)); }
    public void AddField(string name, bool v) { AddField(name, Val(v)); }
    public void AddField(string name, JSONObject v)
    {
        if (keys == null) { type = Type.OBJECT; keys = new List<string>(); list = new List<JSONObject>(); }
        keys.Add(name);
        // In this stub a null value is stored as a NULL field, unlike the library's JSONObject,
        // which adds nothing for a null argument.
        list.Add(v ?? new JSONObject());
    }

    public string Print() { StringBuilder sb = new StringBuilder(); Write(sb); return sb.ToString(); }

    public override string ToString() { return Print(); }

    void Write(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING: Quote(sb, str); break;
            case Type.NUMBER:
                if (double.IsNaN(n) || double.IsInfinity(n)) sb.Append("null");
                else if (n == System.Math.Floor(n) && System.Math.Abs(n) < 1e15) sb.Append(((long)n).ToString(CultureInfo.InvariantCulture));
                else sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.ARRAY:
            case Type.OBJECT:
                bool obj = type == Type.OBJECT;
                sb.Append(obj ? '{' : '[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (obj) { Quote(sb, keys[i]); sb.Append(':'); }
                    list[i].Write(sb);
                }
                sb.Append(obj ? '}' : ']');
                break;
            default: sb.Append("null"); break;
        }
    }

    static void Quote(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s ?? "")
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }
}
