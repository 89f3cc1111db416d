// A stand-in for the Unity engine's input system: the keys and the mouse button that the host holds.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private bool held;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        /// <summary>
        /// Holds or lets go of the button from the next frame on.
        /// </summary>
        public void SetPressed(bool pressed)
        {
            held = pressed;
        }

        internal void Update()
        {
            wasPressedThisFrame = held && !isPressed;
            isPressed = held;
        }
    }

    public class KeyControl : ButtonControl
    {
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();

        internal void Update()
        {
            wKey.Update();
            aKey.Update();
            sKey.Update();
            dKey.Update();
            eKey.Update();
        }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();

        internal void Update()
        {
            leftButton.Update();
        }
    }
}
