/*
 * Connects, renders, lists, finds and removes filters in a DirectShow filter graph through its
 * IGraphBuilder. Each helper walks the graph with COM enumerators, fetching one filter or pin per
 * Next call and stopping at the first nonzero result. Failures come back as a false result or an
 * HRESULT, or are written to the log or trace output; ConnectFilerPins is the only caller of
 * EnumFilters, and it uses it to trace filter names after a failed connect. RenderRemainingPins
 * works with DoOneFilterPins to render every unconnected output pin, and RemoveDownstreamFilters
 * calls itself to prune a branch.
 */
using System;
using DirectShowLib;
using ValneVio.SystemUtils;

namespace ValneVio.Video
{
    internal class DirectShowHelpers
    {
        #region Constructors

        #endregion

        #region Methods

        /// <summary>
        /// Picks the output pin at position sourceOutPin among the source's output pins and the
        /// input pin at position destInPin among the destination's input pins, returning false at
        /// once if either one is missing.
        /// </summary>
        public static bool ConnectFilerPins(IGraphBuilder gb, IBaseFilter source, int sourceOutPin, IBaseFilter destination, int destInPin)
        {
            IPin pinOutput = DsFindPin.ByDirection(source, PinDirection.Output, sourceOutPin);
            if (pinOutput == null)
            {
                return false;
            }
            PinInfo pinInfo;
            pinOutput.QueryPinInfo(out pinInfo);
            DsUtils.FreePinInfo(pinInfo);

            IPin pinInput = DsFindPin.ByDirection(destination, PinDirection.Input, destInPin);
            if (pinInput == null)
            {
                return false;
            }
            pinInput.QueryPinInfo(out pinInfo);
            DsUtils.FreePinInfo(pinInfo);

            int hr = gb.Connect(pinOutput, pinInput);

            // Connect results of 0 and 262722 both count as success; any other HRESULT is logged
            // with its error text, and the graph's filter names are traced before returning false.
            if (hr == 0 || hr == 262722)
            {
                return true;
            }
            string errorMessage = DsError.GetErrorText(hr);
            EZLogger.Error(errorMessage);
            EnumFilters(gb);
            return false;
        }

        /// <summary>
        /// Returns 0 once every filter has been visited, or the first nonzero HRESULT from creating
        /// the enumerator or from DoOneFilterPins.
        /// </summary>
        public static int RenderRemainingPins(IGraphBuilder gb)
        {
            int hr = 0;

            IEnumFilters pEnum;

            hr = gb.EnumFilters(out pEnum);
            if (hr != 0)
            {
                return hr;
            }

            IBaseFilter[] pBF = new IBaseFilter[1];

            // Next returns 0 only while it fetched a filter. If rendering added filters, the walk
            // restarts from the first filter. Any other value ends the walk.
            int hrNext;
            while ((hrNext = pEnum.Next(1, pBF, IntPtr.Zero)) == 0 || hrNext == DsResults.E_EnumOutOfSync)
            {
                if (hrNext != 0)
                {
                    pEnum.Reset();
                    continue;
                }
                hr = DoOneFilterPins(gb, pBF[0]);
                if (hr != 0)
                {
                    return hr;
                }
            }

            return 0;
        }

        /// <summary>
        /// Renders each output pin of one filter that has nothing connected, and returns the first
        /// failing HRESULT from EnumPins or Render, or 0.
        /// </summary>
        private static int DoOneFilterPins(IGraphBuilder gb, IBaseFilter pFilter)
        {
            int hr = 0;

            IEnumPins pinEnum;
            hr = pFilter.EnumPins(out pinEnum);
            if (hr != 0)
            {
                return hr;
            }

            IPin[] pPin = new IPin[1];
            while (pinEnum.Next(pPin.Length, pPin, IntPtr.Zero) == 0)
            {
                PinInfo info;
                if (pPin[0].QueryPinInfo(out info) == 0)
                {
                    bool bOutput = (info.dir == PinDirection.Output);
                    DsUtils.FreePinInfo(info);
                    if (bOutput)
                    {
                        IPin pTo;
                        // A nonzero ConnectedTo result marks the pin as free, so only open outputs
                        // are rendered and paths that already exist stay as they are.
                        if (pPin[0].ConnectedTo(out pTo) != 0)
                        {
                            // Render can add filters to the graph, which is why the outer walk in
                            // RenderRemainingPins has to handle an out-of-sync enumerator.
                            hr = gb.Render(pPin[0]);
                            if (hr != 0)
                            {
                                return hr;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes each filter's name to trace output and quietly stops if the enumerator cannot be
        /// created.
        /// </summary>
        public static void EnumFilters(IGraphBuilder gb)
        {
            int hr = 0;

            IEnumFilters pEnum;
            hr = gb.EnumFilters(out pEnum);
            if (hr != 0)
            {
                return;
            }

            IBaseFilter[] pBF = new IBaseFilter[1];
            while (pEnum.Next(1, pBF, IntPtr.Zero) == 0)
            {
                FilterInfo fi;
                hr = pBF[0].QueryFilterInfo(out fi);
                if (hr == 0)
                {
                    System.Diagnostics.Trace.WriteLine(fi.achName);
                }
            }
        }

        /// <summary>
        /// Returns true with the first filter whose name equals filterName; otherwise filter stays
        /// null and the result is false.
        /// </summary>
        public static bool FindFilter(IGraphBuilder gb, string filterName, out IBaseFilter filter)
        {
            filter = null;
            int hr = 0;

            IEnumFilters pEnum;
            hr = gb.EnumFilters(out pEnum);
            if (hr != 0)
            {
                return false;
            }

            IBaseFilter[] pBF = new IBaseFilter[1];
            while (pEnum.Next(1, pBF, IntPtr.Zero) == 0)
            {
                FilterInfo fi;
                hr = pBF[0].QueryFilterInfo(out fi);
                if (hr == 0)
                {
                    // String equality is ordinal and case-sensitive, so a name that differs only
                    // in case does not match.
                    if (filterName == fi.achName)
                    {
                        filter = pBF[0];
                        break;
                    }
                }
            }

            return (filter != null);
        }

        /// <summary>
        /// Removes all of the filters downstream of the given pin.
        /// </summary>
        // http://msdn.microsoft.com/en-us/library/cc369662.aspx
        public static bool RemoveDownstreamFilters(IGraphBuilder graph, IBaseFilter filter, IPin pin)
        {
            int hr = 0;
            try
            {
                IPin pinTo = null;
                // A failing HRESULT here, such as a pin with nothing connected, throws into the
                // catch below, so the method returns false.
                hr = pin.ConnectedTo(out pinTo);
                DsError.ThrowExceptionForHR(hr);

                PinInfo pi;
                hr = pinTo.QueryPinInfo(out pi);
                DsError.ThrowExceptionForHR(hr);

                IBaseFilter filterNext = pi.filter;
                if (filterNext == null)
                {
                    throw new Exception(VideoResourceStrings.DecodeString(1841537229, 1680764081, 1949876301));
                }

                IEnumPins pinEnum;
                hr = filterNext.EnumPins(out pinEnum);
                DsError.ThrowExceptionForHR(hr);

                IPin[] pins = new IPin[1];
                // Each output pin of the next filter starts its own recursive removal, so the
                // filter furthest downstream is removed first.
                while (pinEnum.Next(1, pins, IntPtr.Zero) == 0)
                {
                    PinDirection pinDirection;
                    hr = pins[0].QueryDirection(out pinDirection);
                    DsError.ThrowExceptionForHR(hr);

                    if (pinDirection == PinDirection.Output)
                    {
                        // The inner call's result is not checked; a branch that fails is logged
                        // inside that call and the loop moves on to the next pin.
                        RemoveDownstreamFilters(graph, filterNext, pins[0]);
                    }
                }

                // The next filter is removed only after all of its output branches have been
                // handled.
                hr = graph.RemoveFilter(filterNext);
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                // A failure partway through leaves any filters already removed out of the graph.
                EZLogger.Error(VideoResourceStrings.DecodeString(1338043549, 1680764147, 1949876253) + ex.ToString());
                return false;
            }

            return true;
        }

        public static bool RemoveVideoRenderer(IGraphBuilder gb)
        {
            return false;
        }

        #endregion

        #region Properties

        #endregion
    }
}
