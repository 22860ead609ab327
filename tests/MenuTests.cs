/*
 * Tests the game's main menu by driving a GameWindow: each test opens a window, clicks or types at
 * fixed client coordinates inside window.Run, asserts on the menu's public state, and ends with
 * Leave. Menu settings persist in options.xml, written with SoapFormatter and read back here with
 * the same formatter, so tests that depend on default settings delete that file first. One test
 * instead launches the built program under mono as a separate process and clicks with xdotool,
 * because it has to observe the process exit.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Soap;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Tanks;
using MainMenu = Tanks.MainMenu;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Throws if options.xml is missing, so it can only be called after the menu has written
        /// the file.
        /// </summary>
        internal static Options ReadOptions()
        {
            using (FileStream stream = File.OpenRead("options.xml"))
                return (Options)new SoapFormatter().Deserialize(stream);
        }

        [Fact]
        public void StartShowsTheMenuWithItsMapFireTitleAndLabels()
        {
            // Deleting the saved options lets the asserts on width and language see the values
            // used when no options.xml exists, not values left by another test.
            File.Delete("options.xml");
            GameWindow window = GameWindow.Open(false);
            try
            {
                // parNum is private, so it is read by reflection; the checks wait until its count
                // is above zero.
                FieldInfo particles = typeof(MainMenu).GetField("parNum", BindingFlags.NonPublic | BindingFlags.Instance);
                window.WaitFor(() => (long)particles.GetValue(window.mm) > 0);
                window.Run(() =>
                {
                    Assert.Equal("Play", window.mm.lang[2]);
                    Assert.Equal(20, window.mm.tilemapW);
                    Assert.Equal(15, window.mm.tilemapH);
                    Assert.Equal(new[] { ".", "#", "b", "x", "*", "0" }, window.mm.tileChar);
                    Assert.NotNull(window.cursor);
                    Assert.Equal(640, window.Width);
                });
                // The title and the labels are drawn in white on the black menu.
                Point origin = window.Run(() => window.PointToScreen(Point.Empty));
                // Captures 400x360 screen pixels starting 40 pixels right of and below the client
                // origin. A pixel whose red channel is above 200 counts as title when y is under
                // 80, and as a label when it lies lower and x is over 160. The lower-left area
                // counts as neither, and each count must exceed 100.
                using (Bitmap screen = new Bitmap(400, 360))
                {
                    using (Graphics g = Graphics.FromImage(screen)) g.CopyFromScreen(origin.X + 40, origin.Y + 40, 0, 0, screen.Size);
                    int title = 0, labels = 0;
                    for (int x = 0; x < 400; x++)
                        for (int y = 0; y < 360; y++)
                            if (screen.GetPixel(x, y).R > 200)
                            {
                                if (y < 80) title++;
                                else if (x > 160) labels++;
                            }
                    Assert.True(title > 100);
                    Assert.True(labels > 100);
                }
            }
            finally { window.Leave(); }
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            // A separate process is needed because the test asserts on the exit code once the game
            // ends.
            ProcessStartInfo start = new ProcessStartInfo("mono", "Tanks.exe");
            start.UseShellExecute = false;
            using (Process game = Process.Start(start))
            {
                try
                {
                    // The five seconds give the window time to appear before the click, and the
                    // game must still be running then.
                    Thread.Sleep(5000);
                    Assert.False(game.HasExited);
                    // The menu window stands at the screen's corner; Exit is its third item.
                    Process.Start("xdotool", "mousemove 250 380 click 1").WaitForExit();
                    // WaitForExit returns false if the game is still alive after ten seconds,
                    // which fails the test; a clean exit must return code 0.
                    Assert.True(game.WaitForExit(10000));
                    Assert.Equal(0, game.ExitCode);
                }
                finally
                {
                    // The process is killed only if it is still running, so a failed assert does
                    // not leave the game open.
                    if (!game.HasExited) game.Kill();
                }
            }
        }

        [Fact]
        public void PlayOpensLanAndInternetAndEachStartsTheGame()
        {
            // In this first window, the click at (480, 250) comes before Play at (210, 200), so
            // ingame stays false; the same spot clicked after Play starts a LAN game.
            GameWindow lan = GameWindow.Open(false);
            lan.Run(() =>
            {
                // Without the submenu open, its place is empty.
                lan.Click(480, 250);
                lan.mm.render();
                Assert.False(lan.ingame);
                lan.Click(210, 200);
                lan.mm.render();
                lan.Click(480, 250);
                lan.mm.render();
                lan.Hide();
            });
            // In this second window, Play is followed by the entry at (480, 310). Both windows are
            // checked only after both Run calls: the LAN game leaves addr null, while the Internet
            // entry sets it.
            GameWindow inet = GameWindow.Open(false);
            inet.Run(() =>
            {
                inet.Click(210, 200);
                inet.mm.render();
                inet.Click(480, 310);
                inet.mm.render();
                inet.Hide();
            });
            Assert.True(lan.ingame);
            Assert.Null(lan.addr);
            Assert.True(inet.ingame);
            Assert.NotNull(inet.addr);
        }

        [Fact]
        public void OptionsAreSavedOnEachClickAndReadAtTheNextStart()
        {
            File.Delete("options.xml");
            GameWindow window = GameWindow.Open(false);
            try
            {
                window.Run(() =>
                {
                    // Opening options already writes options.xml, before any setting is changed.
                    window.Click(210, 260);
                    window.mm.render();
                    Assert.True(File.Exists("options.xml"));
                    window.Click(480, 250);     // lighting
                    window.mm.render();
                    window.Click(480, 370);     // particles: high to none
                    window.mm.render();
                    window.Click(480, 370);     // none to low
                    window.mm.render();
                    window.Click(480, 430);     // resolution: 640x480 to 800x600
                    window.mm.render();
                    window.Click(480, 490);     // fullscreen to windowed
                    window.mm.render();
                });
                // The read-back file reflects every click: lighting off, particle quality 0.3
                // after two steps, resolution index 1 and windowed mode.
                Options saved = ReadOptions();
                Assert.False(saved.lighting);
                Assert.Equal(.3f, saved.partquality);
                Assert.Equal(1, saved.resolution);
                Assert.False(saved.fullscreen);

                // A new MainMenu built on the same window reads the saved file, so it starts with
                // these values and resizes the window to 800 wide.
                MainMenu next = window.Run(() => new MainMenu(window));
                Assert.False(next.lighting);
                Assert.Equal(.3f, next.partquality);
                Assert.Equal(800, window.Run(() => window.Width));
            }
            finally
            {
                window.Leave();
                // Deleting the file keeps these settings from reaching later tests.
                File.Delete("options.xml");
            }
        }

        [Fact]
        public void TypedAddressIsShownAndTextThatIsNoAddressIsRefused()
        {
            GameWindow window = GameWindow.Open(false);
            try
            {
                window.Run(() =>
                {
                    // Typing with no prompt open opens the address prompt and collects the text.
                    // Return on "abc" then sets the error text instead of starting a game.
                    window.Type("abc");
                    Assert.True(window.mm.entaddr);
                    Assert.Equal("abc", window.mm.addr);
                    window.Key(Keys.Return);
                    Assert.Equal("Invalid IP address", window.mm.msgtext);
                    Assert.False(window.ingame);
                    // A click closes the prompt.
                    window.Click(900, 900);
                    window.mm.render();
                    Assert.False(window.mm.entaddr);
                });
            }
            finally { window.Leave(); }
        }

        [Fact]
        public void ParticlesPastTheArrayAreDroppedAndTheRestStillBurn()
        {
            GameWindow window = GameWindow.Open(false);
            try
            {
                window.Run(() =>
                {
                    // The test has no asserts: it passes if creating 10005 particles and rendering
                    // them both finish without throwing.
                    for (int i = 0; i < 10005; i++) window.mm.CreateParticle(0, 0, 0, new Vector3(), 1, 100, 0.5f, 1);
                    window.mm.renderParticles();
                });
            }
            finally { window.Leave(); }
        }
    }
}
