// Stand-in for the game's TextInput (the text entry dialog) and TextReceiver interface.
using TMPro;
using UnityEngine;

public interface TextReceiver
{
    string GetText();

    void SetText(string text);
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    public GameObject m_panel;
    public TMP_InputField m_inputField;

    private TMP_Text m_topic;
    private TextReceiver m_queuedSign;
    private int m_charLimit;

    private void Awake()
    {
        instance = this;
        m_panel = GuiParts.Child(transform, "panel").gameObject;
        m_panel.SetActive(false);
        m_topic = GuiParts.Text(m_panel.transform, "Topic", string.Empty);
        m_inputField = GuiParts.Child(m_panel.transform, "InputField").gameObject.AddComponent<TMP_InputField>();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_panel.activeSelf;
    }

    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_charLimit = charLimit;
        m_topic.text = Localization.instance.Localize(topic);
        m_inputField.text = sign.GetText();
        m_panel.SetActive(true);
    }

    // The game's Enter: the dialog closes (first, so the receiver may open it again) and the
    // receiver gets the text, cut to the limit.
    public void OnEnter()
    {
        string text = m_inputField.text;
        m_panel.SetActive(false);
        m_queuedSign.SetText(text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text);
    }
}
