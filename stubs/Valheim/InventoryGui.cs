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
    private bool m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        if (GetComponentInParent<Canvas>() == null)
        {
            gameObject.AddComponent<Canvas>();
        }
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

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (m_currentContainer == null)
        {
            return;
        }
        if (!m_currentContainer.gameObject.activeInHierarchy)
        {
            Hide();
            return;
        }
        Inventory inventory = m_currentContainer.GetInventory();
        if (inventory != null && m_containerWeight != null)
        {
            m_containerWeight.text = inventory.NrOfItems() + "/" + (inventory.GetWidth() * inventory.GetHeight());
        }
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    public bool IsContainerOpen()
    {
        return m_currentContainer != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        if (m_currentContainer != null && m_currentContainer != container)
        {
            m_currentContainer.SetInUse(false);
        }
        m_visible = true;
        m_currentContainer = container;
        if (container == null)
        {
            m_container.gameObject.SetActive(false);
            return;
        }
        m_container.gameObject.SetActive(true);
        m_containerName.text = Localization.instance.Localize(container.GetInventory().GetName());
        container.SetInUse(true);
    }

    public void Hide()
    {
        m_visible = false;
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
        return go.transform as RectTransform ?? go.GetComponent<RectTransform>();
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
