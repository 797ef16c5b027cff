using System.Windows.Input;

namespace VALSALOR.Tools;

/// <summary>
/// Which modifier keys are held down right now (either key of a pair counts).
/// </summary>
public static class KeyboardApi
{
    public static bool ShiftKeyDown => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

    public static bool CtrlKeyDown => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

    public static bool AltKeyDown => Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
}
