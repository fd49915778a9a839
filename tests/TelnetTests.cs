using System;
using System.IO;
using System.Threading;
using Xunit;

namespace WelteVio.Tests {
	public class TelnetTests : IClassFixture<Bot> {
		private Bot bot;
		public TelnetTests(Bot bot) { this.bot = bot; }

		private static Peer Telnet() {
			Peer user = Peer.Connect(2323);
			user.Expect("hey, what's up?");
			return user;
		}

		// a console user once a slot is free: the server sees a user gone without .quit within a moment
		private static Peer TelnetOnceFree() {
			// Tries up to 51 connections, 100 ms apart, so about five seconds in all. A refused
			// connection's first line is the refusal, not the greeting.
			for(int tries = 0; ; tries++) {
				Peer user = Peer.Connect(2323);
				if(user.ReadLine().Contains("hey, what's up?")) return user;
				if(tries == 50) throw new Exception("no slot freed");
				Thread.Sleep(100);
			}
		}

		[Fact]
		public void ConsoleCommandsUpToDie() {
			Peer admin = Telnet();
			admin.Send(".join #t1");
			Assert.Equal("JOIN #t1", bot.Irc.Expect("JOIN"));
			admin.Expect("Joined #t1");

			Peer egg = bot.Eggdrop("teleegg", "p", 0);
			admin.Send(".msg teleegg hi {bot}");
			Assert.Equal("hi {bot} ", egg.ReadLine());
			admin.Send(".chpass teleegg newpass");
			admin.Expect("Changed password for teleegg succesfully.");
			admin.Send(".chrecv teleegg 3");
			admin.Expect("Changed receives for teleegg succesfully.");
			Assert.Equal("teleegg:newpass\n3\n", File.ReadAllText(bot.UserFile("teleegg")));

			// a bot gone from the hub: the second message fails, the console is told, and IRC stays up
			egg.Close();
			admin.Send(".msg teleegg still there?");
			// The first write after the close still succeeds; only the next one sees the broken
			// connection.
			admin.Expect("Sent message to teleegg");
			admin.Send(".msg teleegg still there?");
			admin.Expect("Sorry, msg failed: Could not send data to the network stream.");
			admin.Send(".part #t1");
			Assert.Equal("PART #t1", bot.Irc.Expect("PART"));
			admin.Send(".say #t1 hello {all}");
			Assert.Equal("PRIVMSG #t1 :hello {all}", bot.Irc.Expect("PRIVMSG"));
			admin.Expect("Said to #t1: hello {all}");

			Peer other = Peer.Connect(2323), third = Peer.Connect(2323); // at once
			other.Expect("hey, what's up?");
			third.Expect("hey, what's up?");
			admin.Send(".hello world");
			other.Expect("<127.0.0.1> hello world");

			// admin, other and third fill every slot, so a fourth is refused and closed.
			Peer refused = Peer.Connect(2323);
			refused.Expect("Sorry, maximum connections reached. Goodbye.");
			Assert.True(refused.Closed());
			third.Send(".quit");
			third.Expect("quit cmd received");
			other.Expect("Client '127.0.0.1' quit.");
			// a user gone without .quit frees its slot
			other.Close();
			// third's .quit frees one slot at once, but other's dropped connection is noticed only
			// later, hence the retries.
			Telnet();
			TelnetOnceFree();

			// .die ends the shared bot process, so nothing in this class may use the fixture after
			// it.
			admin.Send(".die");
			admin.Expect("But I don't wanna di--");
			Assert.True(bot.Process.WaitForExit(10000));
			Assert.Equal(0, bot.Process.ExitCode);
		}
	}
}
