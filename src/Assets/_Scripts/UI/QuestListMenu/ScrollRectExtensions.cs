/*
 * Scrolls a ScrollRect so a given child is visible, with a helper that expresses one
 * RectTransform's bounds in another's local space. BringChildIntoView first moves the content to
 * put the child at the viewport's origin. It then uses TransformRectFromTo to measure the content
 * in viewport space and shifts the content back wherever an edge would leave a gap.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
    public static void BringChildIntoView(this ScrollRect instance, RectTransform child)
    {
        instance.content.ForceUpdateRectTransforms();
        instance.viewport.ForceUpdateRectTransforms();

        Vector2 viewportLocalPosition = instance.viewport.localPosition;
        Vector2 childLocalPosition = child.localPosition;
        Vector2 result = new Vector2(
            0 - viewportLocalPosition.x * instance.viewport.localScale.x - childLocalPosition.x * instance.content.localScale.x,
            0 - viewportLocalPosition.y * instance.viewport.localScale.y - childLocalPosition.y * instance.content.localScale.y
        );
        instance.content.localPosition = result;

        Rect transformedBounds = TransformRectFromTo(instance.content.GetComponent<Transform>(), instance.viewport);
        
        // A positive xMin or yMin means the content starts inside the viewport, and a negative
        // xMax or yMax means it ends inside; each gap is subtracted from the target.
        float xMin = (transformedBounds.xMin) - instance.viewport.rect.xMin;
        if (xMin > 0)
        {
            result.x -= xMin;
        }
        
        float xMax = (transformedBounds.xMax) - instance.viewport.rect.xMax;
        if (xMax < 0)
        {
            result.x -= xMax;
        }
        
        float yMin = (transformedBounds.yMin) - instance.viewport.rect.yMin;
        if (yMin > 0)
        {
            result.y -= yMin;
        }

        float yMax = (transformedBounds.yMax) - instance.viewport.rect.yMax;
        if (yMax < 0)
        {
            result.y -= yMax;
        }

        instance.content.transform.localPosition = result;
        instance.content.ForceUpdateRectTransforms();
    }

    public static Rect TransformRectFromTo(Transform from, Transform to)
    {
        var rectFrom = from.GetComponent<RectTransform>();
        var rectTo = to.GetComponent<RectTransform>();

        if (rectFrom != null && rectTo != null)
        {
            Vector3[] corners = new Vector3[4];
            Vector3[] transformedCorners = new Vector3[4];
            var mat = rectTo.worldToLocalMatrix;
           
            rectFrom.GetWorldCorners(corners);
           
            for (int i = 0; i < 4; i++)
                transformedCorners[i] = mat.MultiplyPoint3x4(corners[i]);
           
            // Corners come bottom-left, top-left, top-right, bottom-right. The rect therefore
            // starts at the bottom-left, takes its width from the top edge and its height from the
            // left edge. Without two RectTransforms an empty Rect is returned.
            return new Rect(transformedCorners[0].x, transformedCorners[0].y, transformedCorners[2].x - transformedCorners[1].x, transformedCorners[1].y - transformedCorners[0].y);
        }

        return new Rect();
    }
    
}
