// Stand-in for Unity's UnityEngine engine (not the real engine): WWW, WWWForm and UnityEngine.Networking's
// UnityWebRequest, handed on to HttpClient (file:// and plain paths are read from disk).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// One request in flight on a worker thread; the main thread polls done.
	internal sealed class WebFetch
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		volatile float progress;
		public bool isDone { get { return done; } }
		/// <summary>
		/// Progress moves in fixed steps: 0.1 just before sending, 0.5 once the response headers
		/// arrive and 1 when done, with local files jumping from 0 to 1. Unity reports the share of
		/// bytes transferred.
		/// </summary>
		public float Progress { get { return done ? 1f : progress; } }
		public string error;
		public byte[] bytes;
		public long status;
		public Dictionary<string, string> headers;

		public WebFetch(string method, string url, Dictionary<string, string> requestHeaders, byte[] body, string contentType)
		{
			Interlocked.Increment(ref EngineHost.webInFlight);
			Task.Run(() => Run(method, url, requestHeaders, body, contentType));
		}

		async Task Run(string method, string url, Dictionary<string, string> requestHeaders, byte[] body, string contentType)
		{
			try
			{
				string path = LocalPath(url);
				if (path != null)
				{
					if (File.Exists(path)) bytes = File.ReadAllBytes(path);
					else error = "Couldn't open file " + path;
					return;
				}
				HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), url);
				if (body != null)
				{
					req.Content = new ByteArrayContent(body);
					if (!string.IsNullOrEmpty(contentType)) req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
				}
				foreach (KeyValuePair<string, string> h in requestHeaders)
					if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
					{
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				progress = 0.1f;
				using (HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
				{
					progress = 0.5f;
					Dictionary<string, string> hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var h in resp.Headers) hs[h.Key] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers) hs[h.Key] = string.Join(", ", h.Value);
					headers = hs;
					status = (long)resp.StatusCode;
					bytes = await resp.Content.ReadAsByteArrayAsync(cancel.Token);
					if (status >= 400) error = "HTTP/1.1 " + status + " " + resp.ReasonPhrase;
				}
			}
			catch (OperationCanceledException) { error = "Request aborted"; }
			catch (Exception e) { error = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message; }
			finally
			{
				done = true;
				Interlocked.Decrement(ref EngineHost.webInFlight);
			}
		}

		static string LocalPath(string url)
		{
			if (url.StartsWith("jar:")) url = url.Substring(4);
			if (url.StartsWith("file://")) return new Uri(url).LocalPath;
			return Path.IsPathRooted(url) && !url.Contains("://") ? url : null;
		}

		public void Abort() { if (!done) cancel.Cancel(); }
	}

	public class WWW : IDisposable
	{
		readonly WebFetch fetch;
		public WWW(string url)
		{
			this.url = url;
			fetch = new WebFetch("GET", url, new Dictionary<string, string>(), null, null);
		}
		public string url { get; private set; }
		public bool isDone { get { return fetch.isDone; } }
		public float progress { get { return fetch.Progress; } }
		public string error { get { return fetch.isDone ? fetch.error : null; } }
		public byte[] bytes { get { return fetch.isDone && fetch.bytes != null ? fetch.bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public static string EscapeURL(string s) { return System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8); }
		public void Dispose() { fetch.Abort(); }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files.Add(Tuple.Create(fieldName, contents, fileName, mimeType));
		}
		// Url-encoded without files, multipart with them.
		internal HttpContent Content()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			MultipartFormDataContent m = new MultipartFormDataContent();
			foreach (var f in fields) m.Add(new StringContent(f.Value ?? ""), f.Key);
			foreach (var f in files)
			{
				ByteArrayContent c = new ByteArrayContent(f.Item2);
				c.Headers.ContentType = MediaTypeHeaderValue.Parse(f.Item4 ?? "application/octet-stream");
				m.Add(c, f.Item1, f.Item3);
			}
			return m;
		}
	}
}

namespace UnityEngine.Networking
{
	public class UploadHandler
	{
		internal byte[] payload;
		public string contentType { get; set; }
		public byte[] data { get { return payload; } }
	}
	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { payload = data; }
	}

	public class DownloadHandler
	{
		internal byte[] received;
		public byte[] data { get { return received; } }
		public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }
	}
	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	public sealed class UnityWebRequestAsyncOperation : AsyncOperation
	{
		readonly UnityWebRequest request;
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
		public override bool isDone { get { return request.isDone; } }
		public override float progress { get { return request.fetchProgress; } }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		WebFetch fetch;
		public string url { get; set; }
		public string method { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }

		public UnityWebRequest() { method = "GET"; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
		public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, "HEAD"); }
		public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, "DELETE"); }
		public static UnityWebRequest Put(string uri, string bodyData)
		{
			return new UnityWebRequest(uri, "PUT")
			{
				uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")),
				downloadHandler = new DownloadHandlerBuffer()
			};
		}
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			HttpContent c = formData.Content();
			return new UnityWebRequest(uri, "POST")
			{
				uploadHandler = new UploadHandlerRaw(c.ReadAsByteArrayAsync().Result) { contentType = c.Headers.ContentType.ToString() },
				downloadHandler = new DownloadHandlerBuffer()
			};
		}

		/// <summary>
		/// Headers are stored without checks at any time, whereas Unity throws
		/// InvalidOperationException when a header is set after the request was sent.
		/// </summary>
		public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

		public AsyncOperation Send()
		{
			// A second Send reuses the running or finished fetch and only returns another
			// operation over it, whereas Unity throws when a request is sent twice.
			if (fetch == null)
				fetch = new WebFetch(method, url, requestHeaders, uploadHandler == null ? null : uploadHandler.payload, uploadHandler == null ? null : uploadHandler.contentType);
			return new UnityWebRequestAsyncOperation(this);
		}

		internal float fetchProgress { get { return fetch == null ? 0f : fetch.Progress; } }
		public bool isDone
		{
			get
			{
				if (fetch == null || !fetch.isDone) return false;
				if (downloadHandler != null && downloadHandler.received == null) downloadHandler.received = fetch.bytes ?? new byte[0];
				return true;
			}
		}
		public string error { get { return isDone ? fetch.error : null; } }
		public Dictionary<string, string> GetResponseHeaders() { return isDone ? fetch.headers : null; }
		public void Dispose() { if (fetch != null) fetch.Abort(); }
	}
}
