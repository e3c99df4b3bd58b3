/*
 * Unity helpers that set a graphic's alpha, measure sprites in world units, and give a pivot as a
 * 0–1 fraction of the size.
 */
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
    /// <summary>
    /// Color is a struct, so it is copied, changed and assigned back. Writing graphic.color.a
    /// directly would not compile.
    /// </summary>
    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        var temp = graphic.color;
        temp.a = alpha;
        graphic.color = temp;
    }

    /// <summary>
    /// Example: a sprite 200 pixels wide, at 100 pixels per unit, on a transform with lossy x scale
    /// 2, is 4 world units wide.
    /// </summary>
    public static Vector2 GetWorldSize(this SpriteRenderer sr)
    {
        Vector2 spriteSize = sr.sprite.rect.size;
        Vector2 worldSize = spriteSize / sr.sprite.pixelsPerUnit;
        
        worldSize.x *= sr.transform.lossyScale.x;
        worldSize.y *= sr.transform.lossyScale.y;

        return worldSize;
    }

    public static Vector2 GetWorldSize(this Sprite sr)
    {
        Vector2 spriteSize = sr.rect.size;
        return spriteSize / sr.pixelsPerUnit;
    }

    public static Vector2 GetPercentPivot(this SpriteRenderer render)
    {
        // The sprite's own size, unscaled like its pivot.
        Vector2 worldSize = render.sprite.GetWorldSize();
        // Multiplying back by pixelsPerUnit gives pixels, the unit the pivot uses. Example: a
        // pivot x of 50 on a width of 200 gives 0.5.
        worldSize *= render.sprite.pixelsPerUnit;
        Vector2 pivot = render.sprite.pivot;
        Vector2 percentPivot = new Vector2(pivot.x / worldSize.x, pivot.y / worldSize.y);

        return percentPivot;
    }
    
    public static Vector2 GetPercentPivot(this Image image)
    {
        var size = image.rectTransform.sizeDelta;
        size *= image.pixelsPerUnit;
        Vector2 pivot = image.sprite.pivot;
        Vector2 percentPivot = new Vector2(pivot.x / size.x, pivot.y / size.y);

        return percentPivot;
    }
}
