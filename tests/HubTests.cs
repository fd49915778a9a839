using System.IO;
using Xunit;

namespace WelteVio.Tests {
	// eggdrop and custom (XOR-encrypted) bots on the hub, port 1115
	public class HubTests : IClassFixture<Bot> {
		private Bot bot;
		public HubTests(Bot bot) { this.bot = bot; }

		[Fact]
		public void EggdropLogsInAndAWrongPasswordIsRefused() {
			Peer egg = bot.Eggdrop("egg1", "secret", 0);
			bot.Irc.Expect("PRIVMSG #syvinia :egg1 connected from 127.0.0.1. Type: Eggdrop");
			egg.Send("pi");
			Assert.Equal("po", egg.ReadLine());

			File.WriteAllText(bot.UserFile("egg2"), "egg2:right\n0\n");
			Peer bad = Peer.Hub();
			bad.Send("egg2");
			bad.Expect("passreq");
			bad.Send("wrong");
			bad.Expect("badpass");
			Assert.True(bad.Closed());
			bot.Irc.Expect("PRIVMSG #syvinia :egg2 rejected: Bad Password");
			bot.Irc.Expect("PRIVMSG #syvinia :egg2 disconnected/timed out");
		}

		[Fact]
		public void CustomBotRegistersIsRefusedOnAWrongPasswordAndGhostsItsOldLogin() {
			File.Delete(bot.UserFile("cust1"));
			Peer cust = bot.Custom("cust1:pw1");
			Assert.Equal("Thank goodness. Screw eggdrops :P", Bot.Decrypt(cust.ReadChunk()));
			Assert.Equal("cust1:pw1\n0\n", File.ReadAllText(bot.UserFile("cust1")));

			Peer again = bot.Custom("cust1:pw1");
			Assert.True(cust.Closed());

			File.WriteAllText(bot.UserFile("cust2"), "cust2:right\n0\n");
			Peer bad = bot.Custom("cust2:nope");
			Assert.Equal("Wrong password. Disconnecting.", Bot.Decrypt(bad.ReadChunk()));
			Assert.True(bad.Closed());
			Assert.Equal("cust2:nope", File.ReadAllText(bot.UserFile("badpass")));
		}

		[Fact]
		public void AnnouncementsGoByReceivesAndAddpreIsStoredOnce() {
			Bot.Sql("DELETE FROM syvinia WHERE added='Relay.Test-GRP'");
			Peer addpre = bot.Eggdrop("getsaddpre", "p", 1);
			Peer sitepre = bot.Eggdrop("getssitepre", "p", 2);
			Peer sender = bot.Eggdrop("sender", "p", 31);

			sender.Send("c sender A !addpre Relay.Test-GRP TV");
			Assert.Equal("c WelteVio A !addpre Relay.Test-GRP TV", addpre.ReadLine());
			sender.Send("c sender A !addpre Relay.Test-GRP TV");
			// the hub reads what has come every quarter of a second and takes one line of it: wait until it has read the second one
			bot.WaitForLog("[sender] c sender A !addpre Relay.Test-GRP TV", 2);
			sender.Send("c sender A !sitepre Site.Test-GRP");
			Assert.Equal("c WelteVio A !sitepre Site.Test-GRP", sitepre.ReadLine());

			addpre.Send("pi");
			Assert.Equal("po", addpre.ReadLine());
			Assert.Equal(1L, Bot.Sql("SELECT COUNT(*) FROM syvinia WHERE added='Relay.Test-GRP' AND adder='sender'"));
		}
	}
}
