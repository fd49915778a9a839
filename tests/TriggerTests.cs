/*
 * Drives the bot's chat triggers end to end through the shared Bot fixture's MSN, AIM and IRC
 * listeners, seeding and checking the checks and megastore tables in MariaDB directly. All tests
 * share one bot and one database, so tests clear or rewrite the rows they rely on first. Expect
 * skips earlier lines, so an answer need only come some time after the last line read from that
 * listener.
 */
using System;
using System.IO;
using Xunit;

namespace WelteVio.Tests {
	// triggers from real MSN, AIM and IRC messages, answered from MariaDB
	public class TriggerTests : IClassFixture<Bot> {
		private Bot bot;
		/// <summary>
		/// Unix seconds, taken once for the class; release times below are set relative to it.
		/// </summary>
		private static long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		public TriggerTests(Bot bot) { this.bot = bot; }

		/// <summary>
		/// Sends a message as the MSN peer, with the mail up to its '@' as the name (the whole mail
		/// for DropAdmin). A null answer reads nothing. Otherwise it reads until a line to that
		/// contact contains the answer, and returns it; "" takes the next such line.
		/// </summary>
		private string Msn(string mail, string text, string answer) {
			bot.Msn.Send("MSG " + mail + " " + mail.Split('@')[0] + " " + text);
			return answer == null ? null : bot.Msn.Expect("MSG " + mail + " " + answer);
		}

		/// <summary>
		/// Deletes any row of that release first, so a rerun leaves exactly one.
		/// </summary>
		private static void Release(string name, long time, string section) {
			Bot.Sql("DELETE FROM megastore WHERE `release`='" + name + "'");
			Bot.Sql("INSERT INTO megastore VALUES ('" + name + "', " + time + ", '', '" + section + "')");
		}

		[Fact]
		public void AddcheckChecksRemcheck() {
			Bot.Sql("DELETE FROM checks WHERE `user`='carol@test'");
			Msn("carol@test", "!addcheck", "Syntax: !addcheck [string]");
			Msn("carol@test", "!addcheck Some Show", "I'm now watching out for new releases matching: Some Show");
			Assert.Equal("Msn", Bot.Sql("SELECT network FROM checks WHERE `user`='carol@test'"));
			Msn("carol@test", "!addcheck Some Show", "I'm already watching for that");
			// The first Expect stops at the header, so this one reads on from there: the Some Show
			// line it finds can be the first answer's.
			Msn("carol@test", "!checks", "Your currently registered checks:");
			Msn("carol@test", "!checks", "Some Show");
			Msn("carol@test", "!remcheck Some Show", "I'm no longer watching out for new releases matching: Some Show");
			Msn("carol@test", "!remcheck Some Show", "I wasn't watching for that");
			Msn("carol@test", "!checks", "You currently have no checks registered with me.");
		}

		[Fact]
		public void PreByExactNameWordsAndSection() {
			Release("Pre.Test.One-GRP", now - 3600, "TV");
			Release("Pre.Test.Two-GRP", now - 7200, "XVID");
			Msn("dan@test", "!pre Pre.Test.One-GRP", "Exact match found:");
			Assert.StartsWith("MSG dan@test (TV) :: Pre.Test.One-GRP (", bot.Msn.ReadLine());
			Msn("dan@test", "!pred pre test", "Showing 2 releases (of 2 total) matching 'pre test':");
			Assert.StartsWith("MSG dan@test (TV) :: Pre.Test.One-GRP (", bot.Msn.ReadLine());
			Assert.StartsWith("MSG dan@test (XVID) :: Pre.Test.Two-GRP (", bot.Msn.ReadLine());
			// The section filter leaves only Pre.Test.Two-GRP, hence 1 of 1.
			Msn("dan@test", "!dupe pre test !s XVID", "Showing 1 release (of 1 total) matching 'pre test !s XVID':");
			Msn("dan@test", "!check no.such.release", "No matches found for 'no.such.release'");
		}

		[Fact]
		public void LastAndDbstats() {
			// A future time puts this first among the last five; time 0 makes the next one the
			// earliest entry for !dbstats.
			Release("Last.Test-GRP", now + 100000, "MP3");
			Release("Dbstats.Test-GRP", 0, "OLD");
			Msn("dan@test", "!last", "Last 5 releases:");
			Assert.Equal("MSG dan@test (MP3) :: Last.Test-GRP", bot.Msn.ReadLine());
			Msn("dan@test", "!dbstats", "There are " + Bot.Sql("SELECT COUNT(*) FROM megastore") +
				" entries currently in my database the earliest of which is [OLD] Dbstats.Test-GRP (");
		}

		[Fact]
		public void DelpreOnlyForDropAdmin() {
			Release("Delpre.Test-GRP", now, "TV");
			// eve@test may not delete: no answer is awaited, and the !pre below still finds the
			// release.
			Msn("eve@test", "!delpre Delpre.Test-GRP", null);
			Assert.EndsWith("Exact match found:", Msn("eve@test", "!pre Delpre.Test-GRP", ""));
			Msn("DropAdmin", "!d Delpre.Test-GRP", "Release deleted.");
			Msn("DropAdmin", "!del Delpre.Test-GRP", "I didn't find that release in the database.");
		}

		[Fact]
		public void Help() {
			Msn("fay@test", "!help", "Valid commands for me:");
			Msn("fay@test", "!help", "!remcheck [check]:: tells me to remove one of the checks");
		}

		[Fact]
		public void UsersAndStats() {
			Msn("gus@test", "!users", "There are no bots connected to my hub.");
			Peer hubBot = bot.Custom("trigbot:pw");
			Assert.Equal("Thank goodness. Screw eggdrops :P", Bot.Decrypt(hubBot.ReadChunk()));
			// A newly registered custom bot's user file holds receives 0, listed as None.
			Assert.Contains(":: receives: None", Msn("gus@test", "!users", "trigbot :: connected since "));
			Msn("gus@test", "!stats", "IRC: connected");
			Assert.Equal("MSG gus@test MSN: connected", bot.Msn.ReadLine());
			Assert.Equal("MSG gus@test AIM: connected", bot.Msn.ReadLine());
			Assert.Equal("MSG gus@test Bots on my hub: 1", bot.Msn.ReadLine());
			hubBot.Close();
		}

		[Fact]
		public void DisconAndReconMsnOverMsnAndIrc() {
			Msn("hal@test", "!recon msn", "I'm already connected to MSN.");
			Msn("hal@test", "!reconnect fax", "Sorry, I don't know what you're wanting me to do.");
			// Said in the channel, so the answer goes to the channel, and the MSN peer sees OUT.
			bot.Irc.Send(":hal!h@host PRIVMSG #syvinia :!discon msn");
			bot.Irc.Expect("PRIVMSG #syvinia :Closing connection to MSN.");
			bot.Msn.Expect("OUT");
			bot.Irc.Send(":hal!h@host PRIVMSG WelteVio :!r msn");
			bot.Irc.Expect("PRIVMSG hal :Reconnecting to MSN.");
			// The reconnect opens a new connection to the same MSN listener.
			bot.Msn.Accept().Expect("CHG NLN");
			// the IRC thread sets main.msnConn once the new connection's constructor returns: wait for it
			bot.Irc.Send(":hal!h@host PRIVMSG WelteVio :!r msn");
			bot.Irc.Expect("PRIVMSG hal :I'm already connected to MSN.");
			Msn("hal@test", "!disconnect irc", "Sorry, as of now my IRC connection cannot be terminated.");
		}

		[Fact]
		public void UnknownCommandAndGreeting() {
			// nothing left once the markup is gone: no answer, and the handlers go on
			Msn("ivy@test", "<b> </b>", null);
			bot.Aim.Send("IM_IN:ivy:F:<b></b>");
			Msn("ivy@test", "!nosuchthing", "I didn't quite understand that command...perhaps you need !help");
			Msn("ivy@test", "hello there", "Hi, I'm weltevio@localhost. For information on how to use me, type !help");
			bot.Aim.Send("IM_IN:ivy:F:hello there");
			bot.Aim.Expect("toc_send_im ivy Hi, I'm WelteVio.");
			bot.WaitForLog("[MSN] [ivy@test] hello there");
			bot.WaitForLog("[AIM] [ivy] hello there");
			lock(bot.Log) Assert.DoesNotContain(bot.Log, l => l.Contains("threw"));
		}

		[Fact]
		public void BotCommandsOnlyFromTheMsnAdmin() {
			Msn("mallory@test", ".say #syvinia not me from msn", null);
			Msn("solbenor@test", ".say #syvinia hello from msn", "Said to #syvinia: hello from msn");
			// Expect returns the first line containing "from msn", so a passed-through .say from
			// mallory would come first and fail this.
			Assert.Equal("PRIVMSG #syvinia :hello from msn", bot.Irc.Expect("from msn"));
		}

		[Fact]
		public void AimTriggerAndAdminBotCommand() {
			Bot.Sql("DELETE FROM checks WHERE `user`='aimuser'");
			// An automatic response: the next answer read must be the one for !checks, so this
			// gets none.
			bot.Aim.Send("IM_IN:aimuser:T:!help");
			bot.Aim.Send("IM_IN:aimuser:F:<HTML>!checks</HTML>");
			Assert.Equal("toc_send_im aimuser You currently have no checks registered with me.", bot.Aim.Expect("toc_send_im aimuser"));
			bot.Aim.Send("IM_IN:aimuser:F:!help");
			Assert.StartsWith("toc_send_im aimuser Valid commands for me:<br>!addcheck", bot.Aim.Expect("toc_send_im aimuser"));
			// BrilaTia may give bot commands over AIM: .join goes to IRC and is confirmed back.
			bot.Aim.Send("IM_IN:BrilaTia:F:.join #aimchan");
			bot.Irc.Expect("JOIN #aimchan");
			bot.Aim.Expect("toc_send_im BrilaTia Joined #aimchan");
		}
	}
}
