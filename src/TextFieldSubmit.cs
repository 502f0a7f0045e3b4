/*
 * Makes Enter in a text field submit it: the field calls onSubmit, when given, and gives up the
 * focus so the keyboard goes back to the screen.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public static class TextFieldSubmit
{
    public static void SubmitOnEnter(TextField field, Action onSubmit)
    {
        field.RegisterCallback<KeyDownEvent>(e =>
        {
            if (e.keyCode != KeyCode.Return && e.keyCode != KeyCode.KeypadEnter) return;
            onSubmit?.Invoke();
            field.Blur();
        });
    }
}
