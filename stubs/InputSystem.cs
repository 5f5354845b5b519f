// Stand-in for the game's API (TaleWorlds.InputSystem): the keys the mod reads. The host presses a
// key for one tick (GameHost.PressKey).
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
    public enum InputKey
    {
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9, V, U, H, Numpad5, Numpad6
    }

    public static class Input
    {
        internal static readonly HashSet<InputKey> Down = new HashSet<InputKey>();

        public static bool IsKeyPressed(InputKey key) => Down.Contains(key);

        public static bool IsPressed(InputKey key) => Down.Contains(key);
    }
}
