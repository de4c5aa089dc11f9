// Stand-in for the game's server (not rebuilt): an in-process HttpListener on 127.0.0.1 that holds
// accounts in memory (kept in AccountsFile when its creator names one) and answers the member,
// jumping, purchase, log and ad paths the game calls, and the /jumping socket. Replies are
// CodeResponse JSON; token-gated paths answer code 101 to an unknown reqToken; encrypted fields use
// the AES stand-in and the tid prefix the client strips.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AvoEx;

namespace Server
{
    public class GameServer : IDisposable
    {
        class Account
        {
            public string SocialId, Name, Token;
            public int LoginType, Coupons;
            public List<string> Owned;
            public bool Purchased, FirstLoginDone;
            public DateTime LastLoginDay;
        }

        public class Ad
        {
            public int ContentType;
            public string File, Link;
            public int PlayTime;
        }

        static readonly byte[] Iv = new byte[16];
        static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };
        readonly HttpListener _listener = new HttpListener();
        readonly HashSet<string> _keys = new HashSet<string>();
        readonly List<Account> _accounts = new List<Account>();
        readonly object _lock = new object();
        readonly Random _random = new Random();

        // ---- what the host gives it ----
        public string[] CharacterPool = new string[0];
        public string PremiumCharacterId = "";
        public Dictionary<string, int> EggPacks = new Dictionary<string, int>();
        public List<Ad> Ads = new List<Ad>();
        /// <summary>The first-fish reward count, as the text that follows the tid.</summary>
        public string FirstFish = "100";
        /// <summary>A fish reward sent with the next login, then cleared; 0 sends none.</summary>
        public int FishReward;
        /// <summary>Update info sent with every login; null sends none.</summary>
        public (bool enforce, string message, string link, string appVersion)? Update;
        /// <summary>Held before answering purchase/item this many times (to make a client time out).</summary>
        public TimeSpan PurchaseItemDelay = TimeSpan.Zero;
        public int PurchaseItemDelayCount;
        /// <summary>Where the accounts are kept across runs: read by Start, written after each answer;
        /// null keeps them in memory only.</summary>
        public string AccountsFile;

        // ---- what it received ----
        public readonly ConcurrentQueue<(string path, string cookies, string body)> Received = new ConcurrentQueue<(string, string, string)>();
        public readonly ConcurrentQueue<string> Logs = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<byte[]> SocketMessages = new ConcurrentQueue<byte[]>();

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        public GameServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl);
        }

        public GameServer Start()
        {
            if (File.Exists(AccountsFile)) _accounts.AddRange(JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(AccountsFile), Fields));
            _listener.Start();
            Task.Run(Loop);
            return this;
        }

        public void Dispose() { try { _listener.Close(); } catch (ObjectDisposedException) { } }

        public string[] OwnedOf(string socialId) { lock (_lock) return _accounts.FirstOrDefault(a => a.SocialId == socialId)?.Owned?.ToArray(); }
        public int CouponsOf(string socialId) { lock (_lock) return _accounts.FirstOrDefault(a => a.SocialId == socialId)?.Coupons ?? 0; }
        public void SetCoupons(string socialId, int coupons) { lock (_lock) _accounts.First(a => a.SocialId == socialId).Coupons = coupons; }
        /// <summary>Forgets an account's owned list, so the server asks the client for it again.</summary>
        public void ForgetOwned(string socialId) { lock (_lock) _accounts.First(a => a.SocialId == socialId).Owned = null; }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                if (context.Request.IsWebSocketRequest) { await Socket(context); return; }
                if (context.Request.HttpMethod == "GET" && path.StartsWith("ads/")) { AdFile(context, path.Substring(4)); return; }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string cookies = context.Request.Headers["Cookie"] ?? "";
                Received.Enqueue((path, cookies, body));
                if (path == "_store") { Logs.Enqueue(body); Reply(context, Ok(null)); return; }
                if (path == "purchase/item" && PurchaseItemDelayCount > 0)
                {
                    Interlocked.Decrement(ref PurchaseItemDelayCount);
                    await Task.Delay(PurchaseItemDelay);
                }
                JsonElement json = body.Length > 0 ? JsonDocument.Parse(body).RootElement : default;
                object reply;
                lock (_lock)
                {
                    reply = Answer(path, json, Cookie(cookies, "reqToken"));
                    if (AccountsFile != null) File.WriteAllText(AccountsFile, JsonSerializer.Serialize(_accounts, Fields));
                }
                Reply(context, reply);
            }
            catch (Exception ex)
            {
                try { context.Response.StatusCode = 500; Reply(context, new { code = 500, message = ex.Message }); } catch (Exception) { }
            }
        }

        static string Cookie(string header, string name) =>
            header.Split(';').Select(c => c.Trim().Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2 && kv[0] == name).Select(kv => kv[1]).FirstOrDefault();

        static object Ok(object result) => new Dictionary<string, object> { { "code", 0 }, { "message", "" }, { "result", result } };
        static object Code(int code, string message) => new Dictionary<string, object> { { "code", code }, { "message", message } };

        static string Str(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;
        static bool Bool(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.True;

        static string Checksum(string data) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(data))).Substring(0, 12);

        object Answer(string path, JsonElement body, string token)
        {
            if (path == "member/prepare")
            {
                string key = Guid.NewGuid().ToString("N");
                _keys.Add(key);
                return Ok(new { key = AesEncryptor.EncryptIV(key, Iv) });
            }
            if (path == "member/login")
            {
                string[] parts;
                try { parts = AesEncryptor.DecryptIV(Str(body, "loginKey"), Iv).Split('~'); }
                catch (Exception) { return Code(1, "bad login key"); }
                if (parts.Length != 4 || !_keys.Remove(parts[3])) return Code(1, "unknown login key");
                Account account = _accounts.FirstOrDefault(a => a.SocialId == parts[1]);
                if (account == null) _accounts.Add(account = new Account { SocialId = parts[1] });
                account.LoginType = int.Parse(parts[0]);
                account.Name = Str(body, "name");
                account.Token = Guid.NewGuid().ToString("N");
                return Ok(LoginResult(account, body, account.Token));
            }
            Account user = _accounts.FirstOrDefault(a => token != null && a.Token == token);
            if (user == null) return Code(101, "invalid token");
            switch (path)
            {
                case "member/begin":
                    return Ok(LoginResult(user, body, null));
                case "member/loginMapping":
                    return Ok(null);
                case "jumping/sync/character":
                    user.Owned = AesEncryptor.DecryptIV(Str(body, "data"), Iv).Split(',').Where(s => s.Length > 0).ToList();
                    return Ok(null);
                case "jumping/open/character":
                    {
                        if (user.Owned == null) return Ok(new { syncCharacter = true, characterId = (string)null, characterGoods = user.Coupons });
                        string previous = Str(body, "characterId");
                        if (Bool(body, "reopen") && previous != null) user.Owned.Remove(previous);
                        string[] left = CharacterPool.Where(id => !user.Owned.Contains(id)).ToArray();
                        if (left.Length == 0) return Code(2, "no character left");
                        if (Bool(body, "useGoods"))
                        {
                            if (user.Coupons < 1) return Code(3, "no coupon");
                            user.Coupons--;
                        }
                        string id = left[_random.Next(left.Length)];
                        user.Owned.Insert(0, id);
                        return Ok(new { syncCharacter = false, characterId = id, characterGoods = user.Coupons });
                    }
                case "purchase/item":
                    return Ok(null);
                case "purchase/confirm":
                    {
                        string product = Str(body, "productId");
                        user.Purchased = true;
                        if (EggPacks.TryGetValue(product ?? "", out int count))
                        {
                            user.Coupons += count;
                            return Ok(new { characterGoods = count, characterId = (string)null });
                        }
                        if (user.Owned != null && !user.Owned.Contains(PremiumCharacterId)) user.Owned.Insert(0, PremiumCharacterId);
                        return Ok(new { characterGoods = user.Coupons, characterId = PremiumCharacterId });
                    }
            }
            if (path.StartsWith("jumping/stat/")) return Ok(null);
            return Code(404, "unknown path " + path);
        }

        object LoginResult(Account account, JsonElement body, string newToken)
        {
            JsonElement sync = body.ValueKind == JsonValueKind.Object && body.TryGetProperty("syncParam", out var s) ? s : default;
            string tid = Str(sync, "tid") ?? "";
            var reward = new Dictionary<string, object>();
            if (account.LastLoginDay != DateTime.UtcNow.Date)
            {
                account.LastLoginDay = DateTime.UtcNow.Date;
                reward["daily"] = "1";
            }
            if (!account.FirstLoginDone)
            {
                account.FirstLoginDone = true;
                reward["firstFish"] = AesEncryptor.EncryptIV(tid + "~" + FirstFish, Iv);
            }
            if (FishReward > 0)
            {
                reward["fish"] = AesEncryptor.EncryptIV(tid + "~" + FishReward, Iv);
                FishReward = 0;
            }
            var result = new Dictionary<string, object>
            {
                { "reqToken", newToken },
                { "purchase", account.Purchased },
                { "ads", Ads.Select(a => new { contentType = a.ContentType, url = BaseUrl + "ads/" + a.File, link = a.Link, playTime = a.PlayTime }).ToArray() },
            };
            if (Update.HasValue)
                result["update"] = new { enforce = Update.Value.enforce, message = Update.Value.message, link = Update.Value.link, appVersion = Update.Value.appVersion };
            var syncResult = new Dictionary<string, object> { { "syncCharacter", account.Owned == null }, { "reward", reward } };
            if (account.Owned != null)
            {
                string list = string.Join(",", account.Owned);
                if (Checksum(list) != Str(sync, "characters"))
                    syncResult["characters"] = new { data = AesEncryptor.EncryptIV(tid + "~" + list, Iv), checksum = Checksum(list) };
            }
            string goods = account.Coupons.ToString();
            if (Checksum(goods) != Str(sync, "characterGoods"))
                syncResult["characterGoods"] = new { data = AesEncryptor.EncryptIV(tid + "~" + goods, Iv), checksum = Checksum(goods) };
            result["sync"] = syncResult;
            return result;
        }

        static void Reply(HttpListenerContext context, object reply)
        {
            byte[] data = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        void AdFile(HttpListenerContext context, string file)
        {
            byte[] data = file.EndsWith(".png") ? UnityEngine.Texture2D.BlankPng(4, 4) : Encoding.ASCII.GetBytes("stand-in video " + file);
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        /// <summary>/jumping: a Match command (type 1) is answered with an init message (type 1, then
        /// InitData's 12 bytes: aa, three pad bytes, a as int32, b as float32).</summary>
        async Task Socket(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath != "/jumping" || context.Request.Headers["reqToken"] == null)
            {
                context.Response.StatusCode = 401;
                context.Response.Close();
                return;
            }
            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var buffer = new byte[1024];
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult r = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) { await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); return; }
                byte[] message = buffer.Take(r.Count).ToArray();
                SocketMessages.Enqueue(message);
                if (message.Length > 0 && message[0] == 1)
                {
                    var init = new byte[13];
                    init[0] = 1;
                    init[1] = 7;
                    BitConverter.GetBytes(CharacterPool.Length).CopyTo(init, 5);
                    BitConverter.GetBytes(1.5f).CopyTo(init, 9);
                    await socket.SendAsync(init, WebSocketMessageType.Binary, true, CancellationToken.None);
                }
            }
        }
    }
}
