/* Stand-in for UnityEngine.UIElements.UIDocument: a component whose rootVisualElement is created and
   attached to the document's own panel when the component is enabled, and detached when it is
   disabled or destroyed. Enabled documents are the open ones that UIToolkitLoop updates. */
namespace UnityEngine.UIElements
{
    public sealed class UIDocument : MonoBehaviour
    {
        Panel ownPanel;

        public VisualElement rootVisualElement { get; private set; }
        public float sortingOrder { get; set; }

        void OnEnable()
        {
            if (rootVisualElement == null)
            {
                rootVisualElement = new VisualElement();
                ownPanel = new Panel(rootVisualElement);
            }
            UIToolkitLoop.Open(this);
            rootVisualElement.SetPanel(ownPanel);
        }

        void OnDisable()
        {
            UIToolkitLoop.Close(this);
            rootVisualElement?.SetPanel(null);
        }

        void OnDestroy() => OnDisable();
    }
}
