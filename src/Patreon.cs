/*
 * Runs Patreon's OAuth authorization-code login from inside the game. ConnectAsync makes a random
 * state, starts a loopback TCP listener on its own thread, opens the browser at the authorize page
 * and polls each Update until the listener stores the returned code or the token source is
 * cancelled. It then exchanges the code for a Token with a POST and calls the v2 identity endpoint
 * with the access token, logging the reply. _code, _state, _cts and server are shared between the
 * main thread and the listener thread, and Cancel ends a pending login from outside.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Architecture;
using BestHTTP;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace PRIRETRO
{
	public class Patreon
	{
		public Action<string> onConnect;

		/// <summary>
		/// Used both for the listener's bind and in RedirectUrlFull, so it must match the redirect
		/// URI registered with Patreon; with 8080, RedirectUrlFull is the base, a colon, 8080 and a
		/// slash.
		/// </summary>
		public int port = 8080;
		public float pledge;

		[Header("User Data")]
		public string email = "";

		const string ClientID = "YOUR_PATREON_CLIENT_ID";
		const string ClientSecret = "YOUR_PATREON_CLIENT_SECRET";

		[Tooltip("Write it on patreon client page including the port. Example: http://localhost:8080/")]
		const string RedirectUriBase = "http://localhost";
		string RedirectUrlFull => RedirectUriBase + ":" + port + "/";

		string BrowserAuthPageURL =>
			"https://www.patreon.com/oauth2/authorize?response_type=code&client_id=" + ClientID + "&redirect_uri=" +
			RedirectUrlFull + "&state=" + _state;

		private void OnConnect(string text)
		{
			onConnect?.Invoke(text);
		}


		string _apiBase = "https://www.patreon.com/api/oauth2/";
		string _apiBaseV2 = "https://www.patreon.com/api/oauth2/v2/";

		private string _userEmail;
		string _code = "";
		string _state = "";
		private Thread _localServerThread = null;
		private Token _lastToken;


		private CancellationTokenSource _cts;
		private TimeoutController _timeoutController;

		public async UniTask ConnectAsync()
		{
			_cts = TaskEx.RefreshEx(_cts);
			_timeoutController = new TimeoutController(_cts, DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update);
			// After five minutes, time enough to log in and approve in the browser, _cts is cancelled,
			// so the wait below ends and the listener closes even if the browser never redirects.
			_timeoutController.Timeout(TimeSpan.FromMinutes(5)).Register(_cts.Cancel);
			var token = _cts.Token;
			token.Register(() => { Debug.LogWarning("Patreon token cancelled"); });

			// Made before the thread starts and before the authorize URL is read; the listener
			// keeps a code only from a redirect carrying this same value.
			_state = CreateState();
			// The listener needs its own thread because Accept blocks until the browser connects. Its
			// exception (the port held elsewhere, or Accept ended by cancel or timeout) is logged and
			// the game goes on.
			_localServerThread = new Thread(() => { try { BindPatreonPage(token); } catch (Exception e) { Debug.LogException(e); } });
			_localServerThread.Start();

			Application.OpenURL(BrowserAuthPageURL);
			// The listener thread writes _code and this loop reads it once per Update on the main
			// thread. A redirect with the wrong state leaves _code empty, so the wait then lasts
			// until the five-minute timeout.
			await UniTask.WaitWhile(() => _code.IsNullOrEmpty() && !_cts.IsNullOrCanceled(),
				PlayerLoopTiming.Update);

			if (_cts.IsNullOrCanceled() || _code.IsNullOrEmpty()) return;
			var tokenResult = await GetTokenAsync(_cts.Token);
			if (tokenResult == null) return;
			_lastToken = tokenResult;
			await GetIdentityEmailAsync(_cts.Token);
			_cts = null;
		}

		Uri TokenUri => new Uri(_apiBase + "token?code=" + _code +
		                        "&grant_type=authorization_code&client_id=" + ClientID + "&client_secret=" +
		                        ClientSecret +
		                        "&redirect_uri=" + RedirectUrlFull);

		private async UniTask<Token> GetTokenAsync(CancellationToken cancellationToken)
		{
			Token token = null;
			HTTPRequest request = null;

			try
			{
				request = new HTTPRequest(TokenUri, HTTPMethods.Post, (req, res) =>
				{
					if (res?.StatusCode == 200) token = JsonConvert.DeserializeObject<Token>(res.DataAsText);
				});

				request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
				// TokenUri was already read by the HTTPRequest constructor above, so clearing
				// _code here leaves the request intact while keeping a used code away from a later
				// ConnectAsync.
				_code = "";
				await request.Send();
			}
			catch (Exception exception)
			{
				Debug.LogError(exception);
				Debug.LogError("Deserialization of token failed try to access token again");
				return null;
			}

			// The response callback sets token later, for status 200 only. An error status or a failed
			// connection ends this wait only through cancel or timeout. The result is then null.
			await UniTask.WaitUntil(
				() => token != null || cancellationToken.IsNullOrCanceled() ||
				      request.IsTimedOut || request.IsConnectTimedOut, PlayerLoopTiming.Update);
			Debug.Log("TOKEN received: " + (token != null));
			return token;
		}

		public void Cancel()
		{
			_cts?.Cancel();
			if (_localServerThread?.IsAlive != true) return;
			// Closing the listening socket ends the waiting Accept.
			server?.Close();
		}

		public void RefreshToken()
		{
		}

		public JsonValue GetUserJsonData()
		{
			return null;
		}

		public string GetTokenAsJson()
		{
			return null;
		}

		private async UniTask GetIdentityEmailAsync(CancellationToken token)
		{
			var dataAsText =
				await Get(new Uri(_apiBaseV2 + "identity?fields%5Buser%5D=full_name"), token);
			if (dataAsText == null) return;
			Debug.Log(dataAsText);
		}

		/// <summary>
		/// Needs _lastToken set, since its access_token goes in the Bearer header. The body is kept
		/// only for status 200; an error status ends the wait only by cancel or timeout, and then
		/// null is returned.
		/// </summary>
		private async UniTask<string> Get(Uri uri, CancellationToken token)
		{
			string result = "";
			HTTPRequest request = null;

			try
			{
				request = new HTTPRequest(uri, HTTPMethods.Get, (req, res) =>
				{
					Debug.Log(res?.DataAsText);
					if (res?.StatusCode == 200) result = res.DataAsText;
				});

				request.AddHeader("Authorization", "Bearer " + _lastToken.access_token);
				await request.Send();
				request.Dispose();
			}
			catch (Exception exception)
			{
				Debug.LogError(exception);
			}

			await UniTask.WaitUntil(
				() => token.IsNullOrCanceled() || !result.IsNullOrEmpty() ||
				      request.IsTimedOut || request.IsConnectTimedOut, PlayerLoopTiming.Update);
			request?.Dispose();

			if (token.IsNullOrCanceled() || result.IsNullOrEmpty() ||
			    request.IsTimedOut || request.IsConnectTimedOut)
			{
				request?.Abort();
				return null;
			}

			return result;
		}


		/// <summary>
		/// Shared with Cancel, which closes it from the main thread while BindPatreonPage blocks in
		/// Accept on the listener thread.
		/// </summary>
		private Socket server;

		private void BindPatreonPage(CancellationToken cancellationToken)
		{
			// Loopback only, so the browser on this machine is the only client. Only the first
			// connection is accepted, then the socket is closed. A cancel or the timeout closes it
			// too, which ends the waiting Accept.
			var ep = new IPEndPoint(IPAddress.Loopback, port);
			var server = this.server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			server.Bind(ep);
			server.Listen(1);
			// The registration is disposed when the method returns, so a later cancel no longer
			// tries to close this socket.
			using var stop = cancellationToken.Register(server.Close);

			var incoming = server.Accept();
			// One Receive into 1000 bytes, so only the start of the browser's request is parsed;
			// its first line carries code and state as query parameters.
			byte[] bytes = new byte[1000];
			incoming.Receive(bytes);
			string s = Encoding.UTF8.GetString(bytes);
			Debug.Log(s);
			string htmlResponse =
				"HTTP/1.1 200 OK\nContent-Type: text/html\nConnection: close\n\n<html><H1>CONNECTED</H1><pre>You can close this page.</html>";
			NetworkStream networkStream = new NetworkStream(incoming);
			bytes = Encoding.UTF8.GetBytes(htmlResponse);
			networkStream.Write(bytes, 0, bytes.Length);
			networkStream.Flush();
			networkStream.Close();
			incoming.Close();
			server.Close();

			// State is compared ordinally with the value made for this login; a missing or
			// different state, or an empty _state, leaves _code empty.
			_code = !_state.IsNullOrEmpty() && string.Equals(ExtractQueryValue(s, "state"), _state, StringComparison.Ordinal)
				? ExtractCode(s)
				: "";
		}

		/// <summary>
		/// 16 bytes from the cryptographic generator become 32 uppercase hex characters:
		/// BitConverter gives 0A-FF for the bytes 0x0A and 0xFF, and removing the dashes leaves
		/// 0AFF.
		/// </summary>
		private static string CreateState()
		{
			var bytes = new byte[16];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}

			return BitConverter.ToString(bytes).Replace("-", "");
		}

		/// <summary>
		/// Returns the text after the first name= up to &amp;, space, CR or LF, or to the end; for
		/// GET /?code=abc&amp;state=F00 HTTP/1.1 and name state it gives F00, and it gives empty
		/// when name= doesn't occur.
		/// </summary>
		private static string ExtractQueryValue(string s, string name)
		{
			int index = s.IndexOf(name + "=", StringComparison.Ordinal);
			if (index == -1) return "";
			s = s.Substring(index + name.Length + 1);
			int end = s.IndexOfAny(new[] { '&', ' ', '\r', '\n' });
			return end == -1 ? s : s.Substring(0, end);
		}

		/// <summary>
		/// Skips the first "code" plus the one character after it, then cuts at the next &amp;, so
		/// the same request line gives abc; with no &amp; after it, everything to the end of the
		/// text is returned.
		/// </summary>
		string ExtractCode(string s)
		{
			int index = s.IndexOf("code");

			if (index != -1)
			{
				s = s.Substring(index + 5);
				index = s.IndexOf("&");
				if (index != -1)
				{
					s = s.Substring(0, index);
				}

				return s;
			}

			return "";
		}
	}
}
