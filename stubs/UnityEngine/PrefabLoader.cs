// Stand-in for Unity's prefab assets: builds a GameObject hierarchy from a plain text layout (.prefab).
//
// Format: one line per object, indented by two spaces per depth level; one root at depth 0; blank lines
// and lines starting with '#' are skipped. Tokens on a line are separated by " | ":
//
//     # comment
//     UIStageInfo
//       Board | UISprite spriteName=board depth=2
//         Title | UILabel text="Stage 1" fontSize=30
//         PlayBtn | pos=0,-200,0 | UIButton | UISprite spriteName=btn | BoxCollider
//         Hidden | active=false
//       Stars | scale=0.5,0.5,1
//
// - The first token is the object's name.
// - pos=x,y,z / rot=x,y,z (Euler degrees) / scale=x,y,z set the local transform; active=false makes the
//   object inactive.
// - Any other token adds a component: its type name (simple, or full with namespace; looked up in all
//   loaded assemblies) and then space-separated field=value pairs that set public fields or properties.
//   Values: numbers, true/false, enum member names (A,B for flags), "quoted strings" (with \" \\ \n
//   escapes), vectors and colours as comma lists (1,0.5,0 or r,g,b,a), and @path for a reference to an
//   object of the same layout (path from the root, e.g. @Atlas or @Board/Title; the component of the
//   field's type on it, or the GameObject itself). A list or array field takes its elements separated by
//   ';' (e.g. linkTrans=@A;@B or pos=0,1,0;2,1,0). A field name may be a path through fields and list
//   indexes (e.g. groupDatas.1.pos=...; missing elements are made).
// The result is a prefab asset: it is outside the scene and gets no messages; Instantiate it to use it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    static class PrefabLoader
    {
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        public static GameObject Load(string file)
        {
            Lifecycle.BeginAssets();
            try
            {
                return Build(file, File.ReadAllLines(file));
            }
            finally
            {
                Lifecycle.EndAssets();
            }
        }

        static GameObject Build(string file, string[] lines)
        {
            GameObject root = null;
            var stack = new List<GameObject>();
            var refs = new List<Action<GameObject>>();
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].TrimEnd();
                string body = line.TrimStart(' ');
                if (body.Length == 0 || body.StartsWith("#")) continue;
                string where = file + ":" + (n + 1) + ": ";
                int depth = (line.Length - body.Length) / 2;
                if (depth > stack.Count || (depth == 0 && root != null))
                {
                    Debug.LogError(where + "bad indentation");
                    continue;
                }
                List<string> tokens = SplitTokens(body);
                var go = new GameObject(tokens[0].Trim(), true);
                if (depth == 0) root = go;
                else
                {
                    Transform parent = stack[depth - 1].transform;
                    go.transform.m_parent = parent;
                    parent.m_children.Add(go.transform);
                }
                stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go);
                for (int i = 1; i < tokens.Count; i++)
                {
                    try
                    {
                        ApplyToken(go, tokens[i].Trim(), refs);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(where + "'" + tokens[i].Trim() + "': " + ex.Message);
                    }
                }
            }
            if (root == null)
                Debug.LogError(file + ": no objects");
            else
                foreach (var resolve in refs) resolve(root);
            return root;
        }

        // Splits at " | " outside quotes.
        static List<string> SplitTokens(string body)
        {
            var tokens = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < body.Length; i++)
            {
                char c = body[i];
                if (c == '\\' && quoted && i + 1 < body.Length)
                {
                    sb.Append(c).Append(body[++i]);
                    continue;
                }
                if (c == '"') quoted = !quoted;
                if (c == '|' && !quoted)
                {
                    tokens.Add(sb.ToString());
                    sb.Clear();
                    continue;
                }
                sb.Append(c);
            }
            tokens.Add(sb.ToString());
            return tokens;
        }

        static void ApplyToken(GameObject go, string token, List<Action<GameObject>> refs)
        {
            int eq = token.IndexOf('=');
            int space = token.IndexOf(' ');
            if (eq > 0 && (space < 0 || eq < space))
            {
                string key = token.Substring(0, eq), value = token.Substring(eq + 1).Trim();
                Transform t = go.transform;
                switch (key)
                {
                    case "pos": t.localPosition = (Vector3)Convert(value, typeof(Vector3)); return;
                    case "rot": t.localEulerAngles = (Vector3)Convert(value, typeof(Vector3)); return;
                    case "scale": t.localScale = (Vector3)Convert(value, typeof(Vector3)); return;
                    case "active": go.m_active = (bool)Convert(value, typeof(bool)); return;
                    default: throw new FormatException("unknown key " + key);
                }
            }
            string typeName = space < 0 ? token : token.Substring(0, space);
            Type type = FindType(typeName);
            if (type == null)
                throw new FormatException("no component type " + typeName);
            Component c = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
            if (space < 0) return;
            foreach (var pair in ParsePairs(token.Substring(space + 1)))
            {
                if (pair.Value.StartsWith("@"))
                {
                    string name = pair.Key, path = pair.Value.Substring(1);
                    refs.Add(root => SetReference(c, name, root, path));
                }
                else SetMember(c, pair.Key, pair.Value);
            }
        }

        static List<KeyValuePair<string, string>> ParsePairs(string s)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            int i = 0;
            while (i < s.Length)
            {
                while (i < s.Length && s[i] == ' ') i++;
                if (i >= s.Length) break;
                int eq = s.IndexOf('=', i);
                if (eq < 0) throw new FormatException("expected field=value in '" + s.Substring(i) + "'");
                string key = s.Substring(i, eq - i);
                i = eq + 1;
                var value = new StringBuilder();
                if (i < s.Length && s[i] == '"')
                {
                    value.Append('"');
                    for (i++; i < s.Length && s[i] != '"'; i++)
                    {
                        if (s[i] == '\\' && i + 1 < s.Length)
                        {
                            char e = s[++i];
                            value.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e);
                        }
                        else value.Append(s[i]);
                    }
                    i++;
                }
                else
                {
                    for (; i < s.Length && s[i] != ' '; i++) value.Append(s[i]);
                }
                pairs.Add(new KeyValuePair<string, string>(key, value.ToString()));
            }
            return pairs;
        }

        static void SetMember(object c, string name, string value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                SetMember(Member(c, name.Substring(0, dot)), name.Substring(dot + 1), value);
                return;
            }
            FieldInfo f = c.GetType().GetField(name, flags);
            if (f != null)
            {
                f.SetValue(c, Convert(value, f.FieldType));
                return;
            }
            PropertyInfo p = c.GetType().GetProperty(name, flags);
            if (p != null && p.CanWrite)
            {
                p.SetValue(c, Convert(value, p.PropertyType));
                return;
            }
            throw new FormatException(c.GetType().Name + " has no public field or property " + name);
        }

        static void SetReference(Component c, string name, GameObject root, string path)
        {
            FieldInfo f = c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            Type type = f == null ? null : ElementType(f.FieldType) ?? f.FieldType;
            var found = new List<object>();
            foreach (string one in path.Split(';'))
            {
                string p = one.TrimStart('@');
                Transform t = p == root.name ? root.transform : root.transform.Find(p);
                if (t == null || f == null)
                {
                    Debug.LogError(root.name + ": no object " + p + " or field " + c.GetType().Name + "." + name);
                    return;
                }
                found.Add(type == typeof(GameObject) ? (object)t.gameObject : t.GetComponent(type));
            }
            f.SetValue(c, ElementType(f.FieldType) == null ? found[0] : MakeList(f.FieldType, found));
        }

        // The element type of a list or array type, else null.
        static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        static object MakeList(Type type, List<object> items)
        {
            Type element = ElementType(type);
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            var list = (System.Collections.IList)Activator.CreateInstance(type);
            foreach (object item in items) list.Add(item);
            return list;
        }

        // The value of a public field, or the element at an index of a list (made if missing).
        static object Member(object obj, string name)
        {
            if (obj is System.Collections.IList list)
            {
                int index = int.Parse(name);
                while (list.Count <= index) list.Add(null);
                if (list[index] == null && !ElementType(list.GetType()).IsValueType) list[index] = Activator.CreateInstance(ElementType(list.GetType()));
                return list[index];
            }
            FieldInfo f = obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (f == null) throw new FormatException(obj.GetType().Name + " has no public field " + name);
            object value = f.GetValue(obj);
            if (value == null)
                f.SetValue(obj, value = Activator.CreateInstance(f.FieldType));
            return value;
        }

        // Quoted values arrive with a leading '"' (and escapes already resolved).
        static object Convert(string value, Type type)
        {
            bool quoted = value.StartsWith("\"");
            if (quoted) value = value.Substring(1);
            if (type == typeof(string)) return value;
            if (type == typeof(object)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (ElementType(type) != null)
                return MakeList(type, new List<object>(Array.ConvertAll(value.Split(';'), x => Convert(x, ElementType(type)))));
            float[] v = Array.ConvertAll(value.Split(','), x => float.Parse(x.Trim(), CultureInfo.InvariantCulture));
            float Get(int i) { return i < v.Length ? v[i] : 0f; }
            if (type == typeof(Vector3)) return new Vector3(Get(0), Get(1), Get(2));
            if (type == typeof(Vector2)) return new Vector2(Get(0), Get(1));
            if (type == typeof(Color)) return new Color(Get(0), Get(1), Get(2), v.Length > 3 ? v[3] : 1f);
            if (type == typeof(Rect)) return new Rect(Get(0), Get(1), Get(2), Get(3));
            if (type == typeof(Quaternion)) return Quaternion.Euler(Get(0), Get(1), Get(2));
            throw new FormatException("can't set a value of type " + type.Name);
        }

        static Type FindType(string name)
        {
            Type found;
            if (s_types.TryGetValue(name, out found)) return found;
            Assembly engine = typeof(Component).Assembly;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != engine && !Array.Exists(asm.GetReferencedAssemblies(), a => a.Name == engine.GetName().Name)) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                foreach (var t in types)
                {
                    if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) continue;
                    if (t.FullName == name) { found = t; break; }
                    if (t.Name == name && found == null) found = t;
                }
                if (found != null && found.FullName == name) break;
            }
            if (found != null) s_types[name] = found;
            return found;
        }
    }
}
