using System.IO;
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

		[Fact]
		public void ConsoleCommandsUpToDie() {
			Peer admin = Telnet();
			admin.Send(".join #t1");
			Assert.Equal("JOIN #t1", bot.Irc.Expect("JOIN"));
			admin.Expect("Joined #t1");
			admin.Send(".part #t1");
			Assert.Equal("PART #t1", bot.Irc.Expect("PART"));
			admin.Send(".say #t1 hello all");
			Assert.Equal("PRIVMSG #t1 :hello all", bot.Irc.Expect("PRIVMSG"));
			admin.Expect("Said to #t1: hello all");

			Peer egg = bot.Eggdrop("teleegg", "p", 0);
			admin.Send(".msg teleegg hi bot");
			Assert.Equal("hi bot ", egg.ReadLine());
			admin.Send(".chpass teleegg newpass");
			admin.Expect("Changed password for teleegg succesfully.");
			admin.Send(".chrecv teleegg 3");
			admin.Expect("Changed receives for teleegg succesfully.");
			Assert.Equal("teleegg:newpass\n3\n", File.ReadAllText(bot.UserFile("teleegg")));

			Peer other = Telnet();
			admin.Send(".hello world");
			other.Expect("<127.0.0.1> hello world");

			Peer third = Telnet();
			Peer refused = Peer.Connect(2323);
			refused.Expect("Sorry, maximum connections reached. Goodbye.");
			Assert.True(refused.Closed());
			third.Send(".quit");
			third.Expect("quit cmd received");
			other.Expect("Client '127.0.0.1' quit.");

			admin.Send(".die");
			admin.Expect("But I don't wanna di--");
			Assert.True(bot.Process.WaitForExit(10000));
			Assert.Equal(0, bot.Process.ExitCode);
		}
	}
}
