/*
 * Plays the game's window against a real server process: with none, by a typed address, and as two
 * players found by the LAN search. NoServerTests expect the game to fall back to the main menu;
 * AddressTests get one Server for their class; GameTests share the network collection's Network,
 * so the server, Alpha and Bravo stay joined across its tests and each test starts from the state
 * the previous one left, which is why several put back the type, team, gravity, camera or position
 * they change. All window work goes through Run on the one UI thread, and WaitFor polls for what
 * timers and network threads do.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectPlay;
using Tanks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// No server is started for this class, so the game must come back to the menu on its own.
    /// </summary>
    public class NoServerTests
    {
        [Fact]
        public void WithoutServerTheGameReturnsToTheMenuWithItsMessage()
        {
            GameWindow window = Ui.Run(() => new GameWindow());
            window.Run(() =>
            {
                // ingame is set before Show so the window starts the game instead of the menu.
                window.ingame = true;
                window.Show();
            });
            try
            {
                // mm appears when the main menu is back; 40 seconds, twice WaitFor's default,
                // leaves room for loading and the failed connection.
                window.WaitFor(() => window.mm != null, 40);
                window.Run(() =>
                {
                    Assert.False(window.eng.net.connected);
                    Assert.Equal(window.lang[40], window.mm.msgtext);
                });
            }
            finally { window.Leave(); }
        }

        [Fact]
        public void WithoutItsMapTheGameStopsLoadingAndReturnsToTheMenu()
        {
            GameWindow window = Ui.Run(() => new GameWindow());
            // Moved aside rather than deleted, and moved back in finally, because the GameTests
            // expect the demo map's 20-tile width.
            File.Move("maps/demo.txt", "maps/demo.away");
            try
            {
                window.Run(() =>
                {
                    window.ingame = true;
                    window.Show();
                });
                window.WaitFor(() => window.mm != null, 40);
                window.Run(() =>
                {
                    Assert.StartsWith("Map not found: ", window.mm.msgtext);
                    Assert.False(window.eng.net.connected);
                    // loadingtrd is private to Engine, so it is read by reflection; a dead thread
                    // shows loading stopped after the error instead of running on.
                    Thread loading = (Thread)typeof(Engine).GetField("loadingtrd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window.eng);
                    Assert.False(loading.IsAlive);
                });
            }
            finally
            {
                File.Move("maps/demo.away", "maps/demo.txt");
                window.Leave();
            }
        }
    }

    /// <summary>
    /// IClassFixture starts one server process for this class and kills it afterwards.
    /// </summary>
    public class AddressTests : IClassFixture<Server>
    {
        private readonly Server server;

        public AddressTests(Server server) { this.server = server; }

        [Fact]
        public void TypedAddressJoinsThatServerWhoseLinesReachTheGame()
        {
            GameWindow window = GameWindow.Open(false);
            try
            {
                window.Run(() =>
                {
                    window.Type("127.0.0.1");
                    window.Key(Keys.Return);
                });
                // eng is null while only the menu shows, so it is checked before net.
                window.WaitFor(() => window.eng != null && window.eng.net.connected);
                window.Run(() =>
                {
                    Assert.Contains("hostname=127.0.0.1", window.eng.net.server);
                    // A typed address turns predict on, while LanGameLoadsJoinsAndSendsItsState
                    // expects it off for the LAN game.
                    Assert.True(window.eng.net.predict);
                });
                // RECONNECT ends the old connection's sender; the new connection takes the lines.
                window.WaitFor(() => window.eng.net.trd != null);
                Thread sender = window.Run(() => window.eng.net.trd);
                window.Run(() => window.eng.parseCommand("RECONNECT"));
                // Join returns false, failing the test, if the old sender thread still lives after
                // 5 seconds.
                Assert.True(sender.Join(5000));
                window.WaitFor(() => window.eng.net.trd != null);
                // The server sends each typed line to every player as Data from id 0: time 600#
                // must bring the game clock to at least 600, and kick bye# must leave the game
                // with lang[68] followed by bye.
                server.Type("time 600#");
                window.WaitFor(() => window.eng.time >= 600);
                server.Type("kick bye#");
                window.WaitFor(() => !window.ingame && window.mm.msgtext == window.lang[68] + "bye");
                Assert.True(window.eng.net.trd.Join(5000));
            }
            finally { window.Leave(); }
        }
    }

    /// <summary>
    /// The collection fixture builds the network once, so the order of these tests cannot be relied
    /// on; Alpha's own tank is index 1 of tankx and tanky.
    /// </summary>
    [Collection("network")]
    public class GameTests
    {
        private readonly Network network;
        private readonly GameWindow alpha;

        public GameTests(Network network)
        {
            this.network = network;
            alpha = network.Alpha;
        }

        [Fact]
        public void LanGameLoadsJoinsAndSendsItsState()
        {
            alpha.Run(() =>
            {
                Assert.Equal(20, alpha.eng.tilemapW);
                Assert.Equal(6, alpha.eng.tileChar.Length);
                Assert.NotNull(alpha.eng.tbm);
                Assert.Equal(10, alpha.eng.gravity);
                Assert.False(alpha.eng.net.predict);
            });
            // Alpha opened first, so the server gave it id 1 and prints its packets as "1: ...";
            // the stat and name packets come on their own, so they are awaited up to 5 seconds.
            Assert.True(network.Server.Printed("Player 1 joined"));
            Assert.True(SpinWait.SpinUntil(() => network.Server.Printed("1: stat 1@") && network.Server.Printed("1: name Alpha#"), 5000));
        }

        [Fact]
        public void VehiclesDriveAndFire()
        {
            double x = 0, y = 0;
            alpha.Run(() =>
            {
                x = alpha.eng.tankx[1];
                y = alpha.eng.tanky[1];
                alpha.Key(Keys.W);
            });
            // Half a second of W held must move the tank; the left button is then held until
            // tanklastshot shows a shot.
            Thread.Sleep(500);
            alpha.Run(() =>
            {
                alpha.Release(Keys.W);
                Assert.NotEqual(Tuple.Create(x, y), Tuple.Create(alpha.eng.tankx[1], alpha.eng.tanky[1]));
                alpha.Press(MouseButtons.Left);
            });
            alpha.WaitFor(() => alpha.eng.tanklastshot > 0);
            alpha.Run(() =>
            {
                alpha.Lift(MouseButtons.Left);
                // Type 2 is what the in-game menu test reaches by its helicopter entry; its W
                // input shows both in a tfbg packet on the server and in helivec.
                alpha.eng.parseCommand("G_TYPE 2");
                alpha.Key(Keys.W);
            });
            Assert.True(SpinWait.SpinUntil(() => network.Server.Printed("1: tfbg"), 5000));
            alpha.WaitFor(() => Math.Abs(alpha.eng.helivec.X) + Math.Abs(alpha.eng.helivec.Y) > 1);
            alpha.Run(() =>
            {
                alpha.Release(Keys.W);
                // helivec is zeroed so the drift does not carry into the fighter check or later
                // tests.
                alpha.eng.helivec = new Vector2();
                alpha.eng.parseCommand("G_TYPE 3");
                x = alpha.eng.tankx[1];
                y = alpha.eng.tanky[1];
            });
            // The fighter flies on by itself.
            alpha.WaitFor(() => Math.Abs(alpha.eng.tankx[1] - x) + Math.Abs(alpha.eng.tanky[1] - y) > 1);
            alpha.Run(() =>
            {
                // Type 1 and the starting position are put back for the tests that follow.
                alpha.eng.parseCommand("G_TYPE 1");
                alpha.eng.tankx[1] = x;
                alpha.eng.tanky[1] = y;
            });
        }

        [Fact]
        public void ShotsHitVehiclesBlastsDestroyTilesAndRespawnIsByTeam()
        {
            alpha.Run(() =>
            {
                Engine eng = alpha.eng;
                // A shell of another player on the tank takes 150 hp.
                eng.hp = 100;
                eng.tankh[1] = 0;
                eng.fpslen = 0.01f;
                // From 100 hp the 150 hp shell leaves -50, so hp is not held at zero.
                eng.Fire((float)eng.tankx[1], (float)eng.tanky[1], 1, 0, 0, 1, 2);
                eng.updateProjectiles();
                Assert.Equal(-50, eng.hp);

                // A crate becomes ground; a barrel blows up and takes the crate beside it along.
                eng.BlowTile(10, 6);
                Assert.Equal(".", eng.tilemap[10][6]);
                eng.tilemap[9][8] = "b";
                // The crate at (9, 8) is checked only after updateBlasts has run the blast this
                // BlowTile starts.
                eng.BlowTile(8, 8);
                eng.updateBlasts();
                Assert.Equal(".", eng.tilemap[8][8]);
                Assert.Equal(".", eng.tilemap[9][8]);

                // With team 2 and mustrespawn, one update respawns the tank with 300 hp at y 68, a
                // blue spawn of the demo map; team goes back to 1 for the other tests.
                eng.team = 2;
                eng.mustrespawn = true;
                eng.update();
                Assert.Equal(300, eng.hp);
                Assert.Equal(68, eng.tanky[1]);
                eng.team = 1;
            });
        }

        [Fact]
        public void OtherPlayersMoveAndTheirFragsReachTheKiller()
        {
            GameWindow bravo = network.Bravo;
            bravo.Run(() =>
            {
                bravo.eng.tankx[1] = -34;
                bravo.eng.tanky[1] = 44;
                bravo.eng.team = 2;
            });
            alpha.WaitFor(() =>
            {
                int slot = Network.Slot(alpha, "Bravo");
                // Alpha keeps another player at slot + 1 in tankx and tanky but at slot in plTeam.
                return slot > 0 && alpha.eng.tankx[slot + 1] == -34 && alpha.eng.tanky[slot + 1] == 44 && alpha.eng.net.plTeam[slot] == 2;
            });
            int frags = bravo.Run(() => bravo.eng.frags);
            // The server forwards a frag N# packet only to player N, so Bravo's count rising by
            // one shows the frag reached Bravo's game.
            alpha.Run(() => alpha.eng.net.SendFrag(Network.Slot(alpha, "Bravo") + 1));
            bravo.WaitFor(() => bravo.eng.frags == frags + 1);
            bravo.Run(() => bravo.eng.team = 1);
        }

        [Fact]
        public void ChatIsSentAndShownInTheOtherGame()
        {
            GameWindow bravo = network.Bravo;
            alpha.Run(() =>
            {
                // Key sends only KeyDown, so the t leading each typed string is the character a
                // real T press would also deliver; the assert shows it is not kept in the message,
                // which lands at index 100 of chat.
                alpha.Key(Keys.T);
                Assert.True(alpha.eng.inchat);
                alpha.Type("thello");
                alpha.Key(Keys.Return);
                Assert.False(alpha.eng.inchat);
                Assert.Equal("[Alpha]  hello", alpha.eng.chat[100]);
                alpha.Key(Keys.T);
                alpha.Type("tgone");
                // Escape drops the unsent text and leaves chat without opening the menu.
                alpha.Key(Keys.Escape);
                Assert.False(alpha.eng.inchat);
                Assert.Equal("", alpha.eng.curchat);
                Assert.False(alpha.eng.menu);
            });
            // The received line ends in a space, unlike the local one.
            bravo.WaitFor(() => Array.IndexOf(bravo.eng.chat, "[Alpha]  hello ") > 0);
        }

        [Fact]
        public void PlayerListShowsWhileTabIsHeld()
        {
            // Waits for Bravo so the list drawn by renderPlayerList has another player in it.
            alpha.WaitFor(() => Network.Slot(alpha, "Bravo") > 0);
            alpha.Run(() =>
            {
                alpha.Key(Keys.Tab);
                Assert.True(alpha.eng.showlist);
                alpha.eng.renderPlayerList();
                alpha.Release(Keys.Tab);
                Assert.False(alpha.eng.showlist);
            });
        }

        [Fact]
        public void SilentPlayerIsRemoved()
        {
            alpha.Run(() =>
            {
                // Fed straight to DPlayReceive from sender 4242, an id the server has not given,
                // so no further packet from Ghost comes; Alpha must add it, then drop it within 10
                // seconds with the lang[65] message.
                NetworkPacket packet = new NetworkPacket();
                packet.Write("name Ghost#");
                alpha.eng.net.DPlayReceive(null, new ReceiveEventArgs(new ReceiveMessage { SenderID = 4242, ReceiveData = packet }));
                Assert.True(Network.Slot(alpha, "Ghost") > 0);
                Assert.Contains("Ghost joined the game", alpha.eng.chat);
            });
            alpha.WaitFor(() => Network.Slot(alpha, "Ghost") == 0, 10);
            alpha.Run(() => Assert.Contains("Ghost" + alpha.lang[65], alpha.eng.chat));
        }

        [Fact]
        public void ConsoleRunsTypedCommands()
        {
            alpha.Run(() =>
            {
                alpha.Key(Keys.Oemtilde);
                Assert.True(alpha.eng.drawConsole);
                alpha.Type("PHYS_GRAVITY 12");
                alpha.Key(Keys.Return);
                Assert.Equal(12, alpha.eng.gravity);
                alpha.Type("HELP");
                alpha.Key(Keys.Return);
                Assert.Contains("- LIVE   -  set your hp to 100", alpha.eng.console);
                alpha.Type("FOO");
                alpha.Key(Keys.Return);
                Assert.Equal("Unknown command (type '?' for full list)", alpha.eng.console[100]);
                alpha.Type("DIE");
                alpha.Key(Keys.Return);
                Assert.Equal(0, alpha.eng.hp);
                alpha.Type("LIVE");
                alpha.Key(Keys.Return);
                Assert.Equal(100, alpha.eng.hp);
                // Gravity goes back to 10, the value LanGameLoadsJoinsAndSendsItsState expects.
                alpha.Type("PHYS_GRAVITY 10");
                alpha.Key(Keys.Return);
                alpha.Key(Keys.Oemtilde);
                Assert.False(alpha.eng.drawConsole);
            });
        }

        [Fact]
        public void ManualCameraMovesWithTheNumpadAndLocksOnAPlayer()
        {
            alpha.Run(() =>
            {
                // CAMMODE 1 gives the manual camera and CAMZ 0 a known start, so NumPad8 must make
                // camzz positive.
                alpha.eng.parseCommand("CAMMODE 1");
                alpha.eng.parseCommand("CAMZ 0");
                alpha.Key(Keys.NumPad8);
                Assert.True(alpha.eng.camzz > 0);
                alpha.eng.update();
                // The camera looks 10 units ahead of camzz; a recent explosion shakes camz but not that aim.
                Assert.Equal(alpha.eng.camzz + Math.Cos(alpha.eng.camang) * 10, alpha.eng.tcamz, 3);
                // With CAMLOCK 1, one update aims tcamx at Alpha's own tank, index 1; both modes
                // are reset afterwards.
                alpha.eng.parseCommand("CAMLOCK 1");
                alpha.eng.update();
                Assert.Equal((float)alpha.eng.tankx[1], alpha.eng.tcamx);
                alpha.eng.parseCommand("CAMLOCK 0");
                alpha.eng.parseCommand("CAMMODE 0");
            });
        }

        [Fact]
        public void LogsRecordTheEngineAndWithNetLogThePackets()
        {
            Assert.Contains("Engine created", Read("log.txt"));
            // NET_LOG stays on for 500 ms so packets are logged both ways.
            alpha.Run(() => alpha.eng.parseCommand("NET_LOG 1"));
            Thread.Sleep(500);
            alpha.Run(() => alpha.eng.parseCommand("NET_LOG 0"));
            Assert.Contains("data: stat", Read("net_output_log.txt"));
            Assert.Contains("data: ", Read("net_input_log.txt"));
        }

        private static string Read(string file)
        {
            // FileShare.ReadWrite lets the log be opened while the game still has it open for
            // writing.
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void InGameMenuTakesVehicleAndTeamKeepsFullscreenAndDisconnects()
        {
            Options fullscreen = new Options();
            fullscreen.fullscreen = true;
            fullscreen.partquality = 1;
            fullscreen.lighting = true;
            // Written before the window opens; after the vehicle change the file must still say
            // fullscreen, so the menu's saving keeps the other options.
            using (FileStream stream = File.Create("options.xml"))
                new System.Runtime.Serialization.Formatters.Soap.SoapFormatter().Serialize(stream, fullscreen);
            // Alpha stops drawing while this game is played.
            alpha.Run(() => alpha.Hide());
            GameWindow window = GameWindow.Open(true);
            try
            {
                window.Run(() => window.Key(Keys.Escape));
                // Clicks are window coordinates; menustad reaching 70 is taken as the menu being
                // open, and the 200 ms pauses give each click time to take effect.
                window.WaitFor(() => window.eng.menustad >= 70);
                window.Run(() => window.Click(210, 240));      // vehicle
                Thread.Sleep(200);
                window.Run(() => window.Click(480, 300));      // helicopter
                window.WaitFor(() => window.eng.tgttype == 2 && !window.eng.menu);
                window.WaitFor(() => window.eng.menustad == 0);
                Assert.True(MenuTests.ReadOptions().fullscreen);
                window.Run(() =>
                {
                    window.eng.mustrespawn = true;
                    // The forced respawn makes type take the chosen tgttype.
                    window.eng.update();
                    Assert.Equal(2, window.eng.type);
                    window.Key(Keys.Escape);
                });
                window.WaitFor(() => window.eng.menustad >= 70);
                window.Run(() => window.Click(210, 240));
                Thread.Sleep(200);
                window.Run(() => window.Click(480, 490));      // blue team
                window.WaitFor(() => window.eng.team == 2);
                // Disconnect brings back the main menu and ends the sender thread.
                window.Run(() => window.Click(210, 360));      // disconnect
                window.WaitFor(() => window.mm != null && !window.ingame);
                Assert.True(window.eng.net.trd.Join(5000));
            }
            finally
            {
                window.Leave();
                File.Delete("options.xml");
                // Alpha is shown and painted at once so its frames run again for the following
                // tests.
                alpha.Run(() =>
                {
                    alpha.Show();
                    alpha.Refresh();
                });
            }
        }

        [Fact]
        public void ProjectionKeepsTheWindowsAspectRatio()
        {
            alpha.Run(() =>
            {
                // render builds mP; M22 over M11 of a perspective matrix equals the aspect ratio
                // it was made with.
                alpha.eng.render();
                Assert.Equal((float)alpha.Width / alpha.Height, alpha.eng.mP.M22 / alpha.eng.mP.M11, 3);
            });
        }

        [Fact]
        public void ParticlesPastTheArrayAreDropped()
        {
            alpha.Run(() =>
            {
                // 10005 particles go past the array's end; the test passes as long as neither
                // creating nor rendering them throws.
                for (int i = 0; i < 10005; i++) alpha.eng.CreateParticle(0, 0, 0, new Vector3(), 1, 100, 0.2f, 1);
                alpha.eng.renderParticles();
            });
        }
    }
}
