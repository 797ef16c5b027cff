namespace PLMPerformanceAnalytics.Service;

public static class TextWriterExtensions
{
    /// <summary>
    /// Writes the message between ANSI escape codes for the colours; the console logger renders them
    /// on every platform.
    /// </summary>
    public static void WriteWithColor(this TextWriter textWriter, string message, ConsoleColor background, ConsoleColor foreground)
    {
        textWriter.Write($"\x1B[{GetAnsiColorCode(foreground, false)}m\x1B[{GetAnsiColorCode(background, true)}m");
        textWriter.Write(message);
        textWriter.Write("\x1B[39m\x1B[49m");
    }

    private static int GetAnsiColorCode(ConsoleColor color, bool background)
    {
        // ConsoleColor orders the dark colours as Black, DarkBlue, DarkGreen, DarkCyan, DarkRed, DarkMagenta,
        // DarkYellow, Gray; ANSI orders them Black, Red, Green, Yellow, Blue, Magenta, Cyan, White.
        int[] ansiIndex = [0, 4, 2, 6, 1, 5, 3, 7];
        int index = (int)color;
        int code = index < 8 ? 30 + ansiIndex[index] : 90 + ansiIndex[index - 8];
        return background ? code + 10 : code;
    }
}
