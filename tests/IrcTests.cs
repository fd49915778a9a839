/*
 * Drives the bot from the test's IRC listener, and checks five things: the three registration
 * lines, the PONG to a server PING, and the switch to the alternative nick on numeric 433. It also
 * checks the private notice to a user whose stored check matches an announced release. Last, it
 * checks that PING or 433 text inside a user's message is answered as that user's unknown trigger.
 */
using Xunit;

namespace WelteVio.Tests {
	public class IrcTests : IClassFixture<Bot> {
		private Bot bot;
		public IrcTests(Bot bot) { this.bot = bot; }

		[Fact]
		public void StartsRegistersJoinsAndAnswersPing() {
			Assert.Equal(new string[] { "NICK WelteVio", "USER WelteVio 0 * :WelteVio", "JOIN #syvinia" }, bot.Registration);
			bot.Irc.Send("PING :irc.test");
			Assert.Equal("PONG :irc.test", bot.Irc.Expect("PONG"));
		}

		[Fact]
		public void NickInUseTakesTheAltNick() {
			bot.Irc.Send(":irc.test 433 * WelteVio :Nickname is already in use");
			Assert.Equal("NICK WelteVio_", bot.Irc.Expect("NICK"));
		}

		[Fact]
		public void AnnouncementTellsTheWatcherWhoseCheckMatches() {
			Bot.Sql("DELETE FROM checks WHERE `user` IN ('ircwatcher', 'otherwatcher', 'bracketwatcher')");
			Bot.Sql("INSERT INTO checks (`user`, checkfor, network) VALUES ('otherwatcher', 'other thing', 'ircPrivate'), " +
				"('bracketwatcher', 'Show (S01', 'ircPrivate'), ('ircwatcher', 'some show', 'ircPrivate')");

			// the announcing bot's Latin-1 bytes, with mIRC bold
			bot.Irc.Send(":announcer!a@host PRIVMSG #syvinia :\u0002[ PRE \u00bb TV \u00ab Syvinia ]\u0002 Some.Show.S01E01-GRP");
			// ReadLine, not Expect: the notice must be the very next line the bot sends, so no
			// notice to another watcher may come before it.
			Assert.Equal("PRIVMSG ircwatcher :NEW RELEASE you asked to know about: Some.Show.S01E01-GRP", bot.Irc.ReadLine());
		}

		[Fact]
		public void PingOrNumericTextInAUserLineIsTheUsersTrigger() {
			bot.Irc.Send(":hal!h@host PRIVMSG WelteVio :!r fax PING :now");
			Assert.Equal("PRIVMSG hal :Sorry, I don't know what you're wanting me to do.", bot.Irc.Expect("PRIVMSG hal"));
			bot.Irc.Send(":hal!h@host PRIVMSG WelteVio :!r fax :irc.test 433 x y");
			Assert.Equal("PRIVMSG hal :Sorry, I don't know what you're wanting me to do.", bot.Irc.Expect("PRIVMSG hal"));
		}
	}
}
