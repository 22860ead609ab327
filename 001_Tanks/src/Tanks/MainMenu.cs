/*
 * Creates the Direct3D device and runs the start screen. The constructor reads saved options into
 * fields, builds a device sized and set up from them, and loads the fonts, textures, shader, tile
 * definitions and a map. It then starts one fire emitter. Each call to render draws one frame: a
 * background sprite, the map's two tile layers, the clickable menu, a timed message box, fire
 * particles and the title. It then measures the frame time into fpslen, which the message and
 * particle code use on the next frame. Menu clicks change option fields and write them back to
 * options.xml. Starting a game or connecting disposes the device and sets the owning form's ingame
 * flag. Map cells, respawn points, particles and fires use 1-based slots, and slot 0 is left
 * empty.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectPlay;

namespace Tanks
{
    /// <summary>
    /// Holds every device resource and all menu, tile, particle and fire state in one place; render
    /// is the per-frame entry point and the other methods are its steps.
    /// </summary>
    public class MainMenu
    {
        /// <summary>
        /// Owning form. Its size sets the back buffer, it is the device's window, and its lang,
        /// cursor, ingame, addr and msg members are read or written here.
        /// </summary>
        public frmMain sndr;

        /// <summary>
        /// Disposed when the menu hands off to the game or when the map file is missing; the
        /// constructor checks Disposed to stop early.
        /// </summary>
        public Device dev = null;
        public Microsoft.DirectX.Direct3D.Sprite spr;
        Microsoft.DirectX.Direct3D.Font loadfnt;
        Microsoft.DirectX.Direct3D.Font loadfnt2;
        Microsoft.DirectX.Direct3D.Font tabfnt;
        Microsoft.DirectX.Direct3D.Font smallfnt;

        /// <summary>
        /// Mouse position in pixels, compared against the button rectangles by renderMenu's hit
        /// tests.
        /// </summary>
        public int mmx;
        public int mmy;
        /// <summary>
        /// Seconds taken by the previous frame, set at the end of render. The tiny starting value
        /// means the first frame barely advances timers and particles.
        /// </summary>
        public float fpslen = (float)0.00001;
        /// <summary>
        /// curmenu is the id of the button under the mouse and is recomputed by every renderMenu
        /// call; cursubmenu is the open right-hand column (0 none, 1 or 2).
        /// </summary>
        int curmenu = 0;
        int cursubmenu = 0;
        /// <summary>
        /// Set from outside; one renderMenu call acts on it and then clears it.
        /// </summary>
        public bool clicked;
        public float fpsstart;
        public float fps;
        public float menustad = 0;

        /// <summary>
        /// Chance that CreateParticle keeps a requested particle; the menu cycles it through 0, .3,
        /// .6 and 1.
        /// </summary>
        public float partquality = 1;
        public bool sync = false;
        public bool lighting = true;
        /// <summary>
        /// 0 to 4 select none, 2, 3, 4 or 8 samples, and anything above 4 selects nonmaskable
        /// quality 2; it is only read when building a windowed device.
        /// </summary>
        public int fsaa = 0;
        public int fsaaq = 0;
        /// <summary>
        /// Index 0 to 4 for 640x480 up to 1600x1200. It is applied only in the constructor, so a
        /// change from the menu takes effect the next time a MainMenu is built.
        /// </summary>
        int res = 0;
        /// <summary>
        /// 0 means fullscreen and 1 means windowed, the inverse of Options.fullscreen.
        /// </summary>
        int fs = 0;

        /// <summary>
        /// conpos starts at the form height; render moves it down while condo is positive.
        /// </summary>
        float conpos = 0;
        public float condo = 0;

        /// <summary>
        /// msgtime is the seconds left for the message box and msgtimetot its full length;
        /// renderMsg derives the open and close animation from the two.
        /// </summary>
        public float msgtime = 5;
        public float msgtimetot = 5;
        int msgsize = 0;

        /// <summary>
        /// Shared world, view and projection matrices. mW is overwritten for every tile and every
        /// particle quad, and renderMeshShader passes all three to the effect.
        /// </summary>
        public Matrix mW;
        public Matrix mV;
        public Matrix mP;

        Texture gui_menu, gui_menusel, gui_menuact;
        Microsoft.DirectX.Direct3D.Font menubigfnt;
        Microsoft.DirectX.Direct3D.Font bigfnt;
        Microsoft.DirectX.Direct3D.Font menutinyfnt;
        Microsoft.DirectX.Direct3D.Font msgfnt;
        Texture bg, con, gui_msg;

        /// <summary>
        /// Effect loaded from diff.fx with technique Diffuse2, used to draw tile meshes while
        /// lighting is on.
        /// </summary>
        public Effect WShader;

        /// <summary>
        /// Label strings taken from the owning form; renderMenu reads indices 2 to 26.
        /// </summary>
        public string[] lang;

        #region Particles init

        /// <summary>
        /// Count of live particles, which is also the highest used slot because slot 0 stays empty.
        /// </summary>
        long parNum;
        float[] dist = new float[10000];
        /// <summary>
        /// Six vertices forming two triangles of a 2x2 quad centered on the origin with UVs 0 to 1;
        /// every particle draws this quad twice.
        /// </summary>
        CustomVertex.PositionColoredTextured[] v = new CustomVertex.PositionColoredTextured[2 * 3];
        /// <summary>
        /// When true, render shows the address prompt with addr; any menu click turns it off.
        /// </summary>
        public bool entaddr = false;
        Particle[] par = new Particle[10000];
        /// <summary>
        /// One billboard particle. pos moves by vec each second, Time counts down from TimeTotal,
        /// Blend fades the emissive colour, and ori 1 adds an extra tilt.
        /// </summary>
        public struct Particle
        {
            public Vector3 pos;
            public Vector3 vec;
            public int TexNum;
            public int ori;
            public float Blend;
            public float Size;
            public float Time;
            public float TimeTotal;
        }
        /// <summary>
        /// Indexed by Particle.TexNum; LoadParticles fills slots 1 to 5.
        /// </summary>
        Texture[] parTexts = new Texture[150];
        Particle[][] SavedSys = new Particle[128][];
        long[] SSysSubNum = new long[128];
        string[] SSysName = new string[128];
        Vector3[][] SSysPosFactor = new Vector3[128][];
        Vector3[][] SSysVecFactor = new Vector3[128][];
        /// <summary>
        /// Resets particle storage and builds the shared quad. It replaces parTexts, so it must run
        /// before LoadParticles or the loaded textures would be lost.
        /// </summary>
        public void initParticles()
        {
            parNum = 0;
            par = new Particle[10000];
            parTexts = new Texture[150];
            SavedSys = new Particle[128][];
            // Triangles (v0,v1,v2) and (v3,v4,v5) share the diagonal from (1,-1) to (-1,1),
            // together covering the square.
            v[0] = new CustomVertex.PositionColoredTextured(new Vector3(-1, -1, 0), 64, 0, 0);
            v[1] = new CustomVertex.PositionColoredTextured(new Vector3(1, -1, 0), 64, 1, 0);
            v[2] = new CustomVertex.PositionColoredTextured(new Vector3(-1, 1, 0), 64, 0, 1);

            v[4] = new CustomVertex.PositionColoredTextured(new Vector3(1, -1, 0), 64, 1, 0);
            v[3] = new CustomVertex.PositionColoredTextured(new Vector3(-1, 1, 0), 64, 0, 1);
            v[5] = new CustomVertex.PositionColoredTextured(new Vector3(1, 1, 0), 64, 1, 1);
        }
        #endregion

        #region Fire init

        /// <summary>
        /// Number of fires; CreateFire increments before writing, so the first fire sits in slot 1.
        /// </summary>
        long frNum = 0;
        /// <summary>
        /// A fire emitter. renderFire reads pos, size and parlife; timeleft is stored by
        /// CreateFire.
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
        /// Fire slots; 0 stays empty.
        /// </summary>
        Fr[] fr = new Fr[10000];

        Random rnd = new Random();


        #endregion

        /// <summary>
        /// Typed address text, parsed by Inet and echoed with a trailing underscore by render.
        /// </summary>
        public string addr = "";

        #region TilesInit
        /// <summary>
        /// Shown by renderMsg; together with msgtime starting at 5 it appears for five seconds at
        /// startup.
        /// </summary>
        public string msgtext = "Blast Point 2\nv 1.0";
        /// <summary>
        /// 0 for "none", 1 for "full", indexed by tile record number from LoadTiles.
        /// </summary>
        public int[] tilephys = new int[100];
        /// <summary>
        /// Raw fourth line of each tile record, stored as read.
        /// </summary>
        public string[] tilenext = new string[100];
        /// <summary>
        /// Flags set by LoadTiles when the fifth record line contains the matching word.
        /// </summary>
        public bool[] tilecrush = new bool[100];
        public bool[] tilenull = new bool[100];
        public bool[] tileshaded = new bool[100];
        public bool[] tileexpl = new bool[100];
        public bool[] tilebexpl = new bool[100];
        public bool[] tilerpr = new bool[100];
        /// <summary>
        /// Respawn points read from the map, using slots 1 to respCnt.
        /// </summary>
        public int respCnt = 0;
        public int[] respX = new int[100];
        public int[] respY = new int[100];
        #endregion


        /// <summary>
        /// Order matters: options decide resolution and mode before the device exists, the device
        /// must exist before any font, texture, effect or mesh, and particles are set up only if
        /// the map loaded.
        /// </summary>
        public MainMenu(frmMain s)
        {
            sndr = s;

            // Taken before the resolution below changes the form size.
            conpos = sndr.Height;


            lang = sndr.lang;





            //Options
            try
            {
                // Any failure here, such as a missing or unreadable file, is swallowed and the
                // field defaults stay: 640x480, fullscreen, lighting on, sync off.
                Options option = new Options();
                System.Runtime.Serialization.Formatters.Soap.SoapFormatter format = 
                    new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();


                // This local FileStream is named fs and hides the field, hence this.fs in the
                // lines below.
                using (FileStream fs = File.Open("options.xml", FileMode.Open))
                    option = (Options)format.Deserialize(fs);

                lighting = option.lighting;
                sync = option.sync;
                partquality = option.partquality;
                fsaa = option.fsaa;
                // Converts the saved bool into the 0/1 code that renderMenu toggles.
                if (option.fullscreen)
                    this.fs = 0;
                else
                    this.fs = 1;
                res = option.resolution;

            }
            catch
            {
            }

            //Device
            PresentParameters d3dpp = new PresentParameters();
            // Each index sets the form size; a value outside 0 to 4 leaves the current form size.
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


            // The back buffer always matches the form size chosen above.
            d3dpp.BackBufferWidth = sndr.Width;
            d3dpp.BackBufferHeight = sndr.Height;

            // Fullscreen uses the default adapter's current display format with one back buffer;
            // multisampling is only set in the windowed branch.
            if (this.fs == 0)
            {
                AdapterInformation ai = Microsoft.DirectX.Direct3D.Manager.Adapters.Default;
                d3dpp.Windowed = false;
                d3dpp.BackBufferCount = 1;
                d3dpp.BackBufferFormat = ai.CurrentDisplayMode.Format;
            }
            else
            {
                // For example, fsaa 3 gives FourSamples and fsaa 5 gives NonMaskable with quality
                // level 2.
                if (fsaa == 0)
                    d3dpp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.None;
                if (fsaa == 1)
                    d3dpp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.TwoSamples;
                if (fsaa == 2)
                    d3dpp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.ThreeSamples;
                if (fsaa == 3)
                    d3dpp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.FourSamples;
                if (fsaa == 4)
                    d3dpp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.EightSamples;
                if (fsaa > 4)
                {
                    d3dpp.MultiSample = Microsoft.DirectX.Direct3D.MultiSampleType.NonMaskable;
                    d3dpp.MultiSampleQuality = 2;
                }
                d3dpp.Windowed = true;
            }
            // Discard swapping with a 16-bit depth buffer the device creates and manages.
            d3dpp.SwapEffect = SwapEffect.Discard;
            d3dpp.AutoDepthStencilFormat = DepthFormat.D16;
            d3dpp.EnableAutoDepthStencil = true;
            int adapterNum = 0;
            adapterNum = Manager.Adapters.Default.Adapter;
            // Hardware vertex processing on the default adapter, drawing into the owning form.
            CreateFlags cf = CreateFlags.HardwareVertexProcessing;
            dev = new Device(
                adapterNum, DeviceType.Hardware, sndr, cf, new PresentParameters[] { d3dpp });


            //Sprite
            spr = new Microsoft.DirectX.Direct3D.Sprite(dev);
            // Each Direct3D font wraps a GDI font and draws through the shared sprite.
            loadfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Courier new", 20));
            loadfnt2 = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Arial", 16));
            tabfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Arial", 14));
            smallfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Small Fonts", 8));

            menubigfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Impact", 22));
            bigfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Impact", 40));
            menutinyfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Impact", 12));



            // Loaded relative to the program folder; a missing file throws out of the constructor.
            gui_menu = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\gui_menu.dds");
            gui_menusel = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\gui_menusel.dds");
            gui_menuact = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\gui_menuact.dds");
            bg = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\menu.jpg");
            con = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\console.tga");

            //Console
            msgfnt = new Microsoft.DirectX.Direct3D.Font(dev, new System.Drawing.Font("Arial", 16));
            gui_msg = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\msg.dds");


            // Baseline time for the first fpslen measurement in render.
            fpsstart = DXUtil.Timer(DirectXTimer.GetApplicationTime);


            //Shaders

            WShader = Microsoft.DirectX.Direct3D.Effect.FromFile(
                                                dev,
                                                Application.StartupPath + "\\diff.fx",
                                                null,
                                                ShaderFlags.None,
                                                null);
            WShader.Technique = "Diffuse2";


            //Tiles.ini
            LoadTiles(Application.StartupPath + "\\data\\tiles.ini");
            LoadMap(Application.StartupPath + "\\maps\\menu.map");
            // LoadMap disposes the device when the map file is missing, so particle setup is
            // skipped.
            if (dev.Disposed) return;


            initParticles();
            LoadParticles();
            // Arguments (x, y, h) land in pos as (-35, 1, 44), with a very long timeleft and
            // three-second particles.
            CreateFire(-35, 44.0f, 1, 1, 1000000000f, 3f);
        }





        #region Mesh_Tile

        /// <summary>
        /// Parallel arrays indexed by tile record number: map character, mesh, and per-subset
        /// textures and materials.
        /// </summary>
        public string[] tileChar;
        public Mesh[] tileMesh;

        public Texture[][] tileTex;
        public Material[][] tileMat;

        /// <summary>
        /// Map layers indexed [x][y] with x 1 to tilemapW and y 1 to tilemapH; row and column 0
        /// stay null.
        /// </summary>
        public string[][] tilemap;
        public string[][] tilemap2;
        public int tilemapW;
        public int tilemapH;

        /// <summary>
        /// Loads an .x mesh and fills the ref arrays with one material and one texture per subset.
        /// It tags each texture with a one-byte value under a fixed Guid, which renderMesh reads
        /// back to decide alpha blending.
        /// </summary>
        public Mesh LoadMesh(Device device, string file, ref Material[] meshMaterials, ref Texture[] meshTextures)
        {
            ExtendedMaterial[] mtrl;
            // This byte becomes the tag stored on each loaded texture.
            Byte[] Data = new Byte[1];
            Byte[] NoAlpha = new Byte[1];
            Data[0] = 0;
            NoAlpha[0] = 1;

            // Load the mesh from the specified file.
            Mesh temp = Mesh.FromFile(file, MeshFlags.Managed,
                device, out mtrl);

            // If materials exist in the mesh, load them.
            if ((mtrl != null) && (mtrl.Length > 0))
            {
                // Create materials and textures for this mesh.
                meshMaterials = new Material[mtrl.Length];
                // Entries for materials without a texture file stay null.
                meshTextures = new Texture[mtrl.Length];

                // Load each material.
                for (int i = 0; i < mtrl.Length; i++)
                {
                    // Set the material properties.
                    meshMaterials[i] = mtrl[i].Material3D;

                    // If a texture is specified, load it.
                    if ((mtrl[i].TextureFilename != null) && (mtrl[i].TextureFilename != string.Empty))
                    {
                        // Texture names from the mesh are resolved under the Textures folder next
                        // to the program.
                        meshTextures[i] =
                            TextureLoader.FromFile(device,
                            Application.StartupPath + "\\Textures\\" + mtrl[i].TextureFilename);
                        // Builds the smaller mip levels from the top level.
                        meshTextures[i].GenerateMipSubLevels();
                        // renderMesh reads this with the same Guid and enables alpha blending when
                        // the byte is 1.
                        meshTextures[i].SetPrivateData(
                            new Guid(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1),
                            Data);
                    }
                }
            }
            // Setup normal material.
            for (int i = 0; i < meshMaterials.GetLength(0); i++)
            {
                meshMaterials[i].Diffuse = Color.White;
                meshMaterials[i].Ambient = Color.White;
                meshMaterials[i].Emissive = Color.White;
            }
            // Compute normals.
            temp.ComputeNormals();
            return temp;
        }

        /// <summary>
        /// Reads tile definitions in five-line records: a line whose first character is the map
        /// character, a model name under Models\Tiles, a physics word, a next-tile string and a
        /// flag line.
        /// </summary>
        public void LoadTiles(string datafile)
        {
            // A missing file throws here, with no catch in this method.
            string[] file = File.ReadAllLines(datafile);

            tileMesh = new Mesh[file.Length / 5];
            tileTex = new Texture[file.Length / 5][];
            tileMat = new Material[file.Length / 5][];
            tileChar = new string[file.Length / 5];

            // Integer division drops a trailing record shorter than five lines; 23 lines give 4
            // records.
            for (int i = 0; i < file.Length / 5; i++)
            {
                try
                {
                    // Only the first character counts, since map cells are single characters.
                    tileChar[i] = file[i * 5].Substring(0, 1);
                    // A mesh that fails to load is skipped, leaving the mesh and its arrays null
                    // for this record.
                    try { tileMesh[i] = LoadMesh(dev, Application.StartupPath + "\\Models\\Tiles\\" + file[i * 5 + 1] + ".x", ref tileMat[i], ref tileTex[i]); }
                    catch { }
                    // Any other word leaves the earlier value, which is 0 for a new array.
                    if (file[i * 5 + 2] == "none") tilephys[i] = 0;
                    if (file[i * 5 + 2] == "full") tilephys[i] = 1;

                    // Flags are substring tests, so one flag line such as "crush shader" can set
                    // several flags.
                    tilecrush[i] = false;
                    if (file[i * 5 + 4].Contains("crush")) tilecrush[i] = true;

                    tileshaded[i] = false;
                    if (file[i * 5 + 4].Contains("shader")) tileshaded[i] = true;
                    
                    tileexpl[i] = false;
                    if (file[i * 5 + 4].Contains("explosive")) tileexpl[i] = true;
                    
                    tilebexpl[i] = false;
                    if (file[i * 5 + 4].Contains("bexpl")) tilebexpl[i] = true;

                    tilerpr[i] = false;
                    if (file[i * 5 + 4].Contains("repairer")) tilerpr[i] = true;
                    
                    tilenull[i] = false;
                    if (file[i * 5 + 4].Contains("null")) tilenull[i] = true;


                    // Stored unparsed.
                    tilenext[i] = file[i * 5 + 3];
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Draws one button with its label. It must run between spr.Begin and spr.End. The pressed
        /// art shows only when the button is both selected and clicked.
        /// </summary>
        public void renderMenuEl(int x, int y, bool selected, bool click, string text)
        {
            Texture currentMenu;
            if (selected) currentMenu = gui_menusel; else currentMenu = gui_menu;
            if (click && currentMenu == gui_menusel) currentMenu = gui_menuact;
            // Draws the 270x200 top-left region of the chosen texture at (x, y), with the label 10
            // pixels in.
            spr.Draw(currentMenu, new Rectangle(0, 0, 270, 200), Vector3.Empty, new Vector3(x, y, 0), Color.White);
            menubigfnt.DrawText(spr, text, new Rectangle(x + 10, y, 200, 200), DrawTextFormat.None, Color.White);
        }

        /// <summary>
        /// Writes the current option fields to options.xml. The path is relative to the current
        /// directory, as in the constructor, not Application.StartupPath.
        /// </summary>
        public void SaveOpts()
        {
            Options opt = new Options();
            opt.lighting = lighting;
            opt.partquality = partquality;
            opt.fsaa = 0;
            opt.sync = sync;
            opt.resolution = res;
            // fs code 0 is stored back as fullscreen true.
            opt.fullscreen = (this.fs == 0);

            System.Runtime.Serialization.Formatters.Soap.SoapFormatter format = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
            FileStream fs = File.Create("options.xml");
            format.Serialize(fs, opt);
            fs.Close();
        }

        /// <summary>
        /// Draws the message box as a centered strip that opens, holds, then closes, counting
        /// msgtime down by the last frame time.
        /// </summary>
        public void renderMsg()
        {
            spr.Begin(SpriteFlags.AlphaBlend);
            if (msgtime > 0)
            {
                // Full width is 380. During the first and last 0.4 seconds the width is 950 pixels
                // per second of elapsed or remaining time, and 0.4 times 950 equals 380, so the
                // sizes meet at the edges. With msgtime 0.2 the strip is 190 wide.
                msgsize = 380;
                msgtime -= fpslen;
                if (msgtime < 0.4)
                    msgsize = (int)(msgtime * 950);
                if (msgtime > msgtimetot - 0.4)
                    msgsize = (int)((msgtimetot - msgtime) * 950);
                // The source rectangle is centered on the 380-wide texture, so a narrow strip
                // shows its middle; the destination is centered on the form.
                spr.Draw(gui_msg, new Rectangle(190 - msgsize / 2, 0, msgsize, 260), Vector3.Empty, new Vector3(sndr.Width / 2 - msgsize / 2, sndr.Height / 2 - 100, 0), Color.White);
                // Text appears only in the steady middle phase, from 4.6 to 0.4 seconds with the
                // default 5.
                if (msgtime < msgtimetot - 0.4 && msgtime > 0.4)
                    msgfnt.DrawText(spr, msgtext, new Rectangle(sndr.Width / 2 - msgsize / 2, sndr.Height / 2 - 70, msgsize, 150), DrawTextFormat.Center | DrawTextFormat.VerticalCenter | DrawTextFormat.WordBreak, Color.White);
            }
            spr.End();
        }

        /// <summary>
        /// Sets the effect matrices, then draws the mesh through the effect when lighting is on, or
        /// through fixed-function transforms when it is off.
        /// </summary>
        public void renderMeshShader(ref Mesh mesh, Texture[] tex, Material[] mat, Effect shader)
        {
            int cPass = 1;

            // Every tile model gets a -90 degree rotation about X before its world placement.
            shader.SetValue("World", Matrix.RotationX(Geometry.DegreeToRadian(-90)) * mW);
            shader.SetValue("View", mV);
            shader.SetValue("Projection", mP);

            // The fixed-function path uses the same rotated world matrix the effect would get.
            if (!lighting)
                dev.Transform.World = Matrix.RotationX(Geometry.DegreeToRadian(-90)) * mW;

            // With lighting off, cPass stays 1, so the mesh is drawn once without the effect.
            if (lighting) cPass = shader.Begin(0);

            for (int i = 0; i < cPass; i++)
            {
                if (lighting) shader.BeginPass(0);
                renderMesh(ref mesh, tex, mat);
                if (lighting) shader.EndPass();
            }
            if (lighting) shader.End();
        }

        /// <summary>
        /// Draws every subset with its material and texture. Any failure in the loop ends it
        /// quietly, so a record with null arrays draws nothing.
        /// </summary>
        public void renderMesh(ref Mesh mesh, Texture[] tex, Material[] mat)
        {
            try {
                for (int i = 0; i < mat.Length; i++)
                {
                    dev.Material = mat[i];
                    try
                    {
                        // A null texture makes GetPrivateData throw; the catch keeps the previous
                        // blend state and the subset is still drawn.
                        dev.SetTexture(0, tex[i]);
                        // Alpha blending follows the tag byte LoadMesh stored on the texture.
                        dev.RenderState.AlphaBlendEnable = tex[i].GetPrivateData(new Guid(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1))[0] == 1;
                    }
                    catch (Exception e) { }
                    mesh.DrawSubset(i);
                }
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// Draws one subset with no guards, so subset must be a valid index into mat, tex and the
        /// mesh.
        /// </summary>
        public void renderMeshSS(ref Mesh mesh, Texture[] tex, Material[] mat, int subset)
        {
            dev.Material = mat[subset];
            dev.SetTexture(0, tex[subset]);
            mesh.DrawSubset(subset);
        }

        /// <summary>
        /// Returns the tile record index for a layer-one cell, or -1 outside 1..W and 1..H or when
        /// no record uses that character.
        /// </summary>
        public int tileID(int x, int y)
        {
            if (x < 1 || y < 1 || x > tilemapW || y > tilemapH)
            {
                return -1;
            }
            string targetTileChar = tilemap[x][y];

            // A linear search where the first matching record wins when two records share a
            // character.
            for (int i = 0; i < tileChar.Length; i++)
            {
                try
                {
                    if (tileChar[i] == targetTileChar)
                    {
                        return i;
                    }
                }
                catch (Exception e) { }
            }
            return -1;
        }

        /// <summary>
        /// Same lookup as tileID but on the second map layer.
        /// </summary>
        public int tileID2(int x, int y)
        {

            if (x < 1 || y < 1 || x > tilemapW || y > tilemapH)
            {
                return -1;
            }
            string targetTileChar = tilemap2[x][y];

            for (int i = 0; i < tileChar.Length; i++)
            {
                try
                {
                    if (tileChar[i] == targetTileChar)
                    {
                        return i;
                    }
                }
                catch (Exception e) {}
            }
            return -1;
        }

        public void LoadMap(string datafile)
        {
            string[] mapfile;

            try
            {
                mapfile = File.ReadAllLines(datafile);
            }
            catch
            {
                // On a missing file the device is disposed and the owning form gets ingame false
                // and a message; the constructor sees Disposed and returns.
                dev.Dispose();
                sndr.ingame = false;
                sndr.msg = "Map not found: " + datafile;
                return;
            }

            // Malformed numbers throw out of this method.
            tilemapW = Int32.Parse(mapfile[0]);
            tilemapH = Int32.Parse(mapfile[1]);
            // One extra row and column so cells can use 1-based indices directly.
            tilemap = new string[tilemapW + 1][];
            for (int i = 0; i <= tilemapW; i++)
            {
                tilemap[i] = new string[tilemapH + 1];
            }

            for (int y = 1; y <= tilemapH; y++)
            {
                for (int x = 1; x <= tilemapW; x++)
                {
                    // Cell (x, y) is character x-1 of row line y+1; a row shorter than the width
                    // throws.
                    tilemap[x][y] = mapfile[y + 1].Substring(x - 1, 1);
                }
            }

            tilemap2 = new string[tilemapW + 1][];
            for (int i = 0; i <= tilemapW; i++)
            {
                tilemap2[i] = new string[tilemapH + 1];
            }

            for (int y = 1; y <= tilemapH; y++)
            {
                for (int x = 1; x <= tilemapW; x++)
                {
                    // Layer two starts right after layer one's tilemapH rows.
                    tilemap2[x][y] = mapfile[tilemapH + y + 1].Substring(x - 1, 1);
                }
            }
            respCnt = Int32.Parse(mapfile[tilemapH + tilemapH + 2]);
            for (int i = 1; i <= respCnt; i++)
            {
                respX[i] = Int32.Parse(mapfile[tilemapH + tilemapH + 3 + (i - 1) * 2]);
                respY[i] = Int32.Parse(mapfile[tilemapH + tilemapH + 4 + (i - 1) * 2]);
            }
        }
        #endregion

        /// <summary>
        /// Particle textures by TexNum: 1 smoke, 2 and 3 the same explosion image, 4 a second
        /// explosion image, 5 a scratch image.
        /// </summary>
        public void LoadParticles()
        {
            parTexts[1] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\smoke.dds");
            parTexts[2] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\expl1.dds");
            parTexts[3] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\expl1.dds");
            parTexts[4] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\expl2.dds");
            parTexts[5] = TextureLoader.FromFile(dev, Application.StartupPath + "\\textures\\scratch.dds");
        }
        /// <summary>
        /// Draws the buttons, then hit-tests the mouse, then applies a pending click. Because
        /// drawing comes first, highlights show the curmenu found in the previous call.
        /// </summary>
        public void renderMenu()
        {
            // Hit tests use the mouse y shifted down by 30, and the end of the method takes it
            // back, so mmy keeps its value between calls. A mouse at y 200 tests as 230, inside
            // the first button.
            mmy += 30;
            // Depth testing is off so the 2D sprites are not hidden by the 3D tiles.
            dev.RenderState.ZBufferEnable = false;
            spr.Begin(SpriteFlags.AlphaBlend);

            // A main button also stays highlighted while its own column is open.
            renderMenuEl(200, 200, curmenu == 1 || cursubmenu == 1, clicked, lang[2]);
            renderMenuEl(200, 260, curmenu == 2 || cursubmenu == 2, clicked, lang[3]);
            renderMenuEl(200, 380, curmenu == 4, clicked, lang[4]);
            // Column 1 holds two buttons, ids 5 and 6.
            if (cursubmenu == 1)
            {
                renderMenuEl(470, 260, curmenu == 5, clicked, lang[5]);
                renderMenuEl(470, 320, curmenu == 6, clicked, lang[6]);
            }
            // Column 2 holds the option buttons, ids 8 to 12, each with a small label showing its
            // current value.
            if (cursubmenu == 2)
            {
                renderMenuEl(470, 260, curmenu == 8, clicked, lang[7]);
                if (lighting)
                    menutinyfnt.DrawText(spr, lang[8], new Point(475, 300), Color.LightGray);
                if (!lighting)
                    menutinyfnt.DrawText(spr, lang[9], new Point(475, 300), Color.LightGray);

                renderMenuEl(470, 320, curmenu == 9, clicked, lang[10]);
                if (sync)
                    menutinyfnt.DrawText(spr, lang[11], new Point(475, 360), Color.LightGray);
                if (!sync)
                    menutinyfnt.DrawText(spr, lang[12], new Point(475, 360), Color.LightGray);

                renderMenuEl(470, 380, curmenu == 10, clicked, lang[13]);
                if (partquality == 0)
                    menutinyfnt.DrawText(spr, lang[14], new Point(475, 420), Color.LightGray);
                // Exact float comparisons match because partquality is only assigned these same
                // literals here.
                if (partquality == .3f)
                    menutinyfnt.DrawText(spr, lang[15], new Point(475, 420), Color.LightGray);
                if (partquality == .6f)
                    menutinyfnt.DrawText(spr, lang[16], new Point(475, 420), Color.LightGray);
                if (partquality >= 1f)
                    menutinyfnt.DrawText(spr, lang[17], new Point(475, 420), Color.LightGray);

                renderMenuEl(470, 440, curmenu == 11, clicked, lang[18]);
                if (res == 0)
                    menutinyfnt.DrawText(spr, lang[19], new Point(475, 480), Color.LightGray);
                if (res == 1)
                    menutinyfnt.DrawText(spr, lang[20], new Point(475, 480), Color.LightGray);
                if (res == 2)
                    menutinyfnt.DrawText(spr, lang[21], new Point(475, 480), Color.LightGray);
                if (res == 3)
                    menutinyfnt.DrawText(spr, lang[22], new Point(475, 480), Color.LightGray);
                if (res == 4)
                    menutinyfnt.DrawText(spr, lang[23], new Point(475, 480), Color.LightGray);

                renderMenuEl(470, 500, curmenu == 12, clicked, lang[24]);
                if (fs == 0)
                    menutinyfnt.DrawText(spr, lang[25], new Point(475, 540), Color.LightGray);
                if (fs == 1)
                    menutinyfnt.DrawText(spr, lang[26], new Point(475, 540), Color.LightGray);
            }

            spr.End();

            dev.RenderState.ZBufferEnable = true;


            // Reset first so a mouse over no button leaves 0. Rectangles are 250x60 and stacked
            // without overlap, so at most one test passes.
            curmenu = 0;
            if (physPointInRect(mmx, mmy, 200, 200, 250, 60)) curmenu = 1;
            if (physPointInRect(mmx, mmy, 200, 260, 250, 60)) curmenu = 2;
            if (physPointInRect(mmx, mmy, 200, 380, 250, 60)) curmenu = 4;
            if (cursubmenu == 2)
            {
                if (physPointInRect(mmx, mmy, 470, 260, 250, 60)) curmenu = 8;
                if (physPointInRect(mmx, mmy, 470, 320, 250, 60)) curmenu = 9;
                if (physPointInRect(mmx, mmy, 470, 380, 250, 60)) curmenu = 10;
                if (physPointInRect(mmx, mmy, 470, 440, 250, 60)) curmenu = 11;
                if (physPointInRect(mmx, mmy, 470, 500, 250, 60)) curmenu = 12;
            }
            if (cursubmenu == 1)
            {
                if (physPointInRect(mmx, mmy, 470, 260, 250, 60)) curmenu = 5;
                if (physPointInRect(mmx, mmy, 470, 320, 250, 60)) curmenu = 6;
            }

            // A click on empty space (id 0) closes the open column; ids 1 and 2 open theirs.
            if (clicked)
            {
                entaddr = false;
                if (curmenu == 0) cursubmenu = 0;
                if (curmenu == 1) cursubmenu = 1;
                if (curmenu == 2) cursubmenu = 2;
                // Id 4 ends the application.
                if (curmenu == 4) Application.Exit();

                // Id 5 disposes the device and sets ingame on the owning form.
                if (curmenu == 5)
                {
                    dev.Dispose();
                    sndr.ingame = true;
                }
                if (curmenu == 6)
                {
                    // Id 6 does the same after giving the form a new Address built with no
                    // arguments.
                    sndr.addr = new Address();
                    dev.Dispose();
                    sndr.ingame = true;
                }
                if (curmenu == 8) lighting = !lighting;
                if (curmenu == 9) sync = !sync;
                // The else-if chain moves one step per click: 0, .3, .6, 1, then back to 0.
                if (curmenu == 10 && partquality == 0) partquality = .3f;
                else if (curmenu == 10 && partquality == .3f) partquality = .6f;
                else if (curmenu == 10 && partquality == .6f) partquality = 1;
                else if (curmenu == 10 && partquality == 1) partquality = 0;
                // Resolution cycles 0 to 4 and wraps; it is only saved here, not applied.
                if (curmenu == 11 && res == 0) res = 1;
                else if (curmenu == 11 && res == 1) res = 2;
                else if (curmenu == 11 && res == 2) res = 3;
                else if (curmenu == 11 && res == 3) res = 4;
                else if (curmenu == 11 && res == 4) res = 0;
                // Toggles between 0 and 1.
                if (curmenu == 12) fs = 1 - fs;

                // Every click saves, even one that changed nothing.
                SaveOpts();
            }
            clicked = false;
            mmy -= 30;
        }

        /// <summary>
        /// Left edge inclusive, right edge exclusive, and both vertical edges exclusive. A point at
        /// y 260 is in neither the button at 200 nor the one at 260.
        /// </summary>
        public bool physPointInRect(float pointx, float pointy, float rectx, float recty, float rectw, float recth)
        {
            if (pointx >= rectx && pointx < rectx + rectw && pointy > recty && pointy < recty + recth) return true;
            else return false;
        }

        /// <summary>
        /// Draws layer one, then layer two, with each cell 4 units apart and x mirrored into
        /// negative X: cell (3, 2) goes to (-12, 0, 8). The loops start at 0, where tileID returns
        /// -1, so those rows are skipped.
        /// </summary>
        public void renderTiles()
        {
            int id = 0;
            for (int y = 0; y <= tilemapH; y++)
            {
                for (int x = 0; x <= tilemapW; x++)
                {
                    try
                    {
                        id = tileID(x, y);
                        if (id != -1)
                        {
                            // Tiles flagged null are skipped entirely.
                            if (!tilenull[id]) mW = Matrix.Translation(-x * 4, 0, y * 4);
                            // Also sets the device world transform, which the fixed-function path
                            // needs when lighting is off.
                            if (!tilenull[id]) dev.Transform.World = Matrix.RotationX(Geometry.DegreeToRadian(-90)) * mW;

                            if (!tilenull[id]) renderMeshShader(ref tileMesh[id], tileTex[id], tileMat[id], WShader);
                        }
                    }
                    catch (Exception e) { }
                }
            }
            for (int y = 0; y <= tilemapH; y++)
            {
                for (int x = 0; x <= tilemapW; x++)
                {
                    try
                    {
                        id = tileID2(x, y);
                        if (id != -1)
                        {
                            if (!tilenull[id]) mW = Matrix.Translation(-x * 4, 0, y * 4);
                            if (!tilenull[id]) dev.Transform.World = Matrix.RotationX(Geometry.DegreeToRadian(-90)) * mW;
                            if (!tilenull[id]) renderMeshShader(ref tileMesh[id], tileTex[id], tileMat[id], WShader);
                        }
                    }
                    catch (Exception e) { }
                }
            }
        }

        /// <summary>
        /// Draws, ages and removes particles in one pass, walking slots from parNum down to 1 so
        /// removals only shift slots already handled.
        /// </summary>
        public void renderParticles()
        {
            // No depth writes, so overlapping transparent quads don't cut each other, and no
            // culling, so both faces show.
            dev.RenderState.ZBufferWriteEnable=false;
            dev.RenderState.CullMode = Cull.None;
            try
            {
                dev.RenderState.AlphaBlendEnable = true;
                dev.RenderState.BlendFactor = Color.Black;
                long i;
                Material mat = new Material();


                for (i = parNum + 1; i >1; i--)
                {
                    // Removal happens mostly through Time dropping below 0, since Blend decreases
                    // by fractional amounts.
                    if (par[i - 1].Time < 0 || par[i - 1].Blend == 0)
                    {
                        for (long j = i - 1; j <= parNum; j++)
                        {
                            par[j] = par[j + 1];
                        }
                        parNum -= 1;
                        // The particle shifted into slot i - 1 was drawn and moved already.
                        continue;
                    }


                    // Blend above 255 gives white emissive. Below that the colour moves toward
                    // black by (255 - Blend)/100, so Blend 200 is 55% of the way to black.
                    Color res;
                    if (par[i - 1].Blend > 255) res = ColorOperator.Lerp(Color.White, Color.Black, 0);
                    else res = ColorOperator.Lerp(Color.White, Color.Black, ((255 - par[i - 1].Blend) / 100));

                    // Smoke and scratch textures blend by source colour; the others use source
                    // alpha.
                    if (par[i - 1].TexNum == 1 || par[i - 1].TexNum == 5)
                    {
                        dev.RenderState.SourceBlend = Blend.SourceColor;
                        dev.RenderState.DestinationBlend = Blend.InvSourceColor;
                    }
                    else
                    {
                        dev.RenderState.SourceBlend = Blend.SourceAlpha;
                        dev.RenderState.DestinationBlend = Blend.DestinationAlpha;
                        dev.RenderState.BlendFactor = Color.Black;
                        dev.RenderState.AlphaBlendEnable = true;
                    }
                    mat.Ambient = Color.Gray;
                    mat.Emissive = res;
                    mat.Diffuse = Color.Black;
                    dev.Material = mat;
                    

                    dev.VertexFormat = CustomVertex.PositionColoredTextured.Format;

                    dev.SetTexture(0, parTexts[par[i - 1].TexNum]);

                    // Two quads rotated 45 and -225 degrees about Y, 270 degrees apart and so at
                    // right angles, form a cross that looks solid from many angles. Both are then
                    // tilted, scaled by Size and moved to pos.
                    mW = Matrix.RotationY(Geometry.DegreeToRadian(45));
                    if (par[i - 1].ori == 1) mW *= Matrix.RotationX(Geometry.DegreeToRadian(-45));
                    mW = mW * Matrix.Scaling(par[i - 1].Size, par[i - 1].Size, par[i - 1].Size) * Matrix.RotationX(Geometry.DegreeToRadian(-45)) * Matrix.Translation(par[i - 1].pos.X, par[i - 1].pos.Y, par[i - 1].pos.Z);
                    dev.Transform.World = mW;

                    // Nothing is drawn during the first 0.03 seconds of a particle's life.
                    if (par[i - 1].TimeTotal - par[i - 1].Time > 0.03)
                        dev.DrawUserPrimitives(
                            PrimitiveType.TriangleList, 2, v);

                    mW = Matrix.RotationY(Geometry.DegreeToRadian(-225));
                    if (par[i - 1].ori == 1) mW *= Matrix.RotationX(Geometry.DegreeToRadian(-45));
                    mW = mW * Matrix.Scaling(par[i - 1].Size, par[i - 1].Size, par[i - 1].Size) * Matrix.RotationX(Geometry.DegreeToRadian(-45)) * Matrix.Translation(par[i - 1].pos.X, par[i - 1].pos.Y, par[i - 1].pos.Z);
                    dev.Transform.World = mW;

                    if (par[i - 1].TimeTotal - par[i - 1].Time > 0.03)
                        dev.DrawUserPrimitives(
                            PrimitiveType.TriangleList, 2, v);
                    // Blend loses 255 over the full lifetime. With time 3 and blend 180 it starts
                    // at 230 and drops 85 per second, ending near -25.
                    par[i - 1].Blend -= ((255 / par[i - 1].TimeTotal) * (fpslen));
                    par[i - 1].Time -= fpslen;
                    par[i - 1].pos += par[i - 1].vec * fpslen;
                
                }
            }
            finally
            {
                // Restores the blend, depth-write and cull states the rest of the frame expects,
                // even after an exception.
                dev.RenderState.SourceBlend = Blend.SourceAlpha;
                dev.RenderState.DestinationBlend = Blend.DestinationAlpha;
                dev.RenderState.BlendFactor = Color.Black;
                dev.RenderState.AlphaBlendEnable = true;
                dev.RenderState.ZBufferWriteEnable = true;
                dev.RenderState.CullMode = Cull.CounterClockwise;
            }
        }


        /// <summary>
        /// Adds one particle with full life, a Blend of blend+50 and ori 0, unless partquality
        /// rejects it.
        /// </summary>
        public void CreateParticle(float x, float y, float z, Vector3 movemoment, int type, int blend, float time, float size)
        {
            // NextDouble returns values in [0, 1), so partquality 1 keeps every particle, .3 about
            // 30%, and 0 almost none.
            if (rnd.NextDouble() > partquality) { }
            else
            {
                // The index is bumped before the write, so the first particle goes into slot 1.
                // A full array drops the new particle; the slot after the last stays free for
                // renderParticles' shift.
                if (parNum >= par.Length - 2) return;
                try
                {
                    parNum += 1;
                    par[parNum] = new Particle();
                    par[parNum].pos = new Vector3(x, y, z);
                    par[parNum].vec = movemoment;
                    par[parNum].Time = time;
                    par[parNum].TimeTotal = time;
                    par[parNum].Blend = blend + 50;
                    par[parNum].TexNum = type;
                    par[parNum].Size = size;
                    par[parNum].ori = 0;
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Adds a fire emitter. The y argument goes to pos.Z and h to pos.Y, so the emitter sits at
        /// height h.
        /// </summary>
        public void CreateFire(float x, float y, float h, float size, float time, float parlife)
        {
            frNum += 1;
            fr[frNum].pos.X = x;
            fr[frNum].pos.Y = h;
            fr[frNum].pos.Z = y;
            fr[frNum].size = size;
            fr[frNum].timeleft = time;
            fr[frNum].parlife = parlife;
        }

        /// <summary>
        /// Each frame, every fire emits three particles, so the particle count grows with the frame
        /// rate until lifetimes balance it.
        /// </summary>
        public void renderFire()
        {
            for (int i = 1; i <= frNum; i++)
            {
                // Next(-10, 10) excludes 10, so the X and Z speeds range from -1.0 to 0.9 and the
                // upward speed is 8 or 9.
                CreateParticle(fr[i].pos.X, fr[i].pos.Y, fr[i].pos.Z, new Vector3((rnd.Next(-10, 10) / 10f), (float)rnd.Next(8, 10), (float)rnd.Next(-10, 10) / 10f), 3, 180, fr[i].parlife, fr[i].size * 1);
                CreateParticle(fr[i].pos.X, fr[i].pos.Y, fr[i].pos.Z, new Vector3((rnd.Next(-10, 10) / 10f), (float)rnd.Next(8, 10), (float)rnd.Next(-10, 10) / 10f), 4, 180, fr[i].parlife, fr[i].size * 1);

                // Smoke lives three times as long and is twice the size of the flame particles.
                CreateParticle(fr[i].pos.X, fr[i].pos.Y, fr[i].pos.Z, new Vector3((rnd.Next(-10, 10) / 10f), (float)rnd.Next(8, 10), (float)rnd.Next(-10, 10) / 10f), 1, 180, fr[i].parlife * 3, fr[i].size * 2);
            }

        }

        /// <summary>
        /// Renders one frame and updates the frame timer. Particles emitted by renderFire appear in
        /// the same frame because renderParticles runs right after it.
        /// </summary>
        public void render()
        {
            sndr.Cursor = sndr.cursor;
            try
            {
                // 45 degree field of view, aspect from the form size, depth range 1 to 100.
                mP = Matrix.PerspectiveFovLH((float)Geometry.DegreeToRadian(45), (float)sndr.Width / sndr.Height, 1, 100);
            }
            catch (Exception e) { }
            // The fixed camera stands at (-40, 5, 60) looking along -Z at x -40, which is tile
            // column 10.
            mV = Matrix.LookAtLH(new Vector3(-40, 5, 60), new Vector3(-40, 0, 0), new Vector3(0, 1, 0));
            dev.Transform.View = mV;
            dev.Transform.Projection = mP;

            try
            {
                // If clearing or beginning fails, the scene is ended and begun again to recover
                // from a scene left open.
                dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1, 0);
                dev.BeginScene();
            }
            catch (Exception e)
            {
                dev.EndScene();
                dev.BeginScene();
            }
            try
            {
                // Recreates the sprite if needed and ends any Begin left open by an earlier
                // failure.
                if (spr == null) spr = new Microsoft.DirectX.Direct3D.Sprite(dev);
                try
                {
                    spr.End();
                }
                catch { }

                spr.Begin(SpriteFlags.AlphaBlend);
                // Background drawn first, with depth testing still on from the previous frame.
                spr.Draw(bg, new Rectangle(0, 0, 1500, 1500), new Vector3(0, 0, 0), new Vector3(0, 0, 1), Color.White);
                spr.End();


                // Order: 3D tiles, menu sprites, message, fire emission, particles.
                renderTiles();
                renderMenu();
                renderMsg();
                renderFire();
                renderParticles();

                spr.Begin(SpriteFlags.AlphaBlend);
                bigfnt.DrawText(spr, "Blast Point 2", new Rectangle(50, 50, sndr.Width, 100), DrawTextFormat.None, Color.White);
                spr.End();




                // Address prompt, centered, shown while entaddr is set.
                if (entaddr)
                {
                    spr.Begin(SpriteFlags.AlphaBlend);

                    menubigfnt.DrawText(spr, "Enter IP address", new Rectangle(0, sndr.Height / 2,
                        sndr.Width, 100), DrawTextFormat.Center, Color.White);
                    menubigfnt.DrawText(spr, addr + "_", new Rectangle(0, sndr.Height / 2 + 60,
                        sndr.Width, 100), DrawTextFormat.Center, Color.White);

                    spr.End();
                }
            }
            catch (Exception e) { }
            finally
            {
                try
                {
                    // Always ends and presents the frame, even after a drawing exception.
                    dev.EndScene();
                    GC.Collect();
                    dev.Present();
                }
                catch (Exception e) { }
            }
            // Frame length in seconds, used next frame by renderMsg and renderParticles.
            fpslen = DXUtil.Timer(DirectXTimer.GetApplicationTime) - fpsstart;
            fpsstart = DXUtil.Timer(DirectXTimer.GetApplicationTime);

            // About one frame in ten adds 15 to condo. While condo is positive, it and conpos drop
            // by 650 per second, and conpos wraps to 0 below -1500.
            if (new Random().Next(1000) < 100)
                condo += 15;
            if (condo > 0)
            {
                conpos -= (fpslen * 650);
                condo -= (fpslen * 650);
            }
            else condo = 0;

            if (conpos < -1500) conpos = 0;

        }

        /// <summary>
        /// Switches to a game connected to the typed address, or shows an error message when it
        /// does not parse.
        /// </summary>
        internal void Inet()
        {
            Address a;
            System.Net.IPAddress ip;
            // Only a text that parses as an IP address goes ahead.
            if (System.Net.IPAddress.TryParse(addr,out ip))
            {
                a = new Address(ip);
                // The device is disposed before the form takes over with the new address.
                dev.Dispose();
                sndr.addr = a;
                sndr.ingame = true;
            }
            else
            {
                // Restarts the message box for a full five-second cycle.
                msgtext = "Invalid IP address";
                msgtime = 5;
                msgtimetot = 5;
            }
        }

    }
}
