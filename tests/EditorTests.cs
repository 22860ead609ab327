/*
 * Drives the map editor's form on the shared UI thread and checks the map fields it fills in. Each
 * test opens a fresh editor with Open, acts through its real controls by setting text, clicking
 * buttons or invoking protected and private handlers with Raise, and reads results from public
 * fields or through Private. Modal dialogs are answered by Answer, whose timer has to be running
 * before the click that opens them. Every test ends by hiding its editor.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Editor = TanksEditor.frmMain;

namespace Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Polls until tileName is set, which the tests take as the end of the editor's loading;
        /// WaitFor throws a TimeoutException after its default 20 seconds.
        /// </summary>
        private static Editor Open()
        {
            // Shown at once, as Application.Run shows it: its timers need what Load makes.
            Editor editor = Ui.Run(() =>
            {
                Editor made = new Editor();
                made.Show();
                return made;
            });
            editor.WaitFor(() => editor.tileName != null);
            return editor;
        }

        /// <summary>
        /// Searches nested containers too and takes the first match; a name that matches nothing
        /// throws IndexOutOfRangeException instead of returning null.
        /// </summary>
        private static T Find<T>(Editor editor, string name) where T : Control
        {
            return (T)editor.Controls.Find(name, true)[0];
        }

        private static object Private(object owner, string field)
        {
            return owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Invokes a non-public method by name, so protected overrides and private event handlers
        /// fire without real input. A one-parameter method such as OnMouseEnter gets only the event
        /// args; a two-parameter handler such as tmrPreview_Tick gets the owner as sender, then the
        /// args.
        /// </summary>
        private static void Raise(object owner, string method, EventArgs e)
        {
            MethodInfo handler = owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            handler.Invoke(owner, handler.GetParameters().Length == 1 ? new object[] { e } : new object[] { owner, e });
        }

        /// <summary>Clicks, in the next dialogs that open on the editor's thread, the buttons named, one each.</summary>
        private static void Answer(Editor editor, params string[] buttons)
        {
            int next = 0;
            // The timer ticks on the editor's UI thread and keeps ticking inside a modal dialog's
            // own message loop, so it must start before the click, which returns only once its
            // dialogs close. next counts the buttons already pressed.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    // Forms still lacking the wanted button are passed over and tried again on a
                    // later tick; once every name is used, ticks do nothing.
                    if (form == editor || !form.Visible || next >= buttons.Length) continue;
                    Button button = Button(form, buttons[next]);
                    if (button == null) continue;
                    next++;
                    button.PerformClick();
                    // One click per tick: with Answer(editor, "Yes", "Open") the first tick that
                    // finds Yes presses it, and Open waits for the following dialog.
                    break;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Depth-first search for a button whose text, with mnemonic ampersands removed, equals
        /// text, so "&amp;Save" matches "Save"; null when there is none.
        /// </summary>
        private static Button Button(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is Button && control.Text.Replace("&", "") == text) return (Button)control;
                Button inside = Button(control, text);
                if (inside != null) return inside;
            }
            return null;
        }

        [Fact]
        public void StartListsTheTilesAndLoadsTheDemoMap()
        {
            // Started from another folder, the editor still reads its files beside the exe.
            Ui.Run(() => Environment.CurrentDirectory = Path.GetTempPath());
            Editor editor;
            // The directory is put back even if Open times out, since the other tests reach
            // maps/menu.map and saved.map by relative paths.
            try { editor = Open(); }
            finally { Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory; }
            editor.Run(() =>
            {
                ListBox tiles = Find<ListBox>(editor, "lstTiles");
                Assert.Equal(6, tiles.Items.Count);
                Assert.Equal("[.] Ground", tiles.Items[0]);
                Assert.Equal("[x] Barrel", tiles.Items[3]);
                Assert.Equal(20, editor.tilemapW);
                Assert.Equal(4, editor.respCnt);
                editor.Hide();
            });
        }

        [Fact]
        public void TilePreviewSpinsAndPausesUnderTheMouse()
        {
            Editor editor = Open();
            Panel preview = editor.Run(() => Find<Panel>(editor, "tilepreview"));
            editor.Run(() => Find<ListBox>(editor, "lstTiles").SelectedIndex = 1);
            // The first wait shows the angle grows while the mouse is away; 300 ms with no change
            // after OnMouseEnter then shows the spin is paused.
            float start = editor.Run(() => (float)Private(editor, "tilerot"));
            editor.WaitFor(() => (float)Private(editor, "tilerot") > start);
            editor.Run(() => Raise(preview, "OnMouseEnter", EventArgs.Empty));
            float paused = editor.Run(() => (float)Private(editor, "tilerot"));
            Thread.Sleep(300);
            Assert.Equal(paused, editor.Run(() => (float)Private(editor, "tilerot")));
            editor.Run(() => Raise(preview, "OnMouseLeave", EventArgs.Empty));
            editor.WaitFor(() => (float)Private(editor, "tilerot") > paused);
            editor.Run(() => editor.Hide());
        }

        [Fact]
        public void EveryChangeOfTheTextReReadsTheMap()
        {
            Editor editor = Open();
            editor.Run(() =>
            {
                TextBox text = Find<TextBox>(editor, "txt");
                // Assigning Text raises TextChanged at once on this thread, so each assertion sees
                // the map re-read from the text just set.
                text.Text = File.ReadAllText("maps/menu.map");
                Assert.Equal(15, editor.tilemapH);
                Assert.Equal(2, editor.respCnt);
                Assert.Equal(".", editor.tilemap[1][1]);
                // Replacing menu.map with a small inline map checks that the fields follow the new
                // text: b is expected in tilemap and * in tilemap2, both at [2][1], and respX[1]
                // is 2.
                text.Text = "2\r\n1\r\n#b\r\n0*\r\n1\r\n2\r\n1";
                Assert.Equal("b", editor.tilemap[2][1]);
                Assert.Equal("*", editor.tilemap2[2][1]);
                Assert.Equal(2, editor.respX[1]);
                editor.Hide();
            });
        }

        [Fact]
        public void OpenMapShowsTheFileAndSaveMapWritesTheText()
        {
            // A full path, as the save dialog gets it; a file left from an earlier run is removed
            // so the final check proves this run wrote it.
            string saved = Path.GetFullPath("saved.map");
            File.Delete(saved);
            Editor editor = Open();
            editor.Run(() =>
            {
                ((OpenFileDialog)Private(editor, "dlgOpen")).FileName = Path.GetFullPath("maps/menu.map");
                // The first dialog is answered Yes and the second Open.
                Answer(editor, "Yes", "Open");
                Find<Button>(editor, "button1").PerformClick();
                Assert.Equal(File.ReadAllLines("maps/menu.map"), Find<TextBox>(editor, "txt").Lines);
                Assert.Equal(15, editor.tilemapH);

                Find<TextBox>(editor, "txt").Text = "1\r\n1\r\nb\r\n0\r\n0";
                ((SaveFileDialog)Private(editor, "dlgSave")).FileName = saved;
                Answer(editor, "Save");
                Find<Button>(editor, "button2").PerformClick();
                editor.Hide();
            });
            Assert.Equal(new[] { "1", "1", "b", "0", "0" }, File.ReadAllLines(saved));
            File.Delete(saved);
        }

        [Fact]
        public void ArrowKeysInTheCameraBoxMoveTheMapCamera()
        {
            Editor editor = Open();
            TextBox camera = editor.Run(() => Find<TextBox>(editor, "textBox1"));
            float x = editor.Run(() => editor.camx);
            editor.Run(() => Raise(camera, "OnKeyDown", new KeyEventArgs(Keys.Left)));
            // camx must grow by at least 3.5 while Left is held; after OnKeyUp, 700 ms with no
            // change shows the movement stops with the key.
            editor.WaitFor(() => editor.camx >= x + 3.5f);
            editor.Run(() => Raise(camera, "OnKeyUp", new KeyEventArgs(Keys.Left)));
            float stopped = editor.Run(() => editor.camx);
            Thread.Sleep(700);
            Assert.Equal(stopped, editor.Run(() => editor.camx));
            editor.Run(() => editor.Hide());
        }

        [Fact]
        public void PreviewsKeepTheirAspectRatio()
        {
            Editor editor = Open();
            editor.Run(() =>
            {
                // The timer handlers run directly so each builds its projection now; M22 over M11
                // of a perspective matrix equals its aspect ratio, so mP first matches the
                // editor's size, then the map preview panel's.
                Raise(editor, "tmrPreview_Tick", EventArgs.Empty);
                Assert.Equal((float)editor.Width / editor.Height, editor.mP.M22 / editor.mP.M11, 3);
                Raise(editor, "tmrMap_Tick", EventArgs.Empty);
                Panel map = Find<Panel>(editor, "mappreview");
                Assert.Equal((float)map.Width / map.Height, editor.mP.M22 / editor.mP.M11, 3);
                editor.Hide();
            });
        }
    }
}
