/*
 * Test helpers that act on a control the way the window system would. Mouse input is packed into
 * Win32 messages and handed to the protected WndProc. Painting calls the protected OnPaint on an
 * offscreen bitmap, so no visible window is needed. Private fields are read by reflection,
 * searching up through the base classes. Parallel test runs are turned off for the whole assembly
 * because the tests share the cursor position, registry settings and static screen orientation.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives controls as the window system does: mouse messages through WndProc, paints through
    /// OnPaint, and private members by reflection.
    /// </summary>
    static class Drive
    {
        /// <summary>
        /// Win32 message codes for mouse move, left button down, left button up and right button
        /// up.
        /// </summary>
        public const int Move = 0x200, LeftDown = 0x201, LeftUp = 0x202, RightUp = 0x205;

        public static void Mouse(Control control, int msg, int x, int y)
        {
            // Move and left-down carry the left-button flag in wParam, so a move counts as a drag.
            // Both releases carry no button flags.
            int buttons = msg == Move || msg == LeftDown ? 1 : 0;
            // lParam packs Y into the high word and X into the low word, so the point (5, 9)
            // becomes 0x90005. Reading control.Handle creates the window handle if it does not
            // exist yet.
            Call(control, "WndProc", Message.Create(control.Handle, msg, (IntPtr)buttons, (IntPtr)((y << 16) | (x & 0xFFFF))));
        }

        /// <summary>
        /// A left press and release in the middle of the control.
        /// </summary>
        public static void Click(Control control)
        {
            Mouse(control, LeftDown, control.Width / 2, control.Height / 2);
            Mouse(control, LeftUp, control.Width / 2, control.Height / 2);
        }

        /// <summary>
        /// Paints the control at its current size onto a fresh bitmap and returns the result, with
        /// the Graphics already disposed.
        /// </summary>
        public static Bitmap Paint(Control control)
        {
            Bitmap picture = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(picture))
            {
                Call(control, "OnPaint", new PaintEventArgs(g, control.ClientRectangle));
            }
            return picture;
        }

        public static Bitmap Fill(Color color, int width, int height)
        {
            Bitmap picture = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(picture))
            {
                g.Clear(color);
            }
            return picture;
        }

        public static void AssertColor(Color expected, Color actual)
        {
            Assert.Equal(expected.ToArgb(), actual.ToArgb());
        }

        static MemberInfo Member(Type type, string name)
        {
            // Searches from the object's runtime type up through each base class, so protected or
            // private members declared on a base, such as Control.WndProc, are found. The first
            // match wins, and overloads are not told apart. A MissingMemberException is thrown
            // only after the top of the hierarchy is reached.
            for (; type != null; type = type.BaseType)
            {
                MemberInfo[] found = type.GetMember(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (found.Length > 0) return found[0];
            }
            throw new MissingMemberException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return ((MethodInfo)Member(target.GetType(), name)).Invoke(target, args);
        }

        public static T Get<T>(object target, string name)
        {
            // Reads a field only; asking for a property or method by name fails the cast.
            return (T)((FieldInfo)Member(target.GetType(), name)).GetValue(target);
        }
    }
}
