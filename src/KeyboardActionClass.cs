/*
 * One key binding: its priority, its key, the actions it runs and whether it also fires while a
 * text field has the focus.
 */
using UnityEngine;
using UnityEngine.Events;

public class KeyboardActionClass
{
    public int Priority { get; private set; }
    public KeyCode Key { get; private set; }
    public UnityEvent Actions { get; private set; }
    public bool IgnoreInputFields { get; private set; }

    public KeyboardActionClass(int priority, KeyCode key, UnityEvent actions, bool ignoreInputFields)
    {
        Priority = priority;
        Key = key;
        Actions = actions;
        IgnoreInputFields = ignoreInputFields;
    }
}
