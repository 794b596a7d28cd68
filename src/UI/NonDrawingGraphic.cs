using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
// Really simple dummy class
//  that inherits from Graphic.
public class NonDrawingGraphic : Graphic
{
    /// <summary>
    /// Dirty calls are ignored and the mesh is cleared, so the graphic can still receive raycasts
    /// while drawing nothing.
    /// </summary>
    public override void SetMaterialDirty() {}
    public override void SetVerticesDirty() {}

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
}
