// Stand-in for Unity's UI packages: UnityEngine.UI, UnityEngine.EventSystems and TextMesh Pro (TMPro).
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
	}

	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Selectable : Behaviour
	{
		public ColorBlock colors;
		public Image image => GetComponent<Image>();
	}

	public class Button : Selectable { }

	public class Toggle : Selectable
	{
		public bool isOn;
	}

	public class Slider : Selectable
	{
		public float value;
	}

	public class VerticalLayoutGroup : Behaviour { }

	public class ScrollRect : Behaviour
	{
		public RectTransform content;
	}
}

namespace UnityEngine.EventSystems
{
	public interface IPointerEnterHandler
	{
		void OnPointerEnter (PointerEventData eventData);
	}

	public interface IPointerExitHandler
	{
		void OnPointerExit (PointerEventData eventData);
	}

	public interface IScrollHandler
	{
		void OnScroll (PointerEventData eventData);
	}

	public class PointerEventData
	{
		public Vector2 position;
		public Vector2 scrollDelta;

		public PointerEventData (EventSystem eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	public class EventSystem : Behaviour
	{
		public static EventSystem current => FindObjectOfType<EventSystem>();

		/// <summary>Every active object placed at the pointer's position, the topmost (last made) first.</summary>
		public void RaycastAll (PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			// This stub hits active objects whose position equals the pointer's exactly, last made
			// first, while Unity asks the scene's raycasters.
			for (int i = scene.Count - 1; i >= 0; i--)
			{
				Vector3 p = scene[i].transform.position;
				if (scene[i].activeInHierarchy && p.x == eventData.position.x && p.y == eventData.position.y)
					raycastResults.Add(new RaycastResult { gameObject = scene[i] });
			}
		}
	}
}

namespace TMPro
{
	using UnityEngine.UI;

	public class TMP_Text : Graphic
	{
		public string text = string.Empty;
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		public string text = string.Empty;
	}
}
