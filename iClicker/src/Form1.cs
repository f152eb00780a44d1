/*
 * Runs a presentation that a phone controls. Start loads the file into SlideControl, can bring up
 * an ad hoc wireless network, starts the chosen connector's server, shows the slides, and then
 * waits for a client on a background thread. The connectors call back into ClientConnected,
 * ClientCommand and ClientDisconnected, which start the command loop, move the show and wait
 * again. While a show runs, connector is set, and adHoc is set if the wireless network came up.
 * StopShow undoes both and unloads the slides, and every failure after the file has loaded goes
 * through it.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace iClicker
{
    public partial class Form1 : Form
    {
        private SlideControl slideControl;
        private Connector[] connectors;
        /// <summary>
        /// Stays null until a server has started, and StopShow sets it back to null; FormClosing
        /// and ClientDisconnected read it to tell whether that show is still running.
        /// </summary>
        private Connector connector;
        private AdHoc adHoc;
        /// <summary>
        /// Kept so that StopShow passes End the same flag that Start was given.
        /// </summary>
        private bool useStaticIP;
        private string fileName;
        // Nothing registers a copy, so the DEMO marker is drawn on every slide.
        private bool registered = false;

        public Form1()
        {
            InitializeComponent();
            this.Text = labelTitle.Text = Properties.Resources.Product + " " + Properties.Resources.Version;
            slideControl = new SlideControl();
            connectors = new Connector[] { new Network(this), new Bluetooth(this) };
            foreach (Connector c in connectors)
            {
                // The connectors call Invoke from their threads: their handles belong to this thread.
                c.Visible = false;
                // Reading Handle creates the window handle now. A control that is never shown
                // would otherwise have none, and Invoke on it would throw.
                IntPtr handle = c.Handle;
                // Items are added in array order, so SelectedIndex later picks the matching entry
                // in connectors.
                comboBoxConnection.Items.Add(c.id);
            }
            comboBoxConnection.SelectedIndex = 0;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                textBoxFile.Text = openFileDialog.FileName;
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            // Nothing has started yet, so a failed load only reports and returns.
            if (!slideControl.Load(textBoxFile.Text))
            {
                labelStatus.Text = "File not found: " + textBoxFile.Text;
                return;
            }
            // Only the bare name goes to the phone in each SlideInfo, for example "READY, 3, 1,
            // deck.pptx".
            fileName = Path.GetFileName(textBoxFile.Text);

            string address = null;
            if (checkBoxAdHoc.Checked)
            {
                AdHoc wifi = new AdHoc();
                useStaticIP = checkBoxStaticIP.Checked;
                if (!wifi.Start(useStaticIP))
                {
                    // adHoc is still null here, so StopShow unloads the file but does not call End
                    // for a network that failed to start.
                    StopShow();
                    labelStatus.Text = wifi.last_err;
                    return;
                }
                adHoc = wifi;
                address = adHoc.GetWirelessIP();
            }

            Connector c = connectors[comboBoxConnection.SelectedIndex];
            // A failure here also unloads the file and ends any ad hoc network started above.
            if (!c.StartServer())
            {
                StopShow();
                labelStatus.Text = LastError(c);
                return;
            }
            connector = c;
            // The slides are shown only after the server is up, so a start that fails never shows
            // them.
            slideControl.Show(registered);

            Network network = c as Network;
            if (network != null)
            {
                if (address == null)
                {
                    ArrayList ips = network.GetServerIPs();
                    address = ips == null ? network.last_err : string.Join(", ", ips.ToArray());
                }
                address += " port " + network.GetServerPort();
            }
            // A Bluetooth show without ad hoc has no address, so the label shows the connector's
            // id instead.
            labelAddress.Text = "Connect to: " + (address ?? c.id);
            labelStatus.Text = "Waiting for the phone";
            buttonStart.Enabled = false;
            buttonStop.Enabled = true;
            // A background thread keeps the form responsive and does not hold the process open
            // after the window closes.
            new Thread(c.WaitForClient) { IsBackground = true }.Start();
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            StopShow();
            labelStatus.Text = "Stopped";
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (connector != null)
                StopShow();
            Logger.Log.CloseLog();
        }

        /// <summary>
        /// The server is stopped before Unload. ClientCommand reruns a show that isn't loaded, so a
        /// command handled after Unload would bring the slides back. The null checks let this run
        /// after a partial start.
        /// </summary>
        private void StopShow()
        {
            if (connector != null)
            {
                connector.StopServer();
                connector = null;
            }
            slideControl.Unload();
            if (adHoc != null)
            {
                adHoc.End(useStaticIP);
                adHoc = null;
            }
            labelAddress.Text = "";
            buttonStart.Enabled = true;
            buttonStop.Enabled = false;
        }

        private static string LastError(Connector c)
        {
            Network network = c as Network;
            // Any connector that is not a Network is cast to Bluetooth, which holds only while
            // connectors contains these two kinds.
            return network != null ? network.last_err : ((Bluetooth)c).last_err;
        }

        private SlideInfo CurrentSlide()
        {
            SlideInfo si = new SlideInfo();
            si.file_name = fileName;
            si.total_slide = slideControl.total_slide;
            si.cur_slide = slideControl.cur_slide;
            return si;
        }

        public void ClientConnected(Connector c)
        {
            labelStatus.Text = "Phone connected";
            // The loop starts with the current position, so a phone that reconnects sees where the
            // show stands.
            new Thread(c.CommandLoop) { IsBackground = true }.Start(CurrentSlide());
        }

        public void ClientCommand(Connector c, string cmd)
        {
            SlideControl.Direction direction;
            // Enum.TryParse also accepts any integer text, so IsDefined drops numbers that name no
            // Direction. A dropped line gets no reply.
            if (!Enum.TryParse(cmd, out direction) || !Enum.IsDefined(typeof(SlideControl.Direction), direction))
                return;
            // If the show has ended, for example because the presentation was closed, it is shown
            // again before the move is made.
            if (!slideControl.Loaded())
                slideControl.Show(registered);
            slideControl.NavigateSlide(direction, registered);
            c.SendNavResponse(CurrentSlide());
        }

        public void ClientDisconnected(Connector c)
        {
            // The phone can come back while the server runs.
            if (c != connector)
                return;
            // Only the current connector waits again. After StopShow, connector is null and no new
            // wait starts.
            labelStatus.Text = "Phone disconnected";
            new Thread(c.WaitForClient) { IsBackground = true }.Start();
        }
    }
}
