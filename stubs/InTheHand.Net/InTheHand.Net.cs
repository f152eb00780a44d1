// Stand-in for the Bluetooth library (32feet.NET API) and the PC's Bluetooth radio. There is no
// radio here: the service is carried over a TCP socket on 127.0.0.1 at RadioLink.Port, so a
// client on this machine plays the phone.
using System;
using System.Net;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public static class RadioLink
    {
        public const int Port = 1726;
    }
}

namespace InTheHand.Net.Bluetooth
{
    public enum RadioMode
    {
        Discoverable,
    }

    public class BluetoothRadio
    {
        private static readonly BluetoothRadio primary = new BluetoothRadio();

        public RadioMode Mode;

        public static bool IsSupported
        {
            get { return true; }
        }

        public static BluetoothRadio PrimaryRadio
        {
            get { return primary; }
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothListener
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, InTheHand.Net.RadioLink.Port);

        public BluetoothListener(Guid service)
        {
        }

        public void Start()
        {
            listener.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public BluetoothClient AcceptBluetoothClient()
        {
            return new BluetoothClient(listener.AcceptSocket());
        }
    }

    public class BluetoothClient
    {
        private readonly Socket socket;

        internal BluetoothClient(Socket socket)
        {
            this.socket = socket;
        }

        public bool Connected
        {
            get { return socket.Connected; }
        }

        public NetworkStream GetStream()
        {
            return new NetworkStream(socket);
        }

        public void Close()
        {
            socket.Close();
        }
    }
}
