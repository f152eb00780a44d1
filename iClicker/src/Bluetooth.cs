/*
 * Serves one Bluetooth client over a line-based text protocol. StartServer makes the radio
 * discoverable and listens on a fixed service GUID. WaitForClient blocks until a device connects,
 * and then CommandLoop reads commands until the stream ends. These calls must come in that order,
 * because the reader and writer fields are only created in WaitForClient. The server sends
 * CONNECTED, READY and OK lines carrying slide counts and the file name, and END on shutdown; each
 * incoming line, and each connect or disconnect, is passed to the parent form through Invoke.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Drawing.Imaging;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace iClicker
{
    public class Bluetooth : Connector
    {
        /// <summary>
        /// Set in StartServer; StopServer does nothing while it is still null.
        /// </summary>
        private BluetoothListener btListener;
        private BluetoothClient btClient;

        /// <summary>
        /// All three are set only in WaitForClient and wrap one NetworkStream; CommandLoop,
        /// SendNavResponse and StopServer use them and assume a client has already been accepted.
        /// </summary>
        private StreamWriter streamWriter;
        private StreamReader streamReader;
        private NetworkStream networkStream;

        /// <summary>
        /// Service id the listener advertises; a client has to connect with this same value.
        /// </summary>
        private System.Guid guid;
        /// <summary>
        /// Holds the message of the latest StartServer failure for the caller to show; stays empty
        /// until one occurs.
        /// </summary>
        public string last_err;

        public Bluetooth(Form1 parentForm)
        {
            this.id = "Bluetooth";
            this.parentForm = parentForm;
            this.last_err = "";
            this.guid = new Guid("{E075D486-E23D-4887-8AF5-DAA1F6A5B172}");
        }

        public override bool StartServer()
        {
            // Each failing step stores a message in last_err, logs it at Debug level and returns
            // false, so a false result always comes with a reason in last_err.
            if (!BluetoothRadio.IsSupported)
            {
                last_err = "Bluetooth device not found or not supported.";
                Logger.Log.Debug(last_err);
                return false;
            }
            try
            {
                // A radio that refuses the switch to discoverable ends startup here, before any
                // listener is created.
                BluetoothRadio.PrimaryRadio.Mode = RadioMode.Discoverable;
            }
            catch (Exception)
            {
                last_err = "Cannot turn on your Bluetooth.  Please turn it on manually.";
                Logger.Log.Debug(last_err);
                return false;
            }
            try
            {
                this.btListener = new BluetoothListener(guid);
                this.btListener.Start();

                Logger.Log.Info(string.Format("BT Server started: guid = {0}", guid.ToString()));
            }
            catch (Exception ae)
            {
                last_err = "BT StartServer() Socket error: " + ae.Message;
                Logger.Log.Debug(last_err);
                return false;
            }

            return true;
        }

        public override void WaitForClient()
        {
            try
            {
                // Blocks until a device connects on the service GUID; if StartServer did not
                // succeed, btListener may be null and the exception is only logged.
                this.btClient = btListener.AcceptBluetoothClient();

                if (btClient.Connected)
                {
                    Logger.Log.Debug("client connected");

                    networkStream = btClient.GetStream();
                    streamWriter = new StreamWriter(networkStream);
                    streamReader = new StreamReader(networkStream);

                    /* Indicate to client that it is successfully connected */
                    streamWriter.WriteLine("CONNECTED");
                    // StreamWriter buffers its output, so without this Flush the client would not
                    // receive CONNECTED.
                    streamWriter.Flush();

                    /* Raise event */
                    this.Invoke(new NewClientDelegate(parentForm.ClientConnected), this);
                }
            }
            catch (Exception ae)
            {
                // On failure no connected event is raised, so the form never hears of this
                // attempt.
                Logger.Log.Error("BT WaitForClient() Socket error: " + ae.Message);
            }
        }

        public bool Connected()
        {
            // False both before any client has been accepted and after the link has dropped.
            if (btClient == null || !btClient.Connected)
                return false;
            return true;
        }

        public override void StopServer()
        {
            if (btListener != null)
            {
                if (Connected())
                {
                    /* client will receive exception and terminate connection if server terminate port connection without proper command */
                    streamWriter.WriteLine("END");
                    streamWriter.Flush();
                    btClient.Close();
                }
                btListener.Stop();
            }
        }

        public override void CommandLoop(object obj)
        {
            // The cast is outside the try block, so an argument that is not a SlideInfo throws out
            // of the method instead of being logged.
            SlideInfo si = (SlideInfo)obj;

            try
            {
                // For example, 12 slides showing slide 1 of talk.pptx sends "READY, 12, 1,
                // talk.pptx".
                streamWriter.WriteLine(string.Format("READY, {0}, {1}, {2}", si.total_slide, si.cur_slide, si.file_name));
                streamWriter.Flush();

                while (true)
                {
                    String line = streamReader.ReadLine();
                    // ReadLine returns null when the client closes the stream; this is the loop's
                    // only normal exit and is reported as a disconnect.
                    if (line == null)
                    {
                        this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), this);
                        break;
                    }
                    else
                    {
                        // Each line goes to the form exactly as received; parsing the command is
                        // left to ClientCommand.
                        this.Invoke(new CommandDelegate(parentForm.ClientCommand), this, line);
                    }
                }
            }
            catch (Exception ae)
            {
                Logger.Log.Error("BT CommandLoop() Socket error: " + ae.Message);
                this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), this);
            }
        }

        public override void SendNavResponse(SlideInfo si)
        {
            try
            {
                // Same layout as READY, sent after each navigation so the client can update the
                // slide count and position.
                streamWriter.WriteLine(string.Format("OK, {0}, {1}, {2}", si.total_slide, si.cur_slide, si.file_name));
                streamWriter.Flush();
            }
            catch (Exception ae)
            {
                // A failed write is treated as a lost client and raises the disconnect event.
                Logger.Log.Error("BT SendNavResponse() Socket error: " + ae.Message);
                this.Invoke(new DisconnectDelegate(parentForm.ClientDisconnected), this);
            }
        }
    }
}
