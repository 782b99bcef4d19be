// Stand-in for the lecture-mall server (player_00/*.php, admin/data/lecimg images, lecture MP3s):
// a tiny HTTP server on 127.0.0.1 answering from its data folder and in-memory accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace LectureServer
{
    public class Server : IDisposable
    {
        class Account { public string Id, Pass, Name, Phone, Idx, Device = ""; public long SDate, EDate; public int Period; }

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly string dir;
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        TcpListener listener;

        // Lecture MP3s arrive at this many bytes a second, as over a network, so that playback
        // starts streaming before the download ends; 0 sends them at once.
        public int MediaBytesPerSecond = 48000;

        public Server(string dataDir = null)
        {
            dir = Path.GetFullPath(dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            if (File.Exists(Path.Combine(dir, "accounts.json")))
                foreach (JsonNode a in Read("accounts.json").AsArray())
                    Add((string)a["id"], (string)a["pass"], (string)a["name"], (string)a["phone"]).Device = (string)a["device"] ?? "";
        }

        public int Start(int port = 0)
        {
            var l = listener = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = await l.AcceptTcpClientAsync(); } catch (Exception) { return; }
                    _ = Serve(c);
                }
            });
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        public void Stop() { listener?.Stop(); listener = null; }
        public void Dispose() { Stop(); }

        async Task Serve(TcpClient c)
        {
            using (c)
            using (NetworkStream s = c.GetStream())
            {
                try
                {
                    var head = new List<byte>();
                    byte[] one = new byte[1];
                    while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
                    {
                        if (await s.ReadAsync(one, 0, 1) <= 0) return;
                        head.Add(one[0]);
                    }
                    string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
                    string[] req = lines[0].Split(' ');
                    int length = 0;
                    foreach (string h in lines)
                        if (h.StartsWith("content-length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(h.Substring(15).Trim());
                    byte[] body = new byte[length];
                    for (int n = 0, r; n < length; n += r)
                        if ((r = await s.ReadAsync(body, n, length - n)) <= 0) return;
                    Respond(s, req[0], Uri.UnescapeDataString(req[1].Split('?')[0]), ParseForm(Encoding.UTF8.GetString(body)));
                }
                catch (IOException) { }
            }
        }

        static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            return form;
        }

        void Respond(Stream s, string method, string path, Dictionary<string, string> form)
        {
            Match file = Regex.Match(path, @"^/admin/data/(lecimg|lecmp3)/([^/\\]+)$");
            string local = file.Success ? Path.Combine(dir, file.Groups[1].Value, file.Groups[2].Value) : null;
            if (method == "POST" && path.StartsWith("/player_00/"))
            {
                JsonObject reply;
                lock (accounts) reply = Api(path.Substring(11), form);
                if (reply != null)
                {
                    // The app runs replies through WWW.UnEscapeURL: keep '%' and '+' out (as JSON escapes).
                    string text = reply.ToJsonString(Json).Replace("%", "\\u0025").Replace("+", "\\u002B");
                    Send(s, "200 OK", "application/json; charset=utf-8", Encoding.UTF8.GetBytes(text), true);
                    return;
                }
            }
            else if ((method == "GET" || method == "HEAD") && local != null && File.Exists(local))
            {
                byte[] data = File.ReadAllBytes(local);
                bool media = file.Groups[1].Value == "lecmp3";
                Send(s, "200 OK", media ? "audio/mpeg" : "image/png", data, method == "GET", media ? MediaBytesPerSecond : 0);
                return;
            }
            Send(s, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("not found"), method != "HEAD");
        }

        static void Send(Stream s, string status, string type, byte[] body, bool withBody, int bytesPerSecond = 0)
        {
            string head = "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            s.Write(Encoding.ASCII.GetBytes(head));
            s.Flush();
            int chunk = bytesPerSecond > 0 ? Math.Max(1, bytesPerSecond / 10) : body.Length;
            for (int sent = 0; withBody && sent < body.Length; sent += chunk)
            {
                if (sent > 0) Thread.Sleep(100);
                s.Write(body, sent, Math.Min(chunk, body.Length - sent));
                s.Flush();
            }
        }

        JsonNode Read(string name) { return JsonNode.Parse(File.ReadAllText(Path.Combine(dir, name))); }

        static string F(Dictionary<string, string> form, string key) { return form.TryGetValue(key, out string v) ? v : ""; }

        static JsonObject Error(string code, string msg) { return new JsonObject { ["error_code"] = code, ["error_msg"] = msg }; }

        JsonObject Api(string page, Dictionary<string, string> form)
        {
            string mode = F(form, "mode");
            switch (page)
            {
                case "start.php":
                    string device = F(form, "device_id");
                    Account known = device == "" ? null : accounts.Values.FirstOrDefault(a => a.Device == device);
                    return known != null ? UserReply(known) : new JsonObject { ["user_create"] = 1, ["server_data"] = ServerData() };
                case "join.php":
                    return Join(mode, form);
                case "get_spec.php":
                    return new JsonObject { ["theme_data"] = Read("catalogue.json")["themes"].DeepClone() };
                case "get_lecture.php":
                    JsonArray rows = Read("catalogue.json")["lectures"].AsArray();
                    if (mode == "total_count") return new JsonObject { ["total_count"] = rows.Count };
                    if (mode == "time_info") return new JsonObject { ["time_data"] = Read("time_info.json")[F(form, "lec_code")]?.DeepClone() ?? new JsonArray() };
                    int start = Math.Max(0, int.TryParse(F(form, "start"), out int st) ? st : 0);
                    int count = int.TryParse(F(form, "rows"), out int n) ? n : 30;
                    return new JsonObject { ["lecture_data"] = new JsonArray(rows.Skip(start).Take(count).Select(r => r.DeepClone()).ToArray()) };
                case "inapp.php":
                    return InApp(mode, form);
            }
            return null;
        }

        Account Add(string id, string pass, string name, string phone)
        {
            var a = new Account { Id = id, Pass = pass, Name = name ?? "", Phone = phone ?? "", Idx = (accounts.Count + 1).ToString() };
            accounts[id] = a;
            return a;
        }

        JsonObject Join(string mode, Dictionary<string, string> form)
        {
            string id = F(form, "user_id").Trim(), pass = F(form, "user_pass"), device = F(form, "device_id");
            accounts.TryGetValue(id, out Account a);
            if (mode == "new_user")
            {
                if (id == "" || pass == "") return Error("101", "아이디와 비밀번호를 입력해 주세요.");
                if (a != null) return Error("102", "이미 사용 중인 아이디입니다.");
                a = Add(id, pass, F(form, "user_name"), F(form, "user_phone"));
            }
            else if (mode == "org_user" || mode == "update_user")
            {
                if (a == null || a.Pass != pass) return Error("103", "아이디 또는 비밀번호가 맞지 않습니다.");
                if (mode == "org_user" && a.Device != "" && a.Device != device) return new JsonObject { ["user_update"] = 1 };
            }
            else return Error("100", "알 수 없는 요청입니다.");
            foreach (Account other in accounts.Values)
                if (other.Device == device) other.Device = "";
            a.Device = device;
            return UserReply(a);
        }

        JsonObject InApp(string mode, Dictionary<string, string> form)
        {
            if (!accounts.TryGetValue(F(form, "buyer_id"), out Account a)) return Error("201", "구매자 계정을 찾을 수 없습니다.");
            if (mode == "receipt_check")
            {
                JsonNode best = null;
                try
                {
                    JsonNode receipt = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(F(form, "payload"))));
                    string product = (string)Read("settings.json")["product_id"];
                    if ((string)receipt["store"] == "stand-in")
                        foreach (JsonNode p in receipt["purchases"].AsArray())
                            if ((string)p["productId"] == product && (best == null || (long)p["expirationDate"] > (long)best["expirationDate"])) best = p;
                }
                catch (Exception) { }
                if (best == null) return Error("202", "영수증을 확인할 수 없습니다.");
                if ((long)best["expirationDate"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return Error("203", "만료된 구매입니다.");
                Record(a, (long)best["purchaseDate"], (long)best["expirationDate"]);
            }
            else if (mode == "purchases_update")
            {
                if (!long.TryParse(F(form, "start_date_s"), out long sd) || !long.TryParse(F(form, "end_date_s"), out long ed) || ed <= sd)
                    return Error("204", "구매 기간이 올바르지 않습니다.");
                Record(a, sd, ed);
            }
            else if (mode != "purchases_check") return Error("100", "알 수 없는 요청입니다.");
            return Dates(new JsonObject { ["buyer_id"] = a.Id }, a);
        }

        static void Record(Account a, long start, long end)
        {
            a.SDate = start;
            a.EDate = end;
            a.Period = (int)Math.Round((end - start) / 86400.0);
        }

        // sdate/edate: epoch seconds as strings, empty while the account has no purchase.
        static JsonObject Dates(JsonObject o, Account a)
        {
            bool paid = a.SDate > 0 && a.EDate > 0;
            o["sdate"] = paid ? a.SDate.ToString() : "";
            o["edate"] = paid ? a.EDate.ToString() : "";
            o["period"] = paid ? a.Period : 0;
            return o;
        }

        JsonObject UserReply(Account a)
        {
            return new JsonObject
            {
                ["user_create"] = 0,
                ["user_data"] = new JsonObject { ["idx"] = a.Idx, ["status"] = 1, ["user_idx"] = a.Idx },
                ["user_profile"] = Dates(new JsonObject
                {
                    ["id"] = a.Id, ["name"] = a.Name, ["icon"] = "", ["email"] = "", ["memo"] = "", ["tphone"] = "",
                    ["hphone"] = a.Phone, ["code"] = "M" + a.Idx.PadLeft(4, '0')
                }, a),
                ["server_data"] = ServerData()
            };
        }

        JsonObject ServerData()
        {
            JsonNode s = Read("settings.json");
            return new JsonObject
            {
                ["status"] = (int)s["status"], ["update_flag"] = (int)s["update_flag"], ["spec_version"] = (int)s["spec_version"],
                ["update_notice"] = (string)s["update_notice"], ["server_title"] = (string)s["server_title"],
                ["server_msg"] = (string)s["server_msg"], ["vote_data"] = s["vote_data"].ToJsonString(Json)
            };
        }
    }
}
