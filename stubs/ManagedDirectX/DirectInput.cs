// Stand-in for Managed DirectX's DirectInput: a keyboard or mouse device that listens to the
// key and mouse events of the control it is bound to.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public static class SystemGuid
    {
        public static readonly Guid Keyboard = new Guid("0b1d5e20-7a61-4a3b-9d2c-6b9e0c4f1a01");
        public static readonly Guid Mouse = new Guid("0b1d5e20-7a61-4a3b-9d2c-6b9e0c4f1a02");
    }

    [Flags]
    public enum CooperativeLevelFlags { Exclusive = 1, NonExclusive = 2, Foreground = 4, Background = 8 }

    public enum Key
    {
        LeftArrow = Keys.Left, RightArrow = Keys.Right, UpArrow = Keys.Up, DownArrow = Keys.Down,
        W = Keys.W, A = Keys.A, S = Keys.S, D = Keys.D, Q = Keys.Q, E = Keys.E, P = Keys.P,
        /// <summary>
        /// Both shift keys map to ShiftKey, so either one reads as held when either is down, unlike
        /// DirectInput, which tells them apart.
        /// </summary>
        Delete = Keys.Delete, PageDown = Keys.PageDown, LeftShift = Keys.ShiftKey, RightShift = Keys.ShiftKey
    }

    public struct KeyboardState
    {
        private readonly HashSet<Keys> held;

        internal KeyboardState(HashSet<Keys> held) { this.held = held; }

        public bool this[Key key] { get { return held.Contains((Keys)key); } }
    }

    public struct MouseState
    {
        private readonly byte[] buttons;

        internal MouseState(int x, int y, int z, byte[] buttons)
        {
            X = x;
            Y = y;
            Z = z;
            this.buttons = buttons;
        }

        public int X { get; }
        public int Y { get; }
        public int Z { get; }

        public byte[] GetMouseButtons() { return buttons; }
    }

    public class Device : IDisposable
    {
        private readonly HashSet<Keys> held = new HashSet<Keys>();
        private readonly byte[] buttons = new byte[8];
        private Control control;
        private Point last;
        private bool seen;
        private int dx, dy, dz;

        /// <summary>
        /// The device kind is ignored: keyboard and mouse devices alike track keys and the mouse
        /// once SetCooperativeLevel binds them to a control. DirectInput makes a device of the kind
        /// asked for.
        /// </summary>
        public Device(Guid deviceGuid) { }

        public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
        {
            control = parent;
            parent.KeyDown += (s, e) => { lock (held) held.Add(e.KeyCode); };
            parent.KeyUp += (s, e) => { lock (held) held.Remove(e.KeyCode); };
            parent.MouseMove += OnMouseMove;
            parent.MouseDown += (s, e) => SetButton(e.Button, 0x80);
            parent.MouseUp += (s, e) => SetButton(e.Button, 0);
            parent.MouseWheel += (s, e) => { lock (buttons) dz += e.Delta; };
        }

        private void SetButton(MouseButtons button, byte state)
        {
            int i = button == MouseButtons.Left ? 0 : button == MouseButtons.Right ? 1 : button == MouseButtons.Middle ? 2 : -1;
            if (i >= 0) lock (buttons) buttons[i] = state;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point p = control.PointToScreen(e.Location);
            // The game puts the cursor back on the window's centre every frame: that jump is
            // not the user's motion.
            Point centre = new Point(control.Left + control.Width / 2, control.Top + control.Height / 2);
            lock (buttons)
            {
                if (seen && p != centre)
                {
                    dx += p.X - last.X;
                    dy += p.Y - last.Y;
                }
                last = p;
                seen = true;
            }
        }

        public void Acquire() { }

        public KeyboardState GetCurrentKeyboardState()
        {
            lock (held) return new KeyboardState(new HashSet<Keys>(held));
        }

        /// <summary>The motion since the last read, and the buttons held now.</summary>
        public MouseState CurrentMouseState
        {
            get
            {
                lock (buttons)
                {
                    MouseState state = new MouseState(dx, dy, dz, (byte[])buttons.Clone());
                    dx = dy = dz = 0;
                    return state;
                }
            }
        }

        public void Dispose() { }
    }
}
