// Stand-in for UnityEngine.EventSystems (uGUI event system), not available outside the editor.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem currentEventSystem;
        private static EventSystem detachedEventSystem;

        static EventSystem()
        {
            EngineHost.Resetting += () =>
            {
                currentEventSystem = null;
                HostPointerOverGameObject = false;
            };
        }

        // No scene is loaded with an EventSystem: unless one is set, a detached one stands in, so callers never get null.
        public static EventSystem current
        {
            get
            {
                if (currentEventSystem != null)
                {
                    return currentEventSystem;
                }
                return detachedEventSystem ??= new EventSystem();
            }
            set { currentEventSystem = value; }
        }

        // Nothing of uGUI is drawn, so the pointer is over no uGUI object unless the host says so.
        public static bool HostPointerOverGameObject { get; set; }

        public bool IsPointerOverGameObject()
        {
            return HostPointerOverGameObject;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return HostPointerOverGameObject;
        }
    }

    public class EventTrigger : MonoBehaviour
    {
    }
}
