using System.IO;
using Xunit;

namespace WelteVio.Tests {
	// eggdrop and custom (XOR-encrypted) bots on the hub, port 1115
	public class HubTests : IClassFixture<Bot> {
		/// <summary>
		/// One bot is shared by every test in this class, so each test uses its own user names.
		/// </summary>
		private Bot bot;
		public HubTests(Bot bot) { this.bot = bot; }

		[Fact]
		public void EggdropLogsInAndAWrongPasswordIsRefused() {
			Peer egg = bot.Eggdrop("egg1", "secret", 0);
			bot.Irc.Expect("PRIVMSG #syvinia :egg1 connected from 127.0.0.1. Type: Eggdrop");
			egg.Send("pi");
			Assert.Equal("po", egg.ReadLine());
			bot.WaitForLog("[egg1] pi");
			// The password must never reach the bot's log.
			lock(bot.Log) Assert.DoesNotContain(bot.Log, l => l.Contains("secret"));

			// The user file exists before login, so only the password is wrong.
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
			// With no user file, cust1 registers as new and the hub writes its file with receives
			// 0.
			File.Delete(bot.UserFile("cust1"));
			Peer cust = bot.Custom("cust1:pw1");
			Assert.Equal("Thank goodness. Screw eggdrops :P", Bot.Decrypt(cust.ReadChunk()));
			Assert.Equal("cust1:pw1\n0\n", File.ReadAllText(bot.UserFile("cust1")));
			bot.WaitForLog("[_newconn_] cust1");
			lock(bot.Log) Assert.DoesNotContain(bot.Log, l => l.Contains("cust1:pw1"));

			// A second login under the same name closes the first connection.
			Peer again = bot.Custom("cust1:pw1");
			Assert.True(cust.Closed());

			File.WriteAllText(bot.UserFile("cust2"), "cust2:right\n0\n");
			Peer bad = bot.Custom("cust2:nope");
			Assert.Equal("Wrong password. Disconnecting.", Bot.Decrypt(bad.ReadChunk()));
			Assert.True(bad.Closed());
			// The refused name and password are written to the "badpass" file.
			Assert.Equal("cust2:nope", File.ReadAllText(bot.UserFile("badpass")));
		}

		[Fact]
		public void AnnouncementsGoByReceivesAndAddpreIsStoredOnce() {
			// Clears rows from earlier runs, so the count below starts from zero.
			Bot.Sql("DELETE FROM syvinia WHERE added='Relay.Test-GRP'");
			// Receives 1 gets only !addpre and 2 only !sitepre, as the reads below show.
			Peer addpre = bot.Eggdrop("getsaddpre", "p", 1);
			Peer sitepre = bot.Eggdrop("getssitepre", "p", 2);
			Peer sender = bot.Eggdrop("sender", "p", 31);
			// two bots connecting at once, still logging in while the others announce
			Peer late = Peer.Connect(1115), later = Peer.Connect(1115);
			late.Expect("Please enter your nickname.");
			later.Expect("Please enter your nickname.");

			// no release, no section (a space after the release), then a completed one: none goes out
			sender.Send("c sender A !addpre");
			bot.WaitForLog("[sender] c sender A !addpre");
			sender.Send("c sender A !addpre Half.Test-GRP ");
			bot.WaitForLog("[sender] c sender A !addpre Half.Test-GRP");
			sender.Send("c sender A !addpre Done.Test-GRP TV 1 2 1");
			bot.WaitForLog("[sender] c sender A !addpre Done.Test-GRP");
			sender.Send("c sender A !addpre Relay.Test-GRP TV");
			// Relays go out under the hub's own nick, WelteVio.
			Assert.Equal("c WelteVio A !addpre Relay.Test-GRP TV", addpre.ReadLine());
			sender.Send("c sender A !addpre Relay.Test-GRP TV");
			// the hub reads what has come every quarter of a second and takes one line of it: wait until it has read the second one
			bot.WaitForLog("[sender] c sender A !addpre Relay.Test-GRP TV", 2);
			sender.Send("c sender A !sitepre Site.Test-GRP");
			Assert.Equal("c WelteVio A !sitepre Site.Test-GRP", sitepre.ReadLine());

			// The ping round trip shows nothing else was queued for addpre: the repeated
			// announcement was not relayed.
			addpre.Send("pi");
			Assert.Equal("po", addpre.ReadLine());
			// Announced twice, stored once.
			Assert.Equal(1L, Bot.Sql("SELECT COUNT(*) FROM syvinia WHERE added='Relay.Test-GRP' AND adder='sender'"));

			// lines longer than the key, to and from a custom bot
			File.WriteAllText(bot.UserFile("custsite"), "custsite:p\n2\n");
			Peer cust = bot.Custom("custsite:p");
			Assert.Equal("Thank goodness. Screw eggdrops :P", Bot.Decrypt(cust.ReadChunk()));
			// 5 + 600 + 4 = 609 characters, longer than the key, so the key repeats in both
			// directions.
			string rls = "Long." + new string('X', 600) + "-GRP";
			cust.Send("+OK " + Bot.Crypt("c custsite A !sitepre " + rls));
			Assert.Equal("c WelteVio A !sitepre " + rls, sitepre.ReadLine());
			sender.Send("c sender A !sitepre " + rls + "2");
			Assert.Equal("c WelteVio A !sitepre " + rls + "2", Bot.Decrypt(cust.ReadChunk()));
		}
	}
}
