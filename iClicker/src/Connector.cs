/*
 * Two interchangeable channels, a serial port and a TCP listener, let a remote client drive slide
 * navigation through Form1. Each connector is used in the same order: StartServer opens the
 * channel, WaitForClient blocks until a client shakes hands and reports it to the form,
 * CommandLoop sends a READY line with the slide state and then forwards every received line to the
 * form, and SendNavResponse answers with an OK line. Form callbacks go through Invoke, so they run
 * on the thread that owns this control. Once a client is attached, read and write failures are
 * logged and reported to the form as a disconnect.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace iClicker {
    /// <summary>
    /// Carries the state written in READY and OK lines, in the order total_slide, cur_slide,
    /// file_name; for example, 12 slides at slide 3 of talk.ppt gives "OK, 12, 3, talk.ppt".
    /// </summary>
    public class SlideInfo {
        public string file_name;
        public int total_slide;
        public int cur_slide;

        public SlideInfo() {}
    }

    /// <summary>
    /// Deriving from Control lets the blocking methods, running off the UI thread, call Invoke to
    /// reach the form safely.
    /// </summary>
    public abstract class Connector : System.Windows.Forms.Control
    {
        /// <summary>
        /// Display label set by each constructor.
        /// </summary>
        public string id;
        protected Form1 parentForm;

        /// <summary>
        /// Signatures match Form1's ClientConnected, ClientDisconnected and ClientCommand handlers
        /// so those methods can be wrapped and passed to Invoke.
        /// </summary>
        protected delegate void NewClientDelegate(Connector c);
        protected delegate void DisconnectDelegate(Connector c);
        protected delegate void CommandDelegate(Connector c, string cmd);

        public abstract bool StartServer();
        public abstract void StopServer();
        public abstract void WaitForClient();

        public abstract void CommandLoop(object obj);

        public abstract void SendNavResponse(SlideInfo si);
    }

    public class Serial : Connector {
    	System.IO.Ports.SerialPort serialPort;
    	
        /// <summary>
        /// Fixed at COM3, 9600 baud, 8 data bits, no parity and one stop bit; the port stays closed
        /// until StartServer.
        /// </summary>
        public Serial(Form1 parentForm) {
        	id = "Bluetooth";
        	this.parentForm = parentForm;
            serialPort = new System.IO.Ports.SerialPort();
            serialPort.PortName =  "COM3";
            serialPort.BaudRate = 9600;
            serialPort.Parity = System.IO.Ports.Parity.None;
            serialPort.DataBits = 8;
            serialPort.StopBits = System.IO.Ports.StopBits.One;
        }

        public override bool StartServer() {
            try {
                // Closing an open port first lets StartServer be called again, since Open throws
                // on a port that is already open.
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }

                this.serialPort.Open();
                
                return true;
            }
            catch (System.Exception e)
            {
                // On failure the port stays closed and the caller learns of it only from the false
                // result.
                Logger.Log.Debug("StartServer() Socket error: " + e.Message);
                return false;
            }
        }

        public override void StopServer() {
            serialPort.Close();
        }

        public override void WaitForClient() {
            try {
                // Lines other than CONNECT are discarded; the loop ends after the handshake or
                // when a read throws, and in the latter case the form is not notified.
                while (true) {
                    String data = this.serialPort.ReadLine();
                    if (data == "CONNECT") {
                        Logger.Log.Debug("client connected");
                        serialPort.WriteLine("CONNECTED");

                        // The form is told of the client only after the CONNECTED reply has been
                        // written.
                        this.Invoke(new NewClientDelegate(parentForm.ClientConnected), new object [] {this} );
                        break;
                    }
                }
            }
            catch (System.Exception ex) {
                Logger.Log.Error("WaitForClient() Socket error: " + ex.Message);
            }
        }

        public override void CommandLoop(object obj)
        {
            SlideInfo si = (SlideInfo)obj;
            try
            {
                // The current deck size, position and file name are sent before any command is
                // read.
                serialPort.WriteLine(String.Format("READY, {0}, {1}, {2}", si.total_slide, si.cur_slide, si.file_name));

                while (true)
                {
                    string command = serialPort.ReadLine();

                    // No more text to retrieve.
                    if (command == null)
                    {
                        this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), new object[] { this } );
                        break;
                    }

                    // Each line is handed to the form unparsed; Invoke blocks this loop until the
                    // handler returns, so commands are handled one at a time in arrival order.
                    this.Invoke(new CommandDelegate(parentForm.ClientCommand), new object[] {this, command } );
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log.Error("CommandLoop() Socket error: " + ex.Message);
                // Any read error, such as the port being closed by StopServer, ends the loop and
                // is reported as a disconnect.
                this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), new object[] { this} );
            }
        }

        public override void SendNavResponse(SlideInfo si)
        {
            try
            {
                serialPort.WriteLine(String.Format("OK, {0}, {1}, {2}", si.total_slide, si.cur_slide, si.file_name));
            }
            catch (System.Exception ex)
            {
                Logger.Log.Error("SendNavResponse() Socket error: " + ex.Message);
                // A failed write is treated as a lost client.
                this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), new object [] { this} );
            }
        }
    }

    public class Network : Connector {
        /// <summary>
        /// Fixed port the listener binds on every interface; GetServerPort returns it for use
        /// alongside GetServerIPs.
        /// </summary>
        private const int LISTENER_PORT = 1725;

        private System.IO.StreamWriter streamWriter;
        private System.IO.StreamReader streamReader;
        private System.Net.Sockets.NetworkStream networkStream;
        private System.Net.Sockets.TcpListener tcpListener = null;

        private System.Net.Sockets.Socket serverSocket = null;
        private readonly object socketLock = new object();

        /// <summary>
        /// Message from the latest failure in StartServer or GetServerIPs; empty until one occurs.
        /// </summary>
        public string last_err;

        public Network(Form1 parentForm) {
        	id = "TCP/IP Server";
        	this.parentForm = parentForm;
        	last_err = "";
        }

        public override bool StartServer()
        {
            try
            {
                // Start throws if the port is already in use, which is turned into a false result
                // with last_err set.
                tcpListener = new System.Net.Sockets.TcpListener(IPAddress.Any, LISTENER_PORT);
                tcpListener.Start();

                Logger.Log.Info(String.Format("Server started: port = {0}", LISTENER_PORT));
            }
            catch (System.Exception ex) {
                last_err  = "StartServer() Socket error: " + ex.Message;
                Logger.Log.Debug(last_err);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Collects the host's non-loopback addresses as strings; a failed lookup returns null
        /// rather than an empty list.
        /// </summary>
        public System.Collections.ArrayList GetServerIPs() {
            System.Collections.ArrayList ipaddrs = new System.Collections.ArrayList();
            try {
                string strHostName = Dns.GetHostName();
                IPHostEntry hostentry = Dns.GetHostByName(strHostName);
                IPAddress[] addrs = hostentry.AddressList;
                for (int i = 0; i < addrs.Length; i++) {
                    // filter out local addresses
                    if (!IPAddress.IsLoopback(addrs[i])) {
                        ipaddrs.Add(addrs[i].ToString());
                    }
                }
            }
            catch (System.Exception ex) {
                last_err  = "GetServerInfo() Socket error: " + ex.Message;
                Logger.Log.Debug(last_err);
                return null;
            }

            return ipaddrs;
        }

        public int GetServerPort() {
            return LISTENER_PORT;
        }


        public override void WaitForClient()
        {
            try
            {
                // Blocks until one client connects; only one client socket and stream set is kept,
                // so another call replaces the previous ones.
                serverSocket = tcpListener.AcceptSocket();
                if (serverSocket.Connected)
                {
                    Logger.Log.Debug("client connected");

                    // Reader and writer share one stream, and the writer must be flushed after
                    // each line or nothing reaches the client.
                    networkStream = new NetworkStream(serverSocket);
                    streamWriter = new System.IO.StreamWriter(networkStream);
                    streamReader = new System.IO.StreamReader(networkStream);
                    streamWriter.WriteLine("CONNECTED");
                    streamWriter.Flush();
                    this.Invoke(new NewClientDelegate(parentForm.ClientConnected), new object [] {this} );
                }
            }
            catch (System.Exception ex)
            {
                // If the listener is stopped while waiting, AcceptSocket throws and only a log
                // entry results.
                Logger.Log.Error("WaitForClient() Socket error: " + ex.Message);
            }

        }

        public bool Connected() {
            // Socket.Connected reflects the last I/O operation, so this can still be true after
            // the peer has gone.
            if (serverSocket == null || !serverSocket.Connected)
                return false;
            return true;
        }

        public override void StopServer() {
            if (tcpListener != null) {
                if (Connected()) {
                    lock (socketLock) {
                        // END tells the client the server is closing before both directions are
                        // shut down and the socket is closed.
                        streamWriter.WriteLine("END");
		                streamWriter.Flush();
                        serverSocket.Shutdown(SocketShutdown.Both);
                        serverSocket.Close();
                    }
                }

                // Stopping the listener releases the port so a later StartServer can bind it
                // again.
                tcpListener.Stop();
            }
        }

        public override void CommandLoop(object obj) {
            SlideInfo si = (SlideInfo)obj;
            try {
                streamWriter.WriteLine(String.Format("READY, {0}, {1}, {2}", si.total_slide, si.cur_slide, si.file_name));
                streamWriter.Flush();

                while (true) {
                    // ReadLine returns null when the client closes its end, the normal disconnect
                    // path.
                    string command = streamReader.ReadLine();

                    // No more text to retrieve.
                    if (command == null) {
                        this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), new object[] { this } );
                        break;
                    }

                    this.Invoke(new CommandDelegate(parentForm.ClientCommand), new object[] {this, command } );
                }
            }
            catch (System.Exception ex) {
                Logger.Log.Error("CommandLoop() Socket error: " + ex.Message);
                // Errors, including the socket being closed by StopServer during a read, are also
                // reported as a disconnect.
                this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), new object[] { this} );
            }
        }

        public override void SendNavResponse(SlideInfo si) {
            try {
                // Flushing sends the reply at once instead of leaving it buffered in the writer.
                streamWriter.WriteLine(String.Format("OK, {0}, {1}, {2}", si.total_slide, si.cur_slide, si.file_name));
                streamWriter.Flush();
            }
            catch (System.Exception ex) {
                Logger.Log.Error("SendNavResponse() Socket error: " + ex.Message);
                this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), new object [] { this} );
            }
        }
    }
}
