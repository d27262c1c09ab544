// Game-server stand-in: a small HTTP/1.1 server on 127.0.0.1 that takes proxied requests (absolute URLs) and answers by path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
	/// <summary>One received request: the path after the host and the posted form fields.</summary>
	public class Request
	{
		public string Method, Host, Path;
		public Dictionary<string, string> Form = new Dictionary<string, string>();
		public string Str(string key) { string v; if (!Form.TryGetValue(key, out v)) throw new Refused(3); return v; }
		public int Int(string key) { return (int)Math.Round(double.Parse(Str(key), CultureInfo.InvariantCulture)); }
		public int Int(string key, int fallback) { return Form.ContainsKey(key) ? Int(key) : fallback; }
	}

	/// <summary>Thrown by a handler to answer with a non-zero res_status (2: place taken, 3: refused).</summary>
	public class Refused : Exception { public readonly int Status; public Refused(int status) { Status = status; } }

	public partial class Server
	{
		public MasterData Master { get; private set; }
		public State State { get; set; }
		public int Port { get; private set; }
		/// <summary>Every request received, in order (tests assert on it).</summary>
		public List<Request> Received { get; } = new List<Request>();
		public Action<string> Log = Console.WriteLine;

		static readonly JsonSerializerOptions Opts = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		readonly Dictionary<string, Func<Request, JsonObject>> handlers;
		TcpListener listener;
		JsonObject missionClear;

		public Server() : this(null) { }

		public Server(State state)
		{
			Master = new MasterData();
			State = state ?? new State(Master);
			handlers = Handlers();
		}

		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Task.Run(AcceptLoop);
		}

		public void Stop()
		{
			if (listener != null) listener.Stop();
			listener = null;
		}

		async Task AcceptLoop()
		{
			var l = listener;
			while (l == listener && l != null)
			{
				TcpClient c;
				try { c = await l.AcceptTcpClientAsync(); } catch { return; }
				_ = Task.Run(() => Serve(c));
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			using (var stream = client.GetStream())
			{
				try
				{
					var head = ReadHead(stream);
					if (head == null) return;
					var lines = head.Split("\r\n");
					var parts = lines[0].Split(' ');
					var headers = lines.Skip(1).Where(h => h.Contains(':'))
						.ToDictionary(h => h.Substring(0, h.IndexOf(':')).Trim().ToLowerInvariant(), h => h.Substring(h.IndexOf(':') + 1).Trim());
					string len;
					// Only Content-Length sizes the body. A chunked request body, which an
					// HTTP/1.1 server must accept, is not decoded here, so its form fields are
					// read from an empty body and only the query string's fields arrive.
					var body = new byte[headers.TryGetValue("content-length", out len) ? int.Parse(len) : 0];
					for (int n = 0; n < body.Length;) { int k = stream.Read(body, n, body.Length - n); if (k <= 0) break; n += k; }
					var target = parts[1];
					var uri = target.StartsWith("http") ? new Uri(target) : new Uri("http://" + (headers.ContainsKey("host") ? headers["host"] : "localhost") + target);
					var req = new Request { Method = parts[0], Host = uri.Authority, Path = uri.AbsolutePath.Trim('/') };
					string type;
					ParseForm(req.Form, headers.TryGetValue("content-type", out type) ? type : "", body);
					foreach (var q in ParseQuery(uri.Query)) req.Form[q.Key] = q.Value;
					lock (Received) Received.Add(req);
					Log(string.Format("> {0} {1} {2}", req.Method, target, string.Join("&", req.Form.Select(f => f.Key + "=" + f.Value))));
					string contentType, reply;
					int code = Answer(req, out contentType, out reply);
					Log(string.Format("< {0} {1}", code, (reply.Length > 200 ? reply.Substring(0, 200) + "…" : reply).Replace("\r", "").Replace("\n", " ")));
					var bytes = Encoding.UTF8.GetBytes(reply);
					// Each connection carries one request, and the reply always says Connection:
					// close, whereas HTTP/1.1 keeps a connection open by default. The reason text
					// is OK for 200 and Not Found for any other code.
					var h = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
						code, code == 200 ? "OK" : "Not Found", contentType, bytes.Length));
					stream.Write(h, 0, h.Length);
					stream.Write(bytes, 0, bytes.Length);
				}
				catch (IOException) { }
			}
		}

		static string ReadHead(Stream s)
		{
			var buf = new List<byte>();
			int b;
			while ((b = s.ReadByte()) >= 0)
			{
				buf.Add((byte)b);
				int n = buf.Count;
				if (n >= 4 && buf[n - 4] == '\r' && buf[n - 3] == '\n' && buf[n - 2] == '\r' && buf[n - 1] == '\n')
					return Encoding.ASCII.GetString(buf.ToArray(), 0, n - 4);
			}
			return null;
		}

		static IEnumerable<KeyValuePair<string, string>> ParseQuery(string q)
		{
			foreach (var kv in q.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int i = kv.IndexOf('=');
				yield return new KeyValuePair<string, string>(WebUtility.UrlDecode(i < 0 ? kv : kv.Substring(0, i)), i < 0 ? "" : WebUtility.UrlDecode(kv.Substring(i + 1)));
			}
		}

		/// <summary>Reads url-encoded or multipart form bodies (WWWForm sends either).</summary>
		static void ParseForm(Dictionary<string, string> form, string type, byte[] body)
		{
			var text = Encoding.UTF8.GetString(body);
			int bi = type.IndexOf("boundary=");
			if (bi < 0) { foreach (var kv in ParseQuery(text)) form[kv.Key] = kv.Value; return; }
			var boundary = "--" + type.Substring(bi + 9).Trim('"');
			foreach (var part in text.Split(boundary))
			{
				int sep = part.IndexOf("\r\n\r\n");
				int ni = part.IndexOf("name=\"");
				if (sep < 0 || ni < 0 || ni > sep) continue;
				var name = part.Substring(ni + 6, part.IndexOf('"', ni + 6) - ni - 6);
				var value = part.Substring(sep + 4);
				form[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
			}
		}

		int Answer(Request req, out string contentType, out string reply)
		{
			contentType = "application/json; charset=utf-8";
			if (req.Path == "Master/master.sql") { contentType = "text/plain; charset=utf-8"; reply = Master.Sql; return 200; }
			if (req.Path.StartsWith("Asset/bundle/"))
			{
				// A bundle file here holds the folder the bundle is built from (the engine stand-in's AssetBundle reads it).
				var bundle = Master.Bundles["bundles"].AsArray().FirstOrDefault(b => (string)b["name"] == req.Path.Substring(13));
				contentType = "text/plain; charset=utf-8"; reply = bundle == null ? "" : (string)bundle["path"]; return bundle == null ? 404 : 200;
			}
			Func<Request, JsonObject> handler;
			if (!handlers.TryGetValue(req.Path, out handler)) { reply = "{\"error\":\"unknown path\"}"; return 404; }
			JsonObject o;
			lock (State)
			{
				missionClear = null;
				try
				{
					var data = handler(req) ?? new JsonObject();
					o = new JsonObject { ["res_status"] = 0, ["now"] = State.Now, ["accident"] = AccidentNews(req.Path) };
					foreach (var kv in data.ToList()) { data.Remove(kv.Key); o[kv.Key] = kv.Value; }
					if (missionClear != null) o["mission_camp_clear"] = missionClear;
				}
				catch (Refused e) { o = new JsonObject { ["res_status"] = e.Status, ["accident"] = new JsonArray() }; }
			}
			reply = o.ToJsonString(Opts);
			return 200;
		}

		/// <summary>Any state object as JSON, fields under their own names.</summary>
		public static JsonNode N(object o) { return o == null ? null : JsonSerializer.SerializeToNode(o, o.GetType(), Opts); }
		static JsonArray Arr<T>(IEnumerable<T> items) { return new JsonArray(items.Select(i => N(i)).ToArray()); }
	}
}
