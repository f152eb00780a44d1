using System;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

static class Ui
{
    // Runs the window's messages until done() holds, so that the connectors' Invoke calls go through.
    public static void Pump(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    public static void Click(Form form, string button)
    {
        Field<Button>(form, button).PerformClick();
    }

    // A .pptx holds one ppt/slides/slideN.xml entry a slide.
    public static string Pptx(int slides)
    {
        string path = Path.Combine(Path.GetTempPath(), "deck" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".pptx");
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            for (int i = 1; i <= slides; i++)
                using (StreamWriter w = new StreamWriter(zip.CreateEntry("ppt/slides/slide" + i + ".xml").Open()))
                    w.Write("<p:sld/>");
        return path;
    }
}

// Plays the phone: a client on this machine.
class Phone : IDisposable
{
    private readonly TcpClient client = new TcpClient();
    private readonly StreamReader reader;
    private readonly StreamWriter writer;

    public Phone(int port)
    {
        client.Connect("127.0.0.1", port);
        reader = new StreamReader(client.GetStream());
        writer = new StreamWriter(client.GetStream());
    }

    public string Read()
    {
        Task<string> line = reader.ReadLineAsync();
        Ui.Pump(() => line.IsCompleted);
        return line.Result;
    }

    // Sends the lines and reads the one answer that comes back.
    public string Send(params string[] lines)
    {
        foreach (string line in lines)
            writer.WriteLine(line);
        writer.Flush();
        return Read();
    }

    public void Dispose()
    {
        client.Close();
    }
}
