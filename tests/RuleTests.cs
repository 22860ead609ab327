/*
 * TimerTests runs DXUtil.Timer through reset, elapsed, stop, advance and start commands, where the
 * order matters because elapsed readings are measured between calls. ReceiveTests uses the shared
 * Network fixture of the "network" collection and feeds hand-built packets straight to
 * Net.DPlayReceive. The packets check how "#"-ended messages with "@"-separated fields are split,
 * how each sender's unfinished text is buffered, and how player slots, chat, game settings and
 * prediction are filled in.
 */
using System.Threading;
using Microsoft.DirectX.DirectPlay;
using Tanks;
using Xunit;

namespace Tests
{
    public class TimerTests
    {
        [Fact]
        public void TimerCountsSecondsAndLeavesStoppedTimeOut()
        {
            // The absolute time is taken before Reset so the later difference spans the whole
            // test.
            float absolute = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
            DXUtil.Timer(DirectXTimer.Reset);
            // This first elapsed call sets the mark for the next one, so the 200 ms sleep reads
            // 0.15 to 1, and an immediate repeat reads near zero.
            DXUtil.Timer(DirectXTimer.GetElapsedTime);
            Thread.Sleep(200);
            float elapsed = DXUtil.Timer(DirectXTimer.GetElapsedTime);
            Assert.InRange(elapsed, 0.15f, 1f);
            Assert.InRange(DXUtil.Timer(DirectXTimer.GetElapsedTime), 0f, 0.05f);

            DXUtil.Timer(DirectXTimer.Stop);
            float stopped = DXUtil.Timer(DirectXTimer.GetApplicationTime);
            Thread.Sleep(200);
            Assert.Equal(stopped, DXUtil.Timer(DirectXTimer.GetApplicationTime));
            // On the stopped timer, Advance moves application time ahead by exactly 0.1 s, checked
            // to three decimals.
            DXUtil.Timer(DirectXTimer.Advance);
            Assert.Equal(stopped + 0.1f, DXUtil.Timer(DirectXTimer.GetApplicationTime), 3);
            DXUtil.Timer(DirectXTimer.Start);
            Thread.Sleep(100);
            // After Start, the reading equals stopped plus 0.1 from Advance plus about 0.1 of
            // sleep, so the difference lies between 0.15 and 0.6.
            Assert.InRange(DXUtil.Timer(DirectXTimer.GetApplicationTime) - stopped, 0.15f, 0.6f);
            // The absolute time goes on through a stop, counted from the process's own clock.
            Assert.InRange(DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - absolute, 0.45f, 2f);
            Assert.True(absolute < 100000);
            // Reset brings application time back to near zero.
            DXUtil.Timer(DirectXTimer.Reset);
            Assert.InRange(DXUtil.Timer(DirectXTimer.GetApplicationTime), 0f, 0.05f);
        }
    }

    [Collection("network")]
    public class ReceiveTests
    {
        private readonly Network network;

        public ReceiveTests(Network network) { this.network = network; }

        /// <summary>
        /// Builds a NetworkPacket from the string and calls the receive handler directly with the
        /// given sender id, so no connection is needed.
        /// </summary>
        private static void Receive(Net net, int sender, string data)
        {
            NetworkPacket packet = new NetworkPacket();
            packet.Write(data);
            net.DPlayReceive(null, new ReceiveEventArgs(new ReceiveMessage { SenderID = sender, ReceiveData = packet }));
        }

        [Fact]
        public void PacketsOfAPlayerAreBufferedAndParsedMessageByMessage()
        {
            GameWindow alpha = network.Alpha;
            alpha.Run(() =>
            {
                Engine eng = alpha.eng;
                Net net = new Net(eng);
                // Sender 77 takes slot 1 on its first packet. The complete name message is
                // handled, while "pos  1.5@" has no closing "#" and stays in that slot's buffer.
                Receive(net, 77, "name Zed#pos  1.5@");
                Assert.Equal(1, net.plCnt);
                Assert.Equal(77, net.plID[1]);
                Assert.Equal("Zed", net.plName[1]);
                Assert.Equal("Zed joined the game", eng.chat[100]);
                Assert.Equal("pos  1.5@", net.plBuffer[1]);

                // The new data is appended to the buffered text: x 1.5 comes from the first packet
                // and y -8 from this one. A second message from the same sender adds no player,
                // and packetsgot counts both packets.
                Receive(net, 77, "-8@0.5@0.25@1024#stat 2@80@3@#");
                Assert.Equal(1, net.plCnt);
                Assert.Equal(1.5, net.plX[1]);
                Assert.Equal(-8, net.plY[1]);
                Assert.Equal(1, net.plTeam[1]);
                Assert.Equal(2, net.plType[1]);
                Assert.Equal(80, net.plHp[1]);
                Assert.Equal(3, net.plFrags[1]);
                Assert.Equal(2, net.packetsgot);

                // A new sender id opens slot 2 with team 2. The chat text loses its first
                // character, so "tZed: hi " is shown as "Zed: hi ".
                Receive(net, 78, "pos  0@0@0@0@0#chat tZed: hi #");
                Assert.Equal(2, net.plCnt);
                Assert.Equal(2, net.plTeam[2]);
                Assert.Equal("Zed: hi ", eng.chat[100]);

                // A map outside maps/ is refused; the game type is still taken.
                Receive(net, 0, "game Team@../data/tiles.ini#");
                // "Team" gives game type 2 while the map stays demo.txt; "Deathmatch" gives 1.
                Assert.Equal(2, eng.gametype);
                Assert.Equal("demo.txt", eng.map);
                Receive(net, 0, "game Deathmatch@demo.txt#");
                Assert.Equal(1, eng.gametype);

                // With prediction, a player who only turns has its own tank turned (the last slot's).
                Receive(net, 79, "stat 1@100@0@#pos  -60@60@0@0@2#");
                // fpslen of 0.1 gives the simulation a nonzero time step, and the turn then shows
                // as a negative angle in tanka at slot plCnt + 1.
                net.predict = true;
                eng.fpslen = 0.1f;
                net.SimulateMovement();
                Assert.True(eng.tanka[net.plCnt + 1] < 0);
            });
        }
    }
}
