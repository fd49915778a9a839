/*
 * Runs a telnet command console. The constructor starts a thread that polls a listener and accepts
 * sockets, rejecting them when the connection limit is reached. Otherwise it counts and records
 * each client, then starts a thread for it. That thread assembles input lines, and any line whose
 * first word begins with the configured prefix goes to botCmds.processCommand along with the
 * remaining words. Clients leave through logOut, a read failure or server shutdown, and Clients
 * and Connected are static and shared by all these threads.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Collections;

namespace WelteVio.telnet {
    public class Server {
        private connection.Listener server = null;
        /// <summary>
        /// Hand-off slot: the accept loop stores each new client here, and the thread it then
        /// starts reads the client at its very first line.
        /// </summary>
        private Client client = null;
        /// <summary>
        /// Convert.ToInt16 means the port and the limit must fit a signed 16-bit value; a port
        /// above 32767 throws while the server is being constructed.
        /// </summary>
        private int Port = Convert.ToInt16(WelteVio.main.config.telnetPort);
        /// <summary>
        /// A negative limit disables the check in StartServer, and zero rejects every connection.
        /// </summary>
        private int MaxConnections = Convert.ToInt16(WelteVio.main.config.telnetMaxConnections);
        /// <summary>
        /// Counts the clients that hold a slot. It is raised on accept and lowered once per client,
        /// either in logOut or when the client's thread ends while it is still in Connected.
        /// </summary>
        private static int Clients = 0;
        private static string Prefix = "[TELNET]";
        /// <summary>
        /// Synchronized because the accept thread, the client threads, logOut and sendToAll all
        /// touch it; loops go over ToArray snapshots.
        /// </summary>
        private static ArrayList Connected = ArrayList.Synchronized(new ArrayList());
        public static string preCmd = WelteVio.main.config.telnetPreCmd;

        public Thread serverThread = null;
        public Server() {
            serverThread = new Thread(new ThreadStart(this.StartServer));
            serverThread.Name = "Telnet Server Thread";
            serverThread.Start();
        }
        private void StartServer() {
            try {
                Logger.Log(Prefix, "Starting telnet server on port " + Port);
				
                try {
                    server = new connection.Listener(Port);
                    server.Open();
                } catch (Exception) {
                    Logger.Log(Prefix, "Unable to bind server port (" + Port + "). Aborted.");
                    return;
                }
				
				Logger.Log(Prefix, "Server started on " + server.IPEndpoint);

                // Polls Pending every 250 ms rather than blocking in AcceptSocket, so the loop
                // rechecks isOpen and ends soon after the listener is closed.
                while(server.isOpen()) {
                    if(server.Pending) {
						Logger.Log(Prefix, "Accepting pending connection...");
						
                        client = new Client(server.AcceptSocket());
						
                        // Clients is tested for equality with the limit; a rejected socket is
                        // closed before it is counted or added to Connected.
                        if(MaxConnections >= 0 && Clients == MaxConnections) {
                            Logger.Log(Prefix, "Client attempted connection from " + client + ". Rejected (max connections).");
                            client.sendString("Sorry, maximum connections reached. Goodbye.");
                            client.Close();
                            continue;
                        }

                        Logger.Log(Prefix, "Client connected from " + client);
                        Clients++;
                        Connected.Add(client);

                        Thread ccThread = new Thread(new ThreadStart(this.ClientConnected));
                        ccThread.Name = "Client connectivity thread";
                        ccThread.Start();
                    }
                    System.Threading.Thread.Sleep(250);
                }
            } catch (SocketException) {
                // in the event of abort(), socket gets severed
            } catch (ThreadAbortException) {
                // recieved when server is closed
            } catch (System.Exception e) {
                // Any other failure ends the accept thread after logging, while socket and abort
                // exceptions raised during shutdown end it silently.
                Logger.Log(Prefix, "--EXCEPTION-- Server: Socket Connect Error.\r\n" + e.Message + "\r\nPossible Cause: Server Already running. Check the tasklist for running processes.");
            }
        }
        private void ClientConnected() {
            // Copies the shared field into a local at once; everything after this uses only the
            // local.
            Client client = this.client;
            // Collects characters between line ends, for clients that send one keystroke per
            // chunk.
            string prevLine = "";

            bool removeBS;
			
            try {
                client.sendString("hey, what's up?\n\r> ");

                while(client.isOpen()) {
                    if(client.hasData()) {
                        string buffer = client.getPendingData();
                        // removeBS is true once a complete line is in buffer. A chunk that is only
                        // a line end releases prevLine; for example, the chunks p, r, e and then
                        // \r\n give the line pre. A lone backspace chunk removes the last
                        // collected character. Any other chunk is appended, and if the collected
                        // text now ends in \n it is taken whole, with the line end trimmed.
                        switch(buffer) {
                            case "\n":
                            case "\r":
                            case "\n\r":
                            case "\r\n":
                                buffer = prevLine;
                                prevLine = "";
                                removeBS = true;
                                break;
                            case "\b":
                                prevLine = prevLine.Substring(0, System.Math.Max(0, prevLine.Length - 1));
                                removeBS = false;
                                break;
                            default:
                                prevLine += buffer;
                                removeBS = prevLine.EndsWith("\n"); // a whole line at once (line-mode telnet, nc)
                                if(removeBS) {
                                    buffer = prevLine.TrimEnd('\r', '\n');
                                    prevLine = "";
                                }
                                break;
                        }

                        if(removeBS) {
                            Logger.Log(Prefix, "Input received from '" + client + "': " + buffer);
                            string[] args = null;
                            // Splits on single spaces, so doubled spaces give empty tokens. Every
                            // token equal to the command word is skipped, so a repeated command
                            // word leaves trailing null slots: '.x .x y' gives cmdArgs [y, null].
                            args = buffer.Split(new Char[] { ' ' });
                            string cmd = args[0]; // do tuple stuff (split and strip)
                            int i = 0;
                            string[] cmdArgs = new string[args.Length - 1];
                            foreach(string arg in args) {
                                if(arg == cmd)
                                    continue;
                                cmdArgs[i++] = arg;
                            }
                            // Lines without the prefix are logged and then ignored. Replace
                            // removes every occurrence of the prefix from the word, not only the
                            // leading one.
                            if(cmd.StartsWith(preCmd)) {
                                WelteVio.main.botCmds.processCommand(cmd.Replace(preCmd, ""), cmdArgs, client);
							}
						}
                    } else if(client.ready() && !client.hasData())
                        break; // readable with nothing to read: the client has gone
                    else
                        Thread.Sleep(100);
                }
            } catch (Exception e) {
                Logger.Log(Prefix, "Client had a boo-boo. dropping: " + e.Message);
            }
            if(Connected.Contains(client)) { // not yet logged out: free its slot
                Clients--;
                Connected.Remove(client);
            }
            client.Close();
        }

        public void Close() {
            Logger.Log(Prefix, "Closing telnet server...");
            // Shutdown runs on its own thread because CloseThread joins the server thread, and
            // that join would otherwise block the caller until the accept loop notices the closed
            // listener.
            Thread closeThread = new Thread(new ThreadStart(this.CloseThread));
            closeThread.Name = "Close Telnet Server Thread";
            closeThread.Start();
        }

        private void CloseThread() {
            // Clients are closed from a snapshot. Their threads then find them missing from
            // Connected and skip the decrement.
            foreach(Client c in Connected.ToArray()) {
                c.sendString("Server has been shut down. Goodbye.");
                c.Close();
            }
            Connected.Clear();
            Logger.Log(Prefix, "All clients disconnected.");
            // Closing the listener ends the polling loop, and Join then waits for that loop to
            // finish.
            server.Close();
            serverThread.Join();
            Logger.Log(Prefix, "Telnet server closed.");
        }
        public static void sendToAll(string msg) {
            foreach(Client client in Connected.ToArray()) {
                if(client.isOpen())
                    client.sendString(msg);
            }
        }
        /// <summary>
        /// Called while the client is still in Connected, so its own thread later finds it missing
        /// and does not decrement Clients a second time. The client is removed before the
        /// broadcast, so it does not receive its own quit notice.
        /// </summary>
        public static void logOut(Client user) {
            Logger.Log(Prefix, "Client '" + user + "' disconnected");
            Clients--;

            Connected.Remove(user);
            sendToAll("Client '" + user + "' quit.\r\n");
            user.sendString("quit cmd received\n\r");
            user.Close();
            user = null;
        }
    }
}
