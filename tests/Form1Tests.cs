/*
 * Drives Form1 end to end against the stubs. Each test gets a newly shown form and a three-slide
 * deck, and Dispose stops any running show and deletes the file. A show is started with a file and
 * a connection index, and a Phone on port 1725 (TCP) or RadioLink.Port (Bluetooth) reads replies
 * of the form "READY, total, current, name", "OK, total, current, name" and "END". The wireless
 * state of WiFiClass is static, so a new WiFiClass sees what AdHoc did to the adapter.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using iClicker;
using InTheHand.Net;
using Microsoft.Office.Interop.PowerPoint;
using WiFiManLib;
using Xunit;

public class Form1Tests : IDisposable
{
    private readonly Form1 form = new Form1();
    private readonly string deck = Ui.Pptx(3);
    private readonly string name;

    public Form1Tests()
    {
        // This is the name Form1 sends in every reply.
        name = Path.GetFileName(deck);
        form.Show();
    }

    public void Dispose()
    {
        // Stop is enabled only while a show runs, so each test ends with none running.
        if (Ui.Field<Button>(form, "buttonStop").Enabled)
            Ui.Click(form, "buttonStop");
        form.Dispose();
        File.Delete(deck);
    }

    private string Text(string label)
    {
        return Ui.Field<Control>(form, label).Text;
    }

    private SlideControl Slides
    {
        get { return Ui.Field<SlideControl>(form, "slideControl"); }
    }

    private Presentation Presentation
    {
        get { return Ui.Field<Presentation>(Slides, "presentation"); }
    }

    private void Start(string file, int connection = 0)
    {
        Ui.Field<TextBox>(form, "textBoxFile").Text = file;
        // buttonStart_Click reads SelectedIndex, so the index is set before the click.
        Ui.Field<ComboBox>(form, "comboBoxConnection").SelectedIndex = connection;
        Ui.Click(form, "buttonStart");
    }

    private static string IP(WiFiClass wifi)
    {
        string ip = "", mask = "", gateway = "";
        // The stub ignores the length of 80.
        wifi.GetAdapterCurrentIPInfo(0, ref ip, ref mask, ref gateway, 80);
        return ip;
    }

    private static string NetworkName(WiFiClass wifi)
    {
        string name = "";
        // The stub returns a nonzero code when no network is joined, and this gives null.
        return wifi.GetCurrentNetworkName(0, ref name, 20) == 0 ? name : null;
    }

    [Fact]
    public void MainWindowShowsTitleLogoAndConnections()
    {
        Assert.Equal("i-Clickr 1.0", form.Text);
        Assert.NotNull(Ui.Field<PictureBox>(form, "pictureBoxLogo").Image);
        // The order is that of the connectors array, which is the index Start passes.
        Assert.Equal(new object[] { "TCP/IP Server", "Bluetooth" }, Ui.Field<ComboBox>(form, "comboBoxConnection").Items.Cast<object>());
        Assert.True(Ui.Field<Button>(form, "buttonStart").Enabled);
        Assert.False(Ui.Field<Button>(form, "buttonStop").Enabled);
    }

    [Fact]
    public void StartShowsThePresentationWithTheDemoMarker()
    {
        Start(deck);
        Assert.True(Slides.Loaded());
        Assert.Equal(3, Slides.total_slide);
        Assert.Equal(1, Presentation.SlideShowWindow.View.CurrentShowPosition);
        // 22 lines are on the view because Form1 is never registered and draws the DEMO marker.
        Assert.Equal(22, Presentation.SlideShowWindow.View.Lines.Count);
    }

    [Fact]
    public void MissingFileIsRefusedAndStartsNothing()
    {
        Start(deck + ".missing");
        // Load fails, so neither a server nor a show starts.
        Assert.Equal("File not found: " + deck + ".missing", Text("labelStatus"));
        Assert.False(Slides.Loaded());
        Assert.True(Ui.Field<Button>(form, "buttonStart").Enabled);
    }

    [Fact]
    public void RemoteControlOverTcp()
    {
        Start(deck);
        // Only the port is checked, because the addresses before it depend on the machine.
        Assert.EndsWith(" port 1725", Text("labelAddress"));
        using (Phone phone = new Phone(1725))
        {
            Assert.Equal("CONNECTED", phone.Read());
            Assert.Equal("READY, 3, 1, " + name, phone.Read());
            Assert.Equal("OK, 3, 2, " + name, phone.Send("NextSlide"));
            // "1" goes through ClientCommand's Enum parsing and moves the show from slide 2 to 3.
            Assert.Equal("OK, 3, 3, " + name, phone.Send("1"));
            // Still 22: the stub clears Lines on each move, and NavigateSlide draws the marker
            // again.
            Assert.Equal(22, Presentation.SlideShowWindow.View.Lines.Count);
        }
        using (Phone phone = new Phone(1725))
        {
            Assert.Equal("CONNECTED", phone.Read());
            // After the first phone leaves, ClientDisconnected waits again and the show keeps
            // slide 3.
            Assert.Equal("READY, 3, 3, " + name, phone.Read());
            Ui.Click(form, "buttonStop");
            Assert.Equal("END", phone.Read());
        }
        Assert.False(Slides.Loaded());
    }

    [Fact]
    public void Commands_IgnoreLinesThatNameNoDirectionAndRerunAnEndedShow()
    {
        Start(deck);
        using (Phone phone = new Phone(1725))
        {
            phone.Read();
            phone.Read();
            // One reply for three lines: "Sideways" and "9" are dropped, and LastSlide gives 3.
            Assert.Equal("OK, 3, 3, " + name, phone.Send("Sideways", "9", "LastSlide"));
            Assert.Equal("OK, 3, 2, " + name, phone.Send("PreviousSlide"));
            Presentation.Close();
            // Close clears the show window, so ClientCommand shows the deck again at slide 1, and
            // NextSlide gives 2.
            Assert.Equal("OK, 3, 2, " + name, phone.Send("NextSlide"));
            Assert.True(Slides.Loaded());
        }
    }

    [Fact]
    public void RemoteControlOverBluetooth()
    {
        Start(deck, 1);
        using (Phone phone = new Phone(RadioLink.Port))
        {
            Assert.Equal("CONNECTED", phone.Read());
            Assert.Equal("READY, 3, 1, " + name, phone.Read());
            Assert.Equal("OK, 3, 2, " + name, phone.Send("2"));
            Ui.Click(form, "buttonStop");
            Assert.Equal("END", phone.Read());
        }
    }

    [Fact]
    public void BluetoothThatCannotStartShowsItsErrorAndStartsNothing()
    {
        TcpListener taken = new TcpListener(IPAddress.Loopback, RadioLink.Port);
        taken.Start();
        try
        {
            // The port is already bound, so the stub's listener fails to start and LastError gives
            // Bluetooth's error text.
            Start(deck, 1);
        }
        finally
        {
            taken.Stop();
        }
        Assert.StartsWith("BT StartServer() Socket error: ", Text("labelStatus"));
        Assert.False(Slides.Loaded());
        Assert.True(Ui.Field<Button>(form, "buttonStart").Enabled);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AdHocNetworkIsJoinedOnStartAndLeftOnStop(bool staticIP)
    {
        WiFiClass wifi = new WiFiClass();
        string own = IP(wifi);
        Ui.Field<CheckBox>(form, "checkBoxAdHoc").Checked = true;
        Ui.Field<CheckBox>(form, "checkBoxStaticIP").Checked = staticIP;
        Start(deck);
        // With a static IP, Start sets 192.168.161.1. Otherwise, the stub's DHCP branch keeps the
        // machine's own address.
        string address = staticIP ? "192.168.161.1" : own;
        Assert.Equal("Connect to: " + address + " port 1725", Text("labelAddress"));
        Assert.Equal(address, IP(wifi));
        Assert.Equal("i-Clickr", NetworkName(wifi));
        Ui.Click(form, "buttonStop");
        // Stop puts back the own address and leaves the network.
        Assert.Equal(own, IP(wifi));
        Assert.Null(NetworkName(wifi));
    }

    [Fact]
    public void AdHocEnd_LeavesAnotherNetworkAlone()
    {
        WiFiClass wifi = new WiFiClass();
        // The stub joins a network only when a profile of the same name has been applied to the
        // adapter.
        wifi.SetTmpProfileToAdapter(wifi.LoadTmpProfileFromString("<WLANProfile><name>Office</name></WLANProfile>"), 0);
        wifi.ConnectToNetwork(0, "Office");
        // End reports success without leaving a network that is not its own.
        Assert.True(new AdHoc().End(false));
        Assert.Equal("Office", NetworkName(wifi));
        // Leaving the network keeps the shared static state from reaching other tests.
        wifi.DisconnectFromNetwork(0);
    }

    [Fact]
    public void LogKeepsOnlyTheLevelsOfLogLevelTxt()
    {
        string log = Path.Combine(Path.GetDirectoryName(typeof(Form1).Assembly.Location), "log.txt");
        // Only the text added after this length is checked, so earlier runs cannot affect the
        // result.
        long before = File.Exists(log) ? new FileInfo(log).Length : 0;
        Start(deck);
        using (Phone phone = new Phone(1725))
        {
            Assert.Equal("CONNECTED", phone.Read());
            phone.Read();
        }
        // ReadWrite sharing lets the file open while the logger still holds it; the log is closed
        // only when the form closes.
        using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            reader.BaseStream.Seek(before, SeekOrigin.Begin);
            string added = reader.ReadToEnd();
            Assert.Contains("[Info]", added);
            Assert.Contains("Server started: port = 1725", added);
            Assert.DoesNotContain("[Debug]", added);
        }
    }
}
