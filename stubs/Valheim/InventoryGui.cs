// Stand-in for the game's InventoryGui (the open chest's panel; nothing renders).
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_container;
    public TextMeshProUGUI m_containerName;
    public Button m_takeAllButton;
    public Button m_stackAllButton;
    public TMP_Text m_containerWeight;

    private Container m_currentContainer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        gameObject.AddComponent<Canvas>();
        // The chest panel, as the game's prefab has it: background, title, buttons, weight.
        m_container = GuiParts.Child(transform, "Container");
        m_container.gameObject.SetActive(false);
        GuiParts.Child(m_container, "Bkg").gameObject.AddComponent<Image>();
        m_containerName = GuiParts.Text(m_container, "Name", string.Empty);
        m_takeAllButton = GuiParts.Button(m_container, "TakeAll", "Take all");
        m_stackAllButton = GuiParts.Button(m_container, "StackAll", "Stack all");
        m_containerWeight = GuiParts.Text(m_container, "Weight", "0");
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Empty in this stub, unlike the game's, which updates the open panel each frame, so
    /// m_containerWeight keeps "0".
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
    }

    public static bool IsVisible()
    {
        return instance != null && instance.IsContainerOpen();
    }

    public bool IsContainerOpen()
    {
        return m_currentContainer != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        if (m_currentContainer != null)
        {
            m_currentContainer.SetInUse(false);
        }
        m_currentContainer = container;
        m_container.gameObject.SetActive(true);
        m_containerName.text = Localization.instance.Localize(container.m_name);
        container.SetInUse(true);
    }

    public void Hide()
    {
        if (m_currentContainer != null)
        {
            m_currentContainer.SetInUse(false);
            m_currentContainer = null;
        }
        m_container.gameObject.SetActive(false);
    }
}

// Builds the few UI objects the stand-in panels hold.
internal static class GuiParts
{
    public static RectTransform Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    public static TextMeshProUGUI Text(Transform parent, string name, string text)
    {
        TextMeshProUGUI label = Child(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static Button Button(Transform parent, string name, string label)
    {
        RectTransform rect = Child(parent, name);
        rect.gameObject.AddComponent<Image>();
        Button button = rect.gameObject.AddComponent<Button>();
        Text(rect, "Text", label);
        return button;
    }
}
