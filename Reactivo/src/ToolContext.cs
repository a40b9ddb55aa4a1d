/*
 * Shared editing state handed to every tool: the shape list, a UniverseList selection, draw
 * styles, grid settings, the host window and four notification callbacks. In the selection, each
 * mapping's universe is a shape index, its channels are stroke indices within that shape, and its
 * secondary channels are point indices within the selected stroke. The query methods turn those
 * indices back into objects and return null or false unless the selection is unambiguous. The
 * Raise methods call the public delegate fields only when something is attached.
 */
using ValneVio.SystemUtils;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// 도구들이 공유하는 편집 상태. 도형 목록, 선택 상태, 그리기 스타일을 가진다.
/// </summary>
public sealed class ToolContext
{
    private Window hostWindow;

    /// <summary>
    /// These are public delegate fields rather than events, so Reset can detach every subscriber by
    /// assigning null.
    /// </summary>
    public MiscSystemUtils.DVoid ClearRequested;
    public MiscSystemUtils.DVoid RefreshRequested;
    public TextChangedHandler StatusChanged;
    public TextChangedHandler TitleChanged;

    private CanvasDrawStyles drawStyle = new CanvasDrawStyles();
    private UniverseList selectionSet = new UniverseList();
    private GridSettings editState = new GridSettings();
    private List<Curve> shapes = new List<Curve>();

    public ToolContext()
    {
    }

    public Window GetHostWindow()
    {
        return hostWindow;
    }

    public void SetHostWindow(Window window)
    {
        hostWindow = window;
    }

    public List<Curve> GetShapes()
    {
        return shapes;
    }

    public void SetShapes(List<Curve> value)
    {
        shapes = value;
    }

    public CanvasDrawStyles GetDrawStyle()
    {
        return drawStyle;
    }

    public UniverseList GetSelectionSet()
    {
        return selectionSet;
    }

    public GridSettings GetEditState()
    {
        return editState;
    }

    public void SetEditState(GridSettings value)
    {
        editState = value;
    }

    public void RaiseClearRequested()
    {
        ClearRequested?.Invoke();
    }

    public void RaiseRefreshRequested()
    {
        RefreshRequested?.Invoke();
    }

    public void RaiseStatusChanged(string text)
    {
        StatusChanged?.Invoke(text);
    }

    public void RaiseTitleChanged(string text)
    {
        TitleChanged?.Invoke(text);
    }

    /// <summary>
    /// 이벤트 연결과 선택 상태, 도형 목록을 모두 초기화한다.
    /// </summary>
    public void Reset()
    {
        // Handlers are dropped and the shape list becomes null, so SetShapes must be called before
        // any method that looks up shapes again.
        ClearRequested = null;
        RefreshRequested = null;
        StatusChanged = null;
        TitleChanged = null;
        GetSelectionSet().ClearUniverses();
        SetShapes(null);
    }

    public bool ContainsShape(Curve shape)
    {
        // A shape that is not in the list gives index -1, which only matches a mapping whose
        // universe is -1.
        int shapeIndex = shapes.IndexOf(shape);
        return GetSelectionSet().GetUniverses().Exists(mapping => mapping.GetUniverse() == shapeIndex);
    }

    public bool IsCurveSelected(Curve shape, BezierCurve curve)
    {
        if (!ContainsShape(shape))
        {
            return false;
        }
        int shapeIndex = shapes.IndexOf(shape);
        // Uses the first mapping for this shape and looks for the curve's stroke index among its
        // channels.
        return GetSelectionSet().GetUniverses().Find(mapping => mapping.GetUniverse() == shapeIndex).GetChannels().Contains(shape.GetStrokes().IndexOf(curve));
    }

    public Curve GetSelectedShape()
    {
        // Only a single selected shape with an in-range index counts; when none or several are
        // selected, null is returned.
        if (GetSelectionSet().GetUniverses().Count != 1)
        {
            return null;
        }
        if (!Arrays.IsInArrayRange(GetSelectionSet().GetUniverses()[0].GetUniverse(), shapes.Count))
        {
            return null;
        }
        return shapes[GetSelectionSet().GetUniverses()[0].GetUniverse()];
    }

    public BezierCurve GetSelectedCurve()
    {
        if (GetSelectionSet().GetUniverses().Count != 1)
        {
            return null;
        }
        if (!Arrays.IsInArrayRange(GetSelectionSet().GetUniverses()[0].GetUniverse(), shapes.Count))
        {
            return null;
        }
        UniverseMapping mapping = GetSelectionSet().GetUniverses()[0];
        Curve shape = shapes[mapping.GetUniverse()];
        // A curve is returned only when exactly one stroke index is selected in that single shape
        // and the index is in range.
        if (mapping.GetChannels().Count != 1 || !Arrays.IsInArrayRange(mapping.GetChannels()[0], shape.GetStrokes().Count))
        {
            return null;
        }
        return shape.GetStrokes()[mapping.GetChannels()[0]];
    }

    /// <summary>
    /// 선택을 지우고 도형, 곡선, 점 하나를 새로 선택한다.
    /// </summary>
    public void SelectNode(Curve shape, BezierCurve curve, int? pointIndex)
    {
        // The selection is cleared first, so if a later lookup fails the selection keeps only what
        // was already added, e.g. the shape without its curve.
        GetSelectionSet().ClearUniverses();
        int shapeIndex = shapes.IndexOf(shape);
        if (shapeIndex < 0)
        {
            return;
        }
        UniverseMapping mapping = new UniverseMapping();
        mapping.SetUniverse(shapeIndex);
        GetSelectionSet().GetUniverses().Add(mapping);
        if (curve == null)
        {
            return;
        }
        int curveIndex = shape.GetStrokes().IndexOf(curve);
        if (curveIndex < 0)
        {
            return;
        }
        mapping.GetChannels().Add(curveIndex);
        if (!pointIndex.HasValue)
        {
            return;
        }
        // An out-of-range point index leaves the shape and curve selected with no point.
        if (!Arrays.IsInArrayRange(pointIndex.Value, curve.GetPoints()))
        {
            return;
        }
        mapping.GetSecondaryChannels().Add(pointIndex.Value);
    }

    /// <summary>
    /// 기존 선택을 유지하고 도형과 곡선을 선택에 추가한다.
    /// </summary>
    public void AddNodeSelection(Curve shape, BezierCurve curve)
    {
        // Extends an existing mapping for the shape without duplicating a stroke index, or adds a
        // new mapping that holds the curve's index.
        UniverseMapping mapping = GetSelectionSet().GetUniverses().Find(item => item.GetUniverse() == GetShapes().IndexOf(shape));
        if (mapping == null)
        {
            UniverseMapping added = new UniverseMapping();
            added.SetUniverse(GetShapes().IndexOf(shape));
            GetSelectionSet().GetUniverses().Add(added);
            if (curve == null)
            {
                return;
            }
            added.GetChannels().Add(shape.GetStrokes().IndexOf(curve));
            return;
        }
        int curveIndex = shape.GetStrokes().IndexOf(curve);
        if (mapping.GetChannels().Contains(curveIndex))
        {
            return;
        }
        mapping.GetChannels().Add(curveIndex);
    }

    public bool TryGetSelectedNode(out BezierCurve curve, out LedLine point)
    {
        // On failure point is null, but curve still holds the selected curve whenever there is
        // one, for example when zero or several points are selected.
        point = null;
        curve = GetSelectedCurve();
        if (curve == null)
        {
            return false;
        }
        if (GetSelectionSet().GetUniverses().Count != 1)
        {
            return false;
        }
        UniverseMapping mapping = GetSelectionSet().GetUniverses()[0];
        if (mapping.GetSecondaryChannels().Count != 1)
        {
            return false;
        }
        int index = mapping.GetSecondaryChannels()[0];
        if (!Arrays.IsInArrayRange(index, curve.GetPoints()))
        {
            return false;
        }
        point = curve.GetPoints()[index];
        return true;
    }

    public delegate void TextChangedHandler(string text);
}
