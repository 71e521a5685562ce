using UnityEngine;

/// <summary>
/// Lays the children of the control beside it out in a grid, row by row; Columns 0 fits as many
/// to a row as the width takes. Unless SuppressLayout, it lays out again when children come or go.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class BFPanelGrid : MonoBehaviour
{
    public int Columns;
    public RectOffset BorderPadding = new RectOffset();
    public Vector2 ItemSpacing;
    public bool CenterControls = true;
    public bool SuppressLayout = true;

    int _laidOutCount = -1;

    public void PerformLayout()
    {
        var panel = GetComponent<dfControl>();
        if (panel == null)
            return;
        var items = panel.Controls.FindAll(c => c.gameObject.activeSelf && c.IsVisible);
        _laidOutCount = panel.Controls.Count;
        if (items.Count == 0)
            return;
        float cellW = 0f, cellH = 0f;
        foreach (var c in items)
        {
            cellW = Mathf.Max(cellW, c.Width);
            cellH = Mathf.Max(cellH, c.Height);
        }
        var inner = panel.Width - BorderPadding.left - BorderPadding.right;
        var columns = Columns > 0 ? Columns : Mathf.Max(1, Mathf.FloorToInt((inner + ItemSpacing.x) / (cellW + ItemSpacing.x)));
        for (int i = 0; i < items.Count; i++)
        {
            int row = i / columns, col = i % columns;
            var inRow = Mathf.Min(columns, items.Count - row * columns);
            var rowWidth = inRow * cellW + (inRow - 1) * ItemSpacing.x;
            var left = BorderPadding.left + (CenterControls ? (inner - rowWidth) / 2f : 0f);
            items[i].RelativePosition = new Vector3(left + col * (cellW + ItemSpacing.x), BorderPadding.top + row * (cellH + ItemSpacing.y), items[i].RelativePosition.z);
        }
    }

    void LateUpdate()
    {
        var panel = GetComponent<dfControl>();
        if (!SuppressLayout && panel != null && panel.Controls.Count != _laidOutCount)
            PerformLayout();
    }
}
