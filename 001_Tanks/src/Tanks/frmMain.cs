using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectPlay;
using Microsoft.DirectX.DirectInput;

namespace Tanks
{
    public partial class frmMain : Form
    {
        public Engine eng;
        /// <summary>
        /// True once an Engine exists for the current game session. The menu branch clears it, so
        /// entering the game again builds a fresh Engine.
        /// </summary>
        private bool loaded = false;
        public bool ingame = false;
        public bool mloaded = false;
        public Cursor cursor;
        public Cursor cursor2;
        public MainMenu mm;
        /// <summary>
        /// When not empty, this text is shown for 10 seconds in every newly built menu. It is never
        /// cleared here.
        /// </summary>
        public string msg = "";
        public Address addr;
        public string langfile = "en.txt";
        public string[] lang;
        public frmMain()
        {
            InitializeComponent();
            // With Opaque and AllPaintingInWmPaint, the background is never erased before Paint,
            // so the rendering alone fills the window.
            SetStyle(ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);
            try
            {
                string tmp = "";
                // Index 0 is the program path. A "-lang" given as the last argument throws
                // IndexOutOfRange, and the empty catch keeps "en.txt".
                for (int i = 0; i < Environment.GetCommandLineArgs().Length; i++)
                {
                    tmp = Environment.GetCommandLineArgs()[i];
                    if (tmp == "-lan") ingame = true;
                    if (tmp == "-lang") { langfile = Environment.GetCommandLineArgs()[i + 1]; }
                }
            }
            catch { }
            // This read is outside the try, so a missing language file makes the constructor
            // throw.
            lang = File.ReadAllLines(Application.StartupPath + "\\lang\\" + langfile);
        }

        private void frmMain_Paint(object sender, PaintEventArgs e)
        {
            if (ingame)
            {
                // Cleared here so that leaving the game rebuilds the MainMenu.
                mloaded = false;
                try
                {
                    // First paint of a game session: fill the primary screen's working area, then
                    // create the Engine.
                    if (!loaded)
                    {
                        Width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                        Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                        Location = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Location;
                        Top = 0;
                        eng = new Engine(this);
                        eng.log.log(this, "Engine created");
                        loaded = true;
                        eng.msg(this.lang[1], 8);

                    }
                    // type 1 is tank, 2 helicopter, 3 fighter. Mouse input is skipped while the
                    // in-game menu is open. Errors here are dropped so that render and update
                    // still run.
                    try
                    {
                        if (eng.type == 1) eng.processKey_Tank();
                        if (eng.type == 2) eng.processKey_Heli();
                        if(eng.type==3) eng.processKey_Fighter();
                        if (!eng.menu)
                        {
                            if (eng.type == 1) eng.processMouse_Tank();
                            if (eng.type == 2) eng.processMouse_Heli();
                            if (eng.type == 3) eng.processMouse_Fighter();
                        }
                    }
                    catch (Exception) { }
                    // Only IOException is caught around render and update. Any other exception
                    // leaves Paint.
                    eng.render();
                    eng.update();
                }
                catch (IOException)
                {
                }
                // Asking for another paint here keeps the loop running without a timer.
                Invalidate();
            }
            else
            {
                // Cleared so the next switch to ingame creates a new Engine.
                loaded = false;
                if (!mloaded)
                {
                    addr = null;
                    this.Width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                    this.Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                    this.Location = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Location;
                    this.Top = 0;
                    mm = new MainMenu(this);
                    mloaded = true;
                    if (msg != "")
                    {
                        mm.msgtext = msg;
                        mm.msgtime = 10.0f;
                        mm.msgtimetot = 10.0f;
                    }
                }
                mm.render();
                Invalidate();
            }
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // Both cursor files must exist under the program folder, or Load throws.
            cursor2 = new System.Windows.Forms.Cursor(Application.StartupPath + "\\cursors\\ingame.cur");
            cursor = new System.Windows.Forms.Cursor(Application.StartupPath + "\\cursors\\menu.cur");
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            
            try
            {
                // In the menu eng is null, and the catch absorbs the resulting exception.
                if (eng.net.trd != null) eng.net.trd.Abort();
            }
            catch { }
            // Closes the whole application for any other close reason. The check avoids calling
            // Exit again when Exit itself started the close.
            if (e.CloseReason != CloseReason.ApplicationExitCall) Application.Exit();
        }

        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (ingame)
                {
                    // The list stays visible only while Tab is held. KeyUp hides it.
                    if (e.KeyCode == Keys.Tab) eng.showlist = true;
                    // menustad above 0 closes the menu and 0 opens it. Any other value leaves it
                    // unchanged. Escape in chat cancels the chat, and F typed into chat or the
                    // console is text.
                    if (e.KeyCode == Keys.Escape && !eng.inchat || e.KeyCode == Keys.F && !eng.inchat && !eng.drawConsole)
                    {
                        if (eng.menustad > 0) eng.menu = false;
                        if (eng.menustad == 0) eng.menu = true;
                    }
                    if (e.KeyCode == Keys.Oemtilde) eng.drawConsole = !eng.drawConsole;
                    // End sends no character, so the chat starts with the space that T's 't' becomes.
                    if (e.KeyCode == Keys.End && !eng.drawConsole && !eng.inchat) eng.curchat = " ";
                    if ((e.KeyCode == Keys.T || e.KeyCode == Keys.End) && !eng.drawConsole) eng.inchat = true;
                    // The console check comes before the chat check. A console line is echoed,
                    // parsed as a command, then cleared.
                    if (e.KeyCode == Keys.Return && eng.drawConsole)
                    {
                        eng.addConsole(eng.curconstr);
                        eng.parseCommand(eng.curconstr);
                        eng.curconstr = "";
                    }
                    // The message is added to the local chat first, then sent with a "chat "
                    // prefix and a " #" ending, and the chat input closes.
                    if (e.KeyCode == Keys.Return && eng.inchat)
                    {
                        eng.addChat("[" + eng.net.myname + "] " + eng.curchat);
                        eng.net.Send("chat [" + eng.net.myname + "] " + eng.curchat + " #");
                        eng.curchat = "";
                        eng.inchat = false;
                    }
                    if (e.KeyCode == Keys.Escape && eng.inchat)
                    {
                        eng.inchat = false;
                        eng.curchat = "";
                    }
                    // Free camera. Each step is scaled by fpslen, so speed follows frame time.
                    // NumPad8 moves along camang: at camang 0, sin is 0 and cos is 1, so only
                    // camzz grows, by 7*fpslen.
                    if (eng.cammode == 1)
                    {
                        if (e.KeyCode == Keys.NumPad4)
                        {
                            eng.camang -= eng.fpslen * 1;
                        }
                        if (e.KeyCode == Keys.NumPad6)
                        {
                            eng.camang += eng.fpslen * 1;
                        }
                        if (e.KeyCode == Keys.NumPad7)
                        {
                            eng.camyy += eng.fpslen * 5f;
                        }
                        if (e.KeyCode == Keys.NumPad1)
                        {
                            eng.camyy -= eng.fpslen * 5f;
                        }
                        if (e.KeyCode == Keys.NumPad9)
                        {
                            eng.tcamy += eng.fpslen * 5f;
                        }
                        if (e.KeyCode == Keys.NumPad3)
                        {
                            eng.tcamy -= eng.fpslen * 5f;
                        }
                        if (e.KeyCode == Keys.NumPad8)
                        {
                            eng.camxx += (float)Math.Sin(eng.camang) * eng.fpslen * 7.0f;
                            eng.camzz += (float)Math.Cos(eng.camang) * eng.fpslen * 7.0f;
                        }
                    }
                }
                else
                {
                    // In the menu, Return passes control to mm.Inet.
                    if (e.KeyCode == Keys.Return)
                    {
                        mm.Inet();
                    }
                }
            }
            catch { }
        }

        private void frmMain_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                if (ingame)
                {
                    // The console takes letters, digits, punctuation and separators, but not the
                    // backtick that toggles it. Any other character, such as Backspace, clears the
                    // whole line, and so does a key press while the console is closed.
                    if (eng.drawConsole && e.KeyChar != '`' && (Char.IsLetterOrDigit(e.KeyChar) || Char.IsPunctuation(e.KeyChar) || Char.IsSeparator(e.KeyChar)))
                    {
                        eng.curconstr += e.KeyChar;
                    }
                    else eng.curconstr = "";
                    if (eng.inchat && (Char.IsLetterOrDigit(e.KeyChar) || Char.IsPunctuation(e.KeyChar) || Char.IsSeparator(e.KeyChar)))
                    {
                        eng.curchat += e.KeyChar;
                        // The check runs on every character but only changes a chat whose first
                        // character is still 't'.
                        if (eng.curchat[0] == 't') eng.curchat = " " + eng.curchat.Remove(0, 1);
                    }
                    // 'm' toggles the mouse lock only when neither chat nor console is taking
                    // text.
                    if (e.KeyChar == 'm' && !eng.inchat && !eng.drawConsole) eng.mouselock = !eng.mouselock;
                }
                else
                {
                    // Typing in the menu builds the address text in mm.addr. Any other character,
                    // such as Backspace, resets it.
                    if (Char.IsLetterOrDigit(e.KeyChar) || Char.IsPunctuation(e.KeyChar) || Char.IsSeparator(e.KeyChar))
                    {
                        mm.addr += e.KeyChar;
                        mm.entaddr = true;
                    }
                    else mm.addr = "";
                }
            }
            catch { }
        }

        private void frmMain_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Each object is updated in its own try, so a null eng in the menu, or a null mm
                // in game, does not stop the other from getting the position.
                eng.mmx = e.X;
                eng.mmy = e.Y;
            }
            catch { }
            try
            {
                mm.mmx = e.X;
                mm.mmy = e.Y;
            }
            catch { }
        }

        private void frmMain_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // The click is recorded on button release, not on press.
                eng.clicked = true;
            }
            catch{}
            try
            {
                mm.clicked = true;
            }
            catch { }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Every 50 ms tick resets mm.condo to 15. Before the menu exists, the exception is
                // swallowed.
                mm.condo = 15;
            }
            catch{}
        }

        private void frmMain_KeyUp(object sender, KeyEventArgs e)
        {
            // The explicit null check is needed because Tab can be released before any Engine
            // exists.
            if (e.KeyCode == Keys.Tab && eng != null)
                eng.showlist = false;
        }
    }
}
