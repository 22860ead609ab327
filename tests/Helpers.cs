using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AssemblyFixture(typeof(Tests.Ui.Shutdown))]

namespace Tests
{
    /// <summary>
    /// The UI thread with its message loop; every window of the tests lives on it, as the
    /// windows of one program do (Mono's X11 driver is not safe with windows on several threads).
    /// </summary>
    public static class Ui
    {
        private static readonly Control marshal;

        static Ui()
        {
            // The programs run from their output folder: diff.fx, options.xml and the logs are relative.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            ManualResetEvent ready = new ManualResetEvent(false);
            Control created = null;
            Thread thread = new Thread(() =>
            {
                created = new Control();
                IntPtr handle = created.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            marshal = created;
        }

        /// <summary>
        /// After the last test the windows go and the message loop ends, so that no timer draws
        /// while the runtime finalizes System.Drawing's objects on its way out.
        /// </summary>
        public sealed class Shutdown : IDisposable
        {
            public void Dispose()
            {
                Run(() =>
                {
                    foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>())) form.Dispose();
                    Application.ExitThread();
                });
            }
        }

        public static T Run<T>(Func<T> step) { return (T)marshal.Invoke(step); }

        public static void Run(Action step) { marshal.Invoke(step); }

        public static T Run<T>(this Control window, Func<T> step) { return Run(step); }

        public static void Run(this Control window, Action step) { Run(step); }

        public static void WaitFor(this Control window, Func<bool> condition, int seconds = 20)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!Run(condition))
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("Condition not met in " + seconds + " s");
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>The game's window; the tests give it keys, typing and clicks as a user does.</summary>
    public class GameWindow : Tanks.frmMain
    {
        public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }

        public void Release(Keys key) { OnKeyUp(new KeyEventArgs(key)); }

        public void Type(string text)
        {
            foreach (char c in text) OnKeyPress(new KeyPressEventArgs(c));
        }

        public void Press(MouseButtons button) { OnMouseDown(new MouseEventArgs(button, 1, 0, 0, 0)); }

        public void Lift(MouseButtons button) { OnMouseUp(new MouseEventArgs(button, 1, 0, 0, 0)); }

        public void Click(int x, int y)
        {
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>Opens the window: the main menu, or with lan the game, which loads and joins the server.</summary>
        public static GameWindow Open(bool lan)
        {
            GameWindow window = Ui.Run(() => new GameWindow());
            window.Run(() =>
            {
                window.ingame = lan;
                window.Show();
                // A window that paints without end leaves no paint for another: paint it now.
                window.Refresh();
            });
            if (lan) window.WaitFor(() => window.eng != null && window.eng.net.connected);
            else window.WaitFor(() => window.mm != null);
            return window;
        }

        /// <summary>Hides the window and leaves the game; closing it would end the program.</summary>
        public void Leave()
        {
            this.Run(() =>
            {
                Hide();
                if (eng == null) return;
                if (eng.net.trd != null) eng.net.trd.Abort();
                eng.net.Disconnect();
            });
        }
    }

    /// <summary>The game-server stand-in, run as its README says; lines can be typed into it.</summary>
    public sealed class Server : IDisposable
    {
        private readonly Process process;
        private readonly List<string> output = new List<string>();

        public Server()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "TanksServer.exe");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
            SpinWait.SpinUntil(() => Printed("Session"), 20000);
        }

        public bool Printed(string text)
        {
            lock (output) return output.Exists(line => line != null && line.Contains(text));
        }

        public void Type(string line) { process.StandardInput.WriteLine(line); }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>The server and two games joined to it by the LAN search, named Alpha and Bravo.</summary>
    public sealed class Network : IDisposable
    {
        public readonly Server Server = new Server();
        public readonly GameWindow Alpha;
        public readonly GameWindow Bravo;

        public Network()
        {
            Alpha = GameWindow.Open(true);
            Bravo = GameWindow.Open(true);
            // Bravo plays without drawing, so that Alpha's frames run; it waits away from the
            // spawn points, where it would stand in Alpha's way.
            Bravo.Run(() =>
            {
                Bravo.Hide();
                Bravo.eng.tankx[1] = -30;
                Bravo.eng.tanky[1] = 40;
            });
            Alpha.Run(() => Alpha.eng.parseCommand("NET_NAME Alpha"));
            Bravo.Run(() => Bravo.eng.parseCommand("NET_NAME Bravo"));
        }

        /// <summary>The slot in which a game holds the named player, 0 while it has none.</summary>
        public static int Slot(GameWindow game, string name)
        {
            for (int i = 1; i <= game.eng.net.plCnt; i++)
                if (game.eng.net.plName[i] == name) return i;
            return 0;
        }

        public void Dispose()
        {
            Alpha.Leave();
            Bravo.Leave();
            Server.Dispose();
        }
    }

    [CollectionDefinition("network")]
    public class NetworkCollection : ICollectionFixture<Network> { }
}
