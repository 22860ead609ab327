/*
 * Runs the game's DirectPlay network client, which exchanges short text commands with a server and
 * mirrors remote players into the Engine's tank arrays. The constructor sets up addresses, the
 * session description and event handlers. Connect searches for hosts, DPlayOnFindHost connects to
 * the first one that answers, and conn_ConnectComplete starts the DataSender thread, which sends
 * the own tank's state on a timer and drops silent players. DPlayReceive buffers incoming text per
 * sender, and ProcessData parses each '#'-terminated command. Both sides lock on this object
 * around the shared player tables. Remote table index i drives engine tank slot i+1, because slot
 * 1 is the own tank.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectPlay;

namespace Tanks
{
    // Nastaveni
    [Serializable]
    class Options
    {
        /// <summary>
        /// Every field is a plain public field, so a serializer that honours [Serializable] stores
        /// all of them.
        /// </summary>
        public bool lighting, sync;
        public float partquality;
        public int fsaa;
        public int fsaaq;
        public bool fullscreen;
        public int resolution;
    }

    /// <summary>
    /// Network class
    /// </summary>
    public partial class Net
    {
        /// <summary>
        /// Stays null until a connection completes; Disconnect aborts it only when it is set.
        /// </summary>
        public Thread trd;
        public Engine eng;
        public string myname;
        public string[] lang;

        /// <summary>
        /// Remote player tables use indexes 1..plCnt and are kept packed, because removing a player
        /// shifts the later entries down. Index 0 holds the own hp and type, written by DataSender.
        /// </summary>
        public string[] plName = new string[100];
        public string[] plBuffer = new string[100];
        public double[] plX = new double[100];
        public double[] plY = new double[100];
        public double[] plA = new double[100];
        public double[] plT = new double[100 * 2];
        public int[] plType = new int[100 * 2];
        public int[] plFrags = new int[100 * 2];
        /// <summary>
        /// Bit layout as built in DataSender: 1 moving, 2 rotating with decreasing angle, 4
        /// rotating with increasing angle, 1024 team 1.
        /// </summary>
        public int[] plFlags = new int[100 * 2];
        /// <summary>
        /// Time of the last packet from that sender, in DXUtil absolute-timer seconds; DataSender
        /// removes a player once this is more than 4 seconds old.
        /// </summary>
        public float[] plLast = new float[100 * 2];
        public int[] plHp = new int[100 * 2];
        public int[] plTeam = new int[100 * 2];
        /// <summary>
        /// DirectPlay sender IDs, used by DPlayReceive to find which slot a packet belongs to.
        /// </summary>
        public int[] plID = new int[100 * 2];

        /// <summary>
        /// Count of remote players, which is also the highest valid table index.
        /// </summary>
        public int plCnt = 0;
        ApplicationDescription desc = new ApplicationDescription();
        public bool predict = false;

        public Client conn = null;
        public Address addr = null;
        public Address hostaddr = null;
        /// <summary>
        /// Set when a connect attempt starts rather than when it completes, so later host responses
        /// are ignored.
        /// </summary>
        public bool connected = false;
        public PlayerInformation pi = new PlayerInformation();

        public string server = "unknown";

        public long packetsgot = 0;
        public long packetssent = 0;

        public float sleep = 100;
        public float query = 1;
        Log log1 = new Log("net_input_log.txt");
        Log log2 = new Log("net_output_log.txt");
        public bool log = false;

        public Net(Engine e) { eng = e; conn = new Client();
            lang = eng.sndr.lang;
            addr = new Address(); addr.ServiceProvider = Address.ServiceProviderTcpIp;
            // Carries only the TCP/IP provider and port, with no host name, and serves as the
            // search target in the LAN branch of Connect.
            hostaddr = new Address(); hostaddr.ServiceProvider = Address.ServiceProviderTcpIp; hostaddr.AddComponent(Address.KeyPort, 2435); // port 2435 is used in this game
            
            eng.addConsole("Network client initialized");

            desc.SessionName = "Tanks";
            // Hosts are matched by this application GUID, so the server must use the same value.
            desc.GuidApplication = new Guid(41039, 1702, 1503, 178, 101, 32, 13, 121, 230, 109, 060);

            eng.addConsole("Searching for server, session '" + desc.SessionName + "', GUID " + desc.GuidApplication.ToString() + "");

            pi.Name = myname;
            plHp[0] = 100;

            // These handlers can run while DataSender is active, which is why both sides lock on
            // this object around the shared tables.
            conn.FindHostResponse += new FindHostResponseEventHandler(this.DPlayOnFindHost); // event!
            conn.Receive += new ReceiveEventHandler(this.DPlayReceive);
            conn.ConnectComplete += new ConnectCompleteEventHandler(conn_ConnectComplete);
        }

        /// <summary>
        /// Announces the name at once, so the server knows it before the first timed round. The own
        /// turret angle is seeded from the mouse x divided by 100.
        /// </summary>
        private void conn_ConnectComplete(object sender, ConnectCompleteEventArgs e)
        {
            eng.addConsole("Connection estabilished");
            Send("name " + myname + "#");
            eng.tankta[1] = eng.mx / 100d;
            // The lambda catches the abort raised by Disconnect and resets it, so the thread ends
            // without an unhandled exception.
            trd = new Thread(() => { try { DataSender(); } catch (ThreadAbortException) { Thread.ResetAbort(); } }); // as Engine's loading thread
            trd.Start();
        }

        public void Disconnect()
        {
            // The Disposed check lets Disconnect run more than once without disposing the
            // connection twice.
            if(!conn.Disposed) conn.Dispose();
            if (trd != null) trd.Abort();
            connected = false;
        }

        public void Connect()
        {
            // With no server address given, the search goes out on the LAN using hostaddr.
            // Otherwise the given address gets port 2435, and DirectPlay may ask the user for any
            // missing address parts.
            if (eng.sndr.addr == null)
            {
                eng.parseFile("def_net_lan.ini"); // load the default network settings
                conn.FindHosts(desc, hostaddr, addr, null, 0, 0, 0, 0);
            }
            else
            {
                eng.parseFile("def_net_inet.ini"); // load the default network settings
                eng.sndr.addr.AddComponent(Address.KeyPort, 2435);
                conn.FindHosts(desc, eng.sndr.addr, addr, null, 0, 0, 0, FindHostsFlags.OkToQueryForAddressing);
            }
        }

        // When we find a server, we attempt to connect to it. conn_ConnectComplete
        // is called once the connection has been established.
        public void DPlayOnFindHost(object sender, FindHostResponseEventArgs e)
        {
            lock (this)
            {
                // Several responses can arrive; the lock plus the connected flag make only the
                // first one start a connect.
                if (connected) return;
                eng.addConsole("Server found");
                server = e.Message.AddressDevice.Url;
                eng.addConsole("Server address: " + server);
                ((Client)sender).Connect(e.Message.ApplicationDescription, e.Message.AddressSender, e.Message.AddressDevice, null, ConnectFlags.OkToQueryForAddressing);
                connected = true;
            }
        }

        // Incoming data is buffered per sender, and each whole message ('#') is processed.
        // The lock keeps DataSender from removing players while a message is parsed.
        public void DPlayReceive(object sender, ReceiveEventArgs e)
        {
            lock (this)
            {
                int idx = 0;
                // Linear search for the sender ID. An idx of 0 means the sender is unknown, since
                // slots start at 1.
                for (int i = 1; i <= plCnt; i++)
                {
                    if (plID[i] == e.Message.SenderID) idx = i;
                }
                if (idx == 0)
                {
                    // A new sender is appended with the placeholder name that ProcessData checks
                    // to announce the join once.
                    idx = plCnt + 1;
                    plID[idx] = e.Message.SenderID;
                    plName[idx] = "new Player";
                    plBuffer[idx] = "";
                    plCnt = idx;
                }
                // A packet may hold part of a message or several messages. For example, "pos 1@2"
                // followed by "@3@0@1#name x#" yields two complete commands once both packets have
                // arrived.
                string data = e.Message.ReceiveData.ReadString();
                plBuffer[idx] += data;
                // Refreshed on every packet, which resets the 4-second timeout.
                plLast[idx] = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                while (plBuffer[idx].Contains("#")) ProcessData(idx);
                packetsgot++;
                if (log) log1.log(this, "Timestamp: " + DateTime.Now.ToBinary().ToString() + ", player: " + e.Message.SenderID + ", data: " + data);
            }
        }

        // simulace pohybu pro snizeni latence pri sitovych hrach
        public void SimulateMovement()
        {
            int tnk = 0;

            // With prediction off, remote tanks move only when a pos message arrives.
            if (!predict) return;

            for (int i = 1; i <= plCnt; i++)
            {
                tnk = i + 1;
                // Bit 1 moves the tank along its angle minus pi by tankmovespeed*fpslen and undoes
                // the step on collision. For example, at angle pi the tank gains exactly
                // speed*fpslen in y.
                if ((plFlags[i] & 1) != 0 && plHp[i] > 0)
                {
                    if (plType[i] == 1) // tank
                    {
                        tnk = i + 1;
                        // fpslen pouze zhruba simuluje fps vzdaleneho klienta
                        eng.tankx[tnk] += Math.Sin(eng.tanka[tnk] - Math.PI) * eng.tankmovespeed * eng.fpslen;
                        eng.tanky[tnk] += Math.Cos(eng.tanka[tnk] - Math.PI) * eng.tankmovespeed * eng.fpslen;
                        if (eng.physTankCollides(tnk))
                        {
                            eng.tankx[tnk] -= Math.Sin(eng.tanka[tnk] - Math.PI) * eng.tankmovespeed * eng.fpslen;
                            eng.tanky[tnk] -= Math.Cos(eng.tanka[tnk] - Math.PI) * eng.tankmovespeed * eng.fpslen;
                        }
                    }
                    // Rockets move at a fixed 10 units per fpslen and get no collision check.
                    if (plType[i] == 3) // rocket
                    {
                        tnk = i + 1;
                        eng.tankx[tnk] += Math.Sin(eng.tanka[tnk] - Math.PI) * 10 * eng.fpslen;
                        eng.tanky[tnk] += Math.Cos(eng.tanka[tnk] - Math.PI) * 10 * eng.fpslen;
                    }
                }
                // Rotation bits 2 and 4 turn the tank in opposite directions, and each step is
                // undone if the new angle collides.
                if ((plFlags[i] & 2) != 0 && plHp[i] > 0)
                {
                    eng.tanka[tnk] -= eng.tankrotspeed * eng.fpslen;
                    if (eng.physTankCollides(tnk))
                    {
                        eng.tanka[tnk] += eng.tankrotspeed * eng.fpslen;
                    }
                }
                if ((plFlags[i] & 4) != 0 && plHp[i] > 0)
                {
                    eng.tanka[tnk] += eng.tankrotspeed * eng.fpslen;
                    if (eng.physTankCollides(tnk))
                    {
                        eng.tanka[tnk] -= eng.tankrotspeed * eng.fpslen;
                    }
                }
            }
        }

        // Send the primary state of own tank every X ms
        public void DataSender()
        {
            while (true) // run forever (until thread is aborted)
            {
                // Flags are rebuilt every round. For example, moving and rotating with movingl set
                // while on team 1 gives 1|2|1024 = 1027.
                int flags = 0;
                if (eng.moving) flags |= 1;
                if (eng.movingl) flags |= 2;
                if (eng.movingr) flags |= 4;
                if (eng.team == 1) flags |= 1024;

                // The sleep comes before sending, so the first state goes out one interval after
                // connecting; sleep is in milliseconds.
                Thread.Sleep((int)sleep);
                Send("name " + myname + "#");
                // Format is type@hp@frags@#; ProcessData drops the trailing '@' when it strips the
                // stat prefix.
                Send("stat " + eng.type + "@" + eng.hp + "@" + eng.frags + "@" + "#");
                // "pos" is followed by two spaces: four characters of keyword plus the separator,
                // so the receiver's Substring(5) starts exactly at x.
                Send("pos  " + eng.tankx[1].ToString() + "@" + eng.tanky[1].ToString() + "@" + eng.tanka[1] + "@" + eng.tankta[1] + "@" + flags + "#");
                
                // Mirrors the own values into table index 0 and engine tank slot 1.
                plHp[0] = eng.hp;
                plType[0] = (int)eng.type;
                eng.tankhp[1] = eng.hp;

                // delete dcd players
                lock (this)
                {
                    for (int p = 1; p <= plCnt; p++)
                    {
                        // A player silent for more than 4 seconds is removed: entries p+1..plCnt
                        // shift down one place and plCnt drops.
                        if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - plLast[p] > 4)
                        {
                            eng.addChat(plName[p] + lang[65]);
                            for (int i = p; i < plCnt; i++)
                            {
                                plBuffer[i] = plBuffer[i + 1];
                                plID[i] = plID[i + 1];
                                plLast[i] = plLast[i + 1];
                                plName[i] = plName[i + 1];
                                plX[i] = plX[i + 1];
                                plY[i] = plY[i + 1];
                                plT[i] = plT[i + 1];
                                plFrags[i] = plFrags[i + 1];
                                plType[i] = plType[i + 1];
                                plA[i] = plA[i + 1];
                                plFlags[i] = plFlags[i + 1];
                                plHp[i] = plHp[i + 1];
                                plTeam[i] = plTeam[i + 1];
                            }
                            plCnt--;
                        }
                    }
                }
            }
        }

        // process incoming data for player idx
        public void ProcessData(int idx)
        {
            try
            {
                if (!plBuffer[idx].Contains("#")) return;

                // Splits off the first message. For example, a buffer of "time 12#chat hi#" gives
                // str "time 12" and leaves "chat hi#".
                string str = plBuffer[idx].Substring(0,plBuffer[idx].IndexOf('#'));
                plBuffer[idx] = plBuffer[idx].Substring(plBuffer[idx].IndexOf('#') + 1, plBuffer[idx].Length - plBuffer[idx].IndexOf('#') - 1);

                // The first four characters select the command, and the payload starts at index 5.
                // A shorter message makes Substring throw; the outer catch drops it, and it is
                // already gone from the buffer.
                if (str.Substring(0, 4) == "name")
                {
                    if (plName[idx] == "new Player") eng.addChat(str.Substring(5, str.Length - 5) + " joined the game");
                    plName[idx] = str.Substring(5, str.Length - 5);
                    return;
                }

                if (str.Substring(0, 4) == "pos ")
                {
                    str = str.Substring(5, str.Length - 5);
                    plX[idx] = double.Parse(str.Substring(0, str.IndexOf("@")));

                    str = str.Substring(str.IndexOf("@") + 1);
                    plY[idx] = double.Parse(str.Substring(0, str.IndexOf("@")));

                    str = str.Substring(str.IndexOf("@") + 1);
                    plA[idx] = double.Parse(str.Substring(0, str.IndexOf("@")));

                    str = str.Substring(str.IndexOf("@") + 1);
                    plT[idx] = double.Parse(str.Substring(0, str.IndexOf("@")));

                    plFlags[idx] = int.Parse(str.Substring(str.IndexOf("@") + 1));

                    if ((plFlags[idx] & 1024) != 0)
                    {
                        plTeam[idx] = 1;
                    }
                    else
                    {
                        plTeam[idx] = 2;
                    }

                    // Remote index idx drives engine slot idx+1.
                    eng.tankx[idx + 1] = plX[idx];
                    eng.tanky[idx + 1] = plY[idx];
                    eng.tanka[idx + 1] = plA[idx];
                    eng.tankta[idx + 1] = plT[idx];
                    return;
                }

                if (str.Substring(0, 4) == "stat")
                {
                    // Length-6 drops the keyword, the space and the trailing '@'. For example,
                    // "stat 1@80@3@" gives "1@80@3", so type is 1 and hp is 80. The remaining "3"
                    // has no '@', so IndexOf returns -1, Substring(0) keeps "3" and frags becomes
                    // 3.
                    str = str.Substring(5, str.Length - 6);
                    plType[idx] = int.Parse(str.Substring(0, str.IndexOf("@")));

                    str = str.Substring(str.IndexOf("@") + 1);
                    plHp[idx] = int.Parse(str.Substring(0, str.IndexOf("@")));

                    str = str.Substring(str.IndexOf("@") + 1);
                    plFrags[idx] = int.Parse(str.Substring(str.IndexOf("@") + 1));

                    str = str.Substring(str.IndexOf("@") + 1);
                    eng.tankhp[idx + 1] = plHp[idx];
                    return;
                }

                if (str.Substring(0, 4) == "tfbg")
                {
                    // The fire commands switch idx to the engine slot. Each code fixes the spawn
                    // offset, height, spread and the type argument passed to Fire. Spread is
                    // rnd.Next(-10,10), which gives -10..9, divided by projacc[2].
                    idx++;
                    eng.Fire(
                        (float)eng.tankx[idx] + (float)Math.Sin(eng.tanka[idx] + eng.tankta[idx] + Math.PI) * 3,
                        (float)eng.tanky[idx] + (float)Math.Cos(eng.tanka[idx] + eng.tankta[idx] + Math.PI) * 3, 1.5f, 0,
                        (float)(eng.tanka[idx] + eng.tankta[idx]), 1, idx);
                }

                if (str.Substring(0, 4) == "hfbg")
                {
                    idx++;
                    eng.Fire(
                        (float)eng.tankx[idx] + (float)Math.Sin(eng.tanka[idx] + Math.PI),
                        (float)eng.tanky[idx] + (float)Math.Cos(eng.tanka[idx] + Math.PI), (float)eng.tankh[idx], 0,
                        (float)eng.tanka[idx] + eng.rnd.Next(-10, 10) / (float)eng.projacc[2], 4, idx);
                }

                if (str.Substring(0, 4) == "tfmg")
                {
                    idx++;
                    eng.Fire((float)eng.tankx[idx] + (float)Math.Sin(eng.tanka[idx] + Math.PI * (10.0 / 11.0)) * 2,
                        (float)eng.tanky[idx] + (float)Math.Cos(eng.tanka[idx] + Math.PI * (10.0 / 11.0)) * 2, 1, 0,
                        (float)eng.tanka[idx] + eng.rnd.Next(-10, 10) / (float)eng.projacc[2], 2, idx);
                }

                if (str.Substring(0, 4) == "tfrg")
                {
                    idx++;
                    eng.Fire((float)eng.tankx[idx], (float)eng.tanky[idx], 1, 0, (float)eng.tanka[idx], 5, idx);
                }

                if (str.Substring(0, 4) == "hfmg")
                {
                    idx++;
                    eng.Fire((float)eng.tankx[idx] + (float)Math.Sin(eng.tanka[idx] + Math.PI), (float)eng.tanky[idx] + (float)Math.Cos(eng.tanka[idx] + Math.PI), (float)eng.tankh[idx], -9,
                        (float)eng.tanka[idx] + eng.rnd.Next(-10, 10) / (float)eng.projacc[2], 3, idx);
                }

                if (str.Substring(0, 4) == "ffbg")
                {
                    idx++;
                    eng.Fire((float)eng.tankx[idx] + (float)Math.Sin(eng.tanka[idx] + Math.PI),
                        (float)eng.tanky[idx] + (float)Math.Cos(eng.tanka[idx] + Math.PI), (float)eng.tankh[idx], 0,
                        (float)eng.tanka[idx] + eng.rnd.Next(-10, 10) / (float)eng.projacc[2], 7, idx);
                }

                if (str.Substring(0, 4) == "frag")
                {
                    // Any frag message credits the own frag count, whatever its payload.
                    eng.frags++;
                }

                if(str.Substring(0,4) == "chat")
                {
                    str = str.Substring(5, str.Length - 5);
                    // A leading 't' is removed before display. An empty payload makes str[0]
                    // throw, and the message is dropped.
                    if (str[0] == 't') str = str.Substring(1);
                    eng.addChat(str);
                }

                if (str.Substring(0, 4) == "time")
                {
                    str = str.Substring(5, str.Length - 5);
                    eng.time = float.Parse(str);
                }

                if (str.Substring(0, 4) == "game")
                {
                    str = str.Substring(5, str.Length - 5);
                    // The payload is mode@map; any mode other than "Deathmatch" sets gametype 2.
                    if (str.Substring(0, str.IndexOf("@")) == "Deathmatch") eng.gametype = 1; else eng.gametype = 2;
                    str = str.Substring(str.IndexOf("@") + 1);
                    // The map name is resolved under the maps folder next to the executable. If
                    // the full path falls outside that folder, for example "..\x", the message is
                    // ignored before any engine state changes.
                    string mapsDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.StartupPath, "maps")) + System.IO.Path.DirectorySeparatorChar;
                    string mapPath = System.IO.Path.GetFullPath(mapsDir + str);
                    if (!mapPath.StartsWith(mapsDir, StringComparison.OrdinalIgnoreCase)) return;
                    eng.map = str;
                    // The map reloads only when it differs from the last one, with hp zeroed
                    // before the load.
                    if (eng.map != eng.oldmap)
                    {
                        eng.hp = 0;
                        eng.LoadMap(mapPath);
                        eng.msg(lang[66] + eng.map, 10);
                    }
                    eng.oldmap = eng.map;
                }

                if (str.Substring(0, 4) == "kick")
                {
                    str = str.Substring(5, str.Length - 5);

                    // The chat notice is sent before the device is disposed and the connection closed.
                    Send("chat " + eng.net.myname + lang[67] + " (" + str + ") #");
                    Disconnect();
                    eng.dev.Dispose();
                    eng.sndr.ingame = false;
                    eng.sndr.msg = lang[68] + str;
                }
            }
            catch (Exception) { }
        }

        public void SendFrag(int player)
        {
            // player is an engine tank slot, and subtracting 1 gives the remote table index whose
            // DirectPlay ID is sent.
            Send("frag " + plID[player - 1] + "#");
        }

        // Send data string s
        public void Send(string s)
        {
            try
            {
                // Each string travels in its own packet at high priority. Any failure, including a
                // send on a disposed connection, is swallowed, and packetssent counts only sends
                // that succeed.
                NetworkPacket m = new NetworkPacket();
                m.Write(s);
                conn.Send(m, 0, SendFlags.PriorityHigh);
                if (log) log2.log(this, "Timestamp: " + DateTime.Now.ToBinary().ToString() + ", data: " + s);
                packetssent++;
            }
            catch (Exception) { };
        }

    }
}
