/// <summary>
/// Wraps the grid resolution and grid on/off switch of ProgramIniItems; each accessor looks the
/// item up through AppServices on every call, so nothing is cached and a set changes the ini items
/// directly.
/// </summary>
public sealed class GridSettings
{
    public GridSettings()
    {
    }

    public int GetGridResolution()
    {
        return AppServices.GetIniItems().GetItem<Reactivo.Data.IniFileItems.ProgramIniItems>().GridRes;
    }

    public void SetGridResolution(int value)
    {
        AppServices.GetIniItems().GetItem<Reactivo.Data.IniFileItems.ProgramIniItems>().GridRes = value;
    }

    public bool GetUseGrid()
    {
        return AppServices.GetIniItems().GetItem<Reactivo.Data.IniFileItems.ProgramIniItems>().UseGrid;
    }

    public void SetUseGrid(bool value)
    {
        AppServices.GetIniItems().GetItem<Reactivo.Data.IniFileItems.ProgramIniItems>().UseGrid = value;
    }
}
