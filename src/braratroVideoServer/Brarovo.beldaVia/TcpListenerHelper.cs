/*
 * Serves a minimal HTTP-style protocol over raw TCP. Start queues ten thread-pool loops, and each
 * loop accepts one client at a time. A loop reads that client's request line, headers and body
 * into a ClientCache and hands it to ProcessCommand. Handlers get the ClientCache back as an
 * untyped context and reply through SendString, SendData or UploadFile. Init must run before
 * Start.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using log4net;
using Brarovo.VideoUtils;

namespace Brarovo.beldaVia
{
	class TcpListenerHelper : TcpBaseListner, Brarovo.VideoUtils.IServer, IDisposable
	{
		public const string Type = "tcp";

		/// <summary>
		/// Number of accept loops queued by Start, and so the largest number of clients served at
		/// the same time.
		/// </summary>
		private const int MaxAsyncCals = 10;
		private TcpListener listner;
		private bool running;

		private static readonly ILog Log = LogManager.GetLogger(typeof(TcpListenerHelper));

		private const string DataLengthStr = "Content-Length";

		/// <summary>
		/// Milliseconds a read may block; a sender slower than this ends reading, and the request
		/// is handled with whatever arrived.
		/// </summary>
		private const int ReceiveTimeOut = 300;

		private readonly object lockListener = new object();

		#region IServer Members
		public void Init(int port)
		{
			// Raising the pool minimum to 50 lets the ten long-running accept loops start at once
			// instead of waiting for the pool to grow.
			ThreadPool.SetMaxThreads(50, 1000);
			ThreadPool.SetMinThreads(50, 50);
			listner = new TcpListener(IPAddress.Any, port);
		}

		public bool Start()
		{
			Log.Info("Start");
			lock (lockListener)
			{
				try
				{
					listner.Start();
					running = true;
					for (int i = 0; i < MaxAsyncCals; i++)
					{
						ThreadPool.QueueUserWorkItem(new WaitCallback(WaitForClient));
					}
				}
				catch (Exception ex)
				{
					Log.Error("Failed create HttpListener", ex);
					listner = null;
					running = false;
					return false;
				}
			}
			return true;
		}

		public void Stop()
		{
			lock (lockListener)
			{
				// Clearing running first keeps the SocketException that listner.Stop causes in
				// blocked AcceptTcpClient calls out of the log.
				running = false;
				if (listner != null)
				{
					listner.Stop();
					listner = null;
				}
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Stop();
		}

		#endregion

		private void WaitForClient(Object target)
		{
			try
			{
				while (running)
				{
					using (TcpClient client = listner.AcceptTcpClient())
					{
						try
						{
							ProcessRequest(client);
						}
						catch (Exception ex)
						{
							Log.Error("Failed process request", ex);
						}
					}
				}
			}
			catch (SocketException ex)
			{
				// Logged only while running; after Stop, this exception is the expected end of the
				// accept loop.
				if (running)
				{
					Log.Debug("SocketException", ex);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Exception", ex);
			}
		}

		private void ProcessRequest(TcpClient client)
		{
			bool closeStream = true;
			string firstLine = null;
			string uri = null;
			// Each read takes at most 2048 bytes; only the first chunk is parsed for the request
			// line and headers.
			var data = new byte[2048];
			var headers = new Dictionary<string, string>();

			Log.Debug("Available bytes in client: " + client.Available);
			using (NetworkStream networkStream = client.GetStream())
			{
				client.Client.ReceiveTimeout = ReceiveTimeOut;
				var body = new MemoryStream();

				int length = 0;
				int i = 0;
				do
				{
					try
					{
						if ((i = networkStream.Read(data, 0, data.Length)) > 0)
						{
							string dataStr = Encoding.UTF8.GetString(data, 0, i);
							Log.DebugFormat("TCP received chunk of data: {0}, num of bytes: {1}", dataStr, i);
							if (firstLine == null)
							{
								// For "GET /cam?id=2 HTTP/1.0", spacePos is 3 and uriEnd is 13,
								// giving the method GET and the uri /cam?id=2; a request without
								// two spaces is dropped.
								int spacePos = dataStr.IndexOf(" ");
								int uriEnd = dataStr.IndexOf(' ', spacePos + 1);
								if (spacePos < 0 || uriEnd <= spacePos)
								{
									Log.Warn("Malformed request line, request ignored");
									return;
								}
								// firstLine holds only the method, not the whole request line.
								firstLine = dataStr.Substring(0, spacePos);
								string[] lines = dataStr.Split(new char[] { '\r', '\n' });
								foreach (string str in lines)
								{
									int pos = str.IndexOf(": ");
									// Any line containing ": " becomes a header, keyed exactly as
									// sent, so lookups such as Content-Length are case-sensitive;
									// a repeated name keeps its last value.
									if (pos > 0) headers[str.Substring(0, pos)] = str.Substring(pos + 2, str.Length - pos - 2);
								}

								uri = dataStr.Substring(firstLine.Length + 1, uriEnd - (firstLine.Length + 1));

								string lengthStr;
								// Without Content-Length, length stays 0 and reading ends after
								// the first chunk.
								if (headers.TryGetValue(DataLengthStr, out lengthStr))
								{
									if (!int.TryParse(lengthStr, out length) || length < 0)
									{
										Log.WarnFormat("Invalid {0} header, request ignored", DataLengthStr);
										return;
									}
								}

								int headerEnd = dataStr.IndexOf("\r\n\r\n");
								if (headerEnd >= 0)
								{
									// The character index of the blank line is turned into a byte
									// offset, so multi-byte UTF-8 text in the headers does not
									// shift the body start; headerEnd 100 in ASCII text gives
									// bodyStart 104.
									int bodyStart = Encoding.UTF8.GetByteCount(dataStr.Substring(0, headerEnd + 4));
									body.Write(data, bodyStart, i - bodyStart);
								}
							}
							else
							{
								body.Write(data, 0, i);
							}

							// Stops once the declared body length has arrived, without waiting for
							// the timeout.
							if (body.Length >= length) break;
						}
					}
					catch (IOException e)
					{
						var socketException = e.InnerException as SocketException;
						// Winsock timeout and would-block codes mean no more data came within
						// ReceiveTimeOut; reading stops and the partial request is still
						// processed, while other I/O errors propagate.
						if (socketException != null && (socketException.ErrorCode == 10060 || socketException.ErrorCode == 10035))
						{
							i = 0;
							Log.Debug("Receive timeout, stop reading");
						}
						else
						{
							throw;
						}
					}
				} while (i > 0);

				if (body.Length < length)
					Log.WarnFormat("Not all data received, try to increase timeout, value.Length: {0}, dataLength: {1}", body.Length, length);

				var cache = new ClientCache(client, networkStream, headers) { Data = body.ToArray(), DataAsString = Encoding.UTF8.GetString(body.ToArray()) };
				// The network stream is disposed on leaving this block either way; CloseStream
				// from the command result only decides whether the client is also closed here.
				closeStream = ProcessCommand(this, firstLine, uri, cache).CloseStream;
			}
			if (closeStream)
				client.Close();
		}

		#region private struct ClientCache

		internal struct ClientCache
		{
			public TcpClient Client { get; private set; }
			public NetworkStream Stream { get; private set; }
			public Dictionary<string, string> Headers { get; private set; }
			public byte[] Data { get; set; }
			public string DataAsString { get; set; }

			public ClientCache(TcpClient client, NetworkStream stream, Dictionary<string, string> headers)
				: this()
			{
				Client = client;
				Stream = stream;
				Headers = headers;
			}
		}
		#endregion

		#region private helpers

		private static string GetResponceHeader(bool error, int dataLength)
		{
			// Status is 500 or 200 depending on error, and Connection: close tells the client to
			// read until the connection ends.
			return "HTTP/1.0 " + (error ? "500" : "200") + " OK" + "\r\n"
				+ "Server: Simple Http" + "\r\n"
				+ "Content-Type: text/xml" + "\r\n"
				+ "CharSet: utf-8/xml" + "\r\n"
				+ DataLengthStr + ": " + dataLength.ToString() + "\r\n"
				+ "Connection: close" + "\r\n"
				+ "\r\n";
		}
		#endregion
		#region IServer Members

		public void SendString(object context, string str, bool error)
		{
			try
			{
				var cache = (ClientCache)context;
				// Content-Length counts the UTF-8 bytes of the body, not its characters, so it
				// matches what is written.
				var header = GetResponceHeader(error, Encoding.UTF8.GetBytes(str).Length);
				string response = header + str;
				byte[] buffer = Encoding.UTF8.GetBytes(response);
				cache.Stream.Write(buffer, 0, buffer.Length);
			}
			catch (Exception ex)
			{
				Log.Error("Failed SendString", ex);
			}
		}

		public void SendData(object context, byte[] buffer, string contentType, bool closeStream)
		{
			var cache = (ClientCache)context;
			var header = GetResponceHeader(false, buffer.Length);
			byte[] headerbuffer = Encoding.UTF8.GetBytes(header);
			cache.Stream.Write(headerbuffer, 0, headerbuffer.Length);
			cache.Stream.Write(buffer, 0, buffer.Length);
		}

		public void SaveBufferToFile(object context, string path)
		{
			if (File.Exists(path))
				File.Delete(path);

			var cache = (ClientCache)context;
			byte[] buffer = cache.Data;
			using (FileStream fStream = File.Create(path))
			{
				fStream.Write(buffer, 0, buffer.Length);
			}
		}

		public string ReadBuffer(object context)
		{
			var cache = (ClientCache)context;
			return cache.DataAsString;
		}

		public void UploadFile(object context, string fileName, bool deleteAfterUpload)
		{
			var cache = (ClientCache)context;
			try
			{
				// The header goes out before any file data, with the file size as Content-Length
				// and a MIME type chosen from the file extension.
				long fileLength = new FileInfo(fileName).Length;
				Log.InfoFormat("Send {0} bytes video fragment", fileLength);
				string header = "HTTP/1.0 200 OK" + "\r\n"
					+ "Server: Simple Http" + "\r\n"
					+ "Content-Type: " + IPCameraUtils.GetVideoMimeTypeByFileExt(fileName) + "\r\n"
					+ DataLengthStr + ": " + fileLength.ToString() + "\r\n"
					+ "Connection: close" + "\r\n"
					+ "\r\n";
				byte[] headerBuffer = Encoding.UTF8.GetBytes(header);
				cache.Stream.Write(headerBuffer, 0, headerBuffer.Length);
				byte[] data = new byte[1024];

				int sentLength = 0;
				using (FileStream fStream = File.OpenRead(fileName))
				{
					while (true)
					{
						int bytesread = fStream.Read(data, 0, 1024);
						if (bytesread == 0) break;
						sentLength += bytesread;
						cache.Stream.Write(data, 0, bytesread);
					}
				}
				Log.Info("Video fragmend sended");
			}
			finally
			{
				// Runs even when sending fails, so the upload file is checked for deletion on
				// every path.
				CheckDeleteUploadFile(fileName);
			}
		}

		#endregion
	}
}
