// Stand-in for Microsoft.Xna.Framework.Input: the keyboard and mouse of the game window, from
// its own events and the cursor. A gamepad is a device these machines lack: none is connected
// and nothing on it is pressed.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The Windows Forms key codes of the keys the game reads.
    /// </summary>
    public enum Keys
    {
        Escape = 27,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        A = 65,
        D = 68,
        S = 83,
        W = 87
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public static class Keyboard
    {
        /// <summary>
        /// The keys held down in the game window, kept by its key events.
        /// </summary>
        internal static readonly HashSet<Keys> KeysDown = new HashSet<Keys>();

        public static KeyboardState GetState() { return new KeyboardState(new HashSet<Keys>(KeysDown)); }
    }

    public struct KeyboardState
    {
        private readonly HashSet<Keys> keysDown;

        internal KeyboardState(HashSet<Keys> keysDown) { this.keysDown = keysDown; }

        public bool IsKeyDown(Keys key) { return keysDown.Contains(key); }
    }

    public static class Mouse
    {
        internal static Control Window;

        /// <summary>
        /// The buttons held down in the game window, kept by its mouse events.
        /// </summary>
        internal static MouseButtons Buttons;

        /// <summary>
        /// The cursor in the game window's client area.
        /// </summary>
        public static MouseState GetState()
        {
            Point position = Window.PointToClient(Cursor.Position);
            return new MouseState(position.X, position.Y, (Buttons & MouseButtons.Right) != 0 ? ButtonState.Pressed : ButtonState.Released);
        }

        public static void SetPosition(int x, int y)
        {
            Cursor.Position = Window.PointToScreen(new Point(x, y));
        }
    }

    public struct MouseState
    {
        internal MouseState(int x, int y, ButtonState rightButton) : this()
        {
            X = x;
            Y = y;
            RightButton = rightButton;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public ButtonState RightButton { get; private set; }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
    }

    /// <summary>
    /// The state of a pad that is not connected: nothing pressed, triggers and sticks at rest.
    /// </summary>
    public struct GamePadState
    {
        public bool IsConnected { get { return false; } }
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
    }

    public struct GamePadButtons
    {
        public ButtonState Back { get; private set; }
    }

    public struct GamePadTriggers
    {
        public float Right { get; private set; }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }
}
