// Stand-in for the game's server, which is not part of this code: a console program that
// answers the game's host search, gives each joining player an id, relays each player's
// packets to the other players ("frag N#" only to player N) and sends every line typed on its
// standard input to all players. Usage: TanksServer.exe [address] [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.DirectX.DirectPlay;

namespace TanksServer
{
    static class Program
    {
        // The session the game searches for (Net.cs).
        static readonly Guid application = new Guid(41039, 1702, 1503, 178, 101, 32, 13, 121, 230, 109, 060);
        static readonly Dictionary<int, BinaryWriter> players = new Dictionary<int, BinaryWriter>();
        static int lastID = 0;

        static void Main(string[] args)
        {
            IPAddress address = args.Length > 0 ? IPAddress.Parse(args[0]) : IPAddress.Loopback;
            int port = args.Length > 1 ? int.Parse(args[1]) : 2435;
            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine("Session 'Tanks' on " + address + ":" + port);
            new Thread(ReadConsole) { IsBackground = true }.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void ReadConsole()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                SendAll(0, line, 0);
            }
        }

        static void SendAll(int from, string text, int except)
        {
            lock (players)
            {
                foreach (KeyValuePair<int, BinaryWriter> player in players)
                {
                    if (player.Key == except) continue;
                    try { Wire.Write(player.Value, Wire.Data, from, text); }
                    catch (IOException) { }
                }
            }
        }

        static void Serve(TcpClient client)
        {
            int id = 0;
            try
            {
                BinaryReader reader = new BinaryReader(client.GetStream());
                BinaryWriter writer = new BinaryWriter(client.GetStream());
                int ignored;
                string text;
                byte kind = Wire.Read(reader, out ignored, out text);
                if (kind == Wire.Find)
                {
                    Guid asked;
                    if (Guid.TryParse(text, out asked) && asked == application)
                        Wire.Write(writer, Wire.Host, 0, "Tanks\n" + application);
                    return;
                }
                if (kind != Wire.Join) return;
                lock (players)
                {
                    id = ++lastID;
                    players[id] = writer;
                }
                Wire.Write(writer, Wire.Joined, id, "");
                Console.WriteLine("Player " + id + " joined");
                while (true)
                {
                    if (Wire.Read(reader, out ignored, out text) != Wire.Data) continue;
                    Console.WriteLine(id + ": " + text);
                    if (text.StartsWith("frag "))
                    {
                        int target;
                        BinaryWriter to;
                        lock (players)
                        {
                            if (int.TryParse(text.Substring(5).TrimEnd('#'), out target) && players.TryGetValue(target, out to))
                                Wire.Write(to, Wire.Data, id, text);
                        }
                    }
                    else SendAll(id, text, id);
                }
            }
            catch (IOException) { }
            finally
            {
                // Out of the list before the stream closes, so that no other thread writes to it.
                if (id != 0)
                {
                    lock (players) players.Remove(id);
                    Console.WriteLine("Player " + id + " left");
                }
                client.Close();
            }
        }
    }
}
