// What the phone gives its player beside the game's screen: its native dialog (NativeDialog.AlertDialog), shown over
// the game and answered by a tap on one of its buttons, and its back key.
using System;
using System.Text;
using NativeDialog;
using UnityEngine;

public static partial class GameHost
{
    /// The dialog's buttons by index (the positive one, the negative one), as `screen` names them.
    static readonly string[] DialogButtonNames = { "dialog/positive", "dialog/negative" };

    /// The back key pressed and released, then FramesAfterInput frames.
    public static void Back()
    {
        Input.PressKey(KeyCode.Escape);
        Run(1 + FramesAfterInput);
    }

    /// The open dialog covers the game.
    static bool DialogOpen { get { return AlertDialog.Current != null; } }

    /// The open dialog's message and buttons, as `screen` lists them.
    static void AppendDialog(StringBuilder sb)
    {
        var dialog = AlertDialog.Current;
        if (dialog == null) return;
        sb.Append("dialog: ").Append(Quote(dialog.Message ?? "")).Append('\n');
        for (int i = 0; i < dialog.Buttons.Length; i++)
            if (dialog.Buttons[i] != null) sb.Append("  ").Append(DialogButtonNames[i]).Append(' ').Append(Quote(dialog.Buttons[i])).Append('\n');
    }

    /// A tap on the open dialog's button of that name (or the end of it), then FramesAfterInput frames; false
    /// (and "no such object") when it shows no such button.
    static bool TapDialog(string name)
    {
        var dialog = AlertDialog.Current;
        for (int i = 0; i < dialog.Buttons.Length; i++)
            if (dialog.Buttons[i] != null && ("/" + DialogButtonNames[i]).EndsWith("/" + name, StringComparison.Ordinal))
            {
                dialog.Click(i);
                Run(FramesAfterInput);
                return true;
            }
        Console.WriteLine("no such object: " + name);
        return false;
    }
}
