using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An ScrollRect extension which helps finding the position index of a particular child
/// inside the Content and thereafter focus it.
/// </summary>
public static class  ScrollRectExtensions
{
    /// <summary>
    /// focusPoint is in content space, measured from the content's bottom-left corner. The result
    /// centres that point in the viewport. With viewport 200, content 1000 and focus 600: (600 -
    /// 100) / 800 = 0.625, clamped to 0..1. A disabled axis, or one whose content fits the
    /// viewport, keeps its current position.
    /// </summary>
    public static Vector2 CalculateFocusedScrollPosition(this ScrollRect scrollView, Vector2 focusPoint)
    {
        // Forces a layout pass so the rect sizes include changes made this frame.
        Canvas.ForceUpdateCanvases();
        var contentSize = scrollView.content.rect.size;
        // The viewport is taken to be the content's direct parent.
        var viewportSize = ((RectTransform)scrollView.content.parent).rect.size;
        var contentScale = scrollView.content.localScale;

        contentSize.Scale(contentScale);
        focusPoint.Scale(contentScale);

        var normalizedPosition = scrollView.normalizedPosition;
        if (scrollView.horizontal && contentSize.x > viewportSize.x)
            normalizedPosition.x = Mathf.Clamp01((focusPoint.x - viewportSize.x * 0.5f) / (contentSize.x - viewportSize.x));

        if (scrollView.vertical && contentSize.y > viewportSize.y)
            normalizedPosition.y = Mathf.Clamp01((focusPoint.y - viewportSize.y * 0.5f) / (contentSize.y - viewportSize.y));

        return normalizedPosition;
    }

    public static Vector2 CalculateFocusedScrollPosition(this ScrollRect scrollView, RectTransform item)
    {
        var itemPositionWS = item.transform.TransformPoint(item.rect.center);
        Vector2 focusPoint = scrollView.content.InverseTransformPoint(itemPositionWS);
        var offset = scrollView.content.rect.size;
        // scrollView.content.rect.size is based off of the pivot, let's just ensure it's always bottom left
        offset.Scale(scrollView.content.pivot);
        // With pivot 0.5 and width 1000, a local x of 100 becomes 600 from the left edge.
        return scrollView.CalculateFocusedScrollPosition(focusPoint + offset);
    }

    public static void FocusOnItem(this ScrollRect scrollView, RectTransform item)
    {
        scrollView.normalizedPosition = scrollView.CalculateFocusedScrollPosition(item);
    }
}
