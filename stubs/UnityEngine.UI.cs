// Stand-in for Unity's UI package (UnityEngine.UI): the components hold their values; nothing is
// drawn, the console host prints them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.black;
    }

    public class Image : MonoBehaviour
    {
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture;
        public Color color = Color.white;
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
        /// <summary>
        /// A plain field that the host sets here; in Unity isFocused is a read-only property driven
        /// by input.
        /// </summary>
        public bool isFocused;
        public int selectionAnchorPosition;
        public int selectionFocusPosition;
    }

    public class Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [SerializeField]
        List<OptionData> m_Options = new List<OptionData>();
        [SerializeField]
        int m_Value;

        public List<OptionData> options
        {
            get { return m_Options; }
        }

        /// <summary>The chosen option's index, kept within the options.</summary>
        public int value
        {
            get { return m_Value; }
            set { m_Value = System.Math.Max(0, System.Math.Min(value, m_Options.Count - 1)); }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> texts)
        {
            m_Options.AddRange(texts.Select(t => new OptionData(t)));
        }

        /// <summary>
        /// Does nothing here; Unity's version updates the caption to show the chosen option.
        /// </summary>
        public void RefreshShownValue()
        {
        }

        /// <summary>Opens the list: Dropdown List/Viewport/Content/Item i: text/Item Label.</summary>
        public void Show()
        {
            if (transform.Find("Dropdown List") != null)
            {
                return;
            }
            Transform content = Child(Child(Child(transform, "Dropdown List"), "Viewport"), "Content");
            for (int i = 0; i < m_Options.Count; i++)
            {
                Child(Child(content, "Item " + i + ": " + m_Options[i].text), "Item Label").gameObject.AddComponent<Text>().text = m_Options[i].text;
            }
        }

        public void Hide()
        {
            DestroyImmediate(transform.Find("Dropdown List")?.gameObject);
        }

        static Transform Child(Transform parent, string name)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(parent, false);
            return g.transform;
        }
    }
}
