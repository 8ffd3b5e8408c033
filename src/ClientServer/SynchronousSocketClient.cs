/*
 * Sends text commands over TCP port 11000 and answers them. CallServer resolves the host and sends
 * the command followed by "<EOF>". It then reads until the server closes the connection.
 * SynchronousSocketServer runs a blocking accept loop, either on the calling thread or on a new
 * thread. For each connection it reads up to "<EOF>", hands the text to a
 * ZertifikatdienstInterface implementation chosen by the command prefix, and writes the result
 * back before closing. ServerCall subscribers see status text and each raw request. The static
 * data field holds the current request and is shared by every server instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Registrierkassa.ClientServer
{
    public class SynchronousSocketClient
    {
        /// <summary>
        /// Returns the whole reply as text, or null if resolving, connecting, sending or receiving
        /// throws. Each exception is only written to the console. The reply counts as complete only
        /// once the server shuts the connection down, so a server that keeps it open leaves this
        /// call blocked.
        /// </summary>
        public static string CallServer(string hostnameServer, string command)
        {
            // Data buffer for incoming data.
            byte[] bytes = new byte[1024];

            // Connect to a remote device.
            try
            {
                IPHostEntry ipHostInfo = Dns.Resolve(hostnameServer);
                IPAddress ipAddress = ipHostInfo.AddressList[0];
                // Port 11000 must match the port StartListening binds on the server side.
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, 11000);

                // Create a TCP/IP  socket.
                Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // Connect the socket to the remote endpoint. Catch any errors.
                try
                {
                    sender.Connect(remoteEP);

                    Console.WriteLine("Socket connected to {0}",
                        sender.RemoteEndPoint.ToString());

                    // Encode the data string into a byte array.
                    byte[] msg = Encoding.ASCII.GetBytes(command + "<EOF>");

                    // Send the data through the socket.
                    sender.Send(msg);

                    // Receive the response from the remote device, up to the server closing the connection.
                    int bytesRec;
                    String data = "";
                    // Each chunk of up to 1024 bytes is decoded on its own. This is harmless here
                    // because ASCII uses one byte per character, so no character can be split
                    // across two chunks.
                    while ((bytesRec = sender.Receive(bytes)) > 0)
                        data += Encoding.ASCII.GetString(bytes, 0, bytesRec);

                    // Echo the response to the console.
                    Console.WriteLine("Echoed test = {0}", data);

                    // Shutdown runs before the finally block's Close, so both directions are ended
                    // before the socket is released.
                    sender.Shutdown(SocketShutdown.Both);

                    return data;

                }
                catch (ArgumentNullException ane)
                {
                    Console.WriteLine("ArgumentNullException : {0}", ane.ToString());
                }
                catch (SocketException se)
                {
                    Console.WriteLine("SocketException : {0}", se.ToString());
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unexpected exception : {0}", e.ToString());
                }
                finally
                {
                    // Runs on the success path as well, after the return value has been taken.
                    sender.Close();
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            // Reached only after one of the catch blocks has handled an exception.
            return null;
        }
    }

    /// <summary>
    /// Carries a line of text to ServerCall subscribers: a status message, a raw request or "Exit".
    /// It is read back through GetCall.
    /// </summary>
    public class ServerCallEventArgs : EventArgs
    {

        private string call;
        public ServerCallEventArgs(string call)
        {
            this.call = call;
        }

        internal string GetCall()
        {
            return call;
        }
    }
    public class SynchronousSocketServer
    {

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("Registrierkassa");

        /// <summary>
        /// Raised on the listener thread, so handlers run there and not on the thread that called
        /// Start. Because the event is declared as a plain EventHandler, subscribers must cast the
        /// args to ServerCallEventArgs.
        /// </summary>
        public event EventHandler ServerCall;
        protected virtual void OnServerCall(EventArgs e)
        {
            ServerCall?.Invoke(this, e);
        }
        // Incoming data from the client.
        public static string data = null;
        /// <summary>
        /// Read only once, when StartListening picks its service. StartDummyServer sets it before
        /// starting the thread so the new thread sees true.
        /// </summary>
        bool useOnlyTestZertifikatdienst = false;
        /// <summary>
        /// Runs the listener on a new thread that uses ZertifikatdienstTestOnly for both command
        /// families. Start does the same with ZertifikatdienstSecureCard, and each call starts
        /// another thread that binds the same endpoint.
        /// </summary>
        internal void StartDummyServer()
        {
            useOnlyTestZertifikatdienst = true;
            System.Threading.Thread t = new System.Threading.Thread(StartListening);
            t.Start();
        }
        public void Start()
        {
            System.Threading.Thread t = new System.Threading.Thread(StartListening);
            t.Start();
        }

        /// <summary>
        /// Blocks in the accept loop and leaves it only when Bind, Listen or Accept throws. Errors
        /// in a single connection are caught inside the loop, so they do not end it.
        /// </summary>
        public void StartListening()
        {
            ZertifikatdienstInterface dienst;
            if (useOnlyTestZertifikatdienst)
                dienst = new ZertifikatdienstTestOnly();
            else
                dienst = new ZertifikatdienstSecureCard();
            // Commands with the ZertifikatdienstServerTest prefix always go to this test instance,
            // whatever mode the server was started in.
            ZertifikatdienstInterface testDienst = new ZertifikatdienstTestOnly();

            // Data buffer for incoming data.
            byte[] bytes = new Byte[1024];
            // Listens on the address of the server name that the clients are given (ZertifikatdienstServerName).
            IPHostEntry ipHostInfo = Dns.Resolve(Properties.Settings.Default.ZertifikatdienstServerName);
            IPAddress ipAddress = ipHostInfo.AddressList[0];
            IPEndPoint localEndPoint = new IPEndPoint(ipAddress, 11000);

            // Create a TCP/IP socket.
            Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Bind the socket to the local endpoint and listen for incoming connections.
            try
            {
                listener.Bind(localEndPoint);
                // Up to 10 connections may wait in the queue while one is being handled.
                listener.Listen(10);

                // Start listening for connections.
                while (true)
                {
                    OnServerCall(new ServerCallEventArgs("Waiting for a connection..."));
                    Console.WriteLine("Waiting for a connection...");
                    // Program is suspended while waiting for an incoming connection.
                    Socket handler = listener.Accept();  // for first call an handler needs to be created
                    // The field is reset for every connection. Because it is static, a second
                    // server instance running on another thread writes to the same field.
                    data = null;
                    // A connection that breaks off ends only that connection, not the server.
                    try
                    {
                        // An incoming connection needs to be processed.
                        // Read first characters available - like telnet
                        while (true)
                        {
                            // The loop stops when Receive returns 0 (the client closed) or when
                            // the accumulated text contains "<EOF>". Because the search covers the
                            // whole string, a marker split across chunks, such as "<EO" followed
                            // by "F>", is still found.
                            bytes = new Byte[1024];
                            int bytesRec = handler.Receive(bytes);
                            data += Encoding.ASCII.GetString(bytes, 0, bytesRec);
                            if (bytesRec == 0 || data.IndexOf("<EOF>") > -1)
                            {
                                break;
                            }
                        }

                        Console.WriteLine("Text received : {0}", data);
                        // Handlers receive the request text still carrying its command prefix and
                        // "<EOF>".
                        OnServerCall(new ServerCallEventArgs(data));
                        // Zertifizierungsdienst
                        String sResult = "";
                        try
                        {
                            // Matching uses Contains, not a prefix check. For example,
                            // "ZertifikatdienstSecureCard:Signiere:abc<EOF>" has every copy of the
                            // command text and of "<EOF>" removed, so Signiere receives "abc".
                            if (data.Contains(cmd_ZertifikatdienstSecureCard_Signiere))
                            {
                                string s = data.Replace(cmd_ZertifikatdienstSecureCard_Signiere, "");
                                s = s.Replace("<EOF>", "");
                                sResult = dienst.Signiere(s);
                            }
                            else if (data.Contains(cmd_ZertifikatdienstSecureCard_GetSignaturzertifikatSeriennummer))
                            {
                                sResult = dienst.GetSignaturzertifikatSeriennummer();
                            }

                            // This if block is independent of the one above. A request matching
                            // neither family leaves sResult as "", so the client gets back an
                            // empty string rather than null.
                            if (data.Contains(cmd_ZertifikatdienstServerTest_Signiere))
                            {
                                string s = data.Replace(cmd_ZertifikatdienstServerTest_Signiere, "");
                                s = s.Replace("<EOF>", "");
                                sResult = testDienst.Signiere(s);
                            }
                            else if (data.Contains(cmd_ZertifikatdienstServerTest_GetSignaturzertifikatSeriennummer))
                            {
                                sResult = testDienst.GetSignaturzertifikatSeriennummer();
                            }

                        }
                        catch (Exception e)
                        {
                            // Only the message is logged. The reply is still sent, carrying
                            // whatever sResult held before the exception.
                            logger.Error("Error in SynchronousSocketServer " + e.Message);       
                        }
                        // Reply
                        byte[] msg = Encoding.ASCII.GetBytes(sResult);
                        handler.Send(msg);

                        // Shutting down is what ends the client's receive loop, so it has to
                        // follow the Send.
                        handler.Shutdown(SocketShutdown.Both);
                        handler.Close();
                    }
                    catch (SocketException e)
                    {
                        // Only this connection is closed. The accept loop goes on to the next
                        // client.
                        logger.Error("Verbindung abgebrochen in SynchronousSocketServer " + e.Message);
                        handler.Close();
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            listener.Close();

            OnServerCall(new ServerCallEventArgs("Exit"));
            // Blocks until console input arrives, so the method returns only after that.
            Console.Read();
        }

        /// <summary>
        /// Each request sent by a client begins with one of these prefixes, with any argument after
        /// it. The SecureCard pair goes to the service chosen at startup, and the ServerTest pair
        /// goes to testDienst.
        /// </summary>
        public const string cmd_ZertifikatdienstSecureCard_GetSignaturzertifikatSeriennummer = "ZertifikatdienstSecureCard:GetSignaturzertifikatSeriennummer:";
        public const string cmd_ZertifikatdienstSecureCard_Signiere = "ZertifikatdienstSecureCard:Signiere:";
        public const string cmd_ZertifikatdienstServerTest_GetSignaturzertifikatSeriennummer = "ZertifikatdienstServerTest:GetSignaturzertifikatSeriennummer:";
        public const string cmd_ZertifikatdienstServerTest_Signiere = "ZertifikatdienstServerTest:Signiere:";

        public SynchronousSocketServer()
        {

        }

        /// <summary>
        /// Runs the listener on the calling thread with ZertifikatdienstSecureCard. It returns 0
        /// only after the accept loop has ended.
        /// </summary>
        public static int Main(String[] args)
        {
            SynchronousSocketServer ss = new SynchronousSocketServer();
            ss.StartListening();
            return 0;
        }
    }
}
