/*
 * A UI Graphic that draws nothing: its mesh is always emptied and dirty marks ignored.
 */
using UnityEngine.UI;

public class NonDrawingGraphics : Graphic
{
    public override void SetMaterialDirty()
    {
    }

    public override void SetVerticesDirty()
    {
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
