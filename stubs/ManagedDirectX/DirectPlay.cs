// Stand-in for Managed DirectX's DirectPlay client: a small working replacement over TCP that
// talks to the game-server stand-in (stubs/TanksServer) in the format of Wire.cs. It never
// broadcasts: a host address that names no host means this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Microsoft.DirectX.DirectPlay
{
    public enum FindHostsFlags { None = 0, OkToQueryForAddressing = 1 }
    public enum ConnectFlags { None = 0, OkToQueryForAddressing = 1 }
    public enum SendFlags { None = 0, PriorityHigh = 0x80 }

    public class Address
    {
        public static readonly Guid ServiceProviderTcpIp = new Guid("5e3b2a10-1c4d-4f6e-8a9b-0c1d2e3f4a5b");
        public const string KeyHostname = "hostname";
        public const string KeyPort = "port";
        private readonly Dictionary<string, string> components = new Dictionary<string, string>();

        public Address() { }

        public Address(IPAddress address) { AddComponent(KeyHostname, address.ToString()); }

        public Guid ServiceProvider { get; set; }

        public void AddComponent(string key, int value) { components[key] = value.ToString(); }

        public void AddComponent(string key, string value) { components[key] = value; }

        public string Url { get { return "x-directplay:/" + string.Join(";", components.Select(c => c.Key + "=" + c.Value)); } }

        internal string Host { get { return components.ContainsKey(KeyHostname) ? components[KeyHostname] : "127.0.0.1"; } }

        internal int Port { get { return int.Parse(components[KeyPort]); } }
    }

    public class ApplicationDescription
    {
        public string SessionName { get; set; }
        public Guid GuidApplication { get; set; }
    }

    public struct PlayerInformation
    {
        public string Name { get; set; }
    }

    public class NetworkPacket
    {
        private string data = "";

        public void Write(string value) { data += value; }

        /// <summary>
        /// Returns everything written since the last read as one string and empties the packet, so
        /// several Write calls come back joined. DirectPlay's ReadString reads a single string from
        /// a binary stream.
        /// </summary>
        public string ReadString()
        {
            string value = data;
            data = "";
            return value;
        }
    }

    public class FindHostResponseMessage
    {
        public ApplicationDescription ApplicationDescription { get; set; }
        public Address AddressSender { get; set; }
        public Address AddressDevice { get; set; }
    }

    public class FindHostResponseEventArgs : EventArgs
    {
        public FindHostResponseEventArgs(FindHostResponseMessage message) { Message = message; }
        public FindHostResponseMessage Message { get; }
    }

    public class ReceiveMessage
    {
        public int SenderID { get; set; }
        public NetworkPacket ReceiveData { get; set; }
    }

    public class ReceiveEventArgs : EventArgs
    {
        public ReceiveEventArgs(ReceiveMessage message) { Message = message; }
        public ReceiveMessage Message { get; }
    }

    public class ConnectCompleteEventArgs : EventArgs { }

    public delegate void FindHostResponseEventHandler(object sender, FindHostResponseEventArgs e);
    public delegate void ReceiveEventHandler(object sender, ReceiveEventArgs e);
    public delegate void ConnectCompleteEventHandler(object sender, ConnectCompleteEventArgs e);

    public class Client : IDisposable
    {
        private TcpClient tcp;
        private BinaryWriter writer;
        private volatile bool disposed;

        public event FindHostResponseEventHandler FindHostResponse;
        public event ReceiveEventHandler Receive;
        public event ConnectCompleteEventHandler ConnectComplete;

        public bool Disposed { get { return disposed; } }

        /// <summary>Asks the host of hostAddress, once a second for eight seconds, for a session of the application.</summary>
        public void FindHosts(ApplicationDescription applicationDescription, Address hostAddress, Address deviceInformation, byte[] userEnumData, int enumCount, int retryInterval, int timeOut, FindHostsFlags flags)
        {
            string host = hostAddress.Host;
            int port = hostAddress.Port;
            Run(() =>
            {
                for (int i = 0; i < 8 && !disposed; i++)
                {
                    try
                    {
                        using (TcpClient search = new TcpClient(host, port))
                        {
                            Wire.Write(new BinaryWriter(search.GetStream()), Wire.Find, 0, applicationDescription.GuidApplication.ToString());
                            int id;
                            string text;
                            if (Wire.Read(new BinaryReader(search.GetStream()), out id, out text) == Wire.Host)
                            {
                                string[] session = text.Split('\n');
                                Address server = new Address();
                                server.AddComponent(Address.KeyHostname, host);
                                server.AddComponent(Address.KeyPort, port);
                                FindHostResponseMessage found = new FindHostResponseMessage
                                {
                                    ApplicationDescription = new ApplicationDescription { SessionName = session[0], GuidApplication = new Guid(session[1]) },
                                    AddressSender = server,
                                    AddressDevice = server
                                };
                                FindHostResponse?.Invoke(this, new FindHostResponseEventArgs(found));
                                return;
                            }
                        }
                    }
                    catch (IOException) { }
                    catch (SocketException) { }
                    Thread.Sleep(1000);
                }
            });
        }

        /// <summary>Joins the session; ConnectComplete follows, then Receive for each packet from the server.</summary>
        public void Connect(ApplicationDescription applicationDescription, Address hostAddress, Address deviceInformation, NetworkPacket userConnectData, ConnectFlags flags)
        {
            Run(() =>
            {
                tcp = new TcpClient(hostAddress.Host, hostAddress.Port);
                BinaryReader reader = new BinaryReader(tcp.GetStream());
                writer = new BinaryWriter(tcp.GetStream());
                Wire.Write(writer, Wire.Join, 0, applicationDescription.GuidApplication.ToString());
                int id;
                string text;
                if (Wire.Read(reader, out id, out text) != Wire.Joined) return;
                ConnectComplete?.Invoke(this, new ConnectCompleteEventArgs());
                while (!disposed)
                {
                    if (Wire.Read(reader, out id, out text) != Wire.Data) continue;
                    NetworkPacket packet = new NetworkPacket();
                    packet.Write(text);
                    Receive?.Invoke(this, new ReceiveEventArgs(new ReceiveMessage { SenderID = id, ReceiveData = packet }));
                }
            });
        }

        public void Send(NetworkPacket packet, int timeOut, SendFlags flags)
        {
            if (writer == null || disposed) throw new InvalidOperationException("Not connected");
            Wire.Write(writer, Wire.Data, 0, packet.ReadString());
        }

        // Events come on the stand-in's own thread; a lost connection ends it.
        private void Run(ThreadStart work)
        {
            new Thread(() =>
            {
                try { work(); }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            disposed = true;
            if (tcp != null) tcp.Close();
        }
    }
}
