/*
 * Helpers over a DirectShow filter graph: connecting pins by index, rendering every unconnected
 * output pin, listing and finding filters by name, and removing the chain of filters downstream of
 * a pin. Each helper walks the COM enumerators one item at a time. Failures come back as an
 * HRESULT or a bool, and some are also logged through EZLogger.
 */
using DirectShowLib;
using System;
using System.Diagnostics;
using ValneVio.SystemUtils;

internal sealed class GraphHelper
{
    public GraphHelper()
    {

    }

    /// <summary>
    /// Connects output pin number inInputPin of inInput to input pin number inOutputPin of
    /// inOutput. Returns false if either pin is not found or the connect fails; on a failed connect
    /// it also logs the error text and every filter name.
    /// </summary>
    public static bool ConnectFilters(IGraphBuilder inGraph, IBaseFilter inInput, int inInputPin, IBaseFilter inOutput, int inOutputPin)
    {
        var inputPin = DsFindPin.ByDirection(inInput, PinDirection.Output, inInputPin);

        if (inputPin == null)
            return false;

        // The pin info is queried and then freed right away, which releases the filter reference
        // that PinInfo holds.
        PinInfo info;
        inputPin.QueryPinInfo(out info);
        DsUtils.FreePinInfo(info);

        var outputPin = DsFindPin.ByDirection(inOutput, PinDirection.Input, inOutputPin);
        if (outputPin == null)
            return false;

        outputPin.QueryPinInfo(out info);
        DsUtils.FreePinInfo(info);

        var hr = inGraph.Connect(inputPin, outputPin);
        // Besides zero, the code also accepts the return value 0x40242 as a successful connection.
        if (hr == 0 || hr == 0x40242)
            return true;

        EZLogger.Error(DsError.GetErrorText(hr));

        LogFilterNames(inGraph);

        return false;
    }

    /// <summary>
    /// Walks every filter in the graph and renders its unconnected output pins. It returns the
    /// first nonzero HRESULT from enumeration or rendering, or 0 once the enumerator runs out.
    /// </summary>
    public static int RenderAllFilters(IGraphBuilder inGraph)
    {
        IEnumFilters enumerator;
        var num = inGraph.EnumFilters(out enumerator);
        if (num != 0)
            return num;

        var filters = new IBaseFilter[1];
        // Fetching one filter per call; when the graph changed the enumeration restarts, otherwise
        // the loop ends at the first nonzero return, which covers both the end of the list and errors.
        int next;
        while ((next = enumerator.Next(1, filters, IntPtr.Zero)) == 0 || next == DsResults.E_EnumOutOfSync)
        {
            if (next != 0)
            {
                enumerator.Reset();
                continue;
            }
            num = RenderFilterAllOutputPin(inGraph, filters[0]);
            if (num != 0)
                return num;
        }
        return 0;
    }

    /// <summary>
    /// An output pin counts as free when ConnectedTo returns nonzero. Render is called on each free
    /// pin, and the walk stops at the first failing render.
    /// </summary>
    private static int RenderFilterAllOutputPin(IGraphBuilder inGraph, IBaseFilter inFilter)
    {
        IEnumPins enumerator;
        var num = inFilter.EnumPins(out enumerator);
        if (num != 0)
            return num;

        var pins = new IPin[1];
        while (enumerator.Next(pins.Length, pins, IntPtr.Zero) == 0)
        {
            PinInfo pInfo;
            if (pins[0].QueryPinInfo(out pInfo) == 0)
            {
                var isOutput = pInfo.dir == PinDirection.Output;
                DsUtils.FreePinInfo(pInfo);

                IPin connectedPin;
                if (isOutput && pins[0].ConnectedTo(out connectedPin) != 0)
                {
                    num = inGraph.Render(pins[0]);
                    if (num != 0)
                        return num;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Writes each filter's name to Trace. If the filters cannot be enumerated it returns without
    /// writing anything.
    /// </summary>
    public static void LogFilterNames(IGraphBuilder inGraph)
    {
        IEnumFilters enumerator;
        
        var hr = inGraph.EnumFilters(out enumerator);
        
        if (hr != 0)
            return;

        var filters = new IBaseFilter[1];
        while (enumerator.Next(1, filters, IntPtr.Zero) == 0)
        {
            FilterInfo pInfo;
            if (filters[0].QueryFilterInfo(out pInfo) == 0)
                Trace.WriteLine(pInfo.achName);
        }
    }

    /// <summary>
    /// The first filter whose name equals inFriendlyName exactly (case-sensitive) is returned.
    /// outFilter stays null, and the method returns false, when there is no match or when
    /// enumeration fails.
    /// </summary>
    public static bool FindFilterByName(IGraphBuilder inGraph, string inFriendlyName, out IBaseFilter outFilter)
    {
        outFilter = null;

        IEnumFilters enumerator;
        var hr = inGraph.EnumFilters(out enumerator);
        
        if (hr != 0)
            return false;

        var filters = new IBaseFilter[1];
        while (enumerator.Next(1, filters, IntPtr.Zero) == 0)
        {
            FilterInfo pInfo;
            if (filters[0].QueryFilterInfo(out pInfo) == 0 && (inFriendlyName == pInfo.achName))
            {
                outFilter = filters[0];
                break;
            }
        }
        return (outFilter != null);
    }

    /// <summary>
    /// Finds the filter on the other side of inPin, recursively does the same for each of that
    /// filter's output pins, then removes that filter from the graph. The chain is therefore
    /// removed leaf-first. A failing HRESULT throws, and the exception is caught, logged and turned
    /// into false. A failure in a nested call is handled inside that call, so the outer loop
    /// carries on. The inFilter argument is not read.
    /// </summary>
    public static bool DisconnectFilter(IGraphBuilder inGraph, IBaseFilter inFilter, IPin inPin)
    {
        try
        {
            IPin pinTo = null;
            DsError.ThrowExceptionForHR(inPin.ConnectedTo(out pinTo));

            PinInfo pInfo;
            DsError.ThrowExceptionForHR(pinTo.QueryPinInfo(out pInfo));
            var filter = pInfo.filter;
            if (filter == null)
                throw new Exception("Not Connected");

            IEnumPins enumerator;
            DsError.ThrowExceptionForHR(filter.EnumPins(out enumerator));

            var pins = new IPin[1];

            while (enumerator.Next(1, pins, IntPtr.Zero) == 0)
            {
                PinDirection dir;
                DsError.ThrowExceptionForHR(pins[0].QueryDirection(out dir));
                if (dir == PinDirection.Output)
                    DisconnectFilter(inGraph, filter, pins[0]);
            }

            DsError.ThrowExceptionForHR(inGraph.RemoveFilter(filter));
            return true;
        }
        catch (Exception ex)
        {
            EZLogger.Error("GraphUtility.RemoveDownstream: " + ex);
            return false;
        }
    }

    /// <summary>
    /// Returns false for any graph.
    /// </summary>
    public static bool CanRemoveFilter(IGraphBuilder inGraph)
    {
        return false;
    }
}
