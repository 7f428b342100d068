using UnityEngine;
using UnityEngine.UI;

namespace SmartContainerRouting.Plugin.Ui;

/// <summary>
/// Gives a popup panel the vanilla inventory container's background by
/// copying its "Bkg" object behind the panel's content, stretched to the
/// panel, and hiding the panel's own Image and Outline.
/// </summary>
internal static class PopupStyle
{
    private const string BackgroundName = "SCR_VanillaBkg";

    /// <returns>
    /// True when child is a background copy we added.
    /// </returns>
    public static bool IsBackground(Transform child)
    {
        return child.name == BackgroundName;
    }

    public static void Apply(GameObject panel)
    {
        GameObject source = FindVanillaBackground();
        if (source == null)
        {
            return;
        }

        GameObject background = Object.Instantiate(source, panel.transform, false);
        background.name = BackgroundName;
        background.transform.SetAsFirstSibling();

        LayoutElement layoutElement =
            background.GetComponent<LayoutElement>() ?? background.AddComponent<LayoutElement>();
        layoutElement.ignoreLayout = true;

        RectTransform backgroundRect = (RectTransform)background.transform;
        RectTransform sourceRect = (RectTransform)source.transform;
        bool fullStretch = sourceRect.anchorMin == Vector2.zero && sourceRect.anchorMax == Vector2.one;
        backgroundRect.anchorMin = Vector2.zero;
        backgroundRect.anchorMax = Vector2.one;
        backgroundRect.pivot = new Vector2(0.5f, 0.5f);
        backgroundRect.offsetMin = fullStretch ? sourceRect.offsetMin : Vector2.zero;
        backgroundRect.offsetMax = fullStretch ? sourceRect.offsetMax : Vector2.zero;

        Graphic[] backgroundGraphics = background.GetComponentsInChildren<Graphic>(true);
        foreach (Graphic graphic in backgroundGraphics)
        {
            graphic.raycastTarget = false;
        }

        // Keep the copy's graphics in step with the vanilla background's.
        background.AddComponent<GraphicsMirror>().Initialize(
            source.GetComponentsInChildren<Graphic>(true), backgroundGraphics);

        Image panelImage = panel.GetComponent<Image>();
        if (panelImage != null)
        {
            panelImage.color = new Color(0f, 0f, 0f, 0f);
        }

        Outline outline = panel.GetComponent<Outline>();
        if (outline != null)
        {
            outline.enabled = false;
        }
    }

    private static GameObject FindVanillaBackground()
    {
        RectTransform anchor = InventoryGui.instance != null
            ? InventoryGui.instance.m_container
            : null;

        Transform bkg = null;
        if (anchor != null)
        {
            bkg = anchor.Find("Bkg");
        }

        return bkg != null ? bkg.gameObject : null;
    }

    /// <summary>
    /// Mirrors each vanilla Graphic's material, color and sprite onto its
    /// corresponding copy every LateUpdate, so changes on the source Bkg
    /// GameObject propagate to the copy rather than being frozen at the
    /// moment this was initialized.
    /// </summary>
    private sealed class GraphicsMirror : MonoBehaviour
    {
        private Graphic[] _sources = new Graphic[0];
        private Graphic[] _targets = new Graphic[0];

        public void Initialize(Graphic[] sources, Graphic[] targets)
        {
            _sources = sources;
            _targets = targets;

            // Refresh once immediately, before the first LateUpdate runs.
            LateUpdate();
        }

        private void LateUpdate()
        {
            int n = Mathf.Min(_sources.Length, _targets.Length);
            for (int i = 0; i < n; i++)
            {
                Graphic source = _sources[i];
                Graphic target = _targets[i];
                if (source == null || target == null)
                {
                    continue;
                }

                if (target.material != source.material)
                {
                    target.material = source.material;
                }

                target.color = source.color;

                Image sourceImage = source as Image;
                if (sourceImage != null && target is Image targetImage && targetImage.sprite != sourceImage.sprite)
                {
                    targetImage.sprite = sourceImage.sprite;
                }
            }
        }
    }
}
