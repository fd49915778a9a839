/*
 * Searches megastore for releases. An exact name match is reported on its own, with its date and
 * age. Otherwise the search words become a LIKE pattern, or an RLIKE regex when !r is given,
 * optionally limited to the section named after !s. The newest 25 hits are then packed into at
 * most two messages of about 1024 characters each.
 */
using System;
using System.Collections;

namespace WelteVio.triggers {
    public class Pre : Trigger {
        public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
            db.mysql.Database database = new db.mysql.Database();
            string found = "";
            string extra = "";
            string maybeFound = "";
            DateTime time = new DateTime();
            TimeSpan age = new TimeSpan();

            // This check comes before argument validation, so an empty query with the database
            // down still gets the database message.
            if (!database.isLive()) {
                managers.messages.Messages.SendMsg(nick, chan, "Sorry, I'm currently unable to connect to my database. A message has been delivered to my administrator with this information. Check back later.", type);
                return;
            }

            if (args == null || args.Length == 0) {
                managers.messages.Messages.SendMsg(nick, chan, "Syntax: " + main.preCmd + "pre <string>", type);
                return;
            }

            // let's first check to see if an exact match happens
            ArrayList qRes = database.runQuery("SELECT * FROM megastore WHERE `release`='" + Escape(args) + "'");
            // Columns are used by position: 0 is the release name, 1 is the Unix time in seconds,
            // and 3 is printed in parentheses. This reply uses the overload without a channel.
            if (qRes.Count > 0) {
                qRes = (ArrayList)qRes[0];
                DateTime epoch = new DateTime(1970, 1, 1);
                time = epoch.AddSeconds(Convert.ToInt32(qRes[1]));

                age = DateTime.UtcNow - time;

                managers.messages.Messages.SendMsg(nick, "Exact match found:\n(" + qRes[3] + ") :: " + qRes[0] +
                    " (" + time.Month + "." + time.Day + "." + time.Year + " " + time.TimeOfDay +
                    " GMT)-(" + age.Days + "d " + age.Hours + "h " + age.Minutes + "m " + age.Seconds + "s ago)\n", type);
                return;
            }


            // No exact match found, so let's see what we can find containing words...

            bool QUOTED = false;
            bool REGEX = false;
            ArrayList sections = new ArrayList();
            // The token !s marks the next token as a section, !r switches to regex, and every
            // other token is a search word. For example, 'foo bar !s MP3' gives found 'foo bar '
            // and section MP3. Only the first section is used, and a trailing !s is ignored.
            string[] tokens = args.Split(' ');
            foreach (string token in tokens) {
                if (QUOTED == true) { // word after !s, it is a section
                    sections.Add(token);
                    QUOTED = false;
                    continue;
                }

                if (token == "!s")
                    QUOTED = true;
                else if (token == "!r")
                    REGEX = true;
                else
                    found += token + " ";
            }

            // A query made only of flags, such as !r, leaves no words and gets the syntax reply.
            if (found.Trim().Length == 0) {
                managers.messages.Messages.SendMsg(nick, chan, "Syntax: " + main.preCmd + "pre <string>", type);
                return;
            }

            // LIKE mode turns spaces and * into %, so 'foo bar*' becomes %foo%bar%%. Regex mode
            // joins the words with .*, so 'foo bar' becomes foo.*bar.
            if (!REGEX)
                found = "%" + found.Trim().Replace(' ', '%').Replace('*', '%') + "%";
            else
                found = found.Trim().Replace(" ", ".*");
			
            // Prefixing R turns LIKE into MySQL's RLIKE regular-expression match.
            string sqlQuery = "SELECT * FROM megastore WHERE `release` " + ((REGEX) ? "R" : "") + "LIKE '" + Escape(found) + "'";
            if (sections.Count > 0)
                sqlQuery += " AND section='" + Escape((string)sections[0]) + "'";

            sqlQuery += " ORDER BY time DESC LIMIT 25";

            int numResults = 0;

            ArrayList results = database.runQuery(sqlQuery);
            foreach (ArrayList r in results) {
                DateTime epoch = new DateTime(1970, 1, 1);
                time = epoch.AddSeconds(Convert.ToInt32(r[1]));

                age = DateTime.UtcNow - time;

                string releaseMessage = "(" + r[3] + ") :: " + r[0] + " (" + time.Month +
                    "." + time.Day + "." + time.Year + " " + time.TimeOfDay + " GMT)-(" + age.Days +
                    "d " + age.Hours + "h " + age.Minutes + "m " + age.Seconds + "s ago)\n";

                // Rows fill the first message up to 1024 characters and then spill into a second
                // message of the same size; the first row that fits in neither ends the loop. With
                // 100-character rows, rows 1 to 10 fill the first message, rows 11 to 20 the
                // second, and row 21 stops the loop, so 20 rows are shown.
                if (maybeFound.Length + releaseMessage.Length <= 1024) {
                    maybeFound += releaseMessage;
                    ++numResults;
                } else if (extra.Length + releaseMessage.Length > 1024) break;
                else {
                    extra += releaseMessage;
                    ++numResults;
                }
            }

            if (numResults == 0) {
                managers.messages.Messages.SendMsg(nick, chan, "No matches found for '" + args + "'", type);
                return;
            }

            // The total reads 25+ when the LIMIT was reached, because the real count is then
            // unknown. numResults can be lower than the total when the size caps cut rows off.
            managers.messages.Messages.SendMsg(nick, chan, "Showing " + numResults + " release" + ((numResults == 1) ? "" : "s") +
                " (of " + ((results.Count == 25) ? "25+" : Convert.ToString(results.Count)) + " total) matching '" + args +
                "':\n" + maybeFound.TrimEnd('\n'), type);

            // The leading newline makes the IRC paths send an empty line before the overflow rows.
            if (extra.Length > 0)
                managers.messages.Messages.SendMsg(nick, chan, "\n" + extra.TrimEnd('\n'), type);
        }

        /// <summary>
        /// Same escaping as in Checks: backslashes and single quotes are doubled for the quoted SQL
        /// literal.
        /// </summary>
        private static string Escape(string value) {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
