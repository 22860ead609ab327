/*
 * Loads tile definitions and models into two Direct3D devices, one drawing a spinning preview of
 * the tile selected in the list and one drawing the map, and keeps a parsed copy of the map text
 * in sync with the editing box. frmMain_Load must point the shared dev field at each device before
 * loading what that device will draw, because meshes, textures and effects belong to the device
 * that created them. Two timers then redraw: tmrPreview every 10 ms on devtp and tmrMap every 300
 * ms on devmp, each first switching dev to its own device. Edits to the text are parsed by Map
 * into tilemap and tilemap2, which the map view reads on its next tick.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace TanksEditor {
    public partial class frmMain : Form {
        /// <summary>
        /// Both effects come from the same file: TShader is created on the tile-preview device and
        /// WShader on the map device, and each is used only with its own device.
        /// </summary>
        public Effect WShader;
        public Effect TShader;
        public Matrix mW;
        public Matrix mV;
        public Matrix mP;
        /// <summary>
        /// Raw lines of the last file read by LoadMap, kept so the open button can copy them into
        /// the text box.
        /// </summary>
        string[] ss;
        /// <summary>
        /// Second copy of the tile meshes, textures and materials, loaded on devmp for the map
        /// view; the arrays below hold the devtp copy used by the tile preview. Index i in all of
        /// them is the tile's record number in tiles.ini.
        /// </summary>
        public Mesh[] tileMesh2;
        public Texture[][] tileTex2;
        public Material[][] tileMat2;
        public Mesh[] tileMesh;
        public Texture[][] tileTex;
        public Material[][] tileMat;
        /// <summary>
        /// Map character of each tile; tileID and tileID2 search it to turn a map cell into a tile
        /// index.
        /// </summary>
        public string[] tileChar;
        public string[] tileName;
        /// <summary>
        /// Two map layers indexed [x][y] with x in 1..tilemapW and y in 1..tilemapH; index 0 in
        /// each dimension is allocated but left null.
        /// </summary>
        public string[][] tilemap;
        public string[][] tilemap2;
        public int tilemapW;
        public int tilemapH;

        /// <summary>
        /// Texture file names read from alpha.ini; LoadMesh reads this list, so it must be filled
        /// before any mesh is loaded.
        /// </summary>
        public string[] alphatexs;

        public void LoadCFG() {
            alphatexs = File.ReadAllLines(Application.StartupPath + "\\data\\alpha.ini");
        }
        /// <summary>
        /// Loads an .x mesh and fills the caller's material and texture arrays, one entry per
        /// subset. Each texture gets a one-byte private-data flag under a fixed GUID: 0 normally, 1
        /// when its file name equals a line of alphatexs. renderMesh reads that byte to switch
        /// alpha blending per subset. Textures are read from the Textures folder under the startup
        /// path, whatever folder the mesh came from.
        /// </summary>
        public Mesh LoadMesh(Device device, string file, ref Material[] meshMaterials, ref Texture[] meshTextures) {
            ExtendedMaterial[] materials = null;
            byte[] val=new byte[1];
            byte[] val2 = new byte[1];
            val[0] = (0);
            val2[0] = (1);
            Mesh mesh = Mesh.FromFile(file, MeshFlags.Managed, device,out materials);
            if (materials != null && materials.Length > 0) {
                meshMaterials = new Material[materials.Length];
                meshTextures = new Texture[materials.Length];
                for (int i = 0; i < materials.Length; i++) {
                    meshMaterials[i] = materials[i].Material3D;
                    // Subsets with no texture file keep a null texture entry.
                    if ((materials[i].TextureFilename != null) && (materials[i].TextureFilename != string.Empty)) {
                        meshTextures[i] = TextureLoader.FromFile(device, Application.StartupPath+"\\Textures\\"+materials[i].TextureFilename);
                        meshTextures[i].GenerateMipSubLevels();
                        meshTextures[i].SetPrivateData(new System.Guid(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1), val);
                        foreach (string alpha in alphatexs) if (materials[i].TextureFilename == alpha) meshTextures[i].SetPrivateData(new System.Guid(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1), val2);
                    }
                }
            }
            // Material is a struct, so these indexed assignments change the array elements in
            // place, replacing the file's colours with white.
            for (int i = 0; i < meshMaterials.GetLength(0); i++) {
                meshMaterials[i].Diffuse = System.Drawing.Color.White;
                meshMaterials[i].Ambient = System.Drawing.Color.White;
                meshMaterials[i].Emissive = System.Drawing.Color.White;
            }
            mesh.ComputeNormals();
            return mesh;
        }
        public void LoadMap(string datafile) {
            ss = File.ReadAllLines(datafile);
            tilemapW = int.Parse(ss[0]);
            tilemapH = int.Parse(ss[1]);
            tilemap = new string[tilemapW+1][];
            for (int i = 0; i <= tilemapW; i++) tilemap[i] = new string[tilemapH+1];
            for (int i = 1; i <= tilemapH; i++) {
                for (int j = 1; j <= tilemapW; j++) {
                    tilemap[j][i] = ss[i+1].Substring(j-1,1);
                }
            }
            tilemap2 = new string[tilemapW+1][];
            for (int i = 0; i <= tilemapW; i++) tilemap2[i] = new string[tilemapH+1];
            for (int i = 1; i <= tilemapH; i++) {
                for (int j = 1; j <= tilemapW; j++) {
                    tilemap2[j][i] = ss[tilemapH+i+1].Substring(j-1,1);
                }
            }
            respCnt = int.Parse(ss[tilemapH+tilemapH+2]);
            // Spawns are stored from index 1, so the 100-slot arrays hold at most 99.
            for (int i = 1; i <= respCnt; i++) {
                respX[i] = int.Parse(ss[tilemapH+tilemapH+3+(i-1)*2]);
                respY[i] = int.Parse(ss[tilemapH+tilemapH+4+(i-1)*2]);
            }
        }
        /// <summary>
        /// Same parse as LoadMap, run over lines already in memory with every exception swallowed,
        /// because it runs on each edit of the text box while the text may be half typed. Parsing
        /// stops at the first failure, and fields assigned before it keep their new values.
        /// </summary>
        public void Map(string[] ss) {
            try {
                tilemapW = int.Parse(ss[0]);
                tilemapH = int.Parse(ss[1]);
                tilemap = new string[tilemapW + 1][];
                for (int i = 0; i <= tilemapW; i++) tilemap[i] = new string[tilemapH + 1];
                for (int i = 1; i <= tilemapH; i++) {
                    for (int j = 1; j <= tilemapW; j++) {
                        tilemap[j][i] = ss[i + 1].Substring(j - 1, 1);
                    }
                }
                tilemap2 = new string[tilemapW + 1][];
                for (int i = 0; i <= tilemapW; i++) tilemap2[i] = new string[tilemapH + 1];
                for (int i = 1; i <= tilemapH; i++) {
                    for (int j = 1; j <= tilemapW; j++) {
                        tilemap2[j][i] = ss[tilemapH + i + 1].Substring(j - 1, 1);
                    }
                }
                respCnt = int.Parse(ss[tilemapH + tilemapH + 2]);
                for (int i = 1; i <= respCnt; i++) {
                    respX[i] = int.Parse(ss[tilemapH + tilemapH + 3 + (i - 1) * 2]);
                    respY[i] = int.Parse(ss[tilemapH + tilemapH + 4 + (i - 1) * 2]);
                }
            } catch { 
            }
        }
        /// <summary>
        /// dev is the device that the load and render methods use; devtp draws into tilepreview and
        /// devmp into mappreview.
        /// </summary>
        public Device dev = null;
        public Device devtp = null;
        public Device devmp = null;
        /// <summary>
        /// Reads tiles.ini as five-line records: map character, model name under Models\Tiles
        /// without .x, collision ("none" or "full"), next-tile text, and a flag line. The count is
        /// lines/5 rounded down, so 12 lines give 2 tiles and the last two lines are ignored. If a
        /// record's model fails to load, the catch skips the rest of that record, leaving its
        /// property fields at their defaults.
        /// </summary>
        public void LoadTiles(string datafile) {
            string[] ss = File.ReadAllLines(datafile);
            tileMesh = new Mesh[(ss.Length / 5)];
            tileTex = new Texture[(ss.Length / 5)][];
            tileMat = new Material[(ss.Length / 5)][];
            tileChar = new string[(ss.Length / 5)];
            for (int i = 0; i < (ss.Length / 5); i++) {
                try {
                    tileChar[i] = ss[i * 5].Substring(0, 1);
                    tileMesh[i] = LoadMesh(dev, Application.StartupPath + "\\Models\\Tiles\\" + ss[i * 5 + 1] + ".x", ref tileMat[i], ref tileTex[i]);
                    if (ss[i * 5 + 2] == "none") tilephys[i] = 0;
                    if (ss[i * 5 + 2] == "full") tilephys[i] = 1;
                    // Flags are matched as substrings, so one flag line can set several of them.
                    tilecrush[i] = false; if (ss[i * 5 + 4].Contains("crush")) tilecrush[i] = true;
                    tileshaded[i] = false; if (ss[i * 5 + 4].Contains("shader")) tileshaded[i] = true;
                    tileexpl[i] = false; if (ss[i * 5 + 4].Contains("explosive")) tileexpl[i] = true;
                    tilebexpl[i] = false; if (ss[i * 5 + 4].Contains("bexpl")) tilebexpl[i] = true;
                    tilerpr[i] = false; if (ss[i * 5 + 4].Contains("repairer")) tilerpr[i] = true;
                    tilenext[i] = ss[i * 5 + 3];
                } catch (Exception e) {
                }
            }
        }
        /// <summary>
        /// Loads the same records' models again on dev, which frmMain_Load has switched to devmp,
        /// filling the set the map view draws; tileChar is rewritten from the same lines.
        /// </summary>
        public void LoadTiles2(string datafile) {
            string[] ss = File.ReadAllLines(datafile);
            tileMesh2 = new Mesh[(ss.Length / 5)];
            tileTex2 = new Texture[(ss.Length / 5)][];
            tileMat2 = new Material[(ss.Length / 5)][];

            for (int i = 0; i < (ss.Length / 5); i++) {
                try {
                    tileChar[i] = ss[i * 5].Substring(0, 1);
                    tileMesh2[i] = LoadMesh(dev, Application.StartupPath + "\\Models\\Tiles\\" + ss[i * 5 + 1] + ".x", ref tileMat2[i], ref tileTex2[i]);
                } catch (Exception e) {
                }
            }
        }
        public float ang = 0.0f;
        Vector4 light = new Vector4();
        /// <summary>
        /// Preview rotation about Y; it grows 0.01 per preview tick while tileadd is true, and the
        /// mouse entering tilepreview clears tileadd while leaving sets it again.
        /// </summary>
        float tilerot = 0.0f;
        bool tileadd = true;
        public int respCnt = 0;
        public int[] respX = new int[100];
        public int[] respY = new int[100];
        public int[] tilephys = new int[100];
        public string[] tilenext = new string[100];
        public bool[] tilecrush = new bool[100];
        public bool[] tileshaded = new bool[100];
        public bool[] tileexpl = new bool[100];
        public bool[] tilebexpl = new bool[100];
        public bool[] tilerpr = new bool[100];
        public frmMain() {
            InitializeComponent();
        }
        /// <summary>
        /// Creates both devices with the same present parameters (windowed, discard swap, 16-bit
        /// depth buffer). Loading order matters: the alpha list comes first because LoadMesh reads
        /// it, then the preview set and TShader on devtp, then WShader and the map set on devmp.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e) {
            PresentParameters tsHolder = new PresentParameters();

            tsHolder.Windowed = true;
            tsHolder.SwapEffect = SwapEffect.Discard;
            tsHolder.AutoDepthStencilFormat = DepthFormat.D16;
            tsHolder.EnableAutoDepthStencil = true;

            int adapterOrdinal = Manager.Adapters.Default.Adapter;
            CreateFlags flags = CreateFlags.HardwareVertexProcessing;

            devtp = new Device(adapterOrdinal, DeviceType.Hardware, tilepreview, flags, tsHolder);
            devmp = new Device(adapterOrdinal, DeviceType.Hardware, mappreview, flags, tsHolder);

            dev = devtp;
            LoadCFG();
            LoadTiles(Application.StartupPath + "\\data\\tiles.ini");
            tileName = File.ReadAllLines(Application.StartupPath + "\\data\\tilename.ini");
            TShader = Effect.FromFile(dev, Application.StartupPath + "\\diff.fx", null, ShaderFlags.None, null);
            TShader.Technique = "Diffuse2";
            dev = devmp;
            WShader = Effect.FromFile(dev, Application.StartupPath + "\\diff.fx", null, ShaderFlags.None, null);
            WShader.Technique = "Diffuse2";
            LoadTiles2(Application.StartupPath + "\\data\\tiles.ini");
            // Row i pairs line i of tilename.ini with tileChar[i], so the list index is the tile
            // index the preview draws.
            for (int i = 0; i < tileName.Length; i++) {
                lstTiles.Items.Add("[" + tileChar[i] + "] " + tileName[i]);
            }
                LoadMap(Application.StartupPath + "\\maps\\demo.txt");
        }

        /// <summary>
        /// Held-arrow flags, set by KeyDown, cleared by KeyUp and read by updateCamera on each map
        /// tick.
        /// </summary>
        private bool l, r, u, d;
        private GroupBox grpTiles;
        private GroupBox grpView;
        private GroupBox grpTileView;
        private Panel tilepreview;
        private ListBox lstTiles;
        public float camx = -20.0f;
        public float camy = 0.0f;
        public float camz = 35.0f;
        private System.Windows.Forms.Timer tmrPreview;
        private Button button1;
        private Button button2;
        private OpenFileDialog dlgOpen;
        private SaveFileDialog dlgSave;
        private GroupBox groupBox1;
        private TextBox txt;
        private Panel mappreview;
        private System.Windows.Forms.Timer tmrMap;
        private TextBox textBox1;

        /// <summary>
        /// Pushes the same world composition as the fixed-function path (a -90° turn about X, then
        /// mW) plus mV and mP into the effect. Begin returns the technique's pass count, and the
        /// loop runs once for each pass.
        /// </summary>
        public void renderMeshShader(ref Mesh mesh, Texture[] tex, Material[] mat, Effect shader) {
            int pass = 1;
            shader.SetValue("World", Matrix.RotationX(-1.5707964f) * mW);
            shader.SetValue("View", mV);
            shader.SetValue("Projection", mP);
            pass = shader.Begin(FX.None);
            for (int i = 0; i < pass; i++) {
                shader.BeginPass(0);
                renderMesh(ref mesh, tex, mat);
                shader.EndPass();
            }
            shader.End();
        }
        /// <summary>
        /// Draws each subset with its material and texture, enabling alpha blending when the
        /// texture's private-data byte from LoadMesh is 1. A missing texture throws inside the
        /// inner try, so that subset still draws, keeping the alpha-blend state from before; a
        /// failure outside it, such as a null material array, ends the draw for this mesh.
        /// </summary>
        public void renderMesh(ref Mesh mesh, Texture[] tex, Material[] mat) {
            try {
                for (int i = 0; i < mat.Length; i++) {
                    dev.Material = mat[i];
                    try {
                        dev.SetTexture(0, tex[i]); dev.RenderState.AlphaBlendEnable = (tex[i].GetPrivateData(new System.Guid(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1))[0] == 1.0) ? true : false;
                    } catch (Exception e) {
                    }
                    mesh.DrawSubset(i);
                }
            } catch (Exception e) {
            }
        }

        /// <summary>
        /// Linear search from cell character to tile index; -1 means no tile uses that character,
        /// and renderTiles skips the cell. tileID2 does the same for layer two.
        /// </summary>
        public int tileID(int x, int y) {
            string tile = tilemap[x][y];
            for (int i = 0; i < tileChar.Length; i++) {
                try {
                    if (tileChar[i] == tile) return i;
                } catch (Exception e) {
                }
            }
            return -1;
        }
        public int tileID2(int x, int y) {
            string tile = tilemap2[x][y];
            for (int i = 0; i < tileChar.Length; i++) {
                try {
                    if (tileChar[i] == tile) return i;
                } catch (Exception e) {
                }
            }
            return -1;
        }
        /// <summary>
        /// Culls against a box around the camera in x and z, ignoring y. With camx=-20 and camz=35,
        /// x must lie in -50..10 and z in -35..32, so cell (i, j) at x=-4i, z=4j shows for i up to
        /// 12 and j up to 8.
        /// </summary>
        public bool onScreen(float x, float y, float z) {
            if (x - camx < -30.0f) return false;
            if (x - camx > 30.0f) return false;
            if (z - camz < -70.0f) return false;
            if (z - camz > -3.0f) return false;
            return true;
        }
        public void renderMeshSS(ref Mesh mesh, Texture[] tex, Material[] mat, int subset) {
            dev.Material = mat[subset];
            dev.SetTexture(0, tex[subset]);
            mesh.DrawSubset(subset);
        }
        /// <summary>
        /// Draws layer one over the whole grid, then layer two over it. Cell (i, j) sits at x=-4i,
        /// z=4j, one cell per 4 units. Both the device world transform and mW are set, so either
        /// draw path places the mesh the same way; tiles flagged "shader" go through WShader. A
        /// failing cell is skipped by its catch.
        /// </summary>
        public void renderTiles() {
            int tid = 0;
            for (int j = 1; j <= tilemapH; j++) {
                for (int i = 1; i <= tilemapW; i++) {
                    tid = tileID(i, j);
                    if (!(!onScreen(-(i * 4.0f), 0.0f, (j) * 4.0f) || tid == -1)) {
                        try {
                            mW = Matrix.Translation(-(i * 4.0f), 0.0f, (j) * 4.0f);
                            dev.Transform.World = Matrix.RotationX(-1.5707964f) * mW;
                            if (!tileshaded[tid])
                                renderMesh(ref tileMesh2[tid], tileTex2[tid], tileMat2[tid]);
                            if (tileshaded[tid]) {
                                renderMeshShader(ref tileMesh2[tid], tileTex2[tid], tileMat2[tid], WShader);
                            }
                        } catch (Exception e) {
                        }
                    }
                }
            }
            for (int j = 1; j <= tilemapH; j++) {
                for (int i = 1; i <= tilemapW; i++) {
                    tid = tileID2(i, j);
                    if (!(!onScreen(-(i * 4.0f), 0.0f, (j) * 4.0f) || tid == -1)) {
                        try {
                            mW = Matrix.Translation(-(i * 4.0f), 0.0f, (j) * 4.0f);
                            dev.Transform.World = Matrix.RotationX(-1.5707964f) * mW;
                            if (!tileshaded[tid])
                                renderMesh(ref tileMesh2[tid], tileTex2[tid], tileMat2[tid]);
                            if (tileshaded[tid]) {
                                renderMeshShader(ref tileMesh2[tid], tileTex2[tid], tileMat2[tid], WShader);
                            }
                        } catch (Exception e) {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Redraws the selected tile on devtp from a fixed camera. With no selection the index is
        /// -1 and the indexed access throws, so the frame is cleared and presented empty. The
        /// aspect ratio comes from the form's size.
        /// </summary>
        private void tmrPreview_Tick(object sender, EventArgs e) {
            dev = devtp;
            dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, tilepreview.BackColor, 1.0f, 0);
            try {
                mP = Matrix.PerspectiveFovLH((float)Math.PI / 4,
                    (float)this.Width /
                    this.Height, 1.0f, 100.00f);
            } catch (Exception) { }
            mV = Matrix.LookAtLH(new Vector3(0.0f, 13.0f, 15.0f),
                    new Vector3(0.0f, 2.0f, 0.0f), new Vector3(0.0f, 1.0f, 0.0f));
            dev.Transform.View = mV;
            dev.Transform.Projection = mP;
            dev.BeginScene();
            mW = Matrix.RotationY(tilerot);
            int t = lstTiles.SelectedIndex;
            try {
                renderMeshShader(ref tileMesh[t], tileTex[t], tileMat[t], TShader);
            } catch (Exception ee) { }
            dev.EndScene();
            dev.Present();
            if (tileadd)
                tilerot += 0.01f;
        }

        private void lstTiles_SelectedIndexChanged(object sender, EventArgs e) {

        }

        private void tilepreview_MouseEnter(object sender, EventArgs e) {
            tileadd = false;
        }

        private void tilepreview_MouseLeave(object sender, EventArgs e) {
            tileadd = true;
        }

        /// <summary>
        /// LoadMap exceptions are not caught here. Assigning txt.Lines raises TextChanged, so Map
        /// parses the same lines again.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            if (MessageBox.Show("All non-saved changes will be lost", "Opening map", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                if (dlgOpen.ShowDialog() == DialogResult.OK) {
                    LoadMap(dlgOpen.FileName);
                    txt.Lines = ss;
                }
            }
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e) {
            Application.Exit();
        }
        /// <summary>
        /// Moves the map camera 3.5 units per tick for each held arrow, about 11.7 units a second
        /// at the 300 ms interval; opposite keys cancel. camy becomes 30 here, so the first map
        /// frame uses its starting value of 0.
        /// </summary>
        public void updateCamera() {
            camy = 30.0f;
            if (l) camx += 3.5f;
            if (r) camx -= 3.5f;
            if (u) camz -= 3.5f;
            if (d) camz += 3.5f;

        }
        /// <summary>
        /// Draws with the camera at (camx, camy, camz) looking 25 units further along -z at ground
        /// level, and applies movement only after Present, so a key press shows on the next tick.
        /// </summary>
        private void tmrMap_Tick(object sender, EventArgs e) {
            dev = devmp;
            dev.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.Black, 1.0f, 0);
            try {
                mP = Matrix.PerspectiveFovLH((float)Math.PI / 4,
                    (float)mappreview.Width /
                    mappreview.Height, 1.0f, 100.00f);
            } catch (Exception e2) { }
            mV = Matrix.LookAtLH(new Vector3(camx, camy, camz),
                    new Vector3(camx, 0.0f, camz-25.0f), new Vector3(0.0f, 1.0f, 0.0f));
            dev.Transform.View = mV;
            dev.Transform.Projection = mP;
            dev.BeginScene();
            int t = lstTiles.SelectedIndex;
            mW = Matrix.Identity;
            try {
                renderTiles();
            } catch (Exception ee) { }
            dev.EndScene();
            dev.Present();
            updateCamera();
        }

        /// <summary>
        /// textBox1 shares these key handlers, so the arrows steer the camera while that box has
        /// focus.
        /// </summary>
        private void frmMain_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Left) l = true;
            if (e.KeyCode == Keys.Right) r = true;
            if (e.KeyCode == Keys.Up) u = true;
            if (e.KeyCode == Keys.Down) d = true;
        }

        private void frmMain_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Left) l = false;
            if (e.KeyCode == Keys.Right) r = false;
            if (e.KeyCode == Keys.Up) u = false;
            if (e.KeyCode == Keys.Down) d = false;
        }

        private void txt_TextChanged(object sender, EventArgs e) {
            Map(txt.Lines);
        }

        /// <summary>
        /// Saves the text box contents as they stand, not the parsed arrays.
        /// </summary>
        private void button2_Click(object sender, EventArgs e) {
            if (dlgSave.ShowDialog() == DialogResult.OK) {
                File.WriteAllLines(dlgSave.FileName, txt.Lines);
            }
        }
    }
}
