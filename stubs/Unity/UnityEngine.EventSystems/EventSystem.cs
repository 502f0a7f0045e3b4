/* Stand-in for UnityEngine.EventSystems.EventSystem: the uGUI input hub. EventSystem.current is the
   first live, active and enabled EventSystem component (or null); it keeps the selected GameObject. */
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current
        {
            get
            {
                foreach (var e in FindObjectsOfType<EventSystem>(false))
                    if (e.isActiveAndEnabled) return e;
                return null;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}
