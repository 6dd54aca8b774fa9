// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour (base of the UI components), the
// pointer handler interfaces and PointerEventData. Nothing raises pointer events by itself: the
// host or a test calls the handlers.
namespace UnityEngine.EventSystems
{
    /// <summary>UI components live on objects with a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
