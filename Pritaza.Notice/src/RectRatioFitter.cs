using UnityEngine;

namespace Pritaza
{
    /// <summary>
    /// Sizes its RectTransform to the largest rectangle with width / height = ratio that fits the
    /// parent's rect, and again whenever the parent's size changes.
    /// </summary>
    public class RectRatioFitter : MonoBehaviour
    {
        RectTransform Parent;
        float Ratio;
        System.Action<GameObject> _OnUpdateRatio;
        Rect FittedTo;

        public void Setup(Transform parent, float ratio, System.Action<GameObject> on_update_ratio)
        {
            Parent = parent.GetComponent<RectTransform>();
            Ratio = ratio;
            _OnUpdateRatio = on_update_ratio;
            Fit();
        }

        void Update()
        {
            if (Parent == null) return;
            Rect area = Parent.rect;
            if (area.width != FittedTo.width || area.height != FittedTo.height) Fit();
        }

        void Fit()
        {
            FittedTo = Parent.rect;
            float width = Mathf.Min(FittedTo.width, FittedTo.height * Ratio);
            GetComponent<RectTransform>().sizeDelta = new Vector2(width, width / Ratio);
            _OnUpdateRatio?.Invoke(gameObject);
        }
    }
}
