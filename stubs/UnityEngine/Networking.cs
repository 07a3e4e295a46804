// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	/// <summary>
	/// A web request that really fetches its URL (http, https, or file) with System.Net.Http on a
	/// background task. What came back is handed over on the main thread at the start of the first frame
	/// after the download ended (before Update): then isDone turns true, the operation of SendWebRequest
	/// completes and the download handler gets the bytes. A connection failure, or a result the handler
	/// cannot use (an unreadable bundle, a CRC mismatch), is a network error; a status of 400 or more an
	/// HTTP error. Nothing is handed over outside frames.
	/// </summary>
	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();
		static readonly List<UnityWebRequest> s_InFlight = new List<UnityWebRequest>();

		static UnityWebRequest()
		{
			StandIn.BeforeUpdateHook += HandOver;
			StandIn.Resetting += () =>
			{
				foreach (UnityWebRequest r in s_InFlight.ToArray()) r.Abort();
				s_InFlight.Clear();
			};
		}

		readonly string m_Url;
		UnityWebRequestAsyncOperation m_Operation;
		CancellationTokenSource m_Cancel;
		Task<Fetched> m_Task;
		// Written by the background task, read on the main thread.
		volatile float m_FetchProgress;
		bool m_IsDone;
		bool m_Disposed;
		string m_Error;
		bool m_NetworkError;
		bool m_HttpError;

		sealed class Fetched
		{
			public long status;
			public string reason;
			public byte[] data;
		}

		public UnityWebRequest(string url)
		{
			m_Url = url;
		}

		public static UnityWebRequest GetAssetBundle(string uri, uint crc)
		{
			UnityWebRequest r = new UnityWebRequest(uri);
			r.downloadHandler = new DownloadHandlerAssetBundle(uri, crc);
			return r;
		}

		public DownloadHandler downloadHandler { get; set; }

		public bool isDone { get { return m_IsDone; } }

		/// <summary>0 until bytes come (when the length is known, the share received), 1 once done.</summary>
		public float downloadProgress
		{
			get
			{
				if (m_IsDone) return 1f;
				return Math.Min(m_FetchProgress, 0.99f);
			}
		}

		/// <summary>Null while all is well.</summary>
		public string error { get { return m_Error; } }

		public bool isNetworkError { get { return m_NetworkError; } }

		/// <summary>True when the server answered with an error status (400 and up).</summary>
		public bool isHttpError { get { return m_HttpError; } }

		/// <summary>Starts the download; the operation completes when the result is handed over.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Disposed) throw new ObjectDisposedException("UnityWebRequest");
			if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
			m_Operation = new UnityWebRequestAsyncOperation();
			m_Cancel = new CancellationTokenSource();
			Uri uri;
			if (!Uri.TryCreate(m_Url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https" && uri.Scheme != "file"))
			{
				// Handed over at the next frame, as every result.
				m_Task = Task.FromException<Fetched>(new ArgumentException("Cannot resolve destination host"));
			}
			else
			{
				CancellationToken token = m_Cancel.Token;
				m_Task = Task.Run(() => Fetch(uri, token));
			}
			s_InFlight.Add(this);
			return m_Operation;
		}

		async Task<Fetched> Fetch(Uri uri, CancellationToken token)
		{
			if (uri.IsFile)
			{
				byte[] bytes = await File.ReadAllBytesAsync(uri.LocalPath, token).ConfigureAwait(false);
				m_FetchProgress = 1f;
				return new Fetched { status = 200, reason = "OK", data = bytes };
			}
			using (HttpResponseMessage response = await s_Client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
			{
				long? length = response.Content.Headers.ContentLength;
				MemoryStream into = new MemoryStream();
				using (Stream body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
				{
					byte[] buffer = new byte[16384];
					int n;
					while ((n = await body.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
					{
						into.Write(buffer, 0, n);
						if (length.HasValue && length.Value > 0) m_FetchProgress = (float)((double)into.Length / length.Value);
					}
				}
				m_FetchProgress = 1f;
				return new Fetched { status = (long)response.StatusCode, reason = response.ReasonPhrase, data = into.ToArray() };
			}
		}

		/// <summary>On the main thread, before Update: results of ended downloads are handed over; the
		/// operations of the others show their progress.</summary>
		static void HandOver()
		{
			foreach (UnityWebRequest r in s_InFlight.ToArray())
			{
				if (!r.m_Task.IsCompleted)
				{
					r.m_Operation.m_Progress = r.downloadProgress;
					continue;
				}
				s_InFlight.Remove(r);
				r.Finish();
			}
		}

		void Finish()
		{
			if (m_Task.IsFaulted || m_Task.IsCanceled)
			{
				Exception e = m_Task.Exception != null ? m_Task.Exception.GetBaseException() : null;
				m_NetworkError = true;
				m_Error = DescribeFailure(e);
			}
			else
			{
				Fetched f = m_Task.Result;
				if (f.status >= 400)
				{
					m_HttpError = true;
					m_Error = "HTTP/1.1 " + f.status + " " + (f.reason ?? "");
				}
				else if (downloadHandler != null)
				{
					string failure = downloadHandler.Receive(f.data, this);
					if (failure != null)
					{
						m_NetworkError = true;
						m_Error = failure;
					}
				}
			}
			m_IsDone = true;
			m_Operation.Complete();
		}

		static string DescribeFailure(Exception e)
		{
			if (e == null) return "Request aborted";
			SocketException se = e as SocketException;
			if (se != null && se.SocketErrorCode == SocketError.HostNotFound) return "Cannot resolve destination host";
			if (se != null || e is HttpRequestException) return "Cannot connect to destination host";
			if (e is FileNotFoundException || e is DirectoryNotFoundException) return "Cannot connect to destination host";
			if (e is OperationCanceledException) return "Request aborted";
			return e.Message;
		}

		void Abort()
		{
			if (m_Cancel != null)
			{
				try { m_Cancel.Cancel(); } catch (ObjectDisposedException) { }
			}
			s_InFlight.Remove(this);
		}

		/// <summary>Stops a download in flight (its operation never completes) and lets the handler go.</summary>
		public void Dispose()
		{
			if (m_Disposed) return;
			m_Disposed = true;
			if (!m_IsDone) Abort();
			if (downloadHandler != null) downloadHandler.Dispose();
		}
	}

	/// <summary>The operation of UnityWebRequest.SendWebRequest: done when the request is.</summary>
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	/// <summary>What a web request does with the bytes it received.</summary>
	public class DownloadHandler : IDisposable
	{
		/// <summary>Takes the received bytes (on the main thread); a message when they cannot be used, else null.</summary>
		internal virtual string Receive(byte[] data, UnityWebRequest request) { return null; }

		public virtual void Dispose() { }
	}

	/// <summary>Reads the downloaded bytes as an asset bundle (the stand-in's format, see AssetBundle.cs)
	/// and loads it. With a CRC other than 0, the CRC-32 of the bytes must match it.</summary>
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		readonly string m_Url;
		readonly uint m_Crc;
		AssetBundle m_Bundle;

		public DownloadHandlerAssetBundle(string url, uint crc)
		{
			m_Url = url;
			m_Crc = crc;
		}

		internal override string Receive(byte[] data, UnityWebRequest request)
		{
			string name = NameFromUrl(m_Url);
			if (m_Crc != 0)
			{
				uint actual = Crc32.Of(data);
				if (actual != m_Crc)
					return "CRC Mismatch. Provided " + m_Crc + ", calculated " + actual + " from data. Will not load AssetBundle '" + name + "'";
			}
			string error;
			m_Bundle = AssetBundle.Load(data, name, out error);
			return m_Bundle == null ? error : null;
		}

		static string NameFromUrl(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				string last = uri.Segments.Length > 0 ? uri.Segments[uri.Segments.Length - 1] : "";
				return Uri.UnescapeDataString(last.TrimEnd('/'));
			}
			return Path.GetFileName(url ?? "");
		}

		/// <summary>The bundle the request delivered; null while not done or when it failed.</summary>
		public static AssetBundle GetContent(UnityWebRequest www)
		{
			if (www == null) throw new ArgumentNullException("www");
			DownloadHandlerAssetBundle h = www.downloadHandler as DownloadHandlerAssetBundle;
			if (h == null) throw new InvalidOperationException("Can't get AssetBundle content from a UnityWebRequest without a DownloadHandlerAssetBundle.");
			if (!www.isDone) return null;
			return h.m_Bundle;
		}
	}

	/// <summary>The CRC-32 (IEEE) that asset bundle requests check.</summary>
	internal static class Crc32
	{
		static readonly uint[] s_Table = MakeTable();

		static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		internal static uint Of(byte[] data)
		{
			uint crc = 0xFFFFFFFFu;
			if (data != null)
				foreach (byte b in data) crc = s_Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
