/*
 * Runs a tank, helicopter and fighter combat game through one class whose public fields hold all
 * shared state. Reload builds the Direct3D device, the DirectInput keyboard and mouse, fonts,
 * textures, shaders, tiles, models, the map and particles, and then connects the network, while a
 * second thread draws a progress screen until it is aborted. During play, the input methods for
 * the current vehicle, update and render all read and write the same parallel arrays, where slot 1
 * is the local player and higher slots are players known to net. Console lines, typed or read from
 * files under data, go through parseCommand and change these fields at run time.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Threading;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Soap;


namespace Tanks
{
    /// <summary>
    /// Central game object handed to other classes (for example JunkObject receives this), so
    /// almost every field is public and is read or written from outside as well as by the methods
    /// below.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// Replaced by every Reload. It is disposed by the RELOAD command, by the quit item of the
        /// menu, by a failed map load and by a network timeout during loading.
        /// </summary>
        public Device dev = null; // Rendering device
        /// <summary>
        /// Recreated and reacquired inside the catch blocks of the processKey_ methods whenever
        /// reading its state throws.
        /// </summary>
        public Microsoft.DirectX.DirectInput.Device didev = null; //Keyboard
        /// <summary>
        /// Recreated and reacquired inside the catch blocks of the processMouse_ methods whenever
        /// reading its state throws.
        /// </summary>
        public Microsoft.DirectX.DirectInput.Device didev2 = null; //Mouse
        /// <summary>
        /// Owning form. It supplies the lang table, the window size and cursors, and it is the
        /// window the device and both input devices bind to. Setting its ingame to false and msg to
        /// a text is how loading failures leave the game.
        /// </summary>
        public frmMain sndr;
        /// <summary>
        /// Shared sprite batch for all 2D drawing. Each render method calls Begin and End on it, so
        /// two methods must never have it open at once.
        /// </summary>
        public Sprite spr;
        /// <summary>
        /// Created lazily by the loading-screen thread on its first pass. renderHUD later uses it
        /// as a second sprite batch, so the loading screen has to have run once before the HUD is
        /// drawn.
        /// </summary>
        public Sprite sprloading;
        public Sprite sprptr;
        /// <summary>
        /// Sphere of radius 0.5 that renderPhysDebug draws at each collision probe point of the
        /// local tank.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Mesh physdebugmesh;

        /// <summary>
        /// Flipped by the P key in processKey_Tank and processKey_Heli, once per call while the key
        /// is held down.
        /// </summary>
        public bool physdebug = true;
        /// <summary>
        /// While true, renderMenu slides the menu panel in, and render stops re-centring the OS
        /// cursor and shows the menu cursor.
        /// </summary>
        public bool menu = false;
        /// <summary>
        /// Detail text under the loading image. LoadMesh writes the file currently being read into
        /// it.
        /// </summary>
        public string loadstr = "";
        /// <summary>
        /// Stage text for the loading screen, drawn after lang[27]. Reload sets it from lang
        /// entries as each stage starts.
        /// </summary>
        private string loadstr2 = "Initializing";
        private System.Drawing.Color clr;
        /// <summary>
        /// Makes the first mouse read snap the turret straight to the aim angle instead of turning
        /// it step by step.
        /// </summary>
        private bool firstmouseevent = true;

        private Microsoft.DirectX.Direct3D.Font loadfnt;
        private Microsoft.DirectX.Direct3D.Font loadfnt2;
        private Microsoft.DirectX.Direct3D.Font tabfnt;
        private Microsoft.DirectX.Direct3D.Font smallfnt;
        private Microsoft.DirectX.Direct3D.Font confnt;
        private Microsoft.DirectX.Direct3D.Font chatfnt;
        private Microsoft.DirectX.Direct3D.Font playerfnt;
        private Microsoft.DirectX.Direct3D.Font menubigfnt;
        private Microsoft.DirectX.Direct3D.Font menutinyfnt;
        private Microsoft.DirectX.Direct3D.Font msgfnt;

        /// <summary>
        /// Runs drawLoadingScreen, whose loop never returns. Only Abort ends it, and the lambda in
        /// Reload catches the abort so the thread finishes normally.
        /// </summary>
        private System.Threading.Thread loadingtrd;


        /// <summary>
        /// Replaced with a new object at the start of every Reload and by the RECONNECT command, so
        /// anything holding the old reference talks to a disconnected object.
        /// </summary>
        public Net net;
        public string data = "No data";
        /// <summary>
        /// While true, with the form focused and the menu closed, render moves the OS cursor back
        /// to the window centre on every frame.
        /// </summary>
        public bool mouselock = true;
        /// <summary>
        /// Game seconds accumulated by updateTime from fpslen. It drives the day and night light
        /// cycle, so timefactor speeds up or slows down the day as well.
        /// </summary>
        public float time = 0f;

        public int projcount;
        /// <summary>
        /// mx, my and mz sum the relative mouse deltas. processMouse_Tank clamps mx and my to plus
        /// or minus 628.3 (2π × 100), and renderCursor draws the aim cursor at the window centre
        /// plus (mx, my).
        /// </summary>
        public double mx;
        public double my;
        public double mz;
        /// <summary>
        /// Menu pointer position in pixels, tested by renderMenu against the item rectangles.
        /// </summary>
        public int mmx;
        public int mmy;
        /// <summary>
        /// Click flag consumed by renderMenu, which clears it at the end of every call whether or
        /// not the menu is visible.
        /// </summary>
        public bool clicked;

        public float fps;
        private Surface stencil;
        /// <summary>
        /// Texture file names read from data\alpha.ini by LoadCFG. LoadMesh marks textures with a
        /// matching name for alpha blending, so LoadCFG must run before any mesh loads.
        /// </summary>
        public string[] alphatexs;
        /// <summary>
        /// Text of the console input line; renderConsole draws it after "] ".
        /// </summary>
        public string curconstr;
        /// <summary>
        /// Localized strings taken from the form, indexed by number.
        /// </summary>
        public string[] lang;

        /// <summary>
        /// Diffuse, ambient and direction vectors sent to both shaders as k_d, k_a and lightDir at
        /// the start of each render. updateTime overwrites all three on every update, so these
        /// initial values only last until the first update.
        /// </summary>
        private Vector4 l_diffuse = new Vector4(1f, 0f, 0f, 0f);
        private Vector4 l_ambient = new Vector4(1f, 0f, 0f, 0f);
        private Vector4 l_dir = new Vector4(1f, 1f, 1f, 0f);
        /// <summary>
        /// Chance that CreateParticle keeps a requested particle: it returns early when NextDouble
        /// exceeds this value. At 1 nothing is dropped, at 0.3 about 30% are kept, and at 0 nearly
        /// every request is dropped. The menu cycles it through 0, 0.3, 0.6 and 1.
        /// </summary>
        public float partquality = 1f;
        /// <summary>
        /// When true, render waits on the raster status and forces a garbage collection before
        /// Present. It is stored in options.xml.
        /// </summary>
        public bool sync = false;
        /// <summary>
        /// When false, renderMeshShader skips the effect and draws through the fixed pipeline with
        /// a plain world transform.
        /// </summary>
        public bool lighting = true;
        /// <summary>
        /// Read from options.xml, but renderMenu always writes 0 back when it saves.
        /// </summary>
        public int fsaa = 0;
        public int fsaaq = 0;

        ///////////////////////////////////////////////////////////////////////Particles
        private float[] dist = new float[10000];
        /// <summary>
        /// Live particles occupy slots 1..parNum; slot 0 is never used. renderParticles removes a
        /// particle by copying the slot above it down, which is why CreateParticle keeps the slot
        /// after the last one free.
        /// </summary>
        private Particle[] par = new Particle[10000];
        /// <summary>
        /// Particle textures indexed by Particle.TexNum. LoadParticles fills slots 1 to 5.
        /// </summary>
        private Texture[] parTexts = new Texture[150];
        private Particle[][] SavedSys = new Particle[128][];
        private long[] SSysSubNum = new long[128];
        private string[] SSysName = new string[128];
        private Vector3[][] SSysPosFactor = new Vector3[128][];
        private Vector3[][] SSysVecFactor = new Vector3[128][];
        /// <summary>
        /// Index of the last live particle in par (0 when there are none).
        /// </summary>
        private long parNum = 0;
        /// <summary>
        /// Six corners of two triangles covering the square from -1 to 1 in the XY plane.
        /// initParticles fills it, and renderParticles scales and rotates it into each billboard.
        /// </summary>
        private CustomVertex.PositionColoredTextured[] v = new CustomVertex.PositionColoredTextured[6];
        private VertexBuffer squareVertexBuffer = null;

        ///////////////////////////////////////////////////////////////////////Blasts and Fires
        private long blNum = 0;
        /// <summary>
        /// Blasts queued in slots 1..blNum. updateBlasts handles all of them and resets blNum to 0,
        /// so a blast lasts for one update only.
        /// </summary>
        private Blast[] bl = new Blast[10000];
        /// <summary>
        /// Index of the last active fire in fr. updateFire lowers it as fires run out of time.
        /// </summary>
        private long frNum = 0;
        /// <summary>
        /// Fire emitters in slots 1..frNum. renderFire spawns particles from each one on every
        /// frame.
        /// </summary>
        private Fr[] fr = new Fr[10000];

        /// <summary>
        /// One generator shared by all effects, spawn choices, spread and jitter.
        /// </summary>
        public System.Random rnd = new System.Random();
        public Log log = new Log("log.txt");

        //Player state
        public int hp = 100;
        /// <summary>
        /// Multiplies fpslen at the end of render. 0 freezes all motion and timers, 0.5 runs at
        /// half speed, and 2 at double speed. It is set with G_TIME. The local health, hp, stands
        /// just above it.
        /// </summary>
        public float timefactor = 1f;
        public int frags = 0;
        /// <summary>
        /// 1 is the red team and 2 the blue team (GORED and GOBLUE). update uses it to choose which
        /// half of the spawn points to use.
        /// </summary>
        public int team = 1;
        /// <summary>
        /// When 2, the HUD, name plates and player list show team labels; when 1, the list shows
        /// the lang[53] mode title.
        /// </summary>
        public int gametype = 1;
        /// <summary>
        /// Name shown in the player list. Reload always loads demo.txt from maps, whatever this
        /// field holds.
        /// </summary>
        public string map = "demo.txt";
        public string oldmap = "demo.txt";
        public string[] loadstrs = new string[105];
        /// <summary>
        /// Resolution index 0 to 4, mapped by Reload to 640x480, 800x600, 1024x768, 1280x1024 and
        /// 1600x1200. Any other value leaves the form size unchanged.
        /// </summary>
        private int res = 0;
        /// <summary>
        /// Inverted flag: 0 means full screen and 1 means windowed. Reload resets it to 0 and sets
        /// it to 1 only when options.xml loads and does not ask for full screen, so a missing
        /// options file gives full screen.
        /// </summary>
        private int fullscr = 0;

        /// <summary>
        /// Runs the whole load synchronously on the caller's thread. lang must be copied first
        /// because Reload reads lang entries for its stage texts. The player count is reset only
        /// after Reload has made the new net.
        /// </summary>
        public Engine(frmMain sdr)
        {
            // Stored before anything else because Reload sizes the form and binds the device and
            // input devices to it.
            sndr = sdr;
            lang = sndr.lang;
            // Works before Reload because console is created by its field initializer.
            addConsole("Engine core loaded [Engine.ctor]");
            Reload();
            tanksnum = 2;
            net.plCnt = 0;
        }

        //Console functions

        public void addConsole(string s)
        {
            // Scrolls the console log: each slot from 1 to 99 takes the value of the slot above
            // it, the oldest line in slot 1 is lost, and the new line lands in slot 100. Slots 0
            // and 101 to 104 are never written, and renderConsole draws slots 100 down to 38.
            for (int loop = 1; loop < 100; loop++)
            {
                console[loop] = console[loop + 1];
            }
            console[100] = s;
        }

        /// <summary>
        /// Same scrolling as addConsole but for the chat log, of which renderChat shows slots 100
        /// down to 81.
        /// </summary>
        public void addChat(string s)
        {
            for (int loop = 1; loop < 100; loop++)
            {
                chat[loop] = chat[loop + 1];
            }
            chat[100] = s;
        }

        /// <summary>
        /// Reads the whole file from the data folder under the program directory and runs each line
        /// as a console command. A missing file throws out of this method, so the caller's handler
        /// decides what happens.
        /// </summary>
        public void parseFile(string s)
        {
            // File.ReadAllLines throws FileNotFoundException for a missing file. From the PARSE
            // command that is caught and printed by parseCommand; from Reload it is not caught
            // there.
            string[] lines = File.ReadAllLines(Application.StartupPath + "\\data\\" + s);
            addConsole("Parsing file " + s);
            for (int loop = 0; loop < lines.Length; loop++)
            {
                parseCommand(lines[loop]);
            }
        }

        /// <summary>
        /// Prints the old value, then replaces it only if arg parses. A bad number leaves the field
        /// unchanged and prints a failure line. float.Parse uses the current culture, so the
        /// decimal separator it accepts depends on system settings.
        /// </summary>
        public void parseFloatParam(ref float var, string arg)
        {
            addConsole("Current value: " + var);
            try
            {
                float newval = float.Parse(arg);
                var = newval;
            }
            catch (Exception)
            {
                addConsole("Unable to set parameter");
            }
        }

        /// <summary>
        /// Splits the line on single spaces and upper-cases only the command word, so arguments
        /// such as player names keep their case. Each recognised command returns after acting, and
        /// anything that falls through every check prints the unknown-command line. A blank line
        /// therefore also prints that line, because its command word is empty.
        /// </summary>
        public void parseCommand(string s)
        {
            string cmd = "";
            string[] args;
            float val;
            args = s.Split(new char[1] { ' ' });
            cmd = args[0].ToUpper();
            // Lines starting with // are comments in the script files and are ignored without any
            // output.
            if (cmd.Length > 1) if (cmd.Substring(0, 2) == "//") return;

            // Only prints text. None of these lines change state.
            if (cmd == "?" || cmd == "HELP")
            {
                addConsole("Console help:");
                addConsole("- ? or HELP  -  show this message");
                addConsole("- QUIT  -  terminate application");
                addConsole("- PARSE x   -  parse a text file named 'x' in //data that contains console commands (where x is [string])");
                addConsole("");
                addConsole("NOTE: to reset parameters, type 'parse autoload.ini'");
                addConsole("");
                addConsole("- FM_SOLID   -  normal rendering mode");
                addConsole("- FM_WIRE    -  wireframe rendering mode");
                addConsole("- FM_POINT   -  point rendering mode");
                addConsole("- PHYS_TANKMOVESPEED x   -  set TANK move speed (where x is [float])");
                addConsole("- PHYS_TANKTURRETSPEED x   -  set TANK turret rotation speed (where x is [float])");
                addConsole("- PHYS_HELIMAXSPEED x   -  set HELICOPTER maximum speed (where x is [float])");
                addConsole("- PHYS_HELIACC x   -  set HELICOPTER acceleration factor (where x is [float])");
                addConsole("- PHYS_HELIROTSPEED x   -  set HELICOPTER rotation speed (where x is [float])");
                addConsole("- PHYS_HELISTOP x   -  set HELICOPTER deacceleration factor (where x is [float])");
                addConsole("- PHYS_HELIDIEFALL x   -  set HELICOPTER dying falling speed (where x is [float])");
                addConsole("- PHYS_HELIDIEROT x   -  set HELICOPTER dying rotation speed (where x is [float])");
                addConsole("- PHYS_GRAVITY x   -  set gravity factor (where x is [float], 10 is default)");
                addConsole("- NET_SLEEPTIME x   -  set sleep time between packets are sent (where x is [int], in milliseconds)");
                addConsole("- NET_LOG x   -  enable/disable logging all packets (NOT RECOMMENDED TO ENABLE) (where x is 0 or 1)");
                addConsole("- NET_PREDICT x   -  enable/disable network prediction (not recommended for LAN) (where x is 0 or 1)");
                addConsole("- NET_QUERYADDR x   -  enable/disable asking for server IP (where x is 0 or 1)");
                addConsole("- NET_NAME x   -  set your player name (where x is [string])");
                addConsole("- NET_STATS   -  show networking statistics");
                addConsole("- G_TYPE   -  set vechile type (1 is tank, 2 is helicopter, 3 is fighter)");
                addConsole("- G_TIME x   -  set time factor for whole process ([float], 0 is timestop, 1 is normal, 0.5 is half-time)");
                addConsole("- DIE   -  set your hp to 0");
                addConsole("- LIVE   -  set your hp to 100");
                addConsole("- RELOAD   -  reconnects network subsystem and reloads game resources");
                addConsole("- RECONNECT   -  reset network connection");
                addConsole("- GORED   -  go to the red team [teamplay]");
                addConsole("- GOBLUE   -  go to the blue team [teamplay]");
                addConsole("- CAMMODE x   -  camera mode (0=auto, 1=manual)");
                addConsole("- CAMX x   -  camera x coord in manual mode");
                addConsole("- CAMY x   -  camera y coord in manual mode");
                addConsole("- CAMZ x   -  camera z coord in manual mode");
                addConsole("- CAMLOCK x   -  locks camera on a specified player");
            }
            else
            {
                // A command given without its argument makes args[1] throw
                // IndexOutOfRangeException; the catch at the end prints that message to the
                // console instead of failing the caller.
                try
                {
                    // These three change the fill mode on the current device. If run before a
                    // device exists (on the first load, preload.ini is parsed before the device is
                    // created), dev is null and the catch prints the error.
                    if (cmd == "FM_SOLID")
                    {
                        dev.RenderState.FillMode = FillMode.Solid;
                        addConsole("Render: solid");
                        return;
                    }
                    if (cmd == "FM_WIRE")
                    {
                        dev.RenderState.FillMode = FillMode.WireFrame;
                        addConsole("Render: wireframe");
                        return;
                    }
                    if (cmd == "FM_POINT")
                    {
                        dev.RenderState.FillMode = FillMode.Point;
                        addConsole("Render: point mode");
                        return;
                    }
                    // parseFloatParam takes the field by ref, so the parsed value is written
                    // straight into the physics setting.
                    if (cmd == "PHYS_TANKMOVESPEED" && args[1] != null) { parseFloatParam(ref tankmovespeed, args[1]); return; }
                    if (cmd == "PHYS_TANKTURRETSPEED" && args[1] != null) { parseFloatParam(ref tankturretspeed, args[1]); return; }
                    if (cmd == "PHYS_HELIMAXSPEED" && args[1] != null) { parseFloatParam(ref helimaxspeed, args[1]); return; }
                    if (cmd == "PHYS_HELIACC" && args[1] != null) { parseFloatParam(ref heliacc, args[1]); return; }
                    if (cmd == "PHYS_HELIROTSPEED" && args[1] != null) { parseFloatParam(ref helirotspeed, args[1]); return; }
                    if (cmd == "PHYS_HELISTOP" && args[1] != null) { parseFloatParam(ref helistopfactor, args[1]); return; }
                    if (cmd == "PHYS_HELIDIEFALL" && args[1] != null) { parseFloatParam(ref helidiefall, args[1]); return; }
                    if (cmd == "PHYS_HELIDIEROT" && args[1] != null) { parseFloatParam(ref helidierot, args[1]); return; }
                    if (cmd == "PHYS_GRAVITY" && args[1] != null) { parseFloatParam(ref gravity, args[1]); return; }
                    // Passed by ref, so net.sleep must itself be a float field.
                    if (cmd == "NET_SLEEPTIME" && args[1] != null) { parseFloatParam(ref net.sleep, args[1]); return; }
                    if (cmd == "NET_LOG" && args[1] != null)
                    {
                        // Only the exact text "1" switches logging on; any other argument switches
                        // it off. NET_PREDICT below follows the same rule.
                        if (args[1] == "1") net.log = true; else net.log = false;
                        return;
                    }
                    if (cmd == "NET_PREDICT" && args[1] != null)
                    {
                        if (args[1] == "1") net.predict = true; else net.predict = false;
                        return;
                    }
                    if (cmd == "NET_QUERYADDR" && args[1] != null)
                    {
                        // The query flag on net is a float, stored as 1 or 0.
                        if (args[1] == "1") net.query = 1f; else net.query = 0f;
                        return;
                    }
                    if (cmd == "NET_NAME" && args[1] != null)
                    {
                        net.myname = args[1];
                        return;
                    }
                    // Prints the connection state and counters held by net.
                    if (cmd == "NET_STATS")
                    {
                        if (!net.connected) addConsole("Connection: none");
                        if (net.connected) addConsole("Connection estabilished");
                        addConsole("Server URL: " + net.server);
                        addConsole("Packets sent: " + net.packetssent);
                        addConsole("Packets received: " + net.packetsgot);
                        return;
                    }
                    // Sets the current vehicle type right away, without the respawn that a menu
                    // choice goes through (the menu writes tgttype instead). A fractional value is
                    // truncated wherever the code casts type to int.
                    if (cmd == "G_TYPE" && args[1] != null) { parseFloatParam(ref type, args[1]); return; }
                    if (cmd == "G_TIME" && args[1] != null) { parseFloatParam(ref timefactor, args[1]); return; }
                    if (cmd == "CAMMODE" && args[1] != null) { parseFloatParam(ref cammode, args[1]); return; }
                    if (cmd == "CAMX" && args[1] != null) { parseFloatParam(ref camxx, args[1]); return; }
                    if (cmd == "CAMY" && args[1] != null) { parseFloatParam(ref camyy, args[1]); return; }
                    if (cmd == "CAMZ" && args[1] != null) { parseFloatParam(ref camzz, args[1]); return; }
                    if (cmd == "CAMLOCK" && args[1] != null) { parseFloatParam(ref camlock, args[1]); return; }
                    // Sets hp to 0 and announces it with lang[72] both to the network chat and to
                    // the local chat log. The local banner then shows lang[63] for 4 seconds.
                    if (cmd == "DIE")
                    {
                        hp = 0;
                        net.Send("chat " + net.myname + lang[72] + "#");
                        addChat(net.myname + lang[72]);
                        msg(lang[63], 4);
                        return;
                    }
                    // Restores 100 hp and clears the dead flag of slots 1 and 2 only.
                    if (cmd == "LIVE")
                    {
                        hp = 100;
                        tankdead[0] = false;
                        tankdead[1] = false;
                        return;
                    }
                    // Parsed as a float through a temporary and then truncated, so "HP 55.9" gives
                    // 55.
                    if (cmd == "HP" && args[1] != null)
                    {
                        val = 0;
                        parseFloatParam(ref val, args[1]);
                        hp = (int)val;
                        return;
                    }
                    // Team changes take effect for spawn points at the next respawn and for
                    // colouring at once.
                    if (cmd == "GORED") { team = 1; return; }
                    if (cmd == "GOBLUE") { team = 2; return; }
                    // Application.Exit returns to this method, and there is no return here, so
                    // control goes on to the remaining checks.
                    if (cmd == "QUIT")
                    {
                        addConsole("Exiting game...");
                        Application.Exit();
                    }
                    if (cmd == "PARSE")
                    {
                        // The file name is taken as typed and looked up in the data folder.
                        parseFile(args[1]);
                        return;
                    }
                    // The old device is disposed before Reload creates a new one on the same form.
                    // Reload also builds a fresh net and reconnects.
                    if (cmd == "RELOAD")
                    {
                        net.Disconnect();
                        dev.Dispose();
                        Reload();
                        return;
                    }
                    // The old connection is closed and a new Net object built, so Reconnect calls
                    // Connect on fresh state.
                    if (cmd == "RECONNECT")
                    {
                        net.Disconnect();
                        net = new Net(this);
                        Reconnect();
                        return;
                    }
                    addConsole("Unknown command (type '?' for full list)");
                }
                catch (Exception e) { addConsole(e.Message); };
            }
        }

        //Particle System functions

        public void initParticles()
        {
            // Resets the particle store: existing particles and particle textures are dropped.
            // LoadParticles must run afterwards, as Reload does, because it writes into the new
            // parTexts array.
            parNum = 0;

            par = new Particle[10000];
            parTexts = new Texture[150];

            SavedSys = new Particle[128][];

            //billboard setup
            v[0] = new CustomVertex.PositionColoredTextured(new Vector3(-1.0f, -1.0f, 0.0f), 64, 0, 0);
            // Triangle one is corners 0, 1 and 2: bottom-left, bottom-right and top-left. Every
            // corner has colour 64 and texture coordinates from 0 to 1.
            v[1] = new CustomVertex.PositionColoredTextured(new Vector3(1.0f, -1.0f, 0.0f), 64, 1, 0);
            v[2] = new CustomVertex.PositionColoredTextured(new Vector3(-1.0f, 1.0f, 0.0f), 64, 0, 1);
            //2
            v[4] = new CustomVertex.PositionColoredTextured(new Vector3(1.0f, -1.0f, 0.0f), 64, 1, 0);
            // Triangle two is corners 3, 4 and 5: top-left, bottom-right and top-right, which
            // completes the square.
            v[3] = new CustomVertex.PositionColoredTextured(new Vector3(-1.0f, 1.0f, 0.0f), 64, 0, 1);
            v[5] = new CustomVertex.PositionColoredTextured(new Vector3(1.0f, 1.0f, 0.0f), 64, 1, 1);
        }

        /// <summary>
        /// Adds one particle at (x, y, z), where y is height, moving by movemoment per second. type
        /// picks the texture and blend mode, blend is the starting brightness, time is the lifetime
        /// in seconds and size is the scale of the billboard. The new particle goes in slot parNum
        /// after the increment.
        /// </summary>
        public void CreateParticle(float x, float y, float z, Vector3 movemoment, int type, int blend, float time, float size)
        {
            // Quality thinning: with partquality 0.6, NextDouble returns a value above 0.6 about
            // 40% of the time and the request is dropped.
            if (rnd.NextDouble() > partquality)
            {
                return;
            }

            // A full array drops the new particle; the slot after the last stays free for
            // renderParticles' shift.
            if (parNum >= par.Length - 2) return;
            // Any exception while filling the slot is swallowed, so the particle is simply lost.
            try
            {
                // Incremented before the write, so live slots start at 1.
                parNum++;

                par[parNum] = new Particle();

                par[parNum].pos = new Vector3(x, y, z);
                par[parNum].vec = movemoment;
                par[parNum].Time = time;
                par[parNum].TimeTotal = time;
                // Stored as blend + 50. With blend 220 this gives 270, above 255, so
                // renderParticles draws it at full white until the fade takes it below 255.
                par[parNum].Blend = (int)(blend) + 50;
                par[parNum].TexNum = type;
                par[parNum].Size = size;
                // 0 draws the usual upright crossed planes. Callers set 1 afterwards to tilt the
                // planes flat onto the ground.
                par[parNum].ori = 0;
            }
            catch
            {

            };
        }

        //complex effect of explosion
        public void Create_Explo(float x, float h, float y, float size, float time, int junks, bool scratch)
        {
            // Adds camera shake of a quarter of size for a tenth of time; Boom adds to whatever
            // shake is already running.
            Boom(size / 4, time / 10);
            // rnd.Next(-10, 10) returns -10 to 9, so each velocity component divided by 5 lies
            // between -2 and 1.8 units per second.
            for (int i = 0; i < 20; i++)
            {
                CreateParticle(x, h, y, new Vector3((float)rnd.Next(-10, 10) / 5, (float)rnd.Next(-10, 10) / 5, (float)rnd.Next(-10, 10) / 5), 1, 220, time * 0.8f, size * 1.6f);
            }
            for (int i = 0; i < 20; i++)
            {
                CreateParticle(x, h, y, new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3), 3, 180, time / 4, size * 1.5f);

                CreateParticle(x, h, y, new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3), 4, 250, time / 16, size * 1);

                CreateParticle(x, h, y, new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3), 2, 180, time / 4, size * 1.5f);

                CreateParticle(x, h, y, new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3), 3, 160, time / 4, size * 1.5f);
                CreateParticle(x, h, y, new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3), 4, 160, time / 4, size * 1.5f);
            }

            // Integer division: junks 7 gives 2 passes and 6 debris pieces, and junks 93 gives 31
            // passes and 93 pieces, always three debris types per pass.
            for (int i = 0; i < junks / 3; i++)
            {
                addJunk(new Vector3(x, h + 0.5f, y), new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3), new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 3), 1, true);
                addJunk(new Vector3(x, h + 0.5f, y), new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3), new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 3), 2, true);
                addJunk(new Vector3(x, h + 0.5f, y), new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3), new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 3), 3, true);
            }

            // 100 small, short-lived sparks with speeds up to 10 units per second on each axis.
            for (int i = 0; i < 100; i++)
            {
                CreateParticle(x, h, y, new Vector3((float)rnd.Next(-10, 10), (float)rnd.Next(-10, 10), (float)rnd.Next(-10, 10)), 2, 200, 3f, 0.2f);
            }

            // Five scorch particles on the ground at height 0.3. Blend 1555 is stored as 1605, and
            // the fade of 255 / 300 = 0.85 per second still leaves about 1350 after the whole
            // 300-second lifetime, so they stay at full brightness until they expire.
            if (scratch)
            {
                CreateParticle(x, 0.3f, y, new Vector3(), 5, 1555, 300, 3);
                // Tilts the particle just added flat onto the ground, as described for
                // Particle.ori.
                par[parNum].ori = 1;
                CreateParticle(x, 0.3f, y, new Vector3(), 5, 1555, 300, 3);
                par[parNum].ori = 1;
                CreateParticle(x, 0.3f, y, new Vector3(), 5, 1555, 300, 3);
                par[parNum].ori = 1;
                CreateParticle(x, 0.3f, y, new Vector3(), 5, 1555, 300, 3);
                par[parNum].ori = 1;
                CreateParticle(x, 0.3f, y, new Vector3(), 5, 1555, 300, 3);
                par[parNum].ori = 1;
            }
        }

        ///////////////////////////////////////////////////////////////////Blasts and Fire///////////////////////////////////


        public struct Blast
        {
            /// <summary>
            /// Centre on the ground plane: pos.X and pos.Z hold the map coordinates, and pos.Y is
            /// always 0.
            /// </summary>
            public Vector3 pos;
            public int damage;
            public float size;
        }

        /// <summary>
        /// Fire emitter: pos is where particles start, timeleft counts down to removal, and parlife
        /// is the lifetime given to each emitted particle.
        /// </summary>
        public struct Fr
        {
            public Vector3 pos;
            public int damage;
            public float size;
            public float timeleft;
            public float parlife;
        }

        /// <summary>
        /// Queues a blast at map point (x, y) with radius size and damage force. x and y go into
        /// pos.X and pos.Z. The queue fills from slot 1.
        /// </summary>
        public void CreateBlast(float x, float y, float size, int force)
        {
            blNum++;
            bl[blNum].pos.X = x;
            bl[blNum].pos.Y = 0;
            bl[blNum].pos.Z = y;
            bl[blNum].size = size;
            bl[blNum].damage = force;
        }

        /// <summary>
        /// Starts a fire emitter at map point (x, y) and height h, burning for time seconds. Its
        /// particles live size × 3 seconds, so size 2 gives 6-second particles.
        /// </summary>
        public void CreateFire(float x, float y, float h, float size, float time)
        {
            frNum++;
            fr[frNum].pos.X = x;
            fr[frNum].pos.Y = h;
            fr[frNum].pos.Z = y;
            fr[frNum].size = size;
            fr[frNum].timeleft = time;
            // Particle lifetime grows with fire size in this overload; the other overload takes it
            // as an argument.
            fr[frNum].parlife = size * 3;
        }

        /// <summary>
        /// Same as the overload above, but the particle lifetime is given directly as parlife.
        /// </summary>
        public void CreateFire(float x, float y, float h, float size, float time, float parlife)
        {
            frNum++;
            fr[frNum].pos.X = x;
            fr[frNum].pos.Y = h;
            fr[frNum].pos.Z = y;
            fr[frNum].size = size;
            fr[frNum].timeleft = time;
            fr[frNum].parlife = parlife;
        }

        /// <summary>
        /// One billboard particle. Time counts down from TimeTotal, and the particle is removed
        /// when Time drops below 0 or Blend reaches exactly 0.
        /// </summary>
        public struct Particle
        {
            public Vector3 pos;
            public int TexNum;
            /// <summary>
            /// 1 tilts the billboard a further quarter turn so that it lies flat on the ground.
            /// </summary>
            public int ori;
            /// <summary>
            /// Brightness. Values above 255 draw as full white, and it falls by 255 / TimeTotal per
            /// second while the particle is on screen.
            /// </summary>
            public float Blend;
            public float Size;
            public float Time;
            public float TimeTotal;
            public Vector3 vec;
        }

        ////Engine functions

        public void Reload()
        {
            // Counts failed DirectInput attempts. Once it goes past 10, the load gives up.
            int trycnt = 0;
            // Default is full screen (0) unless options.xml says otherwise.
            fullscr = 0;
            // Under Mono, an abort that reaches the top of a thread can crash the process while it
            // unwinds; the thread takes the abort and ends normally.
            loadingtrd = new System.Threading.Thread(() => { try { drawLoadingScreen(); } catch (ThreadAbortException) { System.Threading.Thread.ResetAbort(); } });
            // Created before the script files run, because commands such as NET_NAME and
            // NET_SLEEPTIME write into net.
            net = new Net(this);

            //parsing file...
            try
            {
                // Any failure here (missing file, unreadable data) is swallowed, and the current
                // lighting, sync, quality, fsaa and res values stay as they are.
                Options opts = new Options();
                SoapFormatter sform = new SoapFormatter();

                // SoapFormatter reads an Options object from options.xml in the working directory;
                // renderMenu writes the same file when the menu closes.
                using (FileStream fs = File.Open("options.xml", FileMode.Open))
                    opts = (Options)sform.Deserialize(fs);

                lighting = opts.lighting;
                sync = opts.sync;
                partquality = opts.partquality;
                fsaa = opts.fsaa;

                // Converts the saved true/false into the inverted fullscr flag: fullscreen true
                // gives 0, false gives 1.
                fullscr = 1;
                if (opts.fullscreen) fullscr = 0;
                res = opts.resolution;

            }
            catch
            {
            }

            // Runs before the device exists on the first load, so device commands in this file
            // fail and only print their error.
            parseFile("preload.ini");

            addConsole("Initializing Direct3D");
            // Holds the device settings built by the following steps and used by every creation
            // attempt below.
            PresentParameters param = new PresentParameters();

            // The form is sized first and the back buffer is then taken from it, so window and
            // buffer always match.
            if (res == 0)
            {
                sndr.Width = 640;
                sndr.Height = 480;
            }
            if (res == 1)
            {
                sndr.Width = 800;
                sndr.Height = 600;
            }
            if (res == 2)
            {
                sndr.Width = 1024;
                sndr.Height = 768;
            }
            if (res == 3)
            {
                sndr.Width = 1280;
                sndr.Height = 1024;
            }
            if (res == 4)
            {
                sndr.Width = 1600;
                sndr.Height = 1200;
            }

            param.BackBufferWidth = sndr.Width;
            param.BackBufferHeight = sndr.Height;

            // Full screen needs an explicit back-buffer format, so the desktop's current display
            // format is used. Windowed mode leaves the format to the windowed default.
            if (fullscr == 0)
            {
                AdapterInformation adapter = Manager.Adapters.Default;
                param.Windowed = false;
                param.BackBufferCount = 1;
                param.BackBufferFormat = adapter.CurrentDisplayMode.Format;
            }
            else
            {
                param.Windowed = true;
            }

            // Discard lets the driver throw away the back buffer after each Present, and a 16-bit
            // depth buffer is created together with the device.
            param.SwapEffect = SwapEffect.Discard;
            param.AutoDepthStencilFormat = DepthFormat.D16;
            param.EnableAutoDepthStencil = true;

            int adapterIdx = Manager.Adapters.Default.Adapter;

            // Multithreaded because the loading thread draws with this device while this thread
            // keeps creating resources on it.
            CreateFlags flags = CreateFlags.HardwareVertexProcessing | CreateFlags.MultiThreaded;
            bool deviceCreated = false;
            int attempts = 0;

            // Up to 10 attempts with 500 ms between failures, so about 5 seconds at most before
            // giving up.
            while (!deviceCreated && attempts < 10)
            {
                //Try to create the D3D9 device
                deviceCreated = true;
                attempts++;
                try
                {
                    // Creates a hardware device on the default adapter that draws into the form.
                    dev = new Device(adapterIdx,
                        DeviceType.Hardware,
                                sndr,
                        flags,
                                 param);
                }
                catch
                {
                    deviceCreated = false;
                    System.Threading.Thread.Sleep(500);
                }
            }
            // After 10 failed attempts the user is shown a message box, the application is told to
            // exit, and Reload stops.
            if (!deviceCreated)
            {
                //Failed to created D3D given 10 attempts.
                MessageBox.Show("Не создается устройство");
                Application.Exit();
                return;
            }

            addConsole("Direct3D device created");
            // Called once by hand as well, because the handler only runs on a reset and the
            // filters must also be set at the start.
            dev.DeviceReset += new System.EventHandler(this.OnDeviceReset);
            OnDeviceReset(dev, null);

            // Sprites are created once per device, because a new device invalidates the old ones.
            spr = new Sprite(dev);
            sprptr = new Sprite(dev);

            // Index into ldr chosen by the loading screen. Reload raises it from 0 to 8 as stages
            // finish.
            ldrstg = 0;
            // Nine stage images, ldr[0] to ldr[8], one per ldrstg value.
            ldr[0] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_full.tga");
            ldr[1] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_core.tga");
            ldr[2] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_inp.tga");
            ldr[3] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_map.tga");
            ldr[4] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_obj.tga");
            ldr[5] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_hud.tga");
            ldr[6] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_part.tga");
            ldr[7] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_net.tga");
            ldr[8] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\ldr_done.tga");

            addConsole("Loading fonts");
            // Each Direct3D font wraps a GDI font. They must be created on the current device and
            // exist before the loading thread starts, because it draws with smallfnt.
            loadfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Courier new", 20));
            loadfnt2 = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Arial", 16));
            tabfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Arial", 14));
            smallfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Small Fonts", 8));
            confnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Courier New", 12));
            chatfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Arial Black", 12));
            playerfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Impact", 18));
            menubigfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Impact", 22));
            menutinyfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Impact", 12));
            msgfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Arial", 16));

            // Aim cursor shown only for the tank by renderCursor.
            cursortex = TextureLoader.FromFile(dev, Application.StartupPath + "\\cursors\\attack.dds");

            hud_loading = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\loading.dds");
            hud_loading2 = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\loading2.dds");
            // Started only now, because the loading screen draws with spr, smallfnt, lang and the
            // ldr textures, which all exist by this point.
            loadingtrd.Start();

            // Gives the loading thread a second to show its first frames before the heavy loading
            // continues.
            System.Threading.Thread.Sleep(1000);

            addConsole("Loading shaders");
            loadstr2 = lang[28];
            // Both effects come from the same file and technique. They are kept as separate
            // objects because tiles draw through WShader and vehicles through TShader.
            TShader = Effect.FromFile(dev, Application.StartupPath + "\\diff.fx", null, ShaderFlags.None, null);
            TShader.Technique = "Diffuse2";
            WShader = Effect.FromFile(dev, Application.StartupPath + "\\diff.fx", null, ShaderFlags.None, null);
            WShader.Technique = "Diffuse2";

            // Sphere of radius 0.5 with 10 slices and 10 stacks, used for the collision debug
            // markers.
            physdebugmesh = Microsoft.DirectX.Direct3D.Mesh.Sphere(dev, 0.5f, 10, 10);

            addConsole("Parsing default settings");
            loadstr2 = lang[29];
            // Runs after the device and shaders exist, so fill-mode commands in this file work.
            parseFile("Autoload.ini");

            ldrstg = 1;

            loadstr2 = lang[30];
            addConsole("Initializing DirectInput");

            // Retries until both devices are acquired. A failure on either device restarts from
            // the keyboard, with no pause between tries.
            while (true)
            {
                // trycnt goes past 10 only after 11 failures. The load then logs, shows the
                // lang[31] message, asks the application to exit, stops the loading thread and
                // returns.
                if (trycnt > 10)
                {
                    log.log(this, "Error acquiring devices");
                    MessageBox.Show(lang[31]);
                    Application.Exit();
                    loadingtrd.Abort();
                    return;
                }

                // Create, set up and acquire the keyboard
                try
                {
                    addConsole("- Keyboard");
                    didev = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Keyboard);
                    // Foreground means input is read only while the form is active, and
                    // NonExclusive leaves the keyboard usable by other programs. Acquire throws
                    // when the form does not have focus, which counts as a failed try.
                    didev.SetCooperativeLevel((System.Windows.Forms.Control)sndr, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Foreground | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
                    didev.Acquire();
                }
                catch (Exception) { trycnt++; continue; }

                // Create, set up and acquire the mouse
                try
                {
                    addConsole("- Mouse");
                    didev2 = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Mouse);
                    didev2.SetCooperativeLevel((System.Windows.Forms.Control)sndr, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Foreground | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
                    didev2.Acquire();
                }
                catch (Exception) { trycnt++; continue; }
                // Both devices are acquired, so the retry loop ends.
                break;
            }

            addConsole("All devices acquired");
            ldrstg = 2;
            // Must run before the tile and model loads, because LoadMesh reads alphatexs for every
            // texture.
            LoadCFG();

            loadstr2 = lang[32];
            // Tile meshes and tile properties must exist before the map is used, because tileID
            // looks map characters up in tileChar.
            LoadTiles(Application.StartupPath + "\\data\\tiles.ini");

            ldrstg = 3;
            loadstr2 = lang[33];

            // Fills the vehicle, projectile and debris meshes that the render methods draw.
            LoadModels();

            ldrstg = 4;
            loadstr = "";
            loadstr2 = lang[34];
            // On a missing map, LoadMap ends the loading thread and disposes the device. The check
            // below then stops Reload.
            LoadMap(Application.StartupPath + "\\maps\\demo.txt");

            // Set when LoadMap failed, in which case the form has already been sent back with a
            // message.
            if (dev.Disposed) return;
            loadstr2 = lang[35];
            LoadHUD();
            ldrstg = 5;

            loadstr2 = lang[36];
            initParticles();
            LoadParticles();
            ldrstg = 6;

            loadstr2 = lang[37];
            // Busy-waits up to 10 seconds of application time for the connection. fpsstart marks
            // the start here and is later reused by render as the frame-timer base.
            Reconnect();
            fpsstart = DXUtil.Timer(DirectXTimer.GetApplicationTime);
            while (!net.connected && DXUtil.Timer(DirectXTimer.GetApplicationTime) - fpsstart < 10) ;
            // Shows the connected text only when the connection was made within the wait.
            if (net.connected) loadstr2 = lang[38];
            System.Threading.Thread.Sleep(100);
            ldrstg = 7;

            // On a timeout the loading thread is aborted and joined, the device is disposed and
            // the form returns with the lang[40] message.
            if (DXUtil.Timer(DirectXTimer.GetApplicationTime) - fpsstart >= 10)
            {
                loadstr2 = lang[39];
                loadingtrd.Abort();
                loadingtrd.Join();
                dev.Dispose();
                sndr.ingame = false;
                sndr.msg = lang[40];
            }
            // Final stage image, given 100 ms on screen before the loading thread is aborted.
            ldrstg = 8;
            System.Threading.Thread.Sleep(100);

            // Ends the loading thread's endless loop; the abort handler in its lambda lets the
            // thread finish quietly.
            loadingtrd.Abort();
            System.Threading.Thread.Sleep(1500);
        }

        /// <summary>
        /// Closes an existing connection first, so Connect always starts from a disconnected net
        /// object.
        /// </summary>
        public void Reconnect()
        {
            addConsole("Initializing network subsystem");
            if (net.connected) net.Disconnect();
            net.Connect();
        }

        /// <summary>
        /// Sets anisotropic minification, magnification and mip filtering on texture stage 0. The
        /// sender and event arguments are not used.
        /// </summary>
        public void OnDeviceReset(object sender, EventArgs e)
        {
            dev.SamplerState[0].MinFilter = TextureFilter.Anisotropic;
            dev.SamplerState[0].MagFilter = TextureFilter.Anisotropic;
            dev.SamplerState[0].MipFilter = TextureFilter.Anisotropic;
        }

        /// <summary>
        /// Texture of the aim cursor drawn by renderCursor.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Texture cursortex;

        //Map
        public string[][] tilemap;
        /// <summary>
        /// tilemap is the ground layer and tilemap2 the second layer. Both are indexed [x][y] from
        /// 1 to tilemapW and tilemapH, and each entry is a one-character string matched against
        /// tileChar.
        /// </summary>
        public string[][] tilemap2;
        public int tilemapW;
        public int tilemapH;
        /// <summary>
        /// Number of spawn points read from the map. update splits them into two halves, one per
        /// team.
        /// </summary>
        public int respCnt = 0;
        /// <summary>
        /// Spawn tile coordinates in slots 1 to respCnt; a tile (x, y) becomes world position (-4x,
        /// 4y).
        /// </summary>
        public int[] respX = new int[100];
        public int[] respY = new int[100];

        public void LoadMap(string datafile)
        {
            string[] lines;
            try
            {
                // Loads the whole map file into memory; the index arithmetic below depends on the
                // exact line layout.
                lines = File.ReadAllLines(datafile);
            }
            catch
            {
                // A missing map stops the loading thread, disposes the device and sends the form
                // back with the missing path; Reload sees the disposed device and stops.
                loadingtrd.Abort();
                loadingtrd.Join();
                dev.Dispose();
                sndr.ingame = false;
                sndr.msg = "Map not found: "+datafile;
                return;
            }

            // Convert.ToInt32 throws on a malformed number, and this part is not inside a try.
            tilemapW = System.Convert.ToInt32(lines[0]);
            tilemapH = System.Convert.ToInt32(lines[1]);
            // Arrays are sized W+1 and H+1 so that coordinates can start at 1; index 0 is left
            // empty.
            tilemap = new string[tilemapW + 1][];

            for (int loop2 = 0; loop2 <= tilemapW; loop2++)
            {
                tilemap[loop2] = new string[tilemapH + 1];
            }

            // Outer loop over rows, inner loop over columns: row loop2 is file line loop2+1, and
            // column loop takes character loop-1 of that line.
            for (int loop2 = 1; loop2 <= tilemapH; loop2++)
            {
                for (int loop = 1; loop <= tilemapW; loop++)
                {
                    // A row shorter than W makes Substring throw ArgumentOutOfRangeException.
                    tilemap[loop][loop2] = lines[loop2 + 1].Substring(loop - 1, 1);
                }
            }

            // Second layer, built the same way from the H lines that follow the first layer.
            tilemap2 = new string[tilemapW + 1][];

            for (int loop2 = 0; loop2 <= tilemapW; loop2++)
            {
                tilemap2[loop2] = new string[tilemapH + 1];
            }

            for (int loop2 = 1; loop2 <= tilemapH; loop2++)
            {
                for (int loop = 1; loop <= tilemapW; loop++)
                {
                    // Row loop2 of the second layer is file line H + loop2 + 1, right after the
                    // last ground row.
                    tilemap2[loop][loop2] = lines[tilemapH + loop2 + 1].Substring(loop - 1, 1);
                }
            }

            respCnt = System.Convert.ToInt32(lines[tilemapH + tilemapH + 2]);
            for (int loop = 1; loop <= respCnt; loop++)
            {
                respX[loop] = System.Convert.ToInt32(lines[tilemapH + tilemapH + 3 + (loop - 1) * 2]);
                respY[loop] = System.Convert.ToInt32(lines[tilemapH + tilemapH + 4 + (loop - 1) * 2]);
            }
            log.log(this, "Map " + datafile + " loaded");
        }

        /// <summary>
        /// Per tile type, indexed by the tile ID that tileID returns. tileChar holds the map
        /// character of each type.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Mesh[] tileMesh;
        public Microsoft.DirectX.Direct3D.Texture[][] tileTex;
        public Microsoft.DirectX.Direct3D.Material[][] tileMat;
        public string[] tileChar;

        /// <summary>
        /// Reads 5 lines per tile type: map character, mesh name, physics (none or full),
        /// replacement character, and a flags line. The type ID is the entry's position in the
        /// file, and leftover lines beyond a multiple of 5 are ignored, so 12 lines give 2 types.
        /// </summary>
        public void LoadTiles(string datafile)
        {
            // Load the tile data file
            string[] lines;
            // Not inside a try: a missing tiles file throws out of Reload.
            lines = File.ReadAllLines(datafile);

            // Get the number of models. 5 lines per model
            tileMesh = new Microsoft.DirectX.Direct3D.Mesh[lines.Length / 5];
            // Integer division by 5, matching the five lines per entry.
            tileTex = new Microsoft.DirectX.Direct3D.Texture[lines.Length / 5][];
            tileMat = new Microsoft.DirectX.Direct3D.Material[lines.Length / 5][];
            tileChar = new string[lines.Length / 5];

            // A failure in one entry is swallowed by the outer catch, so later entries still load.
            for (int loop = 0; loop < lines.Length / 5; loop++)
            {
                try
                {
                    // Only the first character of the line is used as the map symbol.
                    tileChar[loop] = lines[loop * 5].Substring(0, 1);

                    try
                    {
                        // A missing .x file leaves the mesh slot null but does not stop the other
                        // properties of the tile from loading.
                        tileMesh[loop] = LoadMesh(dev, Application.StartupPath + "\\Models\\Tiles\\" + lines[loop * 5 + 1] + ".x", ref tileMat[loop], ref tileTex[loop]);
                    }
                    catch { }

                    // Only the exact words none and full set the physics; anything else keeps the
                    // previous value (0 on first load). physCollidesSolidTile treats only 1 as
                    // solid.
                    if (lines[loop * 5 + 2] == "none") tilephys[loop] = 0;
                    if (lines[loop * 5 + 2] == "full") tilephys[loop] = 1;

                    // Each flag is first cleared and then set when its word appears anywhere in
                    // the flags line, so the order of the words does not matter.
                    tilecrush[loop] = false;
                    if (lines[loop * 5 + 4].Contains("crush")) tilecrush[loop] = true;

                    tileshaded[loop] = false;
                    if (lines[loop * 5 + 4].Contains("shader")) tileshaded[loop] = true;

                    tileexpl[loop] = false;
                    if (lines[loop * 5 + 4].Contains("explosive")) tileexpl[loop] = true;

                    tilebexpl[loop] = false;
                    if (lines[loop * 5 + 4].Contains("bexpl")) tilebexpl[loop] = true;

                    tilerpr[loop] = false;
                    if (lines[loop * 5 + 4].Contains("repairer")) tilerpr[loop] = true;

                    // A null tile is not drawn by renderTiles, but its other properties still
                    // apply.
                    tilenull[loop] = false;
                    if (lines[loop * 5 + 4].Contains("null")) tilenull[loop] = true;



                    // Replacement character that BlowTile writes into the map. A tile whose
                    // replacement is its own character is not changed by a blast.
                    tilenext[loop] = lines[loop * 5 + 3];
                }
                catch (Exception) { };
            }
            log.log(this, "Tiles loaded");
        }

        //Cache Table
        public int[] tilephys = new int[100];
        /// <summary>
        /// Property tables indexed by tile ID, with 100 entries each, so at most 100 tile types can
        /// carry properties.
        /// </summary>
        public string[] tilenext = new string[100];
        public bool[] tilecrush = new bool[100];
        public bool[] tilenull = new bool[100];
        public bool[] tileshaded = new bool[100];
        public bool[] tileexpl = new bool[100];
        public bool[] tilebexpl = new bool[100];
        public bool[] tilerpr = new bool[100];

        /// <summary>
        /// Debris meshes indexed by the junk type passed to addJunk. LoadModels fills slots 1 to 4.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Mesh[] junkMesh;
        public Microsoft.DirectX.Direct3D.Texture[][] junkTex;
        public Microsoft.DirectX.Direct3D.Material[][] junkMat;
        private Texture hud_health;
        private Texture hud_arrow;
        private Texture hud_player;
        private Texture hud_player_hp;
        private Texture hud_reload;
        private Texture hud_loading;
        private Texture hud_loading2;
        private Texture hud;
        private Texture hud_list;

        /// <summary>
        /// Each mesh below has matching material and texture arrays that LoadMesh fills in
        /// LoadModels.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Mesh fm;
        public Microsoft.DirectX.Direct3D.Texture[] ft;
        public Microsoft.DirectX.Direct3D.Material[] fmt;
        public Microsoft.DirectX.Direct3D.Mesh fdm;
        public Microsoft.DirectX.Direct3D.Texture[] fdt;
        public Microsoft.DirectX.Direct3D.Material[] fdmt;
        public Microsoft.DirectX.Direct3D.Mesh hm;
        public Microsoft.DirectX.Direct3D.Texture[] ht;
        public Microsoft.DirectX.Direct3D.Material[] hmt;
        public Microsoft.DirectX.Direct3D.Mesh hdm;
        public Microsoft.DirectX.Direct3D.Texture[] hdt;
        public Microsoft.DirectX.Direct3D.Material[] hdmt;
        public Microsoft.DirectX.Direct3D.Mesh tdm;
        public Microsoft.DirectX.Direct3D.Texture[] tdt;
        public Microsoft.DirectX.Direct3D.Material[] tdmt;
        public Microsoft.DirectX.Direct3D.Mesh tbm;
        public Microsoft.DirectX.Direct3D.Texture[] tbt;
        public Microsoft.DirectX.Direct3D.Material[] tbmt;
        public Microsoft.DirectX.Direct3D.Mesh ttm;
        public Microsoft.DirectX.Direct3D.Texture[] ttt;
        public Microsoft.DirectX.Direct3D.Material[] ttmt;

        /// <summary>
        /// Drawn by renderTiles over tiles flagged as repairer; only the arrays declared here are
        /// shown.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Mesh plasmm;
        public Microsoft.DirectX.Direct3D.Texture[] plasmt;
        public Microsoft.DirectX.Direct3D.Material[] plasmmt;
        /// <summary>
        /// Must run after LoadCFG and after the device exists. Projectile meshes are indexed by
        /// projectile type: 1 shell, 2 and 3 bullet, 4 missile, 5 missile2, 7 bomb.
        /// </summary>
        public void LoadModels()
        {
            // Each call passes the mesh's material and texture arrays by ref so that LoadMesh can
            // replace them.
            tbm = LoadMesh(dev, Application.StartupPath + "\\models\\tankbody.x", ref tbmt, ref tbt);
            tdm = LoadMesh(dev, Application.StartupPath + "\\models\\tank_dead.x", ref tdmt, ref tdt);
            ttm = LoadMesh(dev, Application.StartupPath + "\\models\\tankturret.x", ref ttmt, ref ttt);
            hm = LoadMesh(dev, Application.StartupPath + "\\models\\heli.x", ref hmt, ref ht);
            fm = LoadMesh(dev, Application.StartupPath + "\\models\\fighter.x", ref fmt, ref ft);
            fdm = LoadMesh(dev, Application.StartupPath + "\\models\\fighter_dead.x", ref fdmt, ref fdt);
            hdm = LoadMesh(dev, Application.StartupPath + "\\models\\heli_dead.x", ref hdmt, ref hdt);

            // Slot numbers match the type t that Fire stores and renderProjectile uses; slot 6 is
            // not loaded.
            projm[1] = LoadMesh(dev, Application.StartupPath + "\\models\\tankshell.x", ref projmt[1], ref projtt[1]);
            projm[2] = LoadMesh(dev, Application.StartupPath + "\\models\\bullet.x", ref projmt[2], ref projtt[2]);
            projm[3] = LoadMesh(dev, Application.StartupPath + "\\models\\bullet.x", ref projmt[3], ref projtt[3]);
            projm[4] = LoadMesh(dev, Application.StartupPath + "\\models\\missile.x", ref projmt[4], ref projtt[4]);
            projm[5] = LoadMesh(dev, Application.StartupPath + "\\models\\missile2.x", ref projmt[5], ref projtt[5]);
            projm[7] = LoadMesh(dev, Application.StartupPath + "\\models\\bomb.x", ref projmt[7], ref projtt[7]);

            // Recreated on every call, so a reload drops the previous debris meshes.
            junkMesh = new Microsoft.DirectX.Direct3D.Mesh[100];
            junkTex = new Microsoft.DirectX.Direct3D.Texture[100][];
            junkMat = new Microsoft.DirectX.Direct3D.Material[100][];

            // Junk type 1 is the ejected case that Fire spawns for types 2 and 3; types 2 to 4 are
            // debris used by explosions.
            junkMesh[1] = LoadMesh(dev, Application.StartupPath + "\\models\\mg_shell.x", ref junkMat[1], ref junkTex[1]);
            junkMesh[2] = LoadMesh(dev, Application.StartupPath + "\\models\\junk1.x", ref junkMat[2], ref junkTex[2]);
            junkMesh[3] = LoadMesh(dev, Application.StartupPath + "\\models\\junk2.x", ref junkMat[3], ref junkTex[3]);
            junkMesh[4] = LoadMesh(dev, Application.StartupPath + "\\models\\junk3.x", ref junkMat[4], ref junkTex[4]);


            log.log(this, "Models loaded");
        }

        //I hope it will simplify loading files a lot
        public Microsoft.DirectX.Direct3D.Mesh LoadMesh(Device device, string file, ref Material[] meshMaterials, ref Texture[] meshTextures)
        {
            // Loads an .x mesh and builds one material and one texture per subset. Each texture
            // gets a one-byte flag under a fixed GUID that renderMesh reads to turn alpha blending
            // on (1) or off (0).
            int rapic;
            ExtendedMaterial[] mtrlMesh = null;
            // One-byte payloads for the texture flag: alpha holds 0 (opaque) and ahpla holds 1
            // (blended).
            byte[] alpha = new byte[1];
            byte[] ahpla = new byte[1];
            alpha[0] = 0;
            ahpla[0] = 1;

            log.log(this, "Loading .X file " + file);
            Mesh mesh;
            // Managed pool, so Direct3D keeps a system copy and restores it after a device reset.
            // A missing file throws; LoadTiles catches that, LoadModels does not.
            mesh = Microsoft.DirectX.Direct3D.Mesh.FromFile(file, MeshFlags.Managed, device, out mtrlMesh);
            loadstr = lang[69] + file;
            // Only when the file lists materials are the arrays replaced; otherwise the caller's
            // arrays are used as they are.
            if ((mtrlMesh != null) && (mtrlMesh.Length > 0))
            {
                meshMaterials = new Material[mtrlMesh.Length];
                meshTextures = new Texture[mtrlMesh.Length];
                for (int i = 0; i < mtrlMesh.Length; i++)
                {
                    meshMaterials[i] = mtrlMesh[i].Material3D;
                    // Subsets without a texture name keep a null texture, which renderMesh
                    // tolerates.
                    if ((mtrlMesh[i].TextureFilename != null) && (mtrlMesh[i].TextureFilename != string.Empty))
                    {
                        loadstr = lang[70] + mtrlMesh[i].TextureFilename;
                        // Texture names from the .x file are looked up in the Textures folder
                        // under the program directory.
                        meshTextures[i] = TextureLoader.FromFile(device, Application.StartupPath + "\\Textures\\" + mtrlMesh[i].TextureFilename);
                        meshTextures[i].GenerateMipSubLevels();
                        // Every texture is first flagged opaque, then re-flagged as blended if its
                        // file name is listed in alphatexs.
                        meshTextures[i].SetPrivateData(new Guid(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1), alpha);
                        // Exact, case-sensitive comparison of file names.
                        foreach (string alp in alphatexs)
                        {
                            if (mtrlMesh[i].TextureFilename == alp)
                                meshTextures[i].SetPrivateData(new Guid(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1), ahpla);
                        }

                        log.log(this, "Loading texture \\Textures\\" + mtrlMesh[i].TextureFilename);
                    }
                }
            }

            // All materials become white diffuse, ambient and emissive, so the fixed pipeline
            // shows texture colours at full brightness whatever the file specified.
            for (rapic = 0; rapic < meshMaterials.GetLength(0); rapic++)
            {
                meshMaterials[rapic].Diffuse = System.Drawing.Color.White;
                meshMaterials[rapic].Ambient = System.Drawing.Color.White;
                meshMaterials[rapic].Emissive = System.Drawing.Color.White;
            }

            loadstr = lang[71] + file;
            // Rebuilds vertex normals from the geometry for the lighting in the shaders.
            mesh.ComputeNormals();
            return mesh;
        }

        /// <summary>
        /// Texture slots match Particle.TexNum: 1 smoke, 2 and 3 the same explosion image, 4 a
        /// second explosion image, 5 scorch marks. Must run after initParticles, which replaces
        /// parTexts.
        /// </summary>
        public void LoadParticles()
        {
            // Slot 0 stays empty; particles never use TexNum 0.
            parTexts[1] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\smoke.dds");
            parTexts[2] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\expl1.dds");
            parTexts[3] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\expl1.dds");
            parTexts[4] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\expl2.dds");
            parTexts[5] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\scratch.dds");
            log.log(this, "Particle textures loaded");
        }

        /// <summary>
        /// Loads HUD and menu textures; renderMsg, renderMenu, renderHUD and renderPlayerList need
        /// these before they draw.
        /// </summary>
        public void LoadHUD()
        {
            hud_health = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\hud_health.dds");
            hud_reload = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\hud_reload.dds");
            hud_arrow = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\hud_arrow.dds");
            hud_player = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\hud_player.dds");
            hud_player_hp = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\hud_player_hp.dds");
            // Small class icons indexed by vehicle type 1 to 3, drawn next to the name plates.
            hud_class_small[1] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\class1.png");
            hud_class_small[2] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\class2.png");
            hud_class_small[3] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\class3.png");
            hud = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\hud.dds");
            hud_list = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\list.dds");
            log.log(this, "HUD textures loaded");
            gui_msg = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\msg.dds");
            gui_menu = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\gui_menu.dds");
            gui_menusel = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\gui_menusel.dds");
            gui_menuact = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\gui_menuact.dds");
            log.log(this, "GUI textures loaded");
        }

        /// <summary>
        /// Debris objects in slots 1..junkCnt, updated, drawn and removed by renderJunks.
        /// </summary>
        public JunkObject[] junks = new JunkObject[1000];
        /// <summary>
        /// Index of the last live debris object.
        /// </summary>
        public int junkCnt = 0;
        /// <summary>
        /// Five slots so that type indexes 1 to 3 fit.
        /// </summary>
        private Texture[] hud_class_small=new Texture[5];

        /// <summary>
        /// Must run before any mesh loads, because LoadMesh loops over alphatexs.
        /// </summary>
        public void LoadCFG()
        {
            alphatexs = File.ReadAllLines(Application.StartupPath + "\\data\\alpha.ini");
        }

        /// <summary>
        /// Toggles the player list drawn by renderPlayerList.
        /// </summary>
        public bool showlist = false;
        /// <summary>
        /// Angle advanced by the loading screen at 3 radians per second and wrapped below 2π.
        /// </summary>
        public float loadang = 0;
        /// <summary>
        /// Timer base: render sets it to the application time at the end of each frame and measures
        /// fpslen from it; Reload also uses it as the start of the connection wait.
        /// </summary>
        public float fpsstart;

        //messages
        private float msgtime = 0;
        /// <summary>
        /// msgtime counts down from msgtimetot; their difference gives the time since the banner
        /// opened.
        /// </summary>
        private float msgtimetot = 0;
        private int msgsize = 0;
        private string msgtext = "";

        /// <summary>
        /// Stage images of the loading screen, chosen by ldrstg.
        /// </summary>
        private Texture[] ldr = new Texture[10];
        /// <summary>
        /// Written by the loading code and read by the loading thread without locking; a stale
        /// value only shows the previous stage image for one more frame.
        /// </summary>
        private int ldrstg = 0;

        /// <summary>
        /// Loops forever drawing the stage text and the stage image; only Abort from Reload or
        /// LoadMap ends it. Errors inside the sprite batch are swallowed so the loop keeps running
        /// while other resources are still being created.
        /// </summary>
        public void drawLoadingScreen()
        {
            // No exit condition; ending the thread relies on the ThreadAbortException caught in
            // Reload's lambda.
            while (true)
            {
                //3D Rendering
                dev.BeginScene();
                // Clears colour and depth to black on every frame.
                dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1000f, 0);
                try
                {
                    spr.Begin(SpriteFlags.AlphaBlend);

                    // Two centred text blocks 600 pixels wide below the screen centre: the current
                    // file at +310 and the stage text at +265.
                    smallfnt.DrawText(spr, loadstr, new System.Drawing.Rectangle(sndr.Width / 2 - 300, sndr.Height / 2 + 310, 600, 500), DrawTextFormat.WordBreak | DrawTextFormat.Center, Color.White);
                    smallfnt.DrawText(spr, lang[27] + loadstr2, new System.Drawing.Rectangle(sndr.Width / 2 - 300, sndr.Height / 2 + 265, 600, 500), DrawTextFormat.WordBreak | DrawTextFormat.Center, Color.White);

                    // The stage image is drawn around the screen centre.
                    spr.Draw2D(ldr[ldrstg], new Point(500, 250), 0, new Point(sndr.Width / 2, sndr.Height / 2), Color.White);
                    spr.End();

                    // Created here on the first pass; renderHUD relies on it existing later.
                    if (sprloading == null) sprloading = new Sprite(dev);
                    sprloading.Begin(SpriteFlags.AlphaBlend);
                    // Sets the world transform that renderHUD also uses for its second sprite
                    // batch.
                    dev.Transform.World = Matrix.Translation(sndr.Width / 2, sndr.Height / 2, 0);
                    sprloading.End();
                }
                catch (Exception) { };
                // EndScene and Present run outside the try, so an exception there leaves the
                // thread's loop through the lambda in Reload.
                dev.EndScene();
                dev.Present();
                // Writes the shared fpslen from this thread with the elapsed time since the last
                // call.
                fpslen = DXUtil.Timer(DirectXTimer.GetElapsedTime);
                loadang += 3 * fpslen;
                // Wraps the angle once it passes 2π (6.2832).
                if (loadang > 6.283185307179586) loadang -= 6.283185307179586f;
                // Closes the sprite batch if an exception skipped the End above; in the normal
                // path this second End throws and is ignored.
                try
                {
                    spr.End();
                }
                catch (Exception) { };
            }
        }

        /// <summary>
        /// Aims the turret from the accumulated mouse offset and fires the three tank weapons. The
        /// left button fires the shell, the right the machine gun and the middle the type 5 round,
        /// each with its own reload timer, and every shot also sends a short tag through net.
        /// </summary>
        public void processMouse_Tank()
        {
            // Dead players neither aim nor fire; the mouse deltas are not even read.
            if (hp <= 0)
                return;

            // If we currently have mouse control
            try
            {
                // Target world angle that the turret turns toward.
                float tankself;
                // Create a new MouseState
                Microsoft.DirectX.DirectInput.MouseState ms = didev2.CurrentMouseState;
                // Increment our mx,my variables by the relative distance

                mx += ms.X;
                // Deltas are summed, so (mx, my) is the offset of the aim point from the window
                // centre, the same point renderCursor draws.
                my += ms.Y;
                mz += ms.Z;

                // Clamps each axis to plus or minus 628.3 (2π × 100).
                if (mx / 100 > 6.283185307179586) mx = 6.283185307179586 * 100;
                if (mx / 100 < -6.283185307179586) mx = -6.283185307179586 * 100;
                if (my / 100 > 6.283185307179586) my = 6.283185307179586 * 100;
                if (my / 100 < -6.283185307179586) my = -6.283185307179586 * 100;

                // Angle of the aim offset: straight down (mx 0, my positive) gives atan2 0 and a
                // target of π; straight up gives atan2 π and a target of 0.
                tankself = 3.1415926535897931f - (float)Math.Atan2(mx, my);

                // Moves the target by 2π when it is more than half a turn from the hull, so the
                // turret always turns the short way around.
                if (tankself - tanka[1] > 3.141592653589793) tankself = tankself - 6.283185307179586f;
                if (tankself - tanka[1] < -3.141592653589793) tankself = tankself + 6.283185307179586f;
                // Keeps the turret offset and the hull heading within plus or minus π, so the
                // comparisons below see values in one range.
                if (tankta[1] > 3.141592653589793) tankta[1] = tankta[1] - 6.283185307179586;
                if (tankta[1] < -3.141592653589793) tankta[1] = tankta[1] + 6.283185307179586;
                if (tanka[1] > 3.141592653589793) tanka[1] = tanka[1] - 6.283185307179586;
                if (tanka[1] < -3.141592653589793) tanka[1] = tanka[1] + 6.283185307179586;
                // The turret's world angle is hull plus turret offset. It steps toward the target
                // at tankturretspeed radians per second; with speed 3 and a 0.016-second frame
                // that is 0.048 radians per frame.
                if (tankta[1] + tanka[1] < tankself) tankta[1] += tankturretspeed * fpslen;
                if (tankta[1] + tanka[1] > tankself) tankta[1] -= tankturretspeed * fpslen;

                // On the first read the turret offset is set straight to the target instead of
                // turning toward it.
                if (firstmouseevent)
                {
                    tankta[1] = tankself;
                    firstmouseevent = false;
                }

                // Are there any buttons being pressed?
                if (ms.GetMouseButtons()[0] != 0)
                {
                    // Timer value in seconds. tanklastshot starts at -10, so the first shot is
                    // always allowed.
                    if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - tanklastshot > tankreloadtime)
                    {
                        // Small camera shake for the shell shot.
                        Boom(0.2f, 1f);

                        // Each weapon sends its own short tag through net.
                        net.Send("tfbg");
                        tanklastshot = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                        // The shell starts 3 units from the hull centre along the turret
                        // direction, at height 1.5 with no pitch, owned by slot 1.
                        Fire((float)tankx[1] + (float)Math.Sin(tanka[1] + tankta[1] + Math.PI) * 3f, (float)tanky[1] + (float)Math.Cos(tanka[1] + tankta[1] + Math.PI) * 3f, 1.5f, 0, (float)(tanka[1] + tankta[1]), 1, 1);
                    }
                }

                // Right button: machine gun.
                if (ms.GetMouseButtons()[1] != 0)
                {
                    // With a reload of 0.05 seconds the machine gun can fire at most once every
                    // 0.05 seconds, that is 20 shots per second, while the button is held.
                    if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - tankmglastshot > tankmgreloadtime)
                    {
                        net.Send("tfmg");
                        tankmglastshot = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                        // Fires from a point 2 units from the hull at a fixed angle offset. The
                        // direction follows the hull with a spread of rnd.Next(-10, 10) / 100, so
                        // from -0.1 to 0.09 radians.
                        Fire((float)tankx[1] + (float)Math.Sin(tanka[1] + 2.855993321445266) * 2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 2.855993321445266) * 2f, 1, 0, (float)tanka[1] + rnd.Next(-10, 10) / (float)projacc[2], 2, 1);
                    }
                }

                // Middle button: type 5 round fired from the hull centre along the hull heading.
                if (ms.GetMouseButtons()[2] != 0)
                {
                    // Reload of tankrreloadtime, 0.6 seconds by default.
                    if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - tankrlastshot > tankrreloadtime)
                    {
                        net.Send("tfrg");
                        tankrlastshot = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                        // Uses projectile type 5, which updateMissileAI steers.
                        Fire((float)tankx[1], (float)tanky[1], 1, 0, (float)tanka[1], 5, 1);
                    }
                }
            }
            catch (Exception)
            {
                // Reading the mouse throws once the device is lost, for example after focus
                // changes. The device is rebuilt and acquisition is retried; if that fails, the
                // next call tries again.
                didev2.Dispose();
                didev2 = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Mouse);
                didev2.SetCooperativeLevel(sndr, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Foreground | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
                try
                {
                    didev2.Acquire();
                }
                catch (Exception) { };
            }
        }

        /// <summary>
        /// Turns the helicopter's turret offset toward mx / 100 and fires missiles (left) or
        /// downward bullets (right). There is no clamp or wrap here, unlike the tank version.
        /// </summary>
        public void processMouse_Heli()
        {
            // If we currently have mouse control
            try
            {
                // The hp check is inside the try here, so the catch below never runs for a dead
                // player.
                if (hp <= 0)
                    return;

                // Create a new MouseState
                Microsoft.DirectX.DirectInput.MouseState ms = didev2.CurrentMouseState;
                // Increment our mx,my variables by the relative distance

                mx += ms.X;
                // Deltas accumulate; the target angle is simply mx / 100, so 100 mouse units are
                // one radian.
                my += ms.Y;
                mz += ms.Z;

                // Steps toward the target at tankturretspeed radians per second, the same speed
                // setting the tank uses.
                if (tankta[1] < mx / 100) tankta[1] += tankturretspeed * fpslen;
                if (tankta[1] > mx / 100) tankta[1] -= tankturretspeed * fpslen;

                // First read snaps to the target, as in the tank version.
                if (firstmouseevent)
                {
                    tankta[1] = mx / 100;
                    firstmouseevent = false;
                }

                // Are there any buttons being pressed?
                if (ms.GetMouseButtons()[0] != 0)
                {
                    // Shares tanklastshot and tankreloadtime with the tank's main gun.
                    if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - tanklastshot > tankreloadtime)
                    {

                        // Tag for the helicopter's left-button weapon.
                        net.Send("hfbg");
                        tanklastshot = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                        // Type 4 missile, 1 unit ahead of the hull centre at the helicopter's
                        // height, with spread divided by projacc[2].
                        Fire((float)tankx[1] + (float)Math.Sin(tanka[1] + Math.PI), (float)tanky[1] + (float)Math.Cos(tanka[1] + Math.PI), (float)tankh[1], 0, (float)tanka[1] + rnd.Next(-10, 10) / (float)projacc[2], 4, 1);
                    }
                }

                // Right button: bullet stream.
                if (ms.GetMouseButtons()[1] != 0)
                {
                    if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - tankmglastshot > tankmgreloadtime)
                    {
                        // Tag for the helicopter's right-button weapon.
                        net.Send("hfmg");
                        tankmglastshot = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                        // Type 3 bullets with pitch -9, so they drop 9 units per second and reach
                        // the ground from height 8 in under a second.
                        Fire((float)tankx[1] + (float)Math.Sin(tanka[1] + Math.PI), (float)tanky[1] + (float)Math.Cos(tanka[1] + Math.PI), (float)tankh[1], -9, (float)tanka[1] + rnd.Next(-10, 10) / (float)projacc[2], 3, 1);
                    }
                }
            }
            catch (Exception)
            {
                // Same device recovery as in processMouse_Tank.
                didev2.Dispose();
                didev2 = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Mouse);
                didev2.SetCooperativeLevel(sndr, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Foreground | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
                try
                {
                    didev2.Acquire();
                }
                catch (Exception) { };
            }
        }

        /// <summary>
        /// Fighter controls: the left button fires a missile and the right button drops a bomb. It
        /// shares the mouse and turret logic of the helicopter.
        /// </summary>
        public void processMouse_Fighter()
        {
            // If we currently have mouse control
            try
            {
                // Dead players do nothing; the deltas are not read.
                if (hp <= 0)
                    return;

                // Create a new MouseState
                Microsoft.DirectX.DirectInput.MouseState ms = didev2.CurrentMouseState;
                // Increment our mx,my variables by the relative distance

                mx += ms.X;
                my += ms.Y;
                mz += ms.Z;

                // The turret offset tracks mx / 100 as in the helicopter.
                if (tankta[1] < mx / 100) tankta[1] += tankturretspeed * fpslen;
                if (tankta[1] > mx / 100) tankta[1] -= tankturretspeed * fpslen;

                if (firstmouseevent)
                {
                    tankta[1] = mx / 100;
                    firstmouseevent = false;
                }

                // Are there any buttons being pressed?
                if (ms.GetMouseButtons()[0] != 0)
                {
                    // Shares the main-gun reload timer with the other vehicles.
                    if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - tanklastshot > tankreloadtime)
                    {

                        // Sends the same tag as the helicopter's missile.
                        net.Send("hfbg");
                        tanklastshot = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                        // Type 4 missile at the fighter's height.
                        Fire((float)tankx[1] + (float)Math.Sin(tanka[1] + Math.PI), (float)tanky[1] + (float)Math.Cos(tanka[1] + Math.PI), (float)tankh[1], 0, (float)tanka[1] + rnd.Next(-10, 10) / (float)projacc[2], 4, 1);
                    }
                }

                // Right button: bomb.
                if (ms.GetMouseButtons()[1] != 0)
                {
                    // bombreloadtime is 2 seconds and bomblastshot starts at -10, so the first
                    // bomb is always available.
                    if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - bomblastshot > bombreloadtime)
                    {
                        // Tag for the fighter's bomb.
                        net.Send("ffbg");
                        bomblastshot = DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                        // Type 7 falls 10 units per second in updateProjectiles while moving 5
                        // units per second forward.
                        Fire((float)tankx[1] + (float)Math.Sin(tanka[1] + Math.PI), (float)tanky[1] + (float)Math.Cos(tanka[1] + Math.PI), (float)tankh[1], 0, (float)tanka[1] + rnd.Next(-10, 10) / (float)projacc[2], 7, 1);
                    }
                }
            }
            catch (Exception)
            {
                didev2.Dispose();
                didev2 = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Mouse);
                didev2.SetCooperativeLevel(sndr, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Foreground | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
                try
                {
                    didev2.Acquire();
                }
                catch (Exception) { };
            }
        }

        //vehicles
        public int tanksnum = 0;
        /// <summary>
        /// Vehicle state parallel arrays: slot 1 is the local player and slot i+1 holds network
        /// player i. Positions are in world units with tankx and tanky on the ground plane.
        /// </summary>
        public double[] tankx = new double[100];
        public double[] tanky = new double[100];
        public double[] tankh = new double[100];
        /// <summary>
        /// Hull heading in radians. Forward motion is along (sin(a - π), cos(a - π)), so heading 0
        /// moves toward decreasing tanky.
        /// </summary>
        public double[] tanka = new double[100];
        /// <summary>
        /// Turret angle relative to the hull for the tank; the aircraft input methods write it too.
        /// </summary>
        public double[] tankta = new double[100];
        /// <summary>
        /// Health per slot as read by updateMissileAI when choosing a target.
        /// </summary>
        public int[] tankhp = new int[100];
        /// <summary>
        /// Set when a vehicle's death has played out (immediately for tanks, on landing for
        /// aircraft); renderTank clears it while hp is above 0.
        /// </summary>
        public bool[] tankdead = new bool[100];
        /// <summary>
        /// True while the fighter's boost is active; processKey_Fighter doubles the forward speed
        /// and renderTank adds extra exhaust.
        /// </summary>
        public bool ffors = false;

        //movement speed
        public bool moving = false;
        /// <summary>
        /// movingl and movingr are true while the tank turns left or right; moving is true only
        /// while it drives forward.
        /// </summary>
        public bool movingl = false;
        public bool movingr = false;
        /// <summary>
        /// Drive speed in units per second, hull turn speed and turret turn speed in radians per
        /// second; all are scaled by fpslen.
        /// </summary>
        public float tankmovespeed = 5;
        public float tankrotspeed = 3;
        public float tankturretspeed = 3;

        /// <summary>
        /// Drives and turns the local tank from the arrows or WASD. Each step is applied first,
        /// then undone at once if physTankCollides reports a collision, so the tank never stays
        /// inside a wall or another vehicle.
        /// </summary>
        public void processKey_Tank()
        {
            // A dead tank reports not moving and ignores the keys.
            moving = false;
            if (hp <= 0)
                return;

            // Set true before reading the keys; the branches below clear the flags whose keys are
            // not held.
            moving = true;
            movingl = true;
            movingr = true;

            try
            {
                // Throws once the keyboard device is lost; the catch rebuilds it.
                Microsoft.DirectX.DirectInput.KeyboardState kbs = didev.GetCurrentKeyboardState();

                // Turn left: heading decreases.
                if (kbs[Microsoft.DirectX.DirectInput.Key.LeftArrow] || kbs[Microsoft.DirectX.DirectInput.Key.A])
                {
                    // Example: turn speed 3 at fpslen 0.016 turns 0.048 radians per frame.
                    tanka[1] = tanka[1] - tankrotspeed * fpslen;

                    // Turning can also collide, because the corner probes swing around the centre.
                    if (physTankCollides(1))
                    {
                        tanka[1] = tanka[1] + tankrotspeed * fpslen;
                    }
                }
                else movingl = false;
                // Turn right: heading increases, with the same undo on collision.
                if (kbs[Microsoft.DirectX.DirectInput.Key.RightArrow] || kbs[Microsoft.DirectX.DirectInput.Key.D])
                {
                    tanka[1] += tankrotspeed * fpslen;
                    if (physTankCollides(1))
                    {
                        tanka[1] = tanka[1] - tankrotspeed * fpslen;
                    }
                }
                else movingr = false;
                // Drive forward.
                if (kbs[Microsoft.DirectX.DirectInput.Key.UpArrow] || kbs[Microsoft.DirectX.DirectInput.Key.W])
                {
                    // Moves along the forward vector: at heading 0 this is (0, -1), so 5 units per
                    // second for 0.016 seconds moves 0.08 units toward lower tanky.
                    tankx[1] += Math.Sin(tanka[1] - Math.PI) * tankmovespeed * fpslen;
                    tanky[1] += Math.Cos(tanka[1] - Math.PI) * tankmovespeed * fpslen;
                    // The move is reversed along the same vector if any probe collides.
                    if (physTankCollides(1))
                    {
                        tankx[1] -= Math.Sin(tanka[1] - Math.PI) * tankmovespeed * fpslen;
                        tanky[1] -= Math.Cos(tanka[1] - Math.PI) * tankmovespeed * fpslen;
                    }

                    // Each pair of track-dust particles appears with a 20% chance per call
                    // (rnd.Next(10) returns 0 to 9).
                    if (rnd.Next(10) < 2)
                    {
                        CreateParticle((float)tankx[1] + (float)Math.Sin(tanka[1] + 1.9 * Math.PI) * 2.5f, 0.2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 1.9 * Math.PI) * 2.5f, new Vector3(0, 0, 0), 1, 250, 14f, 1f);
                        CreateParticle((float)tankx[1] + (float)Math.Sin(tanka[1] + 0.8 * Math.PI) * 2.5f, 0.2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 0.8 * Math.PI) * 2.5f, new Vector3(0, 0, 0), 1, 250, 14f, 1f);
                    }
                    if (rnd.Next(10) < 2)
                    {
                        CreateParticle((float)tankx[1] + (float)Math.Sin(tanka[1] + 0.1 * Math.PI) * 2.5f, 0.2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 0.1 * Math.PI) * 2.5f, new Vector3(0, 0, 0), 1, 250, 14f, 1f);
                        CreateParticle((float)tankx[1] + (float)Math.Sin(tanka[1] + 1.2 * Math.PI) * 2.5f, 0.2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 1.2 * Math.PI) * 2.5f, new Vector3(0, 0, 0), 1, 250, 14f, 1f);
                    }
                }
                else
                {
                    // moving is cleared when forward is not pressed.
                    moving = false;
                }

                // Reverse: moving is always cleared, even while reversing.
                if (kbs[Microsoft.DirectX.DirectInput.Key.DownArrow] || kbs[Microsoft.DirectX.DirectInput.Key.S])
                {
                    // moving tracks forward drive only.
                    moving = false;
                    tankx[1] -= Math.Sin(tanka[1] - Math.PI) * tankmovespeed * fpslen;
                    tanky[1] -= Math.Cos(tanka[1] - Math.PI) * tankmovespeed * fpslen;
                    if (physTankCollides(1))
                    {
                        tankx[1] += Math.Sin(tanka[1] - Math.PI) * tankmovespeed * fpslen;
                        tanky[1] += Math.Cos(tanka[1] - Math.PI) * tankmovespeed * fpslen;
                    }
                    if (rnd.Next(10) < 2)
                    {
                        CreateParticle((float)tankx[1] + (float)Math.Sin(tanka[1] + 1.9 * Math.PI) * 2.5f, 0.2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 1.9 * Math.PI) * 2.5f, new Vector3(0, 0, 0), 1, 200, 2f, 1f);
                        CreateParticle((float)tankx[1] + (float)Math.Sin(tanka[1] + 0.8 * Math.PI) * 2.5f, 0.2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 0.8 * Math.PI) * 2.5f, new Vector3(0, 0, 0), 1, 200, 14f, 1f);
                    }
                    if (rnd.Next(10) < 2)
                    {
                        CreateParticle((float)tankx[1] + (float)Math.Sin(tanka[1] + 0.1 * Math.PI) * 2.5f, 0.2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 0.1 * Math.PI) * 2.5f, new Vector3(0, 0, 0), 1, 200, 2f, 1f);
                        CreateParticle((float)tankx[1] + (float)Math.Sin(tanka[1] + 1.2 * Math.PI) * 2.5f, 0.2f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 1.2 * Math.PI) * 2.5f, new Vector3(0, 0, 0), 1, 200, 14f, 1f);
                    }
                }

                // Flips the collision debug drawing on every call while P is down.
                if (kbs[Microsoft.DirectX.DirectInput.Key.P])
                    physdebug = !physdebug;
            }
            catch (Exception)
            {
                // Same device recovery as in the mouse methods, but for the keyboard.
                didev.Dispose();
                didev = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Keyboard);
                didev.SetCooperativeLevel(sndr, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Foreground | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
                try
                {
                    didev.Acquire();
                }
                catch (Exception) { };
            }
        }

        /// <summary>
        /// Helicopter top speed in units per second; thrust is only added while the current speed
        /// is below it.
        /// </summary>
        public float helimaxspeed = 10f;
        public float heliacc = 15f;
        /// <summary>
        /// Per-call damping factor, so the slowdown depends on frame rate: at 60 calls per second,
        /// 0.98 to the 60th leaves about 30% of the speed after one second.
        /// </summary>
        public float helistopfactor = 0.98f;
        /// <summary>
        /// Added to the spin rate per second of key hold.
        /// </summary>
        public float helirotspeed = 15;
        /// <summary>
        /// Current spin rate in radians per second, damped every call.
        /// </summary>
        public float helicurrot = 0;
        public float helidiefall = 0;
        public float helidierot = 0;
        /// <summary>
        /// Ground velocity in units per second, x along tankx and y along tanky.
        /// </summary>
        public Vector2 helivec = new Vector2();
        /// <summary>
        /// Visual tilt applied only to the local helicopter by renderTank; it decays by 10% per
        /// call.
        /// </summary>
        public Vector3 helirotvec = new Vector3();
        public float gravity = 0;

        /// <summary>
        /// Moves the helicopter by its velocity and spin first, then damps them; keys only add
        /// thrust and spin. This runs even when dead, so a destroyed helicopter keeps drifting
        /// while the extra damping below slows it.
        /// </summary>
        public void processKey_Heli()
        {
            // Set true and cleared below when forward is not held.
            moving = true;
            // Velocity and spin are applied before any input, so input affects the next call's
            // motion.
            tankx[1] += helivec.X * fpslen;
            tanky[1] += helivec.Y * fpslen;
            tanka[1] += helicurrot * fpslen;
            // Spin decays by 0.98 × 0.9 = 0.882 per call while its magnitude exceeds 0.01 radians
            // per second.
            if (Math.Abs(helicurrot) > 0.01) helicurrot *= helistopfactor * 0.9f;
            // Each velocity component decays only while larger than 0.1, so a small drift below
            // that remains.
            if (Math.Abs(helivec.X) > 0.1) helivec.X *= helistopfactor;
            if (Math.Abs(helivec.Y) > 0.1) helivec.Y *= helistopfactor;
            // Tilt eases back toward level by 10% per call.
            helirotvec.Scale(0.9f);
            // A dead helicopter loses speed twice as fast per call (0.98 squared) and stops
            // counting as moving.
            if (hp <= 0)
            {
                if (Math.Abs(helivec.X) > 0.1) helivec.X *= helistopfactor;
                if (Math.Abs(helivec.Y) > 0.1) helivec.Y *= helistopfactor;
                moving = false;
            }

            // No thrust, turning or downwash particles once dead.
            if (hp <= 0)
                return;

            try
            {
                // Throws once the keyboard device is lost; the catch rebuilds it.
                Microsoft.DirectX.DirectInput.KeyboardState kbs = didev.GetCurrentKeyboardState();

                // Left adds negative spin; both turn keys act through helicurrot rather than
                // changing the heading directly.
                if (kbs[Microsoft.DirectX.DirectInput.Key.LeftArrow] || kbs[Microsoft.DirectX.DirectInput.Key.A])
                {
                    // With rotspeed 15 and fpslen 0.016, each call adds 0.24 radians per second of
                    // spin.
                    helicurrot = helicurrot - helirotspeed * fpslen;
                };
                if (kbs[Microsoft.DirectX.DirectInput.Key.RightArrow] || kbs[Microsoft.DirectX.DirectInput.Key.D])
                {
                    helicurrot = helicurrot + helirotspeed * fpslen;
                };
                // Forward thrust along the forward vector.
                if (kbs[Microsoft.DirectX.DirectInput.Key.UpArrow] || kbs[Microsoft.DirectX.DirectInput.Key.W])
                {
                    // Thrust is added only below top speed: at speed 10 with limit 10 nothing is
                    // added and the damping pulls the speed down.
                    if (Math.Sqrt(helivec.X * helivec.X + helivec.Y * helivec.Y) < helimaxspeed)
                    {
                        // Acceleration of 15 units per second squared along (sin(a - π), cos(a -
                        // π)).
                        helivec.X += (float)Math.Sin((double)(tanka[1] - 3.141592653589793)) * heliacc * fpslen;
                        helivec.Y += (float)Math.Cos((double)(tanka[1] - 3.141592653589793)) * heliacc * fpslen;
                    }
                    // Nose tilts forward up to π/6 radians while thrusting.
                    if (helirotvec.X < Math.PI / 6)
                        helirotvec.X += fpslen;

                }
                else moving = false;
                // Reverse thrust, with the nose tilting back to -π/6.
                if (kbs[Microsoft.DirectX.DirectInput.Key.DownArrow] || kbs[Microsoft.DirectX.DirectInput.Key.S])
                {
                    if (Math.Sqrt(helivec.X * helivec.X + helivec.Y * helivec.Y) < helimaxspeed)
                    {
                        helivec.X -= (float)Math.Sin((double)(tanka[1] - 3.141592653589793)) * heliacc * fpslen;
                        helivec.Y -= (float)Math.Cos((double)(tanka[1] - 3.141592653589793)) * heliacc * fpslen;
                    }
                    if (helirotvec.X > -Math.PI / 6)
                        helirotvec.X -= fpslen;
                };
                // Strafe along heading + π/2 with Delete or Q; PageDown or E below uses heading -
                // π/2.
                if (kbs[Microsoft.DirectX.DirectInput.Key.Delete] || kbs[Microsoft.DirectX.DirectInput.Key.Q])
                {
                    if (Math.Sqrt(helivec.X * helivec.X + helivec.Y * helivec.Y) < helimaxspeed)
                    {
                        // Sideways thrust shares the top-speed check with forward thrust.
                        helivec.X += (float)Math.Sin((double)(tanka[1] + Math.PI / 2)) * heliacc * fpslen;
                        helivec.Y += (float)Math.Cos((double)(tanka[1] + Math.PI / 2)) * heliacc * fpslen;
                    }
                    // Roll tilt is limited to plus or minus π.
                    if (helirotvec.Y > -Math.PI)
                        helirotvec.Y -= fpslen;
                };
                // Strafe the other way, rolling the other side.
                if (kbs[Microsoft.DirectX.DirectInput.Key.PageDown] || kbs[Microsoft.DirectX.DirectInput.Key.E])
                {
                    if (Math.Sqrt(helivec.X * helivec.X + helivec.Y * helivec.Y) < helimaxspeed)
                    {
                        helivec.X += (float)Math.Sin((double)(tanka[1] - Math.PI / 2)) * heliacc * fpslen;
                        helivec.Y += (float)Math.Cos((double)(tanka[1] - Math.PI / 2)) * heliacc * fpslen;
                    }
                    if (helirotvec.Y < Math.PI)
                        helirotvec.Y += fpslen;
                };
                if (kbs[Microsoft.DirectX.DirectInput.Key.P])
                    physdebug = !physdebug;
            }
            catch (Exception)
            {
                didev.Dispose();
                didev = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Keyboard);
                didev.SetCooperativeLevel(sndr, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Foreground | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
                try { didev.Acquire(); }
                catch (Exception) { };
            }
            // Ground dust under the helicopter appears with a 30% chance per call while alive.
            if (rnd.Next(10) < 3 && hp > 0) CreateParticle((float)tankx[1], 0.2f, (float)tanky[1], new Vector3(rnd.Next(-10, 10) / 5f, 0, rnd.Next(-10, 10) / 5f), 1, 180, 14f, 6);
        }

        /// <summary>
        /// Visual bank and pitch of the local fighter, eased back by 10% per call.
        /// </summary>
        public Vector3 frotvec = new Vector3();
        /// <summary>
        /// Falling speed of a destroyed fighter in units per second; from height 8 the fall takes
        /// about 2.7 seconds.
        /// </summary>
        public float fdiefall = 3;

        /// <summary>
        /// The fighter always flies forward at 10 units per second, with no collision test. The
        /// boost adds another 10 for fforsactiontime seconds, S takes 2 off, and the arrows or A
        /// and D turn and bank it.
        /// </summary>
        public void processKey_Fighter()
        {
            // Always reported as moving.
            moving = true;
            frotvec.Scale(0.9f);

            // Checks the dead flag rather than hp, so a dying fighter keeps flying until
            // updateDying marks it dead.
            if (tankdead[1])
                return;

            // Base forward speed of 10 units per second along the heading.
            tankx[1] += Math.Sin(tanka[1] - Math.PI) * 10 * fpslen;
            tanky[1] += Math.Cos(tanka[1] - Math.PI) * 10 * fpslen;

            try
            {
                Microsoft.DirectX.DirectInput.KeyboardState kbs = didev.GetCurrentKeyboardState();

                // While boosting, a second 10 units per second is added, for 20 in total.
                if (ffors)
                {
                    tankx[1] += Math.Sin(tanka[1] - Math.PI) * 10 * fpslen;
                    tanky[1] += Math.Cos(tanka[1] - Math.PI) * 10 * fpslen;
                    // The boost ends once fforsactiontime (2 seconds) has passed since it started.
                    if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - fforslast > fforsactiontime)
                    {
                        ffors = false;
                    }
                }

                // Braking subtracts 2 units per second, giving 8 without boost or 18 with it.
                if (kbs[Microsoft.DirectX.DirectInput.Key.DownArrow] || kbs[Microsoft.DirectX.DirectInput.Key.S])
                {
                    tankx[1] -= Math.Sin(tanka[1] - Math.PI) * 2 * fpslen;
                    tanky[1] -= Math.Cos(tanka[1] - Math.PI) * 2 * fpslen;
                };

                // Either shift key starts the boost when it is ready.
                if (kbs[Microsoft.DirectX.DirectInput.Key.RightShift] || kbs[Microsoft.DirectX.DirectInput.Key.LeftShift])
                {
                    // The reload is measured from the start of the last boost, so with a 5-second
                    // reload and a 2-second boost there are 3 seconds of waiting after it ends.
                    if(DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - fforslast > fforsreloadtime)
                    {
                        // Strong shake lasting as long as the boost.
                        Boom(0.8f, fforsactiontime);
                        fforslast = (float)DXUtil.Timer(DirectXTimer.GetAbsoluteTime);
                        ffors = true;
                    }
                };

                // Turn left at π / 1.5, about 2.09 radians per second.
                if (kbs[Microsoft.DirectX.DirectInput.Key.LeftArrow] || kbs[Microsoft.DirectX.DirectInput.Key.A])
                {
                    // Changes the heading directly, unlike the helicopter's spin rate.
                    tanka[1] -= Math.PI * fpslen / 1.5;
                    // Bank grows by one radian per second up to π/4.
                    if (frotvec.Y > -Math.PI/4)
                        frotvec.Y -= fpslen;
                };
                if (kbs[Microsoft.DirectX.DirectInput.Key.RightArrow] || kbs[Microsoft.DirectX.DirectInput.Key.D])
                {
                    tanka[1] += Math.PI * fpslen / 1.5;
                    if (frotvec.Y < Math.PI/4)
                        frotvec.Y += fpslen;
                }
            }
            catch (Exception)
            {
                didev.Dispose();
                didev = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Keyboard);
                didev.SetCooperativeLevel(sndr, Microsoft.DirectX.DirectInput.CooperativeLevelFlags.Foreground | Microsoft.DirectX.DirectInput.CooperativeLevelFlags.NonExclusive);
                try
                {
                    didev.Acquire();
                }
                catch (Exception) { };
            }
        }

        /// <summary>
        /// Starts true, so the first update places the player on a spawn point.
        /// </summary>
        public bool mustrespawn = true;

        /// <summary>
        /// Application time when the local vehicle was last seen alive in updateDying; respawn
        /// waits 3 seconds from it.
        /// </summary>
        public float diedtime = 0;

        /// <summary>
        /// Length of the last frame in seconds, times timefactor. Every per-second rate in the
        /// class is multiplied by it. The tiny starting value keeps the first frame almost still.
        /// </summary>
        public float fpslen = 0.00001f;

        //Projectiles
        public double[] projspeed = new double[] { 0, 25, 30, 30, 18, 15, 0, 5 };
        /// <summary>
        /// Per-type tables indexed by projectile type 0 to 7: speed in units per second, damage,
        /// the divisor applied to rnd.Next(-10, 10) for spread (100 gives plus or minus 0.1
        /// radians), and lifetime in seconds. A type 1 shell travels 25 × 2 = 50 units before
        /// expiring.
        /// </summary>
        public int[] projdmg = new int[] { 0, 150, 8, 20, 150, 50, 0, 400 };
        public double[] projacc = new double[] { 0, 200, 100, 200, 300, 300, 0, 100 };
        public double[] projlifetime = new double[] { 0, 2, 1.5, 1.5, 4, 2, 0, 100 };

        /// <summary>
        /// Reload times and last-use times in seconds. Starting at -10 makes each weapon available
        /// at once.
        /// </summary>
        public float bombreloadtime = 2;
        public float bomblastshot = -10;
        public float fforsreloadtime = 5;
        public float fforsactiontime = 2;
        public float fforslast = -10;
        /// <summary>
        /// Shared by the tank shell and the aircraft missiles.
        /// </summary>
        public float tankreloadtime = 2;
        public float tanklastshot = -10;
        public float tankrlastshot = -10;
        public float tankrreloadtime = 0.6f;
        public float tankmgreloadtime = 0.05f;
        public float tankmglastshot = -10f;

        /// <summary>
        /// Appends a projectile at (x, y) and height h with vertical speed p, heading a, type t and
        /// owner slot o, and spawns the muzzle effects for its type. Slots start at 1, and projl
        /// (age) starts at 0.
        /// </summary>
        public void Fire(float x, float y, float h, float p, float a, int t, int o)
        {
            // Incremented before the writes, so live projectiles are in slots 1..projcount.
            projcount++;
            projx[projcount] = x;
            projy[projcount] = y;
            projh[projcount] = h;
            projpitch[projcount] = p;
            proja[projcount] = a;
            projt[projcount] = t;
            projown[projcount] = o;
            projl[projcount] = 0;
            // Machine-gun bullets eject a case sideways and show a muzzle flash 80% of the time.
            if (t == 2)
            {
                // The case flies out at heading + π/2 with a sideways speed of 2 to 5.3 (2 +
                // rnd.Next(100) / 30) and an upward speed of 2.
                addJunk(new Vector3(x, h + 0.3f, y), new Vector3(0, a, 0), new Vector3((float)Math.Sin(a + Math.PI / 2) * (2f + rnd.Next(100) / 30f), (float)2, (float)Math.Cos(a + Math.PI / 2) * (2f + rnd.Next(100) / 30f)), 1, false);
                // Flash particle one unit above the muzzle, living 0.1 seconds.
                if (rnd.Next(10) < 8) CreateParticle(x, h + 1, y, new Vector3(0, 0, 0), 2, 400, 0.1f, 1);
            }
            if (t == 3)
            {
                addJunk(new Vector3(x, h, y), new Vector3(0, a, 0), new Vector3((float)Math.Sin(a + Math.PI / 2) * (2f + rnd.Next(100) / 30f), (float)2, (float)Math.Cos(a + Math.PI / 2) * (2f + rnd.Next(100) / 30f)), 1, false);
                if (rnd.Next(10) < 8) CreateParticle(x, h, y, new Vector3(0, 0, 0), 2, 400, 0.1f, 1);
            }
            // Shell shots spawn three smoke and three flash particles at fixed heights 1.4 to 1.6,
            // drifting upward at 1 unit per second.
            if (t == 1)
            {
                // Heights are fixed rather than taken from h, since the tank gun always fires at
                // height 1.5.
                CreateParticle(x + 0.1f, 1.5f, y, new Vector3(0, 1, 0), 1, 300, 4, 1f);
                CreateParticle(x - 0.1f, 1.6f, y, new Vector3(0, 1, 0), 1, 300, 4, 1f);
                CreateParticle(x + 0.1f, 1.4f, y, new Vector3(0, 1, 0), 1, 300, 4, 1f);
                CreateParticle(x + 0.1f, 1.4f, y, new Vector3(0, 1, 0), 2, 200, 0.5f, 1f);
                CreateParticle(x - 0.1f, 1.6f, y, new Vector3(0, 1, 0), 2, 200, 0.5f, 1f);
                CreateParticle(x + 0.1f, 1.6f, y, new Vector3(0, 1, 0), 2, 200, 0.5f, 1f);
            }
        }

        /// <summary>
        /// Creates a debris object of the given type at pos with rotation rot and launch velocity
        /// direction, optionally trailing smoke.
        /// </summary>
        public void addJunk(Vector3 pos, Vector3 rot, Vector3 direction, int type, bool smoke)
        {
            // Exceptions while creating or setting up the object are swallowed.
            try
            {
                // Incremented before the write, so debris lives in slots 1..junkCnt.
                junkCnt++;
                junks[junkCnt] = new JunkObject(this, type);
                junks[junkCnt].SetVectors(pos, rot);
                junks[junkCnt].smoker = smoke;
                junks[junkCnt].SetMoments(direction, new Vector3(0, 0, 0));
                junks[junkCnt].SetMoments(direction, new Vector3((float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3, (float)rnd.Next(-10, 10) / 3));
            }
            catch (Exception) { };
        }

        /// <summary>
        /// Returns the tile type ID for ground-layer cell (x, y), or -1 when the cell is outside
        /// 1..W by 1..H or its character matches no type. It is a linear search over tileChar on
        /// every call.
        /// </summary>
        public int tileID(int x, int y)
        {
            // Rejects 0 as well, because the map arrays are filled from index 1.
            if (x < 1 || y < 1 || x > tilemapW || y > tilemapH)
                    return -1;

            string cch;
            cch = tilemap[x][y];
            // The first type with a matching character wins, so a duplicate character in the tiles
            // file hides the later entry.
            for (int loop = 0; loop < tileChar.Length; loop++)
            {
                try
                {
                    if (tileChar[loop] == cch)
                        return loop;
                }
                catch (Exception) { };
            }

            // No matching character: the cell counts as empty for drawing and collision.
            return -1;
        }

        /// <summary>
        /// Same lookup as tileID but for the second map layer.
        /// </summary>
        public int tileID2(int x, int y)
        {
            if (x < 1 || y < 1 || x > tilemapW || y > tilemapH)
                return -1;

            string cch;
            cch = tilemap2[x][y];
            for (int loop = 0; loop < tileChar.Length; loop++)
                try
                {
                    if (tileChar[loop] == cch)
                        return loop;
                }
                catch (Exception) { };

            return -1;
        }

        /// <summary>
        /// Starts the centre banner with text for time seconds; renderMsg animates and counts it
        /// down.
        /// </summary>
        public void msg(string text, float time)
        {
            msgtime = time;
            msgtimetot = time;
            msgsize = 0;
            msgtext = text;
        }

        /// <summary>
        /// Cheap culling against the camera position: x must be within 30 units of camx and z
        /// between 70 and 3 units below camz. With the follow camera at tanky + 25, that is z from
        /// tanky - 45 to tanky + 22. The height y is ignored.
        /// </summary>
        public bool onScreen(float x, float y, float z)
        {
            // The manual camera can look anywhere, so everything counts as visible.
            if (cammode == 1) return true;
            // Horizontal window of plus or minus 30 units.
            if ((x - camx) < -30) return false;
            if ((x - camx) > 30) return false;
            // Depth window: more than 70 units in front or closer than 3 units is culled.
            if ((z - camz) < -70) return false;
            if ((z - camz) > -3) return false;
            return true;
        }

        //Procedure to blast Super Tile
        public void BlowTile(int xx, int yy)
        {
            // Cells outside the map or with an unknown character are left alone.
            if (tileID(xx, yy) == -1)
                return;
            try
            {
                // Tile (x, y) sits at world (-4x, 4y). Explosive tiles queue a blast of radius 8
                // and damage 150, and the other explosive flag queues radius 7 and damage 100.
                // updateBlasts re-reads blNum on every pass, so blasts queued while it runs are
                // handled in the same update, which gives chain reactions.
                if (tileexpl[tileID(xx, yy)]) CreateBlast(xx * -4, yy * 4, 8, 150);
                if (tilebexpl[tileID(xx, yy)]) CreateBlast(xx * -4, yy * 4, 7, 100);
                // Fire and explosion effects appear only when the tile really changes, or when it
                // is explosive.
                if (tilenext[tileID(xx, yy)] != tilemap[xx][yy] || tileexpl[tileID(xx, yy)])
                {
                    // Every change leaves a 10-second fire of size 2.
                    CreateFire(xx * -4, yy * 4, 0, 2, 10f);
                    if (tilebexpl[tileID(xx, yy)]) CreateFire(xx * -4, yy * 4, 0, 1.2f, 5f);
                    if (tilebexpl[tileID(xx, yy)]) Create_Explo(xx * -4, 0, yy * 4, 2f, 8f, 93, true);
                    if (tileexpl[tileID(xx, yy)]) CreateFire(xx * -4, yy * 4, 0, 2, 5f);
                    if (tileexpl[tileID(xx, yy)]) CreateFire(xx * -4, yy * 4, 0, 2, 45f, 0.5f);
                    if (tileexpl[tileID(xx, yy)]) Create_Explo(xx * -4, 0, yy * 4, 3f, 3f, 33, true);
                    // The map characters h and z get an extra column of 20 smoke particles rising
                    // in half-unit steps, plus random debris.
                    if (tilemap[xx][yy] == "h" || tilemap[xx][yy] == "z")
                    {
                        // Each step adds debris with a 20% chance for each of two debris types.
                        for (int particleLoop2 = 0; particleLoop2 < 20; particleLoop2++)
                        {
                            CreateParticle(xx * -4, particleLoop2 / 2f, yy * 4, new Vector3((float)rnd.Next(-10, 10) / 5, 0, (float)rnd.Next(-20, 20) / 5), 1, 250, 8f, 3f);
                            if (rnd.Next(10) < 2) addJunk(new Vector3(xx * -4, 1.5f, yy * 4), new Vector3(rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f), new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 2), 2, true);
                            if (rnd.Next(10) < 2) addJunk(new Vector3(xx * -4, 1.5f, yy * 4), new Vector3(rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f), new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 2), 3, true);

                        }
                    }
                }
            }
            catch (System.Exception)
            { };
            // Runs outside the try, so the tile is always replaced by its successor character,
            // even if an effect failed.
            tilemap[xx][yy] = tilenext[tileID(xx, yy)];

        }

        /// <summary>
        /// Camera shake accumulates: each call adds its strength and duration to any shake already
        /// running.
        /// </summary>
        public void Boom(float str, float time)
        {
            // updateBoom lowers the strength in step with the remaining time, and updateCamera
            // applies the jitter.
            boomtime += time;
            boomstrength += str;
        }

        /// <summary>
        /// Turns a world point into screen pixels for name plates. It shifts the point relative to
        /// the camera, projects it with the device transforms, then maps the result with fixed
        /// scale factors around the screen centre.
        /// </summary>
        public System.Drawing.Point To2D(float x, float y, float z)
        {
            // Makes x relative to camx and z relative to camz - 25, the point the follow camera
            // looks at.
            x -= camx;
            z = z - camz + 25;

            Vector3 vec = new Vector3(x, y, z);
            System.Drawing.Point fc;
            fc = new System.Drawing.Point();
            try
            {
                // Uses the current viewport and transforms; if projection throws, the point
                // returned is (0, 0).
                vec.Project(dev.Viewport, dev.Transform.Projection, dev.Transform.View, dev.Transform.World);
                // The projected X is mirrored and scaled by 30, and Y plus Z is scaled by 20, both
                // offset to the window centre.
                fc = new System.Drawing.Point((int)(-vec.X * 30 + sndr.Width / 2), (int)((vec.Y + vec.Z) * 20 + sndr.Height / 2));
            }
            catch (Exception) { };

            return fc;
        }

        /// <summary>
        /// True when slots a and b are on different teams. Slot 1 uses the local team and any other
        /// slot n uses net.plTeam[n - 1].
        /// </summary>
        public bool IsEnemy(int a, int b)
        {
            int ww; int hh;
            // Both sides use the same rule, so a player is never its own enemy.
            if (a == 1) ww = team; else ww = net.plTeam[a - 1];
            if (b == 1) hh = team; else hh = net.plTeam[b - 1];
            return ww != hh;
        }

        /// <summary>
        /// Draws the centre banner set by msg. It opens and closes over 0.4 seconds at each end and
        /// shows its text only in between. The countdown happens here, so the banner only ages
        /// while this method runs.
        /// </summary>
        public void renderMsg()
        {
            spr.Begin(SpriteFlags.AlphaBlend);
            // An expired banner draws nothing, but the sprite batch is still opened and closed.
            if (msgtime > 0)
            {
                // Full width is 380 pixels.
                msgsize = 380;
                msgtime -= fpslen;
                // In the last 0.4 seconds the width shrinks at 950 pixels per second: 0.4 × 950 =
                // 380, so it reaches 0 as the time runs out.
                if (msgtime < 0.4) msgsize = (int)(msgtime * 950);
                // The same ramp while opening: 0.2 seconds after the start the width is 190.
                if (msgtime > msgtimetot - 0.4) msgsize = (int)((msgtimetot - msgtime) * 950);

                // The source rectangle is cut from the middle of the 380-pixel-wide texture, so
                // the banner opens outward from its centre.
                spr.Draw(gui_msg, new Rectangle(190 - msgsize / 2, 0, msgsize, 260), Vector3.Empty, new Vector3(sndr.Width / 2 - msgsize / 2, sndr.Height / 2 - 100, 0), Color.White);

                // Text appears only while the banner is fully open.
                if (msgtime < msgtimetot - 0.4 && msgtime > 0.4)
                    msgfnt.DrawText(spr, msgtext, new Rectangle(sndr.Width / 2 - msgsize / 2, sndr.Height / 2 - 70, msgsize, 150), DrawTextFormat.WordBreak | DrawTextFormat.VerticalCenter | DrawTextFormat.Center, Color.White);
            }
            spr.End();
        }

        /// <summary>
        /// Menu textures: a normal item, a hovered item and a hovered item being clicked.
        /// </summary>
        private Texture gui_msg;
        private Texture gui_menu;
        private Texture gui_menusel;
        private Texture gui_menuact;
        //menu

        private int curmenu = 0;
        /// <summary>
        /// Item ID under the pointer in the last frame (0 for none). IDs 1 to 4 are the main
        /// column, 5 to 7 the vehicle choices, 11 and 12 the team choices, and 8 to 10 the options.
        /// cursubmenu is 0 for none, 1 for the play column and 2 for options.
        /// </summary>
        private int cursubmenu = 0;
        
        /// <summary>
        /// Draws one menu item 270 pixels wide and menustad pixels high, so items grow and shrink
        /// as the panel slides.
        /// </summary>
        public void renderMenuEl(int x, int y, bool selected, bool click, string text)
        {
            Texture ipostex;
            // Hovered items use the highlighted texture.
            if (selected) ipostex = gui_menusel; else ipostex = gui_menu;
            // A click on the hovered item shows the pressed texture for that frame.
            if (click && ipostex == gui_menusel) ipostex = gui_menuact;
            // Cuts the item from the top of the texture, up to the current panel height.
            spr.Draw(ipostex, new Rectangle(0, 0, 270, (int)menustad), Vector3.Empty, new Vector3(x, y, 0), Color.White);
            menubigfnt.DrawText(spr, text, new Rectangle(x + 10, y, 200, (int)menustad), DrawTextFormat.None, Color.White);
        }

        /// <summary>
        /// Panel height in pixels: it rises at 200 pixels per second until it is at least 70, and
        /// falls at 400 pixels per second to 0 when the menu closes.
        /// </summary>
        public float menustad = 0;

        /// <summary>
        /// Slides the menu panel in or out, draws the items of the open column, works out the
        /// hovered item and applies a click. When the panel has fully closed it writes the options
        /// to options.xml.
        /// </summary>
        public void renderMenu()
        {
            // The pointer y is shifted by 30 pixels for this call's hit tests and shifted back at
            // the end.
            mmy += 30;
            // Closing: the submenu is reset and the panel shrinks.
            if (!menu)
                if (menustad > 0)
                {
                    cursubmenu = 0;
                    menustad -= fpslen * 400f;
                    // Saves only on the frame the panel finishes closing, so each close writes the
                    // file once.
                    if (menustad <= 0)
                    {
                        menustad = 0;
                        // Copies the current settings into a new Options object. fsaa is always
                        // written as 0, and fullscreen is written as fullscr == 0 to keep the
                        // inverted flag consistent.
                        Options opts = new Options();
                        opts.lighting = lighting;
                        opts.partquality = partquality;
                        opts.fsaa = 0;
                        opts.sync = sync;
                        opts.resolution = res;
                        opts.fullscreen = fullscr == 0;

                        SoapFormatter sform = new SoapFormatter();

                        // File.Create replaces any existing options.xml in the working directory.
                        FileStream fs = File.Create("options.xml");
                        sform.Serialize(fs, opts);
                        fs.Close();
                    }
                }
            // At 60 frames per second the panel grows about 3.3 pixels per frame and takes around
            // 21 frames to reach 70.
            if (menu)
                if (menustad < 70) menustad += fpslen * 200f;
            // Nothing is drawn or tested once the panel has fully closed.
            if (menustad > 0)
            {
                // Depth testing is off so the menu draws over the scene; it is switched back on
                // after the batch.
                dev.RenderState.ZBufferEnable = false;
                spr.Begin(SpriteFlags.AlphaBlend);
                // Main column at x 200, items 60 pixels apart starting at y 200.
                renderMenuEl(200, 200, curmenu == 1, clicked, lang[41]);
                renderMenuEl(200, 260, curmenu == 2 || cursubmenu == 1, clicked, lang[42]);
                renderMenuEl(200, 320, curmenu == 3, clicked, lang[43]);
                renderMenuEl(200, 380, curmenu == 4, clicked, lang[44]);

                // Play submenu: three vehicle choices and two team choices at x 470.
                if (cursubmenu == 1)
                {
                    renderMenuEl(470, 260, curmenu == 5, clicked, lang[45]);
                    renderMenuEl(470, 320, curmenu == 6, clicked, lang[46]);
                    renderMenuEl(470, 380, curmenu == 7, clicked, lang[47]);
                    renderMenuEl(470, 440, curmenu == 11, clicked, lang[48]);
                    renderMenuEl(470, 500, curmenu == 12, clicked, lang[49]);
                }

                // Options submenu: lighting, sync and particle quality, each with its current
                // value drawn underneath.
                if (cursubmenu == 2)
                {
                    if (cursubmenu == 2)
                    {
                        renderMenuEl(470, 260, curmenu == 8, clicked, lang[7]);
                        if (lighting) menutinyfnt.DrawText(spr, lang[8], new Point(475, 300), Color.LightGray);
                        if (!lighting) menutinyfnt.DrawText(spr, lang[9], new Point(475, 300), Color.LightGray);

                        renderMenuEl(470, 320, curmenu == 9, clicked, lang[10]);
                        if (sync) menutinyfnt.DrawText(spr, lang[11], new Point(475, 360), Color.LightGray);
                        if (!sync) menutinyfnt.DrawText(spr, lang[12], new Point(475, 360), Color.LightGray);

                        renderMenuEl(470, 380, curmenu == 10, clicked, lang[13]);
                        // Exact float comparisons, so a quality set from elsewhere to a value
                        // outside the menu's cycle shows no label.
                        if (partquality == 0) menutinyfnt.DrawText(spr, lang[14], new Point(475, 420), Color.LightGray);
                        if (partquality == 0.3f) menutinyfnt.DrawText(spr, lang[15], new Point(475, 420), Color.LightGray);
                        if (partquality == 0.6f) menutinyfnt.DrawText(spr, lang[16], new Point(475, 420), Color.LightGray);
                        if (partquality >= 1f) menutinyfnt.DrawText(spr, lang[17], new Point(475, 420), Color.LightGray);
                    }
                }
                // The batch closes before the hit tests, which use last frame's item positions.
                spr.End();
                dev.RenderState.ZBufferEnable = true;
                // Hover is rebuilt each frame; later tests overwrite earlier ones if rectangles
                // overlap.
                curmenu = 0;
                // Hit areas are 250 by 60 pixels, narrower than the 270-pixel drawn item.
                if (physPointInRect(mmx, mmy, 200, 200, 250, 60)) curmenu = 1;
                if (physPointInRect(mmx, mmy, 200, 260, 250, 60)) curmenu = 2;
                if (physPointInRect(mmx, mmy, 200, 320, 250, 60)) curmenu = 3;
                if (physPointInRect(mmx, mmy, 200, 380, 250, 60)) curmenu = 4;

                // Submenu items are only hit-tested while their column is open.
                if (cursubmenu == 1)
                {
                    if (physPointInRect(mmx, mmy, 470, 260, 250, 60)) curmenu = 5;
                    if (physPointInRect(mmx, mmy, 470, 320, 250, 60)) curmenu = 6;
                    if (physPointInRect(mmx, mmy, 470, 380, 250, 60)) curmenu = 7;
                    if (physPointInRect(mmx, mmy, 470, 440, 250, 60)) curmenu = 11;
                    if (physPointInRect(mmx, mmy, 470, 500, 250, 60)) curmenu = 12;
                }

                if (cursubmenu == 2)
                {
                    if (physPointInRect(mmx, mmy, 470, 260, 250, 60)) curmenu = 8;
                    if (physPointInRect(mmx, mmy, 470, 320, 250, 60)) curmenu = 9;
                    if (physPointInRect(mmx, mmy, 470, 380, 250, 60)) curmenu = 10;
                }

                // Click actions use the hover just computed.
                if (clicked)
                {
                    // Clicking outside any item closes the open submenu.
                    if (curmenu == 0) cursubmenu = 0;
                    if (curmenu == 1) menu = false;
                    if (curmenu == 2) cursubmenu = 1;
                    if (curmenu == 3) cursubmenu = 2;
                    // The quit item disconnects, disposes the device and sends the form back out
                    // of the game.
                    if (curmenu == 4)
                    {
                        net.Disconnect();
                        dev.Dispose();
                        sndr.ingame = false;
                    }

                    // Select vehicle type
                    if (curmenu > 4 && curmenu < 8)
                    {
                        // Chooses the vehicle for the next spawn: items 5, 6 and 7 give tgttype 1
                        // (tank), 2 (helicopter) and 3 (fighter). The current vehicle does not
                        // change until update respawns the player.
                        menu = false;
                        msg(lang[50], 4);
                        // Written to tgttype only; update copies it into type on respawn.
                        tgttype = curmenu - 4;
                        curmenu = 0; cursubmenu = 0;
                    }

                    // Team items close the submenu after setting the team.
                    if (curmenu == 11) { team = 1; curmenu = 0; cursubmenu = 0; }
                    if (curmenu == 12) { team = 2; curmenu = 0; cursubmenu = 0; }

                    // Lighting and sync take effect immediately and are saved when the menu
                    // closes.
                    if (curmenu == 8) lighting = !lighting;
                    if (curmenu == 9) sync = !sync;
                    // Particle quality cycles 0, 0.3, 0.6, 1 and back to 0. The else chain makes
                    // sure only one step happens per click.
                    if (curmenu == 10 && partquality == 0) partquality = 0.3f; else if (curmenu == 10 && partquality == 0.3f) partquality = 0.6f; else if (curmenu == 10 && partquality == 0.6f) partquality = 1; else if (curmenu == 10 && partquality == 1) partquality = 0;
                   
                }
            }
            // The click is consumed every frame, even when the menu is hidden.
            clicked = false;
            // Undoes the 30-pixel shift from the start.
            mmy -= 30;
        }

        /// <summary>
        /// Draws direction arrows and names for other players within 50 units, then the local name
        /// plate with its health bar and class icon. It uses the sprloading batch, so the loading
        /// screen must have created it.
        /// </summary>
        public void renderHUD()
        {
            // The world transform below moves this batch's origin to the screen centre, so the
            // arrows rotate around it.
            sprloading.Begin(SpriteFlags.AlphaBlend);
            dev.Transform.World = Matrix.Translation(sndr.Width / 2, sndr.Height / 2, 0);

            // spr is open at the same time for the names.
            spr.Begin(SpriteFlags.AlphaBlend);
            float arrowang = 0;
            // The count is copied once so that a change from the network mid-loop does not move
            // the bounds.
            int realplCnt = net.plCnt;
            for (int loop = 1; loop <= realplCnt; loop++)
            {
                // Network player loop is slot loop + 1; only players within 50 ground units get an
                // arrow.
                if (physDist2D((float)tankx[1], (float)tanky[1], (float)tankx[loop + 1], (float)tanky[loop + 1]) < 50)
                {
                    // Angle from the local vehicle to the other player, measured with the same π
                    // minus atan2 form as the turret aim.
                    arrowang = 3.1415926535897931f - (float)Math.Atan2(tanky[loop + 1] - tanky[1], tankx[loop + 1] - tankx[1]);
                    // The arrow texture is drawn 200 pixels from the centre, rotated by the angle.
                    sprloading.Draw2D(hud_arrow, new Point(0 - 200, 32), arrowang, new Point(0, 0), Color.White);
                    // The name is placed about 290 pixels across and 300 pixels down or up from
                    // the centre along the arrow direction.
                    tabfnt.DrawText(spr, net.plName[loop], (int)(sndr.Width / 2 + 290 * Math.Sin(Math.PI / 2 - arrowang)), (int)(sndr.Height / 2 + 300 * Math.Cos(Math.PI / 2 - arrowang)), Color.MediumBlue);
                }
            }
            spr.End();
            sprloading.End();

            // The name plate must draw over the scene, so depth testing is off for this batch.
            dev.RenderState.ZBufferEnable = false;
            spr.Begin(SpriteFlags.AlphaBlend);
            // The height is negated to match the y convention of To2D.
            Point p = To2D((float)tankx[1], -(float)tankh[1], (float)tanky[1]);
            p.Y -= 150; p.X -= 20;
            spr.Draw2D(hud_player, new Point(80, 20), 0, p, Color.White);
            p.X -= 80; p.Y -= 20;
            // Health bar width is 160 × hp / 190 in integer pixels: 100 hp gives 84 and 300 hp
            // after a respawn gives 252.
            spr.Draw2D(hud_player_hp,
            new Rectangle(0, 0, 160 * hp / 190, 4400),
            new Rectangle(0, 0, 160 * hp / 190, 4400), p, Color.White);
            p.X += 10;
            // Team labels appear only in game type 2.
            if (gametype == 2)
            {
                if (team == 1)
                {
                    playerfnt.DrawText(spr, lang[51], p, Color.Red);
                }
                else
                {
                    playerfnt.DrawText(spr, lang[52], p, Color.Blue);
                }
            }
            p.X += 70;
            playerfnt.DrawText(spr, net.myname, p, Color.White);
            p.X += 135; p.Y += 15;
            // Class icon chosen by the current vehicle type, 1 to 3.
            spr.Draw2D(hud_class_small[(int)type], new Point(25, 17), 0, p, Color.White);
            spr.End();
            dev.RenderState.ZBufferEnable = true;
        }

        /// <summary>
        /// Draws the scoreboard while showlist is true: game info at the top, the local row first,
        /// then one row per network player 15 pixels apart. Any exception ends the drawing for that
        /// frame.
        /// </summary>
        public void renderPlayerList()
        {
            // Hidden by default; showlist toggles it.
            if (!this.showlist) return;
            try
            {
                // x and z are the top-left text position inside a 510-pixel panel centred on the
                // screen.
                int x = sndr.Width / 2 - 250 + 20;
                int z = sndr.Height / 2 - 250 + 120;

                spr.Begin(SpriteFlags.AlphaBlend);
                spr.Draw(hud_list, new Rectangle(0, 0, 510, 510), Vector3.Empty, new Vector3(sndr.Width / 2 - 250, sndr.Height / 2 - 250, 0), Color.White);

                tabfnt.DrawText(spr, lang[56], x, z - 100, Color.White);
                if (gametype == 1) tabfnt.DrawText(spr, lang[53], x, z - 80, Color.White);
                if (gametype == 2) tabfnt.DrawText(spr, lang[54], x, z - 80, Color.White);
                

                tabfnt.DrawText(spr, lang[55] + map, x, z - 60, Color.White);

                // The count shown includes the local player.
                tabfnt.DrawText(spr, lang[57] + (net.plCnt + 1), x, z, Color.White);
                if (gametype == 2)
                {
                    if (team == 1) tabfnt.DrawText(spr, lang[58], x, z + 20, Color.Red);
                    else tabfnt.DrawText(spr, lang[59], x, z + 20, Color.Blue);
                }
                tabfnt.DrawText(spr, net.myname, x + 50, z + 20, Color.White);
                tabfnt.DrawText(spr, this.frags.ToString(), x + 250, z + 20, Color.White);
                tabfnt.DrawText(spr, this.hp.ToString(), x + 300, z + 20, Color.White);
                if (type == 1) tabfnt.DrawText(spr, lang[60], x + 350, z + 20, Color.White);
                if (type == 2) tabfnt.DrawText(spr, lang[61], x + 350, z + 20, Color.White);
                if (type == 3) tabfnt.DrawText(spr, lang[62], x + 350, z + 20, Color.White);
                // Network player rows read net arrays at index loop, from 1 to plCnt.
                for (int loop = 1; loop <= net.plCnt; loop++)
                {

                    tabfnt.DrawText(spr, net.plName[loop], x + 50, z + 20 + 15 * loop, Color.White);
                    tabfnt.DrawText(spr, net.plFrags[loop].ToString(), x + 250, z + 20 + 15 * loop, Color.White);
                    tabfnt.DrawText(spr, net.plHp[loop].ToString(), x + 300, z + 20 + 15 * loop, Color.White);
                    if (gametype == 2)
                    {
                        if(net.plTeam[loop]==1)
                        tabfnt.DrawText(spr, lang[58], x, z + 20 + 15 * loop, Color.Red);
                        else
                        tabfnt.DrawText(spr, lang[59], x, z + 20 + 15 * loop, Color.Blue);
                    }
                    if (net.plType[loop] == 1) tabfnt.DrawText(spr, lang[60], x + 350, z + 20 + 15 * loop, Color.White);
                    if (net.plType[loop] == 2) tabfnt.DrawText(spr, lang[61], x + 350, z + 20 + 15 * loop, Color.White);
                    if (net.plType[loop] == 3) tabfnt.DrawText(spr, lang[62], x + 350, z + 20 + 15 * loop, Color.White);
                }

                spr.End();
            }
            catch (Exception) { };
        }

        /// <summary>
        /// Draws the tiles of both map layers in a 21 by 21 cell window around the local vehicle.
        /// Column loop runs from -tankx/4 - 10 to +10 and row loop2 from tanky/4 - 10 to +10; with
        /// tankx -40 and tanky 20 that is columns 0 to 20 and rows -5 to 15, with cells outside the
        /// map skipped by tileID.
        /// </summary>
        public void renderTiles()
        {
            // Tile type of the current cell, or -1 to skip it.
            int ID = 0;
            // First pass: the ground layer.
            for (int loop2 = (int)tanky[1] / 4 - 10; loop2 <= (double)tanky[1] / 4 + 10; loop2++)
            {
                // Columns are negated because tile x maps to world x = -4 × x.
                for (int loop = (int)(-tankx[1]) / 4 - 10; loop <= (double)-tankx[1] / 4 + 10; loop++)
                {

                    // Linear search per cell, so the cost grows with the number of tile types.
                    ID = tileID(loop, loop2);

                    // Cells that onScreen rejects or that are unknown are not drawn.
                    if (onScreen(-loop * 4, 0, loop2 * 4) && ID != -1)
                    {
                        if (!tilenull[ID])
                            mW = Matrix.Translation(-(float)loop * 4, 0, (float)loop2 * 4);
                        if (!tilenull[ID])
                            dev.Transform.World = Matrix.RotationX((float)-Math.PI / 2) * mW;
                        if (!tilenull[ID])
                            renderMeshShader(ref tileMesh[ID], tileTex[ID], tileMat[ID], WShader);

                        // Repairer tiles also draw the extra mesh at the same position, even when
                        // the tile itself is null.
                        if (tilerpr[ID])
                        {
                            renderMeshShader(ref plasmm, plasmt, plasmmt, WShader);
                        }
                    }
                }
            }

            // Second pass: the second layer, drawn after the ground.
            for (int loop2 = (int)tanky[1] / 4 - 10; loop2 <= (double)tanky[1] / 4 + 10; loop2++)
            {
                for (int loop = (int)(-tankx[1]) / 4 - 10; loop <= (double)-tankx[1] / 4 + 10; loop++)
                {

                    ID = tileID2(loop, loop2);
                    // Tested at height -0.2, which onScreen ignores.
                    if (onScreen(-loop * 4, -0.2f, loop2 * 4) && ID != -1)
                    {
                        if (!tilenull[ID])
                            mW = Matrix.Translation(-(float)loop * 4, 0, (float)loop2 * 4);
                        if (!tilenull[ID])
                            dev.Transform.World = Matrix.RotationX((float)-Math.PI / 2) * mW;
                        if (!tilenull[ID])
                            renderMeshShader(ref tileMesh[ID], tileTex[ID], tileMat[ID], WShader);
                    }
                }
            }
        }

        /// <summary>
        /// Updates and draws every debris object, and removes those whose lifetime has passed the
        /// total by copying the later entries down.
        /// </summary>
        public void renderJunks()
        {
            // Debris lives in slots 1..junkCnt.
            for (int lp = 1; lp <= junkCnt; lp++)
            {
                // Each object moves by the frame time before it is drawn.
                junks[lp].update(fpslen);
                junks[lp].render();

                // Removal after drawing, so an expiring object is shown one last time.
                if (junks[lp].lifetime > junks[lp].totallifetime)
                {
                    // Copies each later slot down by one. The read of slot junkCnt + 1 needs a
                    // free slot after the last entry.
                    for (int lp2 = lp; lp2 <= junkCnt; lp2++)
                    {
                        junks[lp2] = junks[lp2 + 1];
                    }
                    junkCnt--;
                }
            }
        }

        /// <summary>
        /// 0 is the follow camera set by updateCamera; 1 is manual.
        /// </summary>
        public float cammode = 0;
        /// <summary>
        /// Manual camera position, set by CAMX, CAMY and CAMZ. In follow mode updateCamera keeps
        /// them equal to the camera position, so switching to manual starts from the current view.
        /// </summary>
        public float camxx = 0;
        public float camyy = 0;
        public float camzz = 0;
        /// <summary>
        /// Manual camera heading; the look target is 10 units along it.
        /// </summary>
        public float camang = 0;
        /// <summary>
        /// In manual mode, a value above 0 makes the camera look at that vehicle slot (cast to
        /// int).
        /// </summary>
        public float camlock = 0;

        /// <summary>
        /// camx, camy and camz are the eye, and tcamx, tcamy and tcamz the look-at point;
        /// updateCamera rewrites them and render builds the view matrix from them.
        /// </summary>
        public float camx = 0, camy = 10, camz = 25, tcamx = 0, tcamy = 10, tcamz = 25, ang = 0;
        private Vector4 light = new Vector4();

        /// <summary>
        /// Rotor angle, advanced 10 radians per second by render and wrapped below 2π.
        /// </summary>
        public float copterang = 0;

        /// <summary>
        /// Draws one projectile at its position and heading. Projectiles with pitch are tilted by
        /// atan2(-height, speed) around X; level ones are drawn flat.
        /// </summary>
        public void renderProjectile(int idx)
        {
            // Culled by its ground position only.
            if (!onScreen((float)projx[idx], 0, (float)projy[idx])) return;

            dev.RenderState.AlphaBlendEnable = true;
            // Yaw by the heading, then move to (x, height, y).
            mW = Matrix.RotationY((float)proja[idx]) * Matrix.Translation((float)projx[idx], (float)projh[idx], (float)projy[idx]);
            // The -π/2 turn around X is applied to every mesh in this class before its own
            // transform.
            dev.Transform.World = Matrix.RotationX((float)-Math.PI / 2 + (float)Math.Atan2(-projh[idx], projspeed[projt[idx]])) * mW;
            // Level shots (pitch 0) replace the tilt with the plain -π/2 turn.
            if (projpitch[idx] == 0) dev.Transform.World = Matrix.RotationX((float)-Math.PI / 2) * mW;

            renderMesh(ref projm[projt[idx]], projtt[projt[idx]], projmt[projt[idx]]);
            dev.RenderState.AlphaBlendEnable = false;
        }

        /// <summary>
        /// Projectile parallel arrays in slots 1..projcount: position, heading, height, age in
        /// seconds, vertical speed, owner slot and type.
        /// </summary>
        public double[] projx = new double[10000];
        public double[] projy = new double[10000];
        public double[] proja = new double[10000];
        public double[] projh = new double[10000];
        public double[] projl = new double[10000];
        public double[] projpitch = new double[10000];
        public int[] projown = new int[10000];
        public int[] projt = new int[10000];
        /// <summary>
        /// Meshes, textures and materials per projectile type, filled by LoadModels.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Mesh[] projm = new Microsoft.DirectX.Direct3D.Mesh[100];
        public Microsoft.DirectX.Direct3D.Texture[][] projtt = new Microsoft.DirectX.Direct3D.Texture[100][];
        public Microsoft.DirectX.Direct3D.Material[][] projmt = new Microsoft.DirectX.Direct3D.Material[100][];

        /// <summary>
        /// Draws projectiles 1..projcount.
        /// </summary>
        public void renderProjectiles()
        {
            for (int loop = 1; loop <= projcount; loop++)
            {
                renderProjectile(loop);
            }
        }

        /// <summary>
        /// Draws every live particle as two crossed billboards, fades and moves those on screen,
        /// and removes expired ones. Depth writes and culling are off during the loop and are
        /// restored in the finally block.
        /// </summary>
        public void renderParticles()
        {
            // Particles test depth against the scene but do not write it, so overlapping particles
            // do not hide each other.
            dev.RenderState.ZBufferWriteEnable = false;
            dev.RenderState.CullMode = Cull.None;
            try
            {
                dev.RenderState.AlphaBlendEnable = true;
                dev.RenderState.BlendFactor = Color.Black;
                Material parmat = new Material();
                // Walks from parNum down to 1. Removing a particle copies the slots above it down,
                // and those have already been handled, so none is skipped or handled twice.
                long loop = parNum + 1;
                // loop is decremented first, so the first slot handled is parNum and the last is
                // 1.
                while (loop > 1)
                {
                    loop--;

                    // Remove particles that have burned out
                    if (par[loop].Time < 0 || par[loop].Blend == 0)
                    {
                        // Copies slot parNum + 1 into parNum, which is why CreateParticle leaves
                        // that slot free.
                        for (long loop2 = loop; loop2 <= parNum; loop2++)
                        {
                            par[loop2] = par[loop2 + 1];
                        }
                        // The removed particle is not drawn.
                        parNum--;
                        continue;
                    }

                    // Only visible particles fade, age and move; off-screen ones stay as they are
                    // until they come back into view.
                    if (onScreen(par[loop].pos.X, par[loop].pos.Y, par[loop].pos.Z))
                    {
                        Color parcol;
                        // Above 255 the particle draws full white. Below that the colour moves
                        // toward black by (255 - Blend) / 100: Blend 205 gives 0.5 and Blend 155
                        // gives 1.
                        if (par[loop].Blend > 255)
                            parcol = ColorOperator.Lerp(Color.White, Color.Black, 0);
                        else
                            parcol = ColorOperator.Lerp(Color.White, Color.Black, (255 - par[loop].Blend) / 100);

                        // Smoke (1) and scorch (5) blend by source colour, so dark texels let the
                        // scene through.
                        if (par[loop].TexNum == 1 || par[loop].TexNum == 5)
                        {
                            dev.RenderState.SourceBlend = Blend.SourceColor;
                            dev.RenderState.DestinationBlend = Blend.InvSourceColor;
                        }
                        else
                        {
                            // Other textures blend by source alpha added onto destination alpha.
                            dev.RenderState.SourceBlend = Blend.SourceAlpha;
                            dev.RenderState.DestinationBlend = Blend.DestinationAlpha;
                            dev.RenderState.BlendFactor = Color.Black;
                            dev.RenderState.AlphaBlendEnable = true;
                        }

                        // The particle colour is carried by the emissive term of the material.
                        parmat.Ambient = Color.Gray;
                        parmat.Emissive = parcol;
                        parmat.Diffuse = Color.Black;
                        dev.Material = parmat;
                        dev.VertexFormat = CustomVertex.PositionColoredTextured.Format;
                        // TexNum picks from parTexts; slot 0 is empty.
                        dev.SetTexture(0, parTexts[par[loop].TexNum]);

                        // first billboard plane
                        mW = Matrix.RotationY((float)Math.PI / 4);
                        // ori 1 adds another -π/4 turn around X, which together with the -π/4
                        // below makes a full quarter turn and lays the square flat on the ground.
                        if (par[loop].ori == 1) mW *= Matrix.RotationX(-(float)Math.PI / 4);
                        // Order: yaw π/4, optional tilt, uniform scale by Size, a -π/4 tilt toward
                        // the camera, then a move to the particle position.
                        mW = mW * Matrix.Scaling(par[loop].Size, par[loop].Size, par[loop].Size) * Matrix.RotationX(-(float)Math.PI / 4) * Matrix.Translation(par[loop].pos.X, par[loop].pos.Y, par[loop].pos.Z);
                        dev.Transform.World = mW;
                        // Nothing is drawn during the first 0.03 seconds of a particle's life.
                        if (par[loop].TimeTotal - par[loop].Time > 0.03f) dev.DrawUserPrimitives(PrimitiveType.TriangleList, 2, v);

                        // second billboard plane
                        mW = Matrix.RotationY(-5 * (float)Math.PI / 4);
                        // Second plane at yaw -5π/4, a quarter turn from the first, so the two
                        // planes cross.
                        if (par[loop].ori == 1) mW *= Matrix.RotationX(-(float)Math.PI / 4);
                        mW = mW * Matrix.Scaling(par[loop].Size, par[loop].Size, par[loop].Size) * Matrix.RotationX(-(float)Math.PI / 4) * Matrix.Translation(par[loop].pos.X, par[loop].pos.Y, par[loop].pos.Z);
                        dev.Transform.World = mW;
                        if (par[loop].TimeTotal - par[loop].Time > 0.03f) dev.DrawUserPrimitives(PrimitiveType.TriangleList, 2, v);

                        // Fades by 255 / TimeTotal per second: with TimeTotal 4 and a start of 350
                        // it falls 63.75 per second, drops below 255 after about 1.5 seconds and
                        // ends near 95 when Time runs out.
                        par[loop].Blend = par[loop].Blend - 255f / par[loop].TimeTotal * fpslen;
                        par[loop].Time = par[loop].Time - fpslen;
                        // Moves by the particle's velocity in units per second.
                        par[loop].pos = par[loop].pos + par[loop].vec * fpslen;
                    }
                }
            }
            finally
            {
                // Restores the blend mode, depth writes and back-face culling that the other
                // render methods expect.
                dev.RenderState.SourceBlend = Blend.SourceAlpha;
                dev.RenderState.DestinationBlend = Blend.DestinationAlpha;
                dev.RenderState.BlendFactor = Color.Black;
                dev.RenderState.AlphaBlendEnable = true;
                dev.RenderState.ZBufferWriteEnable = true;
                dev.RenderState.CullMode = Cull.CounterClockwise;
            }
        }

        /// <summary>
        /// Draws the vehicle in slot idx. Slot 1 uses the local type and hp, and any other slot n
        /// uses net.plType[n - 1] and net.plHp[n - 1]. Living vehicles are held at height 0 (tank)
        /// or 8 (aircraft), dead ones are handed to updateDying, and damage smoke is added below
        /// 100 hp and flames below 50.
        /// </summary>
        public void renderTank(int idx)
        {
            // Culled by ground position.
            if (!onScreen((float)tankx[idx], 0, (float)tanky[idx])) return;

            int tgtype = 1;
            int tghp = 0;

            // Other players only.
            if (idx != 1)
            {
                // A remote vehicle within 1 unit (sum of x and y distances) of the local one is
                // skipped.
                if (Math.Abs(tankx[idx] - tankx[1]) + Math.Abs(tanky[idx] - tanky[1]) < 1) return;
                // Network data is read at idx - 1.
                tgtype = net.plType[idx - 1];
                if (net.plHp[idx - 1] > 0)
                {
                    if (tgtype == 1) tankh[idx] = 0;
                    if (tgtype == 2) tankh[idx] = 8;
                    if (tgtype == 3) tankh[idx] = 8;
                }
                else
                {
                    // Runs the death animation and its effects once per drawn frame.
                    updateDying(idx);
                }
                tghp = net.plHp[idx - 1];
            }
            else
            {
                // Local vehicle: the type is truncated from the float field.
                tgtype = (int)type;
                if (hp > 0)
                {
                    if (tgtype == 1) tankh[idx] = 0;
                    if (tgtype == 2) tankh[idx] = 8;
                    if (tgtype == 3) tankh[idx] = 8;
                }
                else
                {
                    updateDying(idx);
                }
                tghp = hp;
            }

            // Any living vehicle loses its dead flag, so a respawned player draws its normal mesh
            // again.
            if (tghp > 0) tankdead[idx] = false;

            //name plate of other players
            if (idx != 1)
            {
                // Name plates of other players, drawn like the local plate in renderHUD.
                dev.RenderState.ZBufferEnable = false;
                spr.Begin(SpriteFlags.AlphaBlend);
                // The height is negated to match the y convention of To2D.
                Point p = To2D((float)tankx[idx], -(float)tankh[idx], (float)tanky[idx]);
                p.Y -= 150; p.X -= 20;
                spr.Draw2D(hud_player, new Point(80, 20), 0, p, Color.White);
                p.X -= 80; p.Y -= 20;
                spr.Draw2D(hud_player_hp,
                new Rectangle(0, 0, 160 * tghp / 190, 4400),
                new Rectangle(0, 0, 160 * tghp / 190, 4400), p, Color.White);
                p.X += 10;
                if (gametype == 2)
                {
                    if (net.plTeam[idx - 1] == 1)
                    {
                        playerfnt.DrawText(spr, lang[51], p, Color.Red);
                    }
                    else
                    {
                        playerfnt.DrawText(spr, lang[52], p, Color.Blue);
                    }
                }
                p.X += 70;
                playerfnt.DrawText(spr, net.plName[idx - 1], p, Color.White);
                p.X += 135; p.Y += 15;
                spr.Draw2D(hud_class_small[net.plType[idx - 1]], new Point(25, 17), 0, p, Color.White);
                spr.End();
                dev.RenderState.ZBufferEnable = true;
            }

            //tank
            if (tgtype == 1)
            {
                // Destroyed tanks draw their wreck mesh with the hull transform.
                if (tankdead[idx])
                {
                    mW = Matrix.RotationY((float)tanka[idx]) * Matrix.Translation((float)tankx[idx], 0, (float)tanky[idx]);
                    renderMeshShader(ref tdm, tdt, tdmt, TShader);
                }
                else
                {
                    // Body uses the hull heading.
                    mW = Matrix.RotationY((float)tanka[idx]) * Matrix.Translation((float)tankx[idx], 0, (float)tanky[idx]);
                    renderMeshShader(ref tbm, tbt, tbmt, TShader);
                    // The turret's world angle is hull plus turret offset.
                    mW = Matrix.RotationY((float)tanka[idx] + (float)tankta[idx]) * Matrix.Translation((float)tankx[idx], 0, (float)tanky[idx]);
                    renderMeshShader(ref ttm, ttt, ttmt, TShader);
                }
                // Smoke is added on every drawn frame below 100 hp, so its amount grows with the
                // frame rate.
                if (tghp < 100)
                {
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 1, 160, 15f, 4f);
                }
                // Below 50 hp, two flame particles are added on top of the smoke.
                if (tghp < 50)
                {
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 3, 160, 3f, 2f);
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 4, 160, 3f, 2f);
                }
            }

            //helicopter
            if (tgtype == 2)
            {
                // Only the local helicopter uses the helirotvec tilt; the line below replaces the
                // matrix for other slots with heading and position only.
                mW = Matrix.RotationYawPitchRoll(helirotvec.Z, -helirotvec.X, helirotvec.Y) * Matrix.RotationY((float)tanka[idx]) * Matrix.Translation((float)tankx[idx], (float)tankh[idx], (float)tanky[idx]);
                // Remote helicopters are drawn level.
                if (idx != 1) mW = Matrix.RotationY((float)tanka[idx]) * Matrix.Translation((float)tankx[idx], (float)tankh[idx], (float)tanky[idx]);
                if (tankdead[idx])
                {
                    renderMeshShader(ref hdm, hdt, hdmt, TShader);
                }
                else
                {
                    // Passes whether the helicopter is alive, which decides if the blended subset
                    // is drawn.
                    renderCopterMeshShader(ref hm, ht, hmt, TShader, tghp != 0);
                }
                if (tghp < 100)
                {
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 1, 160, 15f, 4f);
                }
                if (tghp < 50)
                {
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 3, 180, 3f, 2f);
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 4, 180, 3f, 1f);
                }
            }

            //fighter
            if (tgtype == 3)
            {
                // Living fighter: banked mesh plus engine exhaust.
                if (!tankdead[idx])
                {
                    // Bank from frotvec, then heading and position.
                    mW = Matrix.RotationYawPitchRoll(frotvec.Z, -frotvec.X, frotvec.Y) * Matrix.RotationY((float)tanka[idx]) * Matrix.Translation((float)tankx[idx], (float)tankh[idx], (float)tanky[idx]);
                    renderMeshShader(ref fm, ft, fmt, TShader);

                    // engine exhausts
                    float exhx1 = (float)tankx[idx] + (float)Math.Sin(tanka[idx] + 0.1f) * 3f;
                    // Two exhaust points 3 units behind the fighter at heading plus and minus 0.1
                    // radians (behind, because forward is along sin(a - π)).
                    float exhz1 = (float)tanky[idx] + (float)Math.Cos(tanka[idx] + 0.1f) * 3f;
                    float exhx2 = (float)tankx[idx] + (float)Math.Sin(tanka[idx] - 0.1f) * 3f;
                    float exhz2 = (float)tanky[idx] + (float)Math.Cos(tanka[idx] - 0.1f) * 3f;
                    // Exhaust sits one unit above the fighter.
                    float exhh = (float)tankh[idx] + 1f;

                    // rnd.Next(-1, 1) returns -1 or 0, so each sideways drift is -0.33 or 0 units
                    // per second.
                    CreateParticle(exhx1, exhh, exhz1, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 1, 235, 10f, 1.4f);
                    CreateParticle(exhx2, exhh, exhz2, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 1, 235, 10f, 1.4f);
                    CreateParticle(exhx1, exhh, exhz1, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 1, 235, 10f, 0.9f);
                    CreateParticle(exhx2, exhh, exhz2, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 1, 235, 10f, 0.9f);
                    CreateParticle(exhx1, exhh, exhz1, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 3, 255, 0.5f, 0.8f);
                    CreateParticle(exhx2, exhh, exhz2, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 3, 255, 0.5f, 0.8f);

                    // The boost doubles the exhaust.
                    if (ffors)
                    {
                        CreateParticle(exhx1, exhh, exhz1, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 1, 235, 10f, 1.4f);
                        CreateParticle(exhx2, exhh, exhz2, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 1, 235, 10f, 1.4f);
                        CreateParticle(exhx1, exhh, exhz1, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 3, 255, 0.5f, 1.4f);
                        CreateParticle(exhx2, exhh, exhz2, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 3, 255, 0.5f, 1.4f);
                        // For the first 0.2 seconds of a boost, large 4.4-size flashes are added.
                        if (DXUtil.Timer(DirectXTimer.GetAbsoluteTime) - fforslast < 0.2f)
                        {
                            CreateParticle(exhx1, exhh, exhz1, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 3, 255, 2.5f, 4.4f);
                            CreateParticle(exhx2, exhh, exhz2, new Vector3(rnd.Next(-1, 1) / 3f, 0, rnd.Next(-1, 1) / 3f), 3, 255, 2.5f, 4.4f);
                        }
                    }
                }
                else
                {
                    // Wreck mesh with the same transform.
                    mW = Matrix.RotationYawPitchRoll(frotvec.Z, -frotvec.X, frotvec.Y) * Matrix.RotationY((float)tanka[idx]) * Matrix.Translation((float)tankx[idx], (float)tankh[idx], (float)tanky[idx]);
                    renderMeshShader(ref fdm, fdt, fdmt, TShader);
                }
                if (tghp < 100)
                {
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 1, 160, 15f, 4f);
                }
                if (tghp < 50)
                {
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 3, 180, 3f, 2f);
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 4, 180, 3f, 1f);
                }
            }
        }

        /// <summary>
        /// Every fire emits two flame particles and one smoke particle per call. The smoke lives
        /// three times as long and is twice as large, so the emission rate follows the frame rate.
        /// </summary>
        public void renderFire()
        {
            // Fires live in slots 1..frNum.
            for (int loop = 1; loop <= frNum; loop++)
            {
                CreateParticle(fr[loop].pos.X, fr[loop].pos.Y, fr[loop].pos.Z, new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 3, 180, fr[loop].parlife, fr[loop].size * 1f);
                CreateParticle(fr[loop].pos.X, fr[loop].pos.Y, fr[loop].pos.Z, new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 4, 180, fr[loop].parlife, fr[loop].size * 1f);
                // Smoke, drifting up at 8 to 9 units per second like the flames.
                CreateParticle(fr[loop].pos.X, fr[loop].pos.Y, fr[loop].pos.Z, new Vector3(rnd.Next(-10, 10) / 10f, rnd.Next(8, 10), rnd.Next(-10, 10) / 10f), 1, 180, fr[loop].parlife * 3f, fr[loop].size * 2f);
            }
        }

        /// <summary>
        /// Draws the seven collision probe points of the local tank as blue spheres at height 0.5,
        /// matching the points physTankCollides tests.
        /// </summary>
        public void renderPhysDebug()
        {
            // Solid blue material with no texture.
            Material dbgmat = new Material();
            dbgmat.Ambient = Color.Blue;
            dbgmat.Diffuse = Color.Blue;
            dbgmat.Emissive = Color.Blue;
            dev.Material = dbgmat;
            dev.SetTexture(0, null);
            // Additive blend settings are set, but blending itself is switched off.
            dev.RenderState.SourceBlend = Blend.One;
            dev.RenderState.DestinationBlend = Blend.One;
            dev.RenderState.AlphaBlendEnable = false;

            // Points of tank body
            dev.Transform.World = Matrix.Translation((float)tankx[1] + (float)Math.Sin(tanka[1] + 1.2 * Math.PI) * 3f, 0.5f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 1.2 * Math.PI) * 3f);
            // Probes at heading + 1.2π and heading + 2.2π (which equals + 0.2π), 3 units out; the
            // two below at -2.2π and -1.2π mirror them. Together they mark four corners.
            physdebugmesh.DrawSubset(0);
            dev.Transform.World = Matrix.Translation((float)tankx[1] + (float)Math.Sin(tanka[1] + 2.2 * Math.PI) * 3f, 0.5f, (float)tanky[1] + (float)Math.Cos(tanka[1] + 2.2 * Math.PI) * 3f);
            physdebugmesh.DrawSubset(0);
            dev.Transform.World = Matrix.Translation((float)tankx[1] + (float)Math.Sin(tanka[1] - 2.2 * Math.PI) * 3f, 0.5f, (float)tanky[1] + (float)Math.Cos(tanka[1] - 2.2 * Math.PI) * 3f);
            physdebugmesh.DrawSubset(0);
            dev.Transform.World = Matrix.Translation((float)tankx[1] + (float)Math.Sin(tanka[1] - 1.2 * Math.PI) * 3f, 0.5f, (float)tanky[1] + (float)Math.Cos(tanka[1] - 1.2 * Math.PI) * 3f);
            physdebugmesh.DrawSubset(0);
            // Centre probe.
            dev.Transform.World = Matrix.Translation((float)tankx[1], 0.5f, (float)tanky[1]);
            physdebugmesh.DrawSubset(0);
            // Front and back probes 2.5 units along the heading.
            dev.Transform.World = Matrix.Translation((float)tankx[1] + (float)Math.Sin(tanka[1] + Math.PI) * 2.5f, 0.5f, (float)tanky[1] + (float)Math.Cos(tanka[1] + Math.PI) * 2.5f);
            physdebugmesh.DrawSubset(0);
            dev.Transform.World = Matrix.Translation((float)tankx[1] + (float)Math.Sin(tanka[1]) * 2.5f, 0.5f, (float)tanky[1] + (float)Math.Cos(tanka[1]) * 2.5f);
            physdebugmesh.DrawSubset(0);
        }

        public void renderConsole()
        {
            // FromArgb with three values gives alpha 255.
            Color ccl = Color.FromArgb(100, 255, 100);
            spr.Begin(SpriteFlags.AlphaBlend);
            confnt.DrawText(spr, "] " + curconstr, 5, sndr.Height - 70, ccl);
            // 63 lines; the alpha falls by 4 per line, from 251 for the newest to 3 for the
            // oldest.
            for (int lp = 100; lp > 37; lp--)
            {
                // Keeps the colour and lowers only the alpha.
                ccl = Color.FromArgb(ccl.A - 4, (int)ccl.R, (int)ccl.G, (int)ccl.B);
                confnt.DrawText(spr, console[lp], 5, sndr.Height - 15 * (100 - lp) - 80, ccl);
            }
            spr.End();
        }
        /// <summary>
        /// 105 slots, of which 1 to 100 are used by addConsole.
        /// </summary>
        public string[] console = new string[105];
        public bool drawConsole = false;

        /// <summary>
        /// Chat log filled by addChat, with the same layout as console.
        /// </summary>
        public string[] chat = new string[105];
        /// <summary>
        /// Chat line being typed.
        /// </summary>
        public string curchat = "";
        public bool inchat = false;

        /// <summary>
        /// Draws the chat input, without a leading t, and the last 20 chat lines with fading alpha.
        /// </summary>
        public void renderChat()
        {
            // Opaque dark blue; FromArgb with three values gives alpha 255.
            Color ccl = Color.FromArgb(0, 0, 100);
            string dc2 = curchat;
            // A leading t in the typed text is hidden in the display.
            if (curchat.Length > 0) if (curchat.Substring(0, 1) == "t") dc2 = curchat.Substring(1);
            spr.Begin(SpriteFlags.AlphaBlend);
            if (inchat) chatfnt.DrawText(spr, "> " + dc2, 5, sndr.Height - 370, ccl);
            // Slots 100 down to 81, 15 pixels apart, alpha from 251 down to 175.
            for (int lp = 100; lp > 80; lp--)
            {
                ccl = Color.FromArgb(ccl.A - 4, (int)ccl.R, (int)ccl.G, (int)ccl.B);
                chatfnt.DrawText(spr, chat[lp], 5, sndr.Height - 15 * (100 - lp) - 390, ccl);
            }
            spr.End();
        }

        /// <summary>
        /// Draws the aim cursor for the tank only, at the window centre plus the accumulated mouse
        /// offset.
        /// </summary>
        public void renderCursor()
        {
            try
            {
                // Aircraft aim without the cursor.
                if (type != 1) return;
                dev.RenderState.AlphaBlendEnable = true;
                dev.RenderState.SourceBlend = Blend.SourceAlpha;
                dev.RenderState.DestinationBlend = Blend.InvSourceAlpha;
                spr.Begin(SpriteFlags.AlphaBlend);
                // Offset (mx, my) is the same as the aim offset processMouse_Tank uses.
                spr.Draw2D(cursortex, new Point(64, 64), 0, new Point(sndr.Width / 2 + (int)mx, sndr.Height / 2 + (int)my), Color.White);
                spr.End();
            }
            catch (Exception) { };
        }

        /// <summary>
        /// Draws one frame and measures its length. The scene order is tiles, debris, projectiles,
        /// cursor, chat, vehicles, fires and particles, then the console or HUD, the list, the
        /// banner and the menu. fpslen is set here for the rest of the game; every error is
        /// swallowed so a frame failure never stops the loop.
        /// </summary>
        public void render()
        {
            try
            {
                // Sends this frame's light values from updateTime to both effects.
                WShader.SetValue("k_d", l_diffuse);
                WShader.SetValue("k_a", l_ambient);
                WShader.SetValue("lightDir", l_dir);
                TShader.SetValue("k_d", l_diffuse);
                TShader.SetValue("k_a", l_ambient);
                TShader.SetValue("lightDir", l_dir);
                // Moves the OS cursor to the window centre in screen coordinates, so the mouse
                // never reaches the screen edge while DirectInput reads its relative motion.
                if (sndr.Focused && this.mouselock && !this.menu) Cursor.Position = new Point(sndr.Left + sndr.Width / 2, sndr.Top + sndr.Height / 2);

                // Menu cursor while the menu is open, the other cursor during play.
                if (this.menu)
                {
                    sndr.Cursor = sndr.cursor;
                }
                else
                {
                    sndr.Cursor = sndr.cursor2;
                }

                try
                {
                    // 45-degree field of view, window aspect ratio, near plane 1 and far plane
                    // 100.
                    mP = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)sndr.Width / sndr.Height, 1.0f, 100.0f);
                }
                catch (Exception) { };
                // View from the camera eye toward its target, with Y up.
                mV = Matrix.LookAtLH(new Vector3(camx, camy, camz), new Vector3(tcamx, tcamy, tcamz), new Vector3(0.0f, 1.0f, 0.0f));
                dev.Transform.View = mV;
                dev.Transform.Projection = mP;

                try
                {
                    // Clears to cornflower blue with depth 1.
                    dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.CornflowerBlue, 1, 0);
                    dev.BeginScene();
                }
                catch (Exception) { dev.EndScene(); dev.BeginScene(); };

                
                    // The finally below always ends and presents the scene, even when a draw step
                    // throws.
                    try
                    {
                        // Opaque geometry first, so the blended effects later test against its
                        // depth.
                        renderTiles();
                        renderJunks();

                        // Blending is off for projectiles; renderProjectile switches it on and off
                        // itself.
                        dev.RenderState.AlphaBlendEnable = false;
                        renderProjectiles();
                        renderCursor();
                        renderChat();
                        // Copied once so that a change from the network mid-loop does not move the
                        // bounds.
                        int realplCnt = net.plCnt;
                        // Slots 1 to plCnt + 1: the local vehicle and every network player.
                        for (int lp = 1; lp <= realplCnt + 1; lp++)
                        {
                            renderTank(lp);
                        }

                        // Fires add particles before renderParticles runs.
                        renderFire();
                        // Particles come after all solid geometry because they do not write depth.
                        renderParticles();

                        // The console replaces the HUD while it is open.
                        if (drawConsole) renderConsole(); else renderHUD();

                        renderPlayerList();
                        renderMsg();
                        // Last, so the menu draws over everything.
                        renderMenu();
                    }
                    finally
                    {
                        try
                        {
                            dev.EndScene();
                            // With sync on, the loop waits until the reported scan line is 0
                            // before Present, then forces a garbage collection.
                            if (sync)
                            {
                                RasterStatus raster;
                                do
                                {
                                    raster = dev.RasterStatus;
                                } while (raster.ScanLine > 0);

                                System.GC.Collect();

                            }
                            // Present errors, for example on a lost device, are swallowed.
                            dev.Present();
                        }
                        catch { };
                    }
                
                // Frame length since the previous frame in seconds. Every rate multiplied by
                // fpslen uses this value, until the next frame replaces it.
                fpslen = DXUtil.Timer(DirectXTimer.GetApplicationTime) - fpsstart;
                fpsstart = DXUtil.Timer(DirectXTimer.GetApplicationTime);
                // timefactor scales every later use of fpslen, including animations and timers.
                fpslen *= timefactor;

                // Rotor angle grows 10 radians per second and is wrapped below 2π.
                copterang += fpslen * 10;
                if (copterang > 6.283185307179586) copterang -= 6.283185307179586f;
            }
            catch
            { }
        }

        /// <summary>
        /// Draws a mesh with the world matrix built from mW, through the effect when lighting is on
        /// and through the fixed pipeline when it is off. Callers must set mW first.
        /// </summary>
        public void renderMeshShader(ref Microsoft.DirectX.Direct3D.Mesh mesh, Microsoft.DirectX.Direct3D.Texture[] tex, Microsoft.DirectX.Direct3D.Material[] mat, Effect shader)
        {
            // Stays 1 without lighting, so the loop draws the mesh once.
            int iPassCount = 1;

            // World, View and Projection are sent to the effect on every call; mV and mP come from
            // render.
            shader.SetValue("World", Matrix.RotationX((float)-Math.PI / 2) * mW);
            shader.SetValue("View", mV);
            shader.SetValue("Projection", mP);
            // The fixed-pipeline path needs the device transform instead.
            if (!lighting) dev.Transform.World = Matrix.RotationX((float)-Math.PI / 2) * mW;

            // Begin returns the number of passes in the technique.
            if (lighting) iPassCount = shader.Begin(0);

            // Pass 0 is begun on every iteration.
            for (int iPass = 0; iPass < iPassCount; iPass++)
            {
                // Without lighting no pass is begun, so renderMesh draws with the fixed pipeline.
                if (lighting) shader.BeginPass(0);

                renderMesh(ref mesh, tex, mat);

                if (lighting) shader.EndPass();
            }
            if (lighting) shader.End();
        }

        /// <summary>
        /// Draws the helicopter: every subset except 3 and 4 goes through the effect, subset 3
        /// spins at the rotor angle, and subset 4 is drawn twice, spinning both ways with blending,
        /// only while the helicopter is alive. It always runs the effect, whatever the lighting
        /// setting.
        /// </summary>
        public void renderCopterMeshShader(ref Microsoft.DirectX.Direct3D.Mesh mesh, Microsoft.DirectX.Direct3D.Texture[] tex, Microsoft.DirectX.Direct3D.Material[] mat, Effect shader, Boolean alive)
        {
            // Same effect matrices as renderMeshShader.
            shader.SetValue("World", Matrix.RotationX((float)-Math.PI / 2) * mW);
            shader.SetValue("View", mV);
            shader.SetValue("Projection", mP);

            // Runs every pass of the technique.
            int iPassCount = shader.Begin(0);
            for (int iPass = 0; iPass < iPassCount; iPass++)
            {
                shader.BeginPass(iPass);

                // The mesh needs at least five subsets; 3 and 4 are drawn separately below.
                for (int loop = 0; loop < mat.Length; loop++)
                {
                    shader.SetValue("World", Matrix.RotationX((float)-Math.PI / 2) * mW);
                    // renderMeshSS sets the material and texture and draws one subset.
                    if (loop != 3 && loop != 4)
                        renderMeshSS(ref mesh, tex, mat, loop);
                }
                shader.EndPass();

            }
            shader.End();
            // Subset 3 turns by copterang around its own Y axis before the helicopter's transform,
            // through the fixed pipeline.
            dev.Transform.World = Matrix.RotationX((float)-Math.PI / 2) * Matrix.RotationY(copterang) * mW;
            renderMeshSS(ref mesh, tex, mat, 3);

            // Living helicopters only.
            if(alive)
            {
                // Depth writes are off and blending on while the two copies of subset 4 turn in
                // opposite directions; both are restored afterwards.
                dev.RenderState.ZBufferWriteEnable = false;
                dev.RenderState.AlphaBlendEnable = true;
                dev.Transform.World = Matrix.RotationX((float)-Math.PI / 2) * Matrix.RotationY(-copterang) * mW;
                renderMeshSS(ref mesh, tex, mat, 4);
                dev.Transform.World = Matrix.RotationX((float)-Math.PI / 2) * Matrix.RotationY(copterang) * mW;
                renderMeshSS(ref mesh, tex, mat, 4);
                dev.RenderState.AlphaBlendEnable = false;
                dev.RenderState.ZBufferWriteEnable = true;
            }
        }

        /// <summary>
        /// Draws every subset with its material and texture and switches alpha blending from the
        /// texture's flag byte. A subset without a texture is still drawn, because the inner catch
        /// only skips the blend setting.
        /// </summary>
        public void renderMesh(ref Microsoft.DirectX.Direct3D.Mesh mesh, Microsoft.DirectX.Direct3D.Texture[] tex, Microsoft.DirectX.Direct3D.Material[] mat)
        {
            try
            {
                // One subset per material, so the material array length sets the subset count.
                for (int loop = 0; loop < mat.Length; loop++)
                {
                    dev.Material = mat[loop];
                    try
                    {
                        // A null texture clears stage 0.
                        dev.SetTexture(0, tex[loop]);
                        // Reads the one-byte flag LoadMesh stored under the fixed GUID: 1 turns
                        // blending on, 0 turns it off.
                        dev.RenderState.AlphaBlendEnable = tex[loop].GetPrivateData(new Guid(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1))[0] == 1;
                    }
                    catch (Exception) { };
                    // Draws subset loop with the state just set.
                    mesh.DrawSubset(loop);
                }
            }
            catch (Exception) { };
        }

        //single subset render .. like used in copter
        public void renderMeshSS(ref Microsoft.DirectX.Direct3D.Mesh mesh, Microsoft.DirectX.Direct3D.Texture[] tex, Microsoft.DirectX.Direct3D.Material[] mat, int subset)
        {
            // Draws only the given subset, without touching the blend state.
            dev.Material = mat[subset];
            dev.SetTexture(0, tex[subset]);
            mesh.DrawSubset(subset);
        }

        /// <summary>
        /// Point-in-rectangle test. The left edge counts as inside, the other edges do not: (200,
        /// 200) against a rectangle at (200, 200) is outside because y must be greater than the
        /// top.
        /// </summary>
        public bool physPointInRect(float pointx, float pointy, float rectx, float recty, float rectw, float recth)
        {
            // Same rule as physPointInRect's comparison shape, used by the menu and tile
            // collision.
            if (pointx >= rectx && pointx < rectx + rectw && pointy > recty && pointy < recty + recth) return true; else return false;
        }

        /// <summary>
        /// True when the ground point (pointx, pointy) lies in tile cell (tilex, tiley) and that
        /// cell's type is solid (physics 1). The cell covers x from -4 × tilex - 2 to + 2 and y
        /// from 4 × tiley - 2 to + 2; for cell (3, 5) that is x in [-14, -10) and y in (18, 22).
        /// </summary>
        public bool physCollidesSolidTile(float pointx, float pointy, int tilex, int tiley)
        {
            // Out-of-range cells count as empty; cell 0 passes this test but tileID then returns
            // -1 for it.
            if (tilex < 0 || tilex > tilemapW || tiley < 0 || tiley > tilemapH) return false;

            if (tileID(tilex, tiley) != -1)
            {
                // Only types with physics full block.
                if (tilephys[tileID(tilex, tiley)] == 1)
                    if (physPointInRect(pointx, pointy, -tilex * 4 - 2, tiley * 4 - 2, 4, 4)) return true;
            }
            return false;
        }

        /// <summary>
        /// True when any of seven probe points of vehicle idx is inside a solid tile or on another
        /// vehicle. The probes are the centre, four corners 3 units out at heading plus or minus
        /// 0.2π and 0.8π, and the front and back 2.5 units out. The tile check scans a 41 by 41
        /// cell window, up to 1681 cells per probe set.
        /// </summary>
        public bool physTankCollides(int idx)
        {
            // Local copies hide the array fields of the same names inside this method.
            float tankx = (float)this.tankx[idx];
            float tanky = (float)this.tanky[idx];
            float tankh = (float)this.tankh[idx];


            // Cells from 20 below to 20 above the point's cell on each axis.
            for (int loop = (int)(-tankx) / 4 - 20; loop <= -tankx / 4f + 20; loop++)
                for (int loop2 = (int)tanky / 4 - 20; loop2 <= tanky / 4f + 20; loop2++)
                {
                    try
                    {

                        // Each probe is tested against every cell in the window; any hit ends the
                        // search.
                        if (physCollidesSolidTile(tankx, tanky, loop, loop2)) return true;

                        // The corner probes at plus or minus 1.2π match the markers in
                        // renderPhysDebug.
                        if (physCollidesSolidTile(tankx + (float)Math.Sin(tanka[idx] + 1.2 * Math.PI) * 3, tanky + (float)Math.Cos(tanka[idx] + 1.2 * Math.PI) * 3, loop, loop2)) return true;
                        if (physCollidesSolidTile(tankx + (float)Math.Sin(tanka[idx] - 1.2 * Math.PI) * 3, tanky + (float)Math.Cos(tanka[idx] - 1.2 * Math.PI) * 3, loop, loop2)) return true;

                        if (physCollidesSolidTile(tankx + (float)Math.Sin(tanka[idx] + 2.2 * Math.PI) * 3, tanky + (float)Math.Cos(tanka[idx] + 2.2 * Math.PI) * 3, loop, loop2)) return true;
                        if (physCollidesSolidTile(tankx + (float)Math.Sin(tanka[idx] - 2.2 * Math.PI) * 3, tanky + (float)Math.Cos(tanka[idx] - 2.2 * Math.PI) * 3, loop, loop2)) return true;

                        if (physCollidesSolidTile(tankx + (float)Math.Sin(tanka[idx]) * 2.5f, tanky + (float)Math.Cos(tanka[idx]) * 2.5f, loop, loop2)) return true;
                        if (physCollidesSolidTile(tankx + (float)Math.Sin(tanka[idx] + Math.PI) * 2.5f, tanky + (float)Math.Cos(tanka[idx] + Math.PI) * 2.5f, loop, loop2)) return true;
                    }
                    catch { };
                }

            // Points of tank body
            if (physPointCollidesTank(tankx, tanky, tankh, 0, idx) != idx) return true;

            // Each probe is also tested against other vehicles. physPointCollidesTank returns idx
            // when nothing is hit, and hitting slot idx itself also returns idx, so a vehicle
            // never collides with its own probes.
            if (physPointCollidesTank(tankx + (float)Math.Sin(tanka[idx] + 1.2 * Math.PI) * 3, tanky + (float)Math.Cos(tanka[idx] + 1.2 * Math.PI) * 3, tankh, 0, idx) != idx) return true;
            if (physPointCollidesTank(tankx + (float)Math.Sin(tanka[idx] - 1.2 * Math.PI) * 3, tanky + (float)Math.Cos(tanka[idx] - 1.2 * Math.PI) * 3, tankh, 0, idx) != idx) return true;

            if (physPointCollidesTank(tankx + (float)Math.Sin(tanka[idx] + 2.2 * Math.PI) * 3, tanky + (float)Math.Cos(tanka[idx] + 2.2 * Math.PI) * 3, tankh, 0, idx) != idx) return true;
            if (physPointCollidesTank(tankx + (float)Math.Sin(tanka[idx] - 2.2 * Math.PI) * 3, tanky + (float)Math.Cos(tanka[idx] - 2.2 * Math.PI) * 3, tankh, 0, idx) != idx) return true;

            if (physPointCollidesTank(tankx + (float)Math.Sin(tanka[idx]) * 2.5f, tanky + (float)Math.Cos(tanka[idx]) * 2.5f, tankh, 0, idx) != idx) return true;
            if (physPointCollidesTank(tankx + (float)Math.Sin(tanka[idx] + Math.PI) * 2.5f, tanky + (float)Math.Cos(tanka[idx] + Math.PI) * 2.5f, tankh, 0, idx) != idx) return true;

            // No tile or vehicle was hit.
            return false;
        }

        /// <summary>
        /// Straight-line distance on the ground plane.
        /// </summary>
        public float physDist2D(float x1, float y1, float x2, float y2)
        {
            // Plain Euclidean distance, with no overflow guard.
            return (float)System.Math.Sqrt((y1 - y2) * ((y1 - y2)) + (x1 - x2) * ((x1 - x2)));
        }

        /// <summary>
        /// True when a ground point is outside the map or within one unit of a solid tile. The
        /// point and four neighbours one unit away on each axis are tested against a 41 by 41 cell
        /// window.
        /// </summary>
        public bool physPointCollides(double xxx, double yyy)
        {
            // Done in single precision, like the tile bounds.
            float xx = (float)xxx;
            float yy = (float)yyy;

            // Check to see if point is outside map
            if (xx > 0 || yy < 0 || xx < -tilemapW * 4 || yy > tilemapH * 4) return true;

            // Check a point around pointx
            for (int loop = (int)(-xx) / 4 - 20; loop <= -xx / 4f + 20; loop++)
                for (int loop2 = (int)yy / 4 - 20; loop2 <= yy / 4f + 20; loop2++)
                {

                    // Centre, left, right, down and up neighbours, so a point 0.9 units from a
                    // wall counts as touching it.
                    if (physCollidesSolidTile(xx, yy, loop, loop2)) return true;
                    if (physCollidesSolidTile(xx - 1, yy, loop, loop2)) return true;
                    if (physCollidesSolidTile(xx + 1, yy, loop, loop2)) return true;
                    if (physCollidesSolidTile(xx, yy - 1, loop, loop2)) return true;
                    if (physCollidesSolidTile(xx, yy + 1, loop, loop2)) return true;

                }

            return false;
        }

        /// <summary>
        /// Returns the slot of the first living vehicle near ground point (xx, yy) at height zz,
        /// searching from the highest slot down to 1, or def if none is close. Slot ig is skipped
        /// except for slot 1, which is checked whenever the local hp is above 0. Callers compare
        /// the result with the owner.
        /// </summary>
        public int physPointCollidesTank(float xx, float yy, float zz, int ig, int def)
        {
            // Hit radius for each tank probe; helicopters use twice this value around their centre
            // and fighters three times.
            float colDist = 0.9f;

            // Highest slot first, so network vehicles are found before the local slot 1.
            for (int loop = net.plCnt + 1; loop >= 1; loop--)
            {
                // && binds tighter than ||, so this reads (not ig, alive and not slot 1) or (local
                // hp above 0 and slot 1).
                if (loop != ig && net.plHp[loop - 1] > 0 && loop > 1 || hp > 0 && loop == 1)
                {
                    // Only vehicles within 3.5 units in height can be hit: a projectile at height
                    // 8 never hits a tank at 0.
                    if (System.Math.Abs(zz - tankh[loop]) < 3.5)
                    {
                        // The type of slot n is read from net.plType[n - 1] for every slot,
                        // including slot 1.
                        if (net.plType[loop - 1] == 1)
                        {
                            // Tanks are hit at the same seven probe points that physTankCollides
                            // uses, each with radius 0.9.
                            if (physDist2D((float)tankx[loop], (float)tanky[loop], xx, yy) < colDist) return loop;
                            if (physDist2D((float)tankx[loop] + (float)Math.Sin(tanka[loop] + 1.2 * Math.PI) * 3, (float)tanky[loop] + (float)Math.Cos(tanka[loop] + 1.2 * Math.PI) * 3, xx, yy) < colDist) return loop;
                            if (physDist2D((float)tankx[loop] + (float)Math.Sin(tanka[loop] - 1.2 * Math.PI) * 3, (float)tanky[loop] + (float)Math.Cos(tanka[loop] - 1.2 * Math.PI) * 3, xx, yy) < colDist) return loop;

                            if (physDist2D((float)tankx[loop] + (float)Math.Sin(tanka[loop] + 2.2 * Math.PI) * 3, (float)tanky[loop] + (float)Math.Cos(tanka[loop] + 2.2 * Math.PI) * 3, xx, yy) < colDist) return loop;
                            if (physDist2D((float)tankx[loop] + (float)Math.Sin(tanka[loop] - 2.2 * Math.PI) * 3, (float)tanky[loop] + (float)Math.Cos(tanka[loop] - 2.2 * Math.PI) * 3, xx, yy) < colDist) return loop;

                            if (physDist2D((float)tankx[loop] + (float)Math.Sin((float)tanka[loop]) * 2.5f, (float)tanky[loop] + (float)Math.Cos((float)tanka[loop]) * 2.5f, xx, yy) < colDist) return loop;
                            if (physDist2D((float)tankx[loop] + (float)Math.Sin((float)(tanka[loop] + Math.PI)) * 2.5f, (float)tanky[loop] + (float)Math.Cos((float)(tanka[loop] + Math.PI)) * 2.5f, xx, yy) < colDist) return loop;
                        }
                        // Helicopters: one circle of radius 1.8 around the centre.
                        if (net.plType[loop - 1] == 2)
                        {
                            if (physDist2D((float)tankx[loop], (float)tanky[loop], xx, yy) < colDist * 2) return loop;
                        }
                        // Fighters: one circle of radius 2.7 around the centre.
                        if (net.plType[loop - 1] == 3)
                        {
                            if (physDist2D((float)tankx[loop], (float)tanky[loop], xx, yy) < colDist * 3) return loop;
                        }
                    }
                }
            }
            // Nothing found: callers pick def so that it stands out from real slot numbers (-1 for
            // projectiles, idx for physTankCollides).
            return def;
        }

        /// <summary>
        /// True when projectile idx has reached the ground, hit a solid tile below height 4, or hit
        /// a vehicle other than its owner.
        /// </summary>
        public bool physProjCollides(int idx)
        {
            // 0.1 units or lower counts as ground impact; bullets with negative pitch and falling
            // bombs end here.
            if (projh[idx] <= 0.1f)
                return true;

            // Above height 4 projectiles pass over solid tiles and the map edge.
            if (physPointCollides(projx[idx], projy[idx]) && projh[idx] < 4) return true;

            // No vehicle nearby: no hit.
            if (physPointCollidesTank((float)projx[idx], (float)projy[idx], (float)projh[idx], projown[idx], -1) == -1) return false;
            // Hitting its own owner does not count.
            if (physPointCollidesTank((float)projx[idx], (float)projy[idx], (float)projh[idx], projown[idx], -1) != projown[idx]) return true;
            return false;
        }

        /// <summary>
        /// Scans tiles near projectile idx for a solid one it touches and returns true with that
        /// cell in x and y; with no hit, x and y keep the last solid cell seen, or the starting
        /// estimate.
        /// </summary>
        public bool physProjCollidesTile(int idx, out int x, out int y)
        {
            x = -1;
            y = -1;
            // Starting cell estimate from the projectile position, tile x being negative world x
            // over 4.
            x = (int)(-projx[idx] / 4);
            y = (int)(projy[idx] / 4);
            // Window of plus or minus 20 around a further-divided estimate.
            for (int loop = -x / 4 - 20; loop <= -x / 4 + 20; loop++)
            {
                for (int loop2 = y / 4 - 20; loop2 <= y / 4 + 20; loop2++)
                {
                    // Each candidate cell's type is checked before its collision test.
                    if (tilephys[tileID(loop, loop2)] == 1)
                    {
                        // The output is set before the tests, so on success it names the hit cell.
                        x = loop;
                        y = loop2;
                        if (physCollidesSolidTile((float)projx[idx], (float)projy[idx], loop, loop2)) return true;
                        if (physCollidesSolidTile((float)projx[idx] - 1, (float)projy[idx], loop, loop2)) return true;
                        if (physCollidesSolidTile((float)projx[idx] + 1, (float)projy[idx], loop, loop2)) return true;
                        if (physCollidesSolidTile((float)projx[idx], (float)projy[idx] - 1, loop, loop2)) return true;
                        if (physCollidesSolidTile((float)projx[idx], (float)projy[idx] + 1, loop, loop2)) return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Advances one game step: camera shake, camera, projectiles, blasts queued by those
        /// projectiles, fires, time of day and network simulation, then respawn and aircraft
        /// collisions. Uses the fpslen measured by the previous render.
        /// </summary>
        public void update()
        {
            // Shake first so the camera uses this step's strength.
            updateBoom();
            updateCamera();
            updateProjectiles();
            updateBlasts();
            updateFire();
            updateTime();
            // net moves or predicts the other players with this step's data.
            net.SimulateMovement();

            //tank dead and must respawn
            if (tankdead[1] && DXUtil.Timer(DirectXTimer.GetApplicationTime) - diedtime > 3 || mustrespawn)
            {
                // One respawn per trigger; a dead vehicle waits 3 seconds from diedtime, and
                // mustrespawn forces it at once.
                mustrespawn = false;

                // Spawn index; stays 0 for a team other than 1 or 2.
                int rnd2 = 0;
                // Team 1 uses the first half of the spawn points and team 2 the second: with 6
                // points, team 1 gets 1 to 3 and team 2 gets 4 to 6. With 5 points, team 2 gets 3
                // and 4, and point 5 is never chosen.
                if (team == 1) rnd2 = rnd.Next(respCnt / 2) + 1;
                if (team == 2) rnd2 = rnd.Next(respCnt / 2) + 1 + respCnt / 2;
                // Spawn tile to world coordinates: x is -4 × tile x and y is 4 × tile y.
                tankx[1] = respX[rnd2] * (-4);
                tanky[1] = respY[rnd2] * 4;
                // Keeps drawing spawn points until the vehicle fits without colliding.
                while (physTankCollides(1))
                {
                    if (team == 1) rnd2 = rnd.Next(respCnt / 2) + 1;
                    if (team == 2) rnd2 = rnd.Next(respCnt / 2) + 1 + respCnt / 2;
                    tankx[1] = respX[rnd2] * (-4);
                    tanky[1] = respY[rnd2] * 4;
                }
                // Respawn sets full health and switches to the vehicle chosen in the menu.
                if (rnd2 <= respCnt)
                {
                    tankdead[1] = false;
                    // Respawn health is 300 for every vehicle type; hp is the local player's
                    // health.
                    hp = 300;
                    // Applies tgttype, so a new menu choice only takes effect here.
                    type = tgttype;
                }
            }

            //crash
            if (type != 1)
                for (int lp = 2; lp <= net.plCnt + 1; lp++)
                {
                    // A local aircraft within 1 unit of another aircraft explodes and dies; tanks
                    // are exempt on both sides.
                    if (physDist2D((float)tankx[1], (float)tanky[1], (float)tankx[lp], (float)tanky[lp]) < 1 && net.plType[lp - 1] != 1)
                    {
                        Create_Explo((float)tankx[1], (float)tankh[1], (float)tanky[1], 5, 10, 25, false);
                        hp = 0;
                    }
                }
        }

        /// <summary>
        /// boomtime is the shake time left in seconds and boomstrength its amplitude.
        /// </summary>
        private float boomtime = 0f;
        private float boomstrength = 0f;

        /// <summary>
        /// Lowers the shake strength in step with the remaining time and caps it at 2.
        /// </summary>
        public void updateBoom()
        {
            try
            {
                // When no time is left, the timer is held at 0; the strength is left as it was.
                if (boomtime > 0)
                {
                    // The ratio of strength to time left stays constant: strength 0.2 over 1
                    // second becomes 0.18 with 0.9 seconds left after a 0.1-second step, and 0.16
                    // after the next.
                    boomstrength *= 1 - fpslen / boomtime;
                    boomtime -= fpslen;
                    // Caps stacked shakes at strength 2.
                    if (boomstrength > 2) boomstrength = 2;
                }
                else boomtime = 0;
            }
            catch
            {
                // Any failure resets the shake.
                boomtime = 0; boomstrength = 0;
            };
        }

        /// <summary>
        /// Places the camera. Follow mode sits 40 units up and 25 behind the local vehicle and
        /// looks at its ground point. Manual mode uses the stored position and heading or looks at
        /// a locked slot. Shake jitter is added to the eye last.
        /// </summary>
        public void updateCamera()
        {
            // Follow camera.
            if (cammode == 0)
            {
                camx = (float)tankx[1];
                // Fixed height of 40 and distance of 25 give a steep downward view.
                camy = 40f;
                camz = (float)tanky[1] + 25f;
                tcamx = camx;
                tcamy = 0;
                tcamz = camz - 25f;
            }
            // Manual camera.
            if (cammode == 1)
            {
                camx = camxx;
                camy = camyy;
                camz = camzz;
                // Looks 10 units along camang unless a slot is locked below.
                tcamx = camx + (float)Math.Sin((double)camang) * 10;
                tcamz = camz + (float)Math.Cos((double)camang) * 10;
                // camlock is cast to int to pick the target slot.
                if (camlock > 0)
                {
                    tcamx = (float)tankx[(int)camlock];
                    tcamy = (float)tankh[(int)camlock];
                    tcamz = (float)tanky[(int)camlock];
                }
            }
            else
            {
                // Any mode other than 1 copies the eye into the manual fields, so switching to
                // manual keeps the view.
                camxx = camx; camyy = camy; camzz = camz;
            };
            // Jitter of up to plus or minus half the strength on each axis, new on every frame.
            if (boomtime > 0)
            {
                camx += (float)(rnd.NextDouble() - 0.5) * boomstrength;
                camy += (float)(rnd.NextDouble() - 0.5) * boomstrength;
                camz += (float)(rnd.NextDouble() - 0.5) * boomstrength;
            }
        }

        /// <summary>
        /// Plays a vehicle's death: tanks explode once, and aircraft fall while spinning and
        /// shedding debris, until they reach the ground. The dead flag is set when that is done,
        /// and for the local slot diedtime follows until then, so the respawn delay counts from the
        /// moment of death or landing.
        /// </summary>
        public void updateDying(int idx)
        {
            int tgtype = 1;
            int hplay = 0;

            // Chooses the vehicle type from network data for other slots or from type for the
            // local slot.
            if (idx != 1)
            {
                tgtype = net.plType[idx - 1];
                hplay = hp;
            }
            else
            {
                tgtype = (int)type;
                hplay = net.plHp[idx - 1];
            }

            // Updated on every frame until the dead flag is set.
            if (idx == 1 && !tankdead[idx])
            {
                diedtime = DXUtil.Timer(DirectXTimer.GetApplicationTime);
            }

            // Tanks explode once and are marked dead at once.
            if (tgtype == 1)
            {
                if (!tankdead[idx])
                {
                    // Size 3 explosion lasting 10 seconds, with 15 debris pieces.
                    Create_Explo((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], 3, 10, 15, true);
                    tankdead[idx] = true;
                }
            }

            // Helicopters fall at helidiefall and spin at helidierot per second; both start at 0
            // and are set by the PHYS_HELIDIEFALL and PHYS_HELIDIEROT console commands.
            if (tgtype == 2)
            {
                // While still above ground.
                if (tankh[idx] > 0)
                {
                    // Rates are multiplied by fpslen like all other motion.
                    tankh[idx] -= helidiefall * fpslen;
                    tanka[idx] += helidierot * fpslen;
                    // Tilts the shared local helicopter tilt, whichever slot is dying.
                    helirotvec.Y = -(float)Math.PI / 16;
                    // Each call has a 10% chance of a burst of smoke, flames and three debris
                    // pieces 3 units from the centre.
                    if (rnd.Next(10) < 1)
                    {
                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 1, 255, 3f, 2);
                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 1, 255, 3f, 3);

                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 2, 255, 1f, 3);
                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 2, 255, 1f, 2);

                        addJunk(new Vector3((float)tankx[idx], (float)tankh[idx] + 0.5f, (float)tanky[idx]), new Vector3(rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f), new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 2), 2, true);
                        addJunk(new Vector3((float)tankx[idx], (float)tankh[idx] + 0.5f, (float)tanky[idx]), new Vector3(rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f), new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 2), 4, true);
                        addJunk(new Vector3((float)tankx[idx], (float)tankh[idx] + 0.5f, (float)tanky[idx]), new Vector3((float)rnd.Next(-10, 10), (float)rnd.Next(-10, 10), (float)rnd.Next(-10, 10)), new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 2), 3, true);
                    }
                    // Near the ground an explosion is added on every frame that the height stays
                    // between 0 and 0.1.
                    if (tankh[idx] < 0.1f)
                    {
                        Create_Explo((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], 4, 10, 15, true);
                    }
                }
                else
                {
                    // Landed: from now on the wreck mesh is drawn.
                    tankdead[idx] = true;
                }
            }


            // Fighters fall at fdiefall (3 units per second) while trailing smoke every frame.
            if (tgtype == 3)
            {
                if (tankh[idx] > 0)
                {
                    // From height 8 the fall takes about 2.7 seconds.
                    tankh[idx] -= fdiefall * fpslen;
                    // rnd.Next(-1, 1) gives -1 or 0, so the trail drifts slightly toward negative
                    // x and z.
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-1, 1), 0, rnd.Next(-1, 1)), 2, 255, 3f, 2);
                    CreateParticle((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], new Vector3(rnd.Next(-1, 1), 0, rnd.Next(-1, 1)), 1, 200, 7f, 4);
                    if (rnd.Next(10) < 1)
                    {
                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 1, 255, 10, 2);
                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 1, 255, 10, 3);

                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 2, 255, 1, 3);
                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 2, 255, 1, 2);

                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 2, 255, 1, 3);
                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 2, 255, 1, 2);

                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 2, 255, 1, 3);

                        CreateParticle((float)tankx[idx] - (float)Math.Sin(tanka[idx]) * 3, (float)tankh[idx], (float)tanky[idx] - (float)Math.Cos(tanka[idx]) * 3, new Vector3(), 2, 255, 1, 2);

                        addJunk(new Vector3((float)tankx[idx], (float)tankh[idx] + 0.5f, (float)tanky[idx]), new Vector3(rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f), new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 2), 2, true);
                        addJunk(new Vector3((float)tankx[idx], (float)tankh[idx] + 0.5f, (float)tanky[idx]), new Vector3(rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f, rnd.Next(-10, 10) / 3f), new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 2), 4, true);
                        addJunk(new Vector3((float)tankx[idx], (float)tankh[idx] + 0.5f, (float)tanky[idx]), new Vector3((float)rnd.Next(-10, 10), (float)rnd.Next(-10, 10), (float)rnd.Next(-10, 10)), new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(0, 10), (float)rnd.Next(-10, 10) / 2), 3, true);
                    }
                    // Same ground explosion as the helicopter, but larger.
                    if (tankh[idx] < 0.1f)
                    {
                        Create_Explo((float)tankx[idx], (float)tankh[idx], (float)tanky[idx], 5, 10, 15, true);
                    }
                }
                else
                {
                    tankdead[idx] = true;
                }

            }
        }

        /// <summary>
        /// Steers projectile idx toward the nearest living enemy of its owner. Within the first 0.2
        /// seconds it snaps onto the target if within π/4; after that it turns at 1.8 radians per
        /// second and climbs or descends at 8 units per second toward the target's height.
        /// </summary>
        public void updateMissileAI(int idx)
        {
            // 0 means no target found.
            int tgt = 0;

            // Start distance larger than the map.
            float curdist = 100000;
            // Candidates are slots 1 to plCnt + 1 that are enemies of the owner, have tankhp above
            // 0 and are closer than the best so far.
            for (int loop = 1; loop <= net.plCnt + 1; loop++)
                if (IsEnemy(projown[idx], loop))
                    if (tankhp[loop] > 0 && projown[idx] != loop && Math.Sqrt((tankx[loop] - projx[idx]) * (tankx[loop] - projx[idx]) + (tanky[loop] - projy[idx]) * (tanky[loop] - projy[idx])) < curdist)
                    {
                        curdist = (float)Math.Sqrt((tankx[loop] - projx[idx]) * (tankx[loop] - projx[idx]) + (tanky[loop] - projy[idx]) * (tanky[loop] - projy[idx]));
                        tgt = loop;
                    }
            // Without a target the projectile keeps its course.
            if (tgt == 0) return;

            // Direction to the target as atan2(dx, dy). Projectiles move along proja - π, so the
            // matching heading is this angle plus π.
            float ang = (float)Math.Atan2(tankx[tgt] - projx[idx], tanky[tgt] - projy[idx]);
            // Snap window: early in flight, a target within π/4 of the current heading is locked
            // on at once.
            if (projl[idx] < 0.2)
            {
                if (Math.Abs(proja[idx] - ang - Math.PI) < Math.PI / 4) proja[idx] = ang + Math.PI;
            }
            // Wraps so that ang + π lies in the same plus-or-minus π range as the heading.
            if (ang + Math.PI > Math.PI) ang = ang - 6.283185307179586f;
            if (ang + Math.PI < -Math.PI) ang = ang + 6.283185307179586f;
            // Heading wrapped into the same range.
            if (proja[idx] > Math.PI) proja[idx] = proja[idx] - 6.283185307179586;
            if (proja[idx] < -Math.PI) proja[idx] = proja[idx] + 6.283185307179586;
            // Turns 1.8 radians per second toward the target heading, one step per call.
            if (proja[idx] > ang + Math.PI) proja[idx] = proja[idx] - 1.8 * fpslen;
            if (proja[idx] < ang + Math.PI) proja[idx] = proja[idx] + 1.8 * fpslen;
            // Height follows the target at 8 units per second.
            if (projh[idx] > tankh[tgt]) projh[idx] -= 8f * fpslen;
            if (projh[idx] < tankh[tgt]) projh[idx] += 8f * fpslen;
        }

        //Moving projectiles
        public void updateProjectiles()
        {
            // For each projectile: steer types 4 and 5, drop bombs, move, age, apply damage to the
            // local player, add trails, and on impact or expiry spawn the impact effect for its
            // type and remove it.
            for (int loop = 1; loop <= projcount; loop++)
            {
                // Types 4 and 5 home on enemies.
                if (projt[loop] == 4 || projt[loop] == 5) updateMissileAI(loop);
                // Bombs fall 10 units per second on top of their pitch.
                if (projt[loop] == 7) projh[loop] -= 10 * fpslen;
                // Speed from projspeed plus jitter of rnd.Next(-10, 10) / 100 (from -0.1 to 0.09)
                // along the heading minus π.
                projx[loop] += Math.Sin(proja[loop] - Math.PI) * (projspeed[projt[loop]] + rnd.Next(-10, 10) / 100f) * fpslen;
                projy[loop] += Math.Cos(proja[loop] - Math.PI) * (projspeed[projt[loop]] + rnd.Next(-10, 10) / 100f) * fpslen;
                // Vertical speed from projpitch.
                projh[loop] += projpitch[loop] * fpslen;
                projl[loop] += fpslen;

                // Which vehicle, if any, the projectile touches now; -1 for none.
                int tgt1 = physPointCollidesTank((float)projx[loop], (float)projy[loop], (float)(projh[loop]), projown[loop], -1);

                // Only the local player's health is lowered here, and only by projectiles fired by
                // another slot.
                if (tgt1 == 1 && projown[loop] != 1)
                {
                    // Damage from the type table, for example 150 for a shell and 8 for a
                    // machine-gun bullet.
                    hp -= (int)projdmg[projt[loop]];
                    if (hp <= 0)
                    {
                        msg(lang[63], 4);
                        // On death the killer's slot is reported to net, and the kill text with
                        // lang[64] goes to the network chat and the local log.
                        net.SendFrag(projown[loop]);
                        net.Send("chat " + net.plName[projown[loop] - 1] + lang[64] + net.myname + "#");
                        addChat(net.plName[projown[loop] - 1] + lang[64] + net.myname);
                    }
                }

                // Missiles (4) leave a long smoke trail and a short flame on every frame; type 5
                // below leaves a shorter trail.
                if (projt[loop] == 4)
                {
                    CreateParticle((float)projx[loop], (float)projh[loop], (float)projy[loop], new Vector3(), 1, 255, 10f, 1);
                    CreateParticle((float)projx[loop], (float)projh[loop], (float)projy[loop], new Vector3(), 2, 255, 1f, 0.7f);
                };

                if (projt[loop] == 5)
                {
                    CreateParticle((float)projx[loop], (float)projh[loop], (float)projy[loop], new Vector3(), 1, 255, 3f, 1);
                    CreateParticle((float)projx[loop], (float)projh[loop], (float)projy[loop], new Vector3(), 2, 255, 1f, 0.6f);
                };

                // Ends the projectile on impact or once its age reaches the lifetime for its type.
                if (physProjCollides(loop) || projl[loop] >= projlifetime[projt[loop]])
                {
                    //MachineGun: 2
                    if (projt[loop] == 2)
                        for (int loop2 = 0; loop2 < 5; loop2++)
                        {
                            // Machine-gun hits spray five sparks and five dust puffs.
                            CreateParticle((float)projx[loop], (float)projh[loop], (float)projy[loop], new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(-10, 10) / 2, (float)rnd.Next(-10, 10) / 2), 2, 5000, 0.1f, 0.1f);
                            CreateParticle((float)projx[loop], (float)projh[loop], (float)projy[loop], new Vector3((float)rnd.Next(-10, 10) / 2, 0, (float)rnd.Next(-20, 20)), 1, 200, 1f, 0.4f);
                        }
                    if (projt[loop] == 3)
                        for (int loop2 = 0; loop2 < 5; loop2++)
                        {
                            CreateParticle((float)projx[loop], (float)projh[loop], (float)projy[loop], new Vector3((float)rnd.Next(-10, 10) / 2, (float)rnd.Next(-10, 10) / 2, (float)rnd.Next(-10, 10) / 2), 2, 5000, 0.1f, 0.1f);
                            CreateParticle((float)projx[loop], (float)projh[loop], (float)projy[loop], new Vector3((float)rnd.Next(-10, 10) / 2, 0, (float)rnd.Next(-20, 20)), 1, 200, 1f, 0.4f);
                        }


                    //Tank Shell: 1
                    if (projt[loop] == 1)
                    {
                        // Shell impact: a blast of radius 3 and damage 50, plus an explosion.
                        CreateBlast((float)projx[loop], (float)projy[loop], 3, 50);
                        Create_Explo((float)projx[loop], (float)projh[loop], (float)projy[loop], 3, 15, 7, false);
                    }

                    //Rocket: 4
                    if (projt[loop] == 4)
                    {
                        Create_Explo((float)projx[loop], (float)projh[loop], (float)projy[loop], 3, 20, 13, false);
                        CreateBlast((float)projx[loop], (float)projy[loop], 4, 80);
                    }

                    //Plasma: 5
                    if (projt[loop] == 5)
                    {
                        Create_Explo((float)projx[loop], (float)projh[loop], (float)projy[loop], 2, 10, 4, false);

                    }

                    //Bomb: 7
                    if (projt[loop] == 7)
                    {
                        Create_Explo((float)projx[loop], (float)projh[loop], (float)projy[loop], 4, 25, 16, true);
                        CreateBlast((float)projx[loop], (float)projy[loop], 6, 100);
                    }

                    // Removes the projectile by copying every later slot down one. The read of
                    // slot projcount + 1 needs that slot to exist.
                    for (int loop2 = loop; loop2 <= projcount; loop2++)
                    {
                        projx[loop2] = projx[loop2 + 1];
                        projy[loop2] = projy[loop2 + 1];
                        projh[loop2] = projh[loop2 + 1];
                        projpitch[loop2] = projpitch[loop2 + 1];
                        projown[loop2] = projown[loop2 + 1];
                        proja[loop2] = proja[loop2 + 1];
                        projl[loop2] = projl[loop2 + 1];
                        projt[loop2] = projt[loop2 + 1];
                    }
                    // One fewer live projectile.
                    projcount--;
                }
            }
        }

        //blasts and fire
        public void updateBlasts()
        {
            // Handles each queued blast, including blasts that BlowTile queues during this loop,
            // because blNum is re-read on every pass.
            for (int loop = 1; loop <= blNum; loop++)
            {
                try
                {
                    // Blasts damage the local player only when driving a tank and within the blast
                    // radius.
                    if (type == 1 && physDist2D((float)tankx[1], (float)tanky[1], bl[loop].pos.X, bl[loop].pos.Z) < bl[loop].size)
                    {
                        hp -= bl[loop].damage;
                    }

                    // Every map cell is checked against every blast, so each blast costs W × H
                    // distance tests.
                    for (int lx = 1; lx <= this.tilemapW; lx++)
                    {
                        for (int ly = 1; ly <= this.tilemapH; ly++)
                        {
                            // A cell is blown when its centre lies within the radius. A radius-3
                            // blast at the corner shared by four cells reaches all four centres,
                            // since each is 2√2, about 2.83, away.
                            if (physDist2D(-lx * 4, ly * 4, bl[loop].pos.X, bl[loop].pos.Z) < bl[loop].size)
                            {
                                BlowTile(lx, ly);
                            }

                        }
                    }
                }
                catch
                { };
            }
            // Every blast lasts one update.
            blNum = 0;
        }

        /// <summary>
        /// Counts down each fire and removes those whose time has run out by copying later slots
        /// down.
        /// </summary>
        public void updateFire()
        {
            // Fires live in slots 1..frNum.
            int loop = 1;
            while (!(loop > frNum))
            {
                // Time runs with fpslen, so timefactor affects fire duration.
                fr[loop].timeleft -= fpslen;
                if (fr[loop].timeleft <= 0)
                {

                    // The copy reads slot frNum + 1, which needs a free slot after the last fire.
                    for (int loop2 = loop; loop2 <= frNum; loop2++)
                    {
                        fr[loop2] = fr[loop2 + 1];
                    }
                    frNum -= 1;
                }
                loop++;
            }
        }

        /// <summary>
        /// Linear interpolation of every component between l1 at time t1 and l2 at time t2: for t1
        /// 6, t2 10 and t 8 the weight is 0.5, giving the midpoint.
        /// </summary>
        public Vector4 lu(Vector4 l1, Vector4 l2, float t1, float t2, float t)
        {
            // Weight 0 at t1 and 1 at t2; values outside that range extrapolate.
            float x = (t - t1) / (t2 - t1);
            return (new Vector4() { X = l1.X + x * (l2.X - l1.X), Y = l1.Y + x * (l2.Y - l1.Y), Z = l1.Z + x * (l2.Z - l1.Z), W = l1.W + x * (l2.W - l1.W) });
        }

        /// <summary>
        /// Drives the day cycle from game time. The hour t is time × 60 / 3600, one hour per game
        /// minute, so a full day lasts 24 minutes at timefactor 1. It sets the diffuse colour by
        /// hour band, turns the light direction once per day and copies diffuse into ambient.
        /// </summary>
        public void updateTime()
        {
            // Computed from the time before this step is added.
            float t = time * 60 / 3600;
            // The while below wraps the hour into 0 to 24.
            time += fpslen;
            while (t > 24) t -= 24;

            // Night until 6: steady blue-ish light.
            if (t > 0 && t < 6) l_diffuse = new Vector4(0.5f, 0.5f, 0.8f, 1f);
            // 6 to 10: from the night colour to white; at hour 8 the colour is halfway.
            if (t > 6 && t < 10) l_diffuse = lu(new Vector4(0.5f, 0.5f, 0.8f, 1f), new Vector4(1f, 1f, 1f, 1f), 6f, 10f, t);
            if (t > 10 && t < 15) l_diffuse = lu(new Vector4(1f, 1f, 1f, 1f), new Vector4(2f, 2f, 1.8f, 1f), 10f, 15f, t);
            if (t > 15 && t < 18) l_diffuse = new Vector4(2f, 2f, 1.8f, 1f);
            if (t > 18 && t < 24) l_diffuse = lu(new Vector4(2f, 2f, 1.8f, 1f), new Vector4(0.5f, 0.5f, 0.8f, 0.5f), 18f, 24f, t);

            // Light direction turns around the Z axis once every 24 hours, starting along +X at
            // hour 0.
            l_dir = new Vector4((float)Math.Cos(Math.PI * t / 12), (float)Math.Sin(Math.PI * t / 12), -1f, 1f);
            // Ambient always follows the diffuse colour.
            l_ambient = l_diffuse;
        }

        /// <summary>
        /// TShader draws vehicles and WShader draws tiles; both are built from the same file in
        /// Reload.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Effect TShader;
        public Microsoft.DirectX.Direct3D.Effect WShader;
        /// <summary>
        /// World matrix shared between the drawing methods: each caller sets mW and then calls
        /// renderMeshShader, which reads it.
        /// </summary>
        public Matrix mW;
        /// <summary>
        /// mV and mP are the view and projection matrices set at the start of render and sent to
        /// the effects.
        /// </summary>
        public Matrix mV;
        public Matrix mP;


        private Microsoft.DirectX.Direct3D.Texture[] blurmap=new Texture[2];
        private Microsoft.DirectX.Direct3D.Surface[] blursurf=new Surface[2];

        /// <summary>
        /// Vehicle chosen in the menu, 1 tank, 2 helicopter or 3 fighter; update copies it into
        /// type on the next respawn.
        /// </summary>
        public float tgttype = 1;
        /// <summary>
        /// Current vehicle of the local player. It is a float because the G_TYPE command writes it
        /// through parseFloatParam, and it is cast to int wherever it picks a mesh, icon or input
        /// method.
        /// </summary>
        public float type = 1;
    }
}
