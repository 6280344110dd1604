using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BuildingEditorPlayer
{
    // A call the scene or a prefab set in the inspector on a control's event (a persistent listener): the control on this object
    // calls the method of the target component. Serialized, so an instantiated prefab calls its own copy of the target.
    public class LegacyListener : MonoBehaviour
    {
        [SerializeField] private Component target;
        [SerializeField] private string method;

        public static void Add(GameObject control, Component target, string method)
        {
            LegacyListener listener = control.AddComponent<LegacyListener>();
            listener.target = target;
            listener.method = method;
        }

        private void Awake()
        {
            MethodInfo call = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            void Invoke() => call.Invoke(target, null);
            if (GetComponent<Button>() is Button button)
            {
                button.onClick.AddListener(Invoke);
            }
            else if (GetComponent<Toggle>() is Toggle toggle)
            {
                toggle.onValueChanged.AddListener(_ => Invoke());
            }
            else if (GetComponent<Slider>() is Slider slider)
            {
                slider.onValueChanged.AddListener(_ => Invoke());
            }
            else if (GetComponent<TMP_InputField>() is TMP_InputField field)
            {
                field.onEndEdit.AddListener(_ => Invoke());
            }
            else if (GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            {
                dropdown.onValueChanged.AddListener(_ => Invoke());
            }
        }
    }

    // The size (in canvas pixels, around its position) the scene gave a control the pointer can click.
    public class LegacyRect : MonoBehaviour
    {
        [SerializeField] public Vector2 size;

        public bool Contains(Vector3 screenPoint)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, transform.position.z));
            return Mathf.Abs(local.x) <= size.x / 2f && Mathf.Abs(local.y) <= size.y / 2f;
        }
    }

    // The canvas's pointer events (as its EventSystem and GraphicRaycaster did): a left click over a sized control clicks it,
    // the topmost (last drawn) one (the stand-in's Input only tells the press, which a tap's release follows on the same spot).
    public class LegacyPointer : MonoBehaviour
    {
        private void Update()
        {
            GameObject hit = Input.GetMouseButtonDown(0) ? Hit() : null;
            if (hit != null)
            {
                LegacyUI.Click(hit);
            }
        }

        private static GameObject Hit()
        {
            GameObject hit = null;
            foreach (GameObject gameObject in LegacyUI.Objects())
            {
                if (gameObject.GetComponent<LegacyRect>() is LegacyRect rect && rect.Contains(Input.mousePosition))
                {
                    hit = gameObject;
                }
            }
            return hit;
        }
    }
}
