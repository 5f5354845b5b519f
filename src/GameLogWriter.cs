/*
 * Opens and truncates a log file when the class is first used, and wraps it in a StreamWriter on
 * the first Write call. Write writes a line and flushes it only while the private open flag is
 * true.
 */
using TaleWorlds.MountAndBlade;
using TaleWorlds.Engine;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;


namespace gunmod
{
    public static class GameLogWriter
    {
        public static System.IO.StreamWriter writer;
        public static System.IO.FileStream file = new System.IO.FileStream("D:\\game.txt", System.IO.FileMode.Create);
        public static bool first = true;
        private static bool open = false;
        public static void EnsureLogOpen()
        {
            // first makes the writer get created once, around the stream that was opened during
            // static initialization.
            if (first)
            {
                first = false;
                writer = new System.IO.StreamWriter(file);
            }
        }
        public static void Write(string text)
        {
            EnsureLogOpen();
            if (open)
            {
                writer.WriteLine(text);
                writer.Flush();
            }
        }
    }
}
