using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelteVio.Tests {
	// A line peer: the test's own end of a TCP connection (IRC server, MSN, AIM, hub bot, telnet user).
	public class Peer {
		public TcpListener Listener;
		private TcpClient client;
		private StreamReader reader;

		public static Peer Listen(int port) {
			Peer p = new Peer();
			p.Listener = new TcpListener(IPAddress.Loopback, port);
			p.Listener.Start();
			return p;
		}

		public int Port {
			get { return ((IPEndPoint)Listener.LocalEndpoint).Port; }
		}

		public Peer Accept() {
			// Waits up to 15 s (15,000,000 µs) for a connection, then fails.
			if(!Listener.Server.Poll(15000000, SelectMode.SelectRead))
				throw new TimeoutException("nothing connected");
			return Use(Listener.AcceptTcpClient());
		}

		public static Peer Connect(int port) {
			// Retries 20 times, 100 ms apart (about 2 s), while the hub's listener may still be
			// starting.
			for(int tries = 0; ; tries++) {
				try {
					return new Peer().Use(new TcpClient("localhost", port));
				} catch(SocketException) {
					if(tries == 20) throw;
					Thread.Sleep(100);
				}
			}
		}

		// a new connection to the hub, through its greeting
		public static Peer Hub() {
			Peer p = Connect(1115);
			p.Expect("Please enter your nickname.");
			return p;
		}

		private Peer Use(TcpClient c) {
			client = c;
			client.ReceiveTimeout = 10000;
			// Latin1 maps each byte to one char and back, so XORed bytes survive reading and
			// sending unchanged.
			reader = new StreamReader(client.GetStream(), Encoding.Latin1);
			return this;
		}

		public void Send(string line) {
			byte[] data = Encoding.Latin1.GetBytes(line + "\n");
			client.GetStream().Write(data, 0, data.Length);
		}

		// reads lines until one contains the text; fails on a timeout or a closed connection
		public string Expect(string text) {
			string line;
			while((line = reader.ReadLine()) != null)
				if(line.Contains(text))
					return line.TrimEnd('\r');
			throw new Exception("connection closed before: " + text);
		}

		public bool Waiting(int ms) {
			// Milliseconds to microseconds. True when data is waiting or the connection has
			// closed.
			return client.Client.Poll(ms * 1000, SelectMode.SelectRead);
		}

		public string ReadLine() {
			return reader.ReadLine();
		}

		// raw bytes as they come, for the custom bots' encrypted lines
		public string ReadChunk() {
			// A single Read, so a reply split across packets would come back in parts.
			byte[] data = new byte[8192];
			int n = client.GetStream().Read(data, 0, data.Length);
			return Encoding.Latin1.GetString(data, 0, n);
		}

		public bool Closed() {
			try {
				string line;
				while((line = reader.ReadLine()) == "") ;
				return line == null;
			} catch(IOException e) {
				SocketException inner = e.InnerException as SocketException;
				return inner == null || inner.SocketErrorCode != SocketError.TimedOut;
			}
		}

		public void Close() {
			client.Close();
		}
	}

	// The bot, started from its build as a new user starts it, in a working folder of its own,
	// with the test's listeners standing for the IRC server and the MSN and AIM networks.
	public class Bot : IDisposable {
		public static readonly string Src = FindSrc();
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "weltevio-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// IRC gets a fixed port below 32768. MSN and AIM take any free port (0), since the bot
		/// finds those through the environment.
		/// </summary>
		public Peer Irc = Peer.Listen(16667), Msn = Peer.Listen(0), Aim = Peer.Listen(0); // the bot reads ircPort as a short
		public Process Process;
		public string[] Registration;
		public List<string> Log = new List<string>();

		public Bot() {
			Directory.CreateDirectory(Path.Combine(Dir, "users"));
			File.Copy(Path.Combine(Src, "key"), Path.Combine(Dir, "key"));
			// Relies on the shipped config holding exactly "ircPort=6667".
			File.WriteAllText(Path.Combine(Dir, "WelteVio.conf"), File.ReadAllText(Path.Combine(Src, "WelteVio.conf"))
				.Replace("ircPort=6667", "ircPort=" + Irc.Port));

			ProcessStartInfo psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "WelteVio.dll"));
			psi.WorkingDirectory = Dir;
			psi.RedirectStandardOutput = true;
			// Read by the DotMSN and Fluent.Toc stubs in place of localhost 1863 and 5190.
			psi.Environment["MSN_PORT"] = "" + Msn.Port;
			psi.Environment["TOC_PORT"] = "" + Aim.Port;
			Process = Process.Start(psi);
			// Output lines arrive on another thread, hence the lock. The handler is attached
			// before reading starts so no line is lost.
			Process.OutputDataReceived += (s, e) => { lock(Log) { if(e.Data != null) Log.Add(e.Data); } };
			Process.BeginOutputReadLine();

			try {
				// CHG NLN is sent only after list sync, so the MSN sign-in is complete here.
				Msn.Accept().Expect("CHG NLN");
				Aim.Accept().Expect("toc_signon WelteVio");
				// the bot hooks its AIM handler up just after signing on: ask until it answers
				for(int i = 0; i < 20; i++) {
					Aim.Send("IM_IN:probe:F:hi");
					if(Aim.Waiting(500)) break;
				}
				Aim.Expect("toc_send_im probe Hi, I'm WelteVio.");
				Irc.Accept();
				// The first three lines the bot sends to the IRC peer are kept for the tests.
				Registration = new string[] { Irc.ReadLine(), Irc.ReadLine(), Irc.ReadLine() };
				WaitForLog("[TELNET] Server started");
			} catch(Exception e) {
				// Stops the bot and cleans up before failing, and attaches its log to the error.
				Dispose();
				throw new Exception("the bot's log:\n" + String.Join("\n", Log), e);
			}
		}

		public void WaitForLog(string text, int times = 1) {
			// 100 checks 100 ms apart: about 10 s.
			for(int i = 0; i < 100; i++) {
				lock(Log) {
					if(Log.FindAll(l => l.Contains(text)).Count >= times) return;
				}
				Thread.Sleep(100);
			}
			throw new Exception("not logged: " + text);
		}

		public string UserFile(string name) {
			return Path.Combine(Dir, "users", name);
		}

		/// <summary>
		/// Gives the text after "name=" in the shipped config, or null when there is no such line.
		/// </summary>
		public static string Config(string name) {
			foreach(string line in File.ReadAllLines(Path.Combine(Src, "WelteVio.conf")))
				if(line.StartsWith(name + "="))
					return line.Substring(name.Length + 1);
			return null;
		}

		public static object Sql(string query) {
			using(MySqlConnection conn = new MySqlConnection("server=" + Config("mysqlHost") + ";port=" + Config("mysqlPort") +
				";user id=" + Config("mysqlUser") + ";password=" + Config("mysqlPassword") + ";database=" + Config("mysqlDb"))) {
				conn.Open();
				// COUNT(*) comes back as a long, which is why the tests compare with 1L.
				return new MySqlCommand(query, conn).ExecuteScalar();
			}
		}

		// XOR with the shipped key, repeated, as custom hub bots do
		public static string Crypt(string text) {
			string key = File.ReadAllText(Path.Combine(Src, "key"));
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < text.Length; i++)
				sb.Append((char)(text[i] ^ key[i % key.Length]));
			return sb.ToString();
		}

		// a hub bot through its login: an eggdrop with a user file, or a custom bot
		public Peer Eggdrop(string name, string pass, int receives) {
			// User file: "name:password" on the first line, the receives number on the second.
			File.WriteAllText(UserFile(name), name + ":" + pass + "\n" + receives + "\n");
			Peer bot = Peer.Hub();
			bot.Send(name);
			bot.Expect("passreq");
			bot.Send(pass);
			bot.Expect("*hello!");
			bot.Expect("version");
			bot.Send("*hello!");
			while(bot.ReadLine() != "el") ;
			return bot;
		}

		public Peer Custom(string login) {
			Peer bot = Peer.Hub();
			bot.Send("+OK " + Crypt(login));
			return bot;
		}

		public static string Decrypt(string chunk) {
			Assert.StartsWith("+OK ", chunk);
			// Drops "+OK " and the final character. "+OK abc\n" (8 chars) gives Substring(4, 3) =
			// "abc", which XOR with the same key turns back.
			return Crypt(chunk.Substring(4, chunk.Length - 5));
		}

		public void Dispose() {
			// Kill(true) ends the whole process tree.
			if(!Process.HasExited)
				Process.Kill(true);
			Process.WaitForExit();
			Irc.Listener.Stop();
			Msn.Listener.Stop();
			Aim.Listener.Stop();
			Directory.Delete(Dir, true);
		}

		private static string FindSrc() {
			string dir = AppContext.BaseDirectory;
			// Walks up from the test binaries. If no src/WelteVio.conf is found, dir becomes null
			// at the root and Path.Combine throws.
			while(!File.Exists(Path.Combine(dir, "src", "WelteVio.conf")))
				dir = Path.GetDirectoryName(dir);
			return Path.Combine(dir, "src");
		}
	}
}
