/* Stand-in for UI Toolkit focus: Focusable (focusable, tabIndex, Focus, Blur), the per-panel
   FocusController and IPanel. A focus change sends FocusOut and Blur to the old element, then
   FocusIn and Focus to the new one. */
namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
    }

    internal sealed class Panel : IPanel
    {
        public VisualElement visualTree { get; }
        public FocusController focusController { get; }
        internal Panel(VisualElement root) { visualTree = root; focusController = new FocusController(); }
    }

    public class FocusController
    {
        public Focusable focusedElement { get; private set; }

        internal FocusController() { }

        internal void SwitchTo(Focusable next)
        {
            Focusable old = focusedElement;
            if (old == next) return;
            focusedElement = next;
            if (old != null)
            {
                Send(old, FocusOutEvent.GetPooled(old, next));
                Send(old, BlurEvent.GetPooled(old, next));
            }
            if (next != null)
            {
                Send(next, FocusInEvent.GetPooled(next, old));
                Send(next, FocusEvent.GetPooled(next, old));
            }
        }

        // A focused element that leaves the panel loses focus without events.
        internal void Forget(Focusable f)
        {
            if (focusedElement == f) focusedElement = null;
        }

        static void Send(Focusable f, EventBase e)
        {
            using (e) f.SendEvent(e);
        }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }
        public int tabIndex { get; set; }
        public abstract FocusController focusController { get; }
        public virtual bool canGrabFocus => focusable;

        public virtual void Focus()
        {
            if (canGrabFocus) focusController?.SwitchTo(this);
        }

        public virtual void Blur()
        {
            FocusController fc = focusController;
            if (fc != null && fc.focusedElement == this) fc.SwitchTo(null);
        }
    }
}
