// Stand-in for the phone's OS key press. A desktop has no key to keep awake, so the key is only
// kept as the last one pressed.
namespace Magic8Ball
{
    public static class SystemCalls
    {
        /// <summary>
        /// The last key pressed through SendKey.
        /// </summary>
        public static byte LastKey { get; private set; }

        public static void SendKey(byte key)
        {
            LastKey = key;
        }
    }
}
