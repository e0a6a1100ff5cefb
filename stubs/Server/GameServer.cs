// Stand-in for the game's cloud server: a small Kii-style REST server on loopback that keeps users, tokens, bucket objects and their bodies in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// Answers what the game's cloud classes send: user registration (POST /api/apps/{app}/users),
    /// login (POST /api/oauth2/token), the profile (GET/POST/DELETE /api/apps/{app}/users/{me|id|
    /// EMAIL:x|LOGIN_NAME:x}), app and user buckets (/buckets/{name}/query, /objects, /objects/{id},
    /// /objects/{id}/body, /objects/{id}/body/publish, DELETE of the bucket), the server
    /// functions (/server-code/versions/current/{name}: clear_user) and published bodies
    /// (GET /kii-files/{id}). Reads of app buckets need no token; everything else past login does.
    /// </summary>
    public class GameServer
    {
        private static readonly string[] Reserved = { "_id", "userID", "internalUserID", "loginName", "password", "numid", "createdAt" };

        private readonly HttpListener m_listener = new HttpListener();
        private readonly object m_lock = new object();
        private readonly Dictionary<string, JObject> m_users = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> m_tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, Dictionary<string, JObject>> m_buckets = new Dictionary<string, Dictionary<string, JObject>>();
        private readonly Dictionary<string, Body> m_bodies = new Dictionary<string, Body>();
        private readonly Dictionary<string, Body> m_files = new Dictionary<string, Body>();
        private long m_nextNumberId = 10001;

        private class Body
        {
            public byte[] Data;
            public string ContentType;
        }

        private class Reply
        {
            public int Code;
            public JToken Json;
            public Body Raw;

            public Reply(int code, JToken json = null)
            {
                Code = code;
                Json = json;
            }
        }

        private GameServer(int port)
        {
            Url = "http://127.0.0.1:" + port;
            m_listener.Prefixes.Add(Url + "/");
        }

        /// <summary>
        /// The server's base URL, for CloudInitializing.Url.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Starts a server with empty data on 127.0.0.1:port (0 picks a free port).
        /// </summary>
        public static GameServer Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new GameServer(port);
            server.m_listener.Start();
            new Thread(server.Listen) { IsBackground = true, Name = "GameServer" }.Start();
            return server;
        }

        public void Stop()
        {
            m_listener.Close();
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Reply reply;
            byte[] output = new byte[0];
            try
            {
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                lock (m_lock)
                {
                    reply = Route(context.Request, body);
                    if (reply.Json != null)
                        output = Encoding.UTF8.GetBytes(reply.Json.ToString(Formatting.None));
                }
            }
            catch (JsonException e)
            {
                reply = Error(400, "INVALID_INPUT_DATA", e.Message);
                output = Encoding.UTF8.GetBytes(reply.Json.ToString(Formatting.None));
            }
            catch (Exception e)
            {
                reply = Error(500, "INTERNAL_ERROR", e.Message);
                output = Encoding.UTF8.GetBytes(reply.Json.ToString(Formatting.None));
            }

            try
            {
                var response = context.Response;
                response.StatusCode = reply.Code;
                if (reply.Raw != null)
                {
                    response.ContentType = reply.Raw.ContentType;
                    output = reply.Raw.Data;
                }
                else if (reply.Json != null)
                {
                    response.ContentType = "application/json";
                }
                response.ContentLength64 = output.Length;
                response.OutputStream.Write(output, 0, output.Length);
                response.Close();
            }
            catch (Exception)
            {
            }
        }

        private static Reply Error(int code, string errorCode, string message)
        {
            return new Reply(code, new JObject { ["errorCode"] = errorCode, ["message"] = message });
        }

        private static JObject ParseJson(byte[] body)
        {
            if (body.Length == 0)
                return new JObject();
            using (var reader = new JsonTextReader(new StringReader(Encoding.UTF8.GetString(body))) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static long NowMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private Reply Route(HttpListenerRequest request, byte[] body)
        {
            string method = request.HttpMethod;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();

            string userId = null;
            string auth = request.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Bearer "))
            {
                m_tokens.TryGetValue(auth.Substring(7), out userId);
            }

            if (path.Length == 2 && path[0] == "kii-files" && method == "GET")
            {
                Body file;
                return m_files.TryGetValue(path[1], out file) ? new Reply(200) { Raw = file } : Error(404, "FILE_NOT_FOUND", path[1]);
            }
            if (path.Length == 3 && path[0] == "api" && path[1] == "oauth2" && path[2] == "token" && method == "POST")
            {
                return Token(ParseJson(body));
            }
            if (path.Length < 4 || path[0] != "api" || path[1] != "apps")
            {
                return Error(404, "NOT_FOUND", request.Url.AbsolutePath);
            }

            string[] rest = path.Skip(3).ToArray();
            if (rest[0] == "users")
            {
                if (rest.Length == 1 && method == "POST")
                    return Register(ParseJson(body));
                if (userId == null)
                    return Error(401, "WRONG_TOKEN", "The provided token is not valid");
                if (rest.Length == 2)
                    return UserRequest(method, rest[1], userId, body);
                if (rest.Length >= 4 && rest[1] == "me" && rest[2] == "buckets")
                    return BucketRequest(method, "user:" + userId + ":" + rest[3], rest.Skip(4).ToArray(), userId, body, request.ContentType);
            }
            else if (rest[0] == "buckets" && rest.Length >= 2)
            {
                bool read = method == "GET" || (method == "POST" && rest.Length == 3 && rest[2] == "query");
                if (userId == null && !read)
                    return Error(401, "WRONG_TOKEN", "The provided token is not valid");
                return BucketRequest(method, "app:" + rest[1], rest.Skip(2).ToArray(), userId, body, request.ContentType);
            }
            else if (rest.Length == 4 && rest[0] == "server-code" && method == "POST")
            {
                if (userId == null)
                    return Error(401, "WRONG_TOKEN", "The provided token is not valid");
                return ServerCode(rest[3], ParseJson(body), userId);
            }
            return Error(404, "NOT_FOUND", request.Url.AbsolutePath);
        }

        #region users
        private JObject FindUser(string key)
        {
            JObject user;
            if (m_users.TryGetValue(key, out user))
                return user;
            if (key.StartsWith("LOGIN_NAME:"))
            {
                string name = key.Substring(11);
                return m_users.Values.FirstOrDefault(p => (string)p["loginName"] == name);
            }
            if (key.StartsWith("EMAIL:"))
            {
                string email = key.Substring(6);
                return m_users.Values.FirstOrDefault(p => (string)p["numid"] == email || (string)p["emailAddress"] == email);
            }
            return null;
        }

        private static JObject Profile(JObject user)
        {
            var profile = (JObject)user.DeepClone();
            profile.Remove("password");
            return profile;
        }

        private static string Hash(string password)
        {
            return Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        private Reply Register(JObject data)
        {
            string loginName = (string)data["loginName"];
            string password = (string)data["password"];
            if (string.IsNullOrEmpty(loginName) || string.IsNullOrEmpty(password))
                return Error(400, "INVALID_INPUT_DATA", "loginName and password are required");
            if (FindUser("LOGIN_NAME:" + loginName) != null)
                return Error(409, "USER_ALREADY_EXISTS", loginName);

            string id = NewId();
            var user = new JObject();
            foreach (var item in data)
            {
                if (!Reserved.Contains(item.Key))
                    user[item.Key] = item.Value;
            }
            user["_id"] = id;
            user["userID"] = id;
            user["internalUserID"] = m_nextNumberId;
            user["loginName"] = loginName;
            user["numid"] = (m_nextNumberId++).ToString();
            user["createdAt"] = NowMillis();
            user["password"] = Hash(password);
            m_users[id] = user;
            return new Reply(201, new JObject { ["userID"] = id, ["_id"] = id, ["loginName"] = loginName, ["numid"] = user["numid"] });
        }

        private Reply Token(JObject data)
        {
            JObject user = FindUser("LOGIN_NAME:" + (string)data["username"]);
            if (user == null || (string)user["password"] != Hash((string)data["password"] ?? string.Empty))
                return Error(400, "invalid_grant", "The user was not found or the password was wrong");

            byte[] random = new byte[32];
            RandomNumberGenerator.Fill(random);
            string token = string.Concat(random.Select(b => b.ToString("x2")));
            m_tokens[token] = (string)user["_id"];
            Touch(user);
            return new Reply(200, new JObject
            {
                ["id"] = user["_id"],
                ["access_token"] = token,
                ["token_type"] = "Bearer",
                ["expires_in"] = int.MaxValue,
                ["_time"] = Now()
            });
        }

        /// <summary>
        /// Records a login in the profile, in the invariant form that CloudUser.LoginTime reads.
        /// </summary>
        private static void Touch(JObject user)
        {
            user["LoginTime"] = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private Reply UserRequest(string method, string key, string userId, byte[] body)
        {
            JObject user = FindUser(key == "me" ? userId : key);
            if (user == null)
                return Error(404, "USER_NOT_FOUND", key);
            string id = (string)user["_id"];

            if (method == "GET")
            {
                JObject profile = Profile(user);
                if (key == "me")
                {
                    Touch(user);
                    profile = Profile(user);
                    profile["_time"] = Now();
                }
                return new Reply(200, profile);
            }
            if (id != userId)
                return Error(403, "ACCESS_DENIED", "Only the user can change the user");
            if (method == "POST")
            {
                foreach (var item in ParseJson(body))
                {
                    if (!Reserved.Contains(item.Key) && item.Key != "_time")
                        user[item.Key] = item.Value;
                }
                user["modifiedAt"] = NowMillis();
                return new Reply(200, new JObject { ["modifiedAt"] = user["modifiedAt"] });
            }
            if (method == "DELETE")
            {
                m_users.Remove(id);
                foreach (var token in m_tokens.Where(p => p.Value == id).Select(p => p.Key).ToList())
                    m_tokens.Remove(token);
                return new Reply(204);
            }
            return Error(405, "METHOD_NOT_ALLOWED", method);
        }
        #endregion

        #region buckets
        private Dictionary<string, JObject> Bucket(string name)
        {
            Dictionary<string, JObject> bucket;
            if (!m_buckets.TryGetValue(name, out bucket))
            {
                bucket = new Dictionary<string, JObject>();
                m_buckets[name] = bucket;
            }
            return bucket;
        }

        private Reply BucketRequest(string method, string name, string[] rest, string userId, byte[] body, string contentType)
        {
            Dictionary<string, JObject> bucket = Bucket(name);
            if (rest.Length == 0 || (rest.Length == 1 && rest[0] == "query" && method == "DELETE"))
            {
                if (method != "DELETE")
                    return Error(405, "METHOD_NOT_ALLOWED", method);
                foreach (string id in bucket.Keys)
                    m_bodies.Remove(name + "/" + id);
                m_buckets.Remove(name);
                return new Reply(204);
            }
            if (rest[0] == "query" && method == "POST")
                return Query(bucket, ParseJson(body));
            if (rest[0] != "objects")
                return Error(404, "NOT_FOUND", rest[0]);

            if (rest.Length == 1)
            {
                if (method != "POST")
                    return Error(405, "METHOD_NOT_ALLOWED", method);
                var obj = new JObject();
                Merge(obj, ParseJson(body));
                string id = NewId();
                obj["_id"] = id;
                obj["_owner"] = userId;
                obj["_created"] = NowMillis();
                obj["_modified"] = obj["_created"];
                obj["_version"] = 1;
                bucket[id] = obj;
                return new Reply(201, obj);
            }

            JObject stored;
            if (!bucket.TryGetValue(rest[1], out stored))
                return Error(404, "OBJECT_NOT_FOUND", rest[1]);
            string bodyKey = name + "/" + rest[1];
            if (rest.Length == 2)
            {
                switch (method)
                {
                    case "GET":
                        return new Reply(200, stored);
                    case "POST":
                    case "PUT":
                        Merge(stored, ParseJson(body));
                        stored["_modified"] = NowMillis();
                        stored["_version"] = (int)stored["_version"] + 1;
                        return new Reply(200, stored);
                    case "DELETE":
                        bucket.Remove(rest[1]);
                        m_bodies.Remove(bodyKey);
                        return new Reply(204);
                }
            }
            else if (rest[2] == "body")
            {
                Body stored2;
                if (rest.Length == 4 && rest[3] == "publish" && method == "POST")
                {
                    if (!m_bodies.TryGetValue(bodyKey, out stored2))
                        return Error(404, "OBJECT_BODY_NOT_FOUND", rest[1]);
                    string file = NewId();
                    m_files[file] = stored2;
                    return new Reply(201, new JObject { ["url"] = Url + "/kii-files/" + file });
                }
                if (method == "GET")
                {
                    return m_bodies.TryGetValue(bodyKey, out stored2) ? new Reply(200) { Raw = stored2 } : Error(404, "OBJECT_BODY_NOT_FOUND", rest[1]);
                }
                if (method == "POST" || method == "PUT")
                {
                    m_bodies[bodyKey] = new Body { Data = body, ContentType = contentType ?? "application/octet-stream" };
                    return new Reply(200, new JObject { ["modifiedAt"] = NowMillis() });
                }
            }
            return Error(405, "METHOD_NOT_ALLOWED", method);
        }

        private static void Merge(JObject target, JObject data)
        {
            foreach (var item in data)
            {
                if (!item.Key.StartsWith("_"))
                    target[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// A query body is {"bucketQuery": {"clause": ..., "orderBy": field, "descending": bool,
        /// "aggregations": [{"type": "COUNT", "putAggregationInto": name}]}, "bestEffortLimit": n}.
        /// </summary>
        private static Reply Query(Dictionary<string, JObject> bucket, JObject query)
        {
            JObject bucketQuery = (JObject)query["bucketQuery"] ?? new JObject();
            JToken clause = bucketQuery["clause"];
            List<JObject> results = bucket.Values.Where(p => clause == null || Matches(clause, p)).ToList();

            JArray aggregations = bucketQuery["aggregations"] as JArray;
            if (aggregations != null)
            {
                var values = new JObject();
                foreach (JObject aggregation in aggregations)
                {
                    if ((string)aggregation["type"] == "COUNT")
                        values[(string)aggregation["putAggregationInto"]] = results.Count;
                }
                return new Reply(200, new JObject { ["aggregations"] = values });
            }

            string orderBy = (string)bucketQuery["orderBy"];
            if (orderBy != null)
            {
                Comparison<JObject> compare = (a, b) => Compare(a[orderBy], b[orderBy]);
                if ((bool?)bucketQuery["descending"] == true)
                    results.Sort((a, b) => compare(b, a));
                else
                    results.Sort(compare);
            }
            int limit = (int?)query["bestEffortLimit"] ?? 0;
            if (limit > 0)
                results = results.Take(limit).ToList();
            return new Reply(200, new JObject { ["results"] = new JArray(results.Select(p => p.DeepClone())) });
        }

        /// <summary>
        /// Evaluates a CloudClause: all, eq, not, and, or, range, in, prefix.
        /// </summary>
        private static bool Matches(JToken clause, JObject obj)
        {
            JToken value = obj[(string)clause["field"] ?? string.Empty];
            switch ((string)clause["type"])
            {
                case "all":
                    return true;
                case "eq":
                    return value != null && Compare(value, clause["value"]) == 0;
                case "not":
                    return !Matches(clause["clause"], obj);
                case "and":
                    return clause["clauses"].All(p => Matches(p, obj));
                case "or":
                    return clause["clauses"].Any(p => Matches(p, obj));
                case "in":
                    return value != null && clause["values"].Any(p => Compare(value, p) == 0);
                case "prefix":
                    return value != null && value.Type == JTokenType.String && ((string)value).StartsWith((string)clause["prefix"], StringComparison.Ordinal);
                case "range":
                    if (value == null)
                        return false;
                    if (clause["lowerLimit"] != null)
                    {
                        int c = Compare(value, clause["lowerLimit"]);
                        if (c < 0 || (c == 0 && (bool?)clause["lowerIncluded"] == false))
                            return false;
                    }
                    if (clause["upperLimit"] != null)
                    {
                        int c = Compare(value, clause["upperLimit"]);
                        if (c > 0 || (c == 0 && (bool?)clause["upperIncluded"] == false))
                            return false;
                    }
                    return true;
            }
            throw new JsonException("Unknown clause type " + clause["type"]);
        }

        /// <summary>
        /// Orders missing values first, then numbers by value, and anything else by its text.
        /// </summary>
        private static int Compare(JToken a, JToken b)
        {
            bool aMissing = a == null || a.Type == JTokenType.Null;
            bool bMissing = b == null || b.Type == JTokenType.Null;
            if (aMissing || bMissing)
                return aMissing.CompareTo(bMissing) * -1;
            bool aNumber = a.Type == JTokenType.Integer || a.Type == JTokenType.Float;
            bool bNumber = b.Type == JTokenType.Integer || b.Type == JTokenType.Float;
            if (aNumber && bNumber)
                return ((double)a).CompareTo((double)b);
            if (a.Type == JTokenType.Boolean && b.Type == JTokenType.Boolean)
                return ((bool)a).CompareTo((bool)b);
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
        #endregion

        /// <summary>
        /// clear_user wipes a player's own progress: every profile field but the account's, and the
        /// player's user buckets.
        /// </summary>
        private Reply ServerCode(string name, JObject parameters, string userId)
        {
            if (name != "clear_user")
                return Error(404, "ENDPOINT_NOT_FOUND", name);
            string target = (string)parameters["userid"];
            if (target != userId)
                return Error(403, "ACCESS_DENIED", "A user can only clear itself");
            JObject user = m_users[userId];
            foreach (var key in user.Properties().Select(p => p.Name).ToList())
            {
                if (!Reserved.Contains(key) && key != "displayName" && key != "LoginTime")
                    user.Remove(key);
            }
            foreach (var bucket in m_buckets.Keys.Where(p => p.StartsWith("user:" + userId + ":")).ToList())
                m_buckets.Remove(bucket);
            return new Reply(200, new JObject { ["returnedValue"] = true });
        }
    }
}
