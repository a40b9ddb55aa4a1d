/*
 * Opens a video file as a DirectShow graph that delivers decoded frames to a sample grabber
 * callback instead of to a window. BuildVideoGraph loads the file through an async reader and
 * calls GraphHelper.RenderAllFilters. It then finds the renderer by name, notes the decoder output
 * that feeds it, and removes the renderer. A sample grabber, and optionally a null renderer, is
 * attached after the decoder filter. The grabber's negotiated frame header goes to either the
 * caller's ICustomSampleGrabber or a new VideoSampleGrabber kept in VideoControls. Failures are
 * logged, the partial VideoControls is closed, and false is returned.
 */
using ValneVio.SystemUtils;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace ValneVio.Video
{
    public class VideoBuilder
    {
        /// <summary>
        /// Returns true with a filled VideoControls, or false after logging; on an exception vc is
        /// set to null. Passing customSampleGrabber routes frames to it, and the caller keeps
        /// ownership of it; passing null creates a VideoSampleGrabber owned by vc.
        /// </summary>
        public static bool TryToOpenVideo(string videoFileName, out VideoControls vc, ICustomSampleGrabber customSampleGrabber = null)
        {
            return BuildVideoGraph(videoFileName, out vc, customSampleGrabber);
        }

        private static bool BuildVideoGraph(string videoFileName, out VideoControls vc, ICustomSampleGrabber customSampleGrabber)
        {
            // Created before the try so that the catch block can Close whatever graph and grabber
            // were already attached to it.
            vc = new VideoControls();
            try
            {
                IGraphBuilder graphBuilder = (IGraphBuilder)new FilterGraph();
                if (graphBuilder == null)
                {
                    return false;
                }
                vc.GraphBuilder = graphBuilder;

                IFileSourceFilter fileSource = (IFileSourceFilter)new AsyncReader();
                // Load must succeed before the reader is added. Each failed HRESULT here becomes
                // an exception, which the catch below turns into a false result.
                DsError.ThrowExceptionForHR(fileSource.Load(videoFileName, null));
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter((IBaseFilter)fileSource, StringTable.aft(614202901)));
                DsError.ThrowExceptionForHR(GraphHelper.RenderAllFilters(graphBuilder));

                IBaseFilter renderer;
                // The renderer is looked up by a name taken from StringTable. If no filter with
                // that name exists after RenderAllFilters, the open fails.
                if (!GraphHelper.FindFilterByName(graphBuilder, StringTable.aft(614202912), out renderer))
                {
                    throw new Exception(StringTable.aft(614202935));
                }
                IPin rendererInput = DsFindPin.ByDirection(renderer, PinDirection.Input, 0);
                if (rendererInput == null)
                {
                    throw new Exception(StringTable.aft(614202967));
                }
                IPin decoderOutput;
                // The upstream output pin has to be read before RemoveFilter, because removing the
                // renderer disconnects its input and the link to the decoder would be lost.
                DsError.ThrowExceptionForHR(rendererInput.ConnectedTo(out decoderOutput));
                DsError.ThrowExceptionForHR(graphBuilder.RemoveFilter(renderer));

                IEnumMediaTypes enumMediaTypes;
                // Walks every media type the decoder output offers. Next returns 0 while it still
                // fetches a type. An RGB24 video type only produces a trace line and does not
                // change which path is taken. Each fetched type is freed after inspection.
                decoderOutput.EnumMediaTypes(out enumMediaTypes);
                AMMediaType[] mediaTypes = new AMMediaType[1];
                while (enumMediaTypes.Next(1, mediaTypes, IntPtr.Zero) == 0)
                {
                    if (mediaTypes[0].majorType == MediaType.Video && mediaTypes[0].subType == MediaSubType.RGB24)
                    {
                        Trace.WriteLine(StringTable.aft(614203000));
                    }
                    DsUtils.FreeAMMediaType(mediaTypes[0]);
                }

                PinInfo pinInfo;
                // QueryPinInfo yields the filter that owns the decoder output pin, and the grabber
                // is connected after that filter. FreePinInfo releases that filter reference, so
                // it must come after the grabber is attached.
                DsError.ThrowExceptionForHR(decoderOutput.QueryPinInfo(out pinInfo));
                if (customSampleGrabber != null)
                {
                    AddCustomSampleGrabber(vc, pinInfo.filter, customSampleGrabber, true);
                }
                else
                {
                    VideoSampleGrabber sampleGrabber = new VideoSampleGrabber();
                    AddSampleGrabber(vc, pinInfo.filter, sampleGrabber, true);
                }
                DsUtils.FreePinInfo(pinInfo);

                // MediaControl and MediaSeeking are the same graph object viewed through other COM
                // interfaces, not separate objects.
                vc.MediaControl = (IMediaControl)graphBuilder;
                if (vc.MediaControl == null)
                {
                    throw new Exception("Failed to create IMediaControl interface");
                }
                vc.MediaSeeking = (IMediaSeeking)graphBuilder;
                if (vc.MediaSeeking == null)
                {
                    throw new Exception("Failed to create IMediaSeeking interface");
                }
            }
            catch (Exception ex)
            {
                EZLogger.Error(StringTable.aft(614203094) + ex.ToString());
                vc.Close();
                vc = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a sample grabber restricted to RGB24 video and connects it after sourceFilter, at
        /// pin index 0 as passed to GraphHelper.ConnectFilters. It can end the chain with a null
        /// renderer, then stores the negotiated BITMAPINFOHEADER in csg.Bmh. csg must also
        /// implement ISampleGrabberCB, because it is cast to that interface. A failed step throws,
        /// and filters added before that step stay in the graph.
        /// </summary>
        public static void AddCustomSampleGrabber(VideoControls vc, IBaseFilter sourceFilter, ICustomSampleGrabber csg, bool addNullRenderer = true)
        {
            ISampleGrabber pSampleGrabber = (ISampleGrabber)new DirectShowLib.SampleGrabber();
            if (pSampleGrabber == null)
            {
                throw new Exception("Failed to create SampleGrabber");
            }

            IBaseFilter pSGBaseFilter = (IBaseFilter)pSampleGrabber;
            if (pSGBaseFilter == null)
            {
                throw new Exception("Failed to create IBaseFilter interface");
            }

            // Any non-zero HRESULT counts as failure here, not only negative error codes.
            if (vc.GraphBuilder.AddFilter(pSGBaseFilter, "Sample Grabber") != 0)
            {
                throw new Exception("Failed to add SampleGrabber to graph");
            }

            // Only the major type, subtype and format type are set. The grabber therefore accepts
            // only RGB24 video, and ConnectFilters below fails if the upstream filter cannot
            // connect in that format.
            AMMediaType mediaType = new AMMediaType();
            mediaType.majorType = MediaType.Video;
            mediaType.subType = MediaSubType.RGB24;
            mediaType.formatType = FormatType.VideoInfo;
            if (pSampleGrabber.SetMediaType(mediaType) != 0)
            {
                throw new Exception("Failed to set media type to SampleGrabber");
            }
            DsUtils.FreeAMMediaType(mediaType);

            if (pSampleGrabber.SetBufferSamples(true) != 0)
            {
                throw new Exception("Failed to set SetBufferSamples");
            }
            // Callback mode 1 selects ISampleGrabberCB.BufferCB, which receives a pointer to the
            // frame bytes. SetBufferSamples(true) additionally keeps a copy of the last sample
            // inside the grabber.
            if (pSampleGrabber.SetCallback((ISampleGrabberCB)csg, 1) != 0)
            {
                throw new Exception("Failed to set Callback");
            }
            if (!GraphHelper.ConnectFilters(vc.GraphBuilder, sourceFilter, 0, pSGBaseFilter, 0))
            {
                throw new Exception("Failed to connect filter");
            }

            // The null renderer ends the chain, so samples are discarded after the grabber has
            // passed them to the callback.
            if (addNullRenderer)
            {
                IBaseFilter nullRenderer = (IBaseFilter)new NullRenderer();
                if (nullRenderer == null)
                {
                    throw new Exception("Failed to create NullRenderer");
                }
                if (vc.GraphBuilder.AddFilter(nullRenderer, "NullRenderer") != 0)
                {
                    throw new Exception("Failed add nullRenderer to graph");
                }
                if (!GraphHelper.ConnectFilters(vc.GraphBuilder, pSGBaseFilter, 0, nullRenderer, 0))
                {
                    throw new Exception("Failed to connect filter");
                }
            }

            // The connected media type exists only after the connection is made, so this must
            // follow ConnectFilters. With FormatType.VideoInfo, formatPtr points to a
            // VideoInfoHeader. Its BmiHeader gives the size and layout of each callback buffer,
            // for example 640x480 at 24 bits per pixel gives 640*480*3 = 921600 bytes.
            AMMediaType AMMedia = new AMMediaType();
            if (pSampleGrabber.GetConnectedMediaType(AMMedia) != 0)
            {
                throw new Exception("Failed to change connect media type");
            }

            try
            {
                if (AMMedia.formatType != FormatType.VideoInfo)
                {
                    throw new Exception("Invalid media type");
                }
                VideoInfoHeader VIH = new VideoInfoHeader();
                Marshal.PtrToStructure<VideoInfoHeader>(AMMedia.formatPtr, VIH);
                csg.Bmh = VIH.BmiHeader;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Frees the connected type on both success and failure.
                DsUtils.FreeAMMediaType(AMMedia);
            }
        }

        /// <summary>
        /// Does the same steps as AddCustomSampleGrabber for the built-in VideoSampleGrabber. The
        /// grabber is stored in vc before SetCallback, so vc.Close also closes it if a later step
        /// throws. The frame header is delivered through SetBitmapInfoHeader instead of a Bmh
        /// property.
        /// </summary>
        private static void AddSampleGrabber(VideoControls vc, IBaseFilter sourceFilter, VideoSampleGrabber videoSampleGrabber, bool addNullRenderer)
        {
            ISampleGrabber pSampleGrabber = (ISampleGrabber)new DirectShowLib.SampleGrabber();
            if (pSampleGrabber == null)
            {
                throw new Exception("Failed to create SampleGrabber");
            }

            IBaseFilter pSGBaseFilter = (IBaseFilter)pSampleGrabber;
            if (pSGBaseFilter == null)
            {
                throw new Exception("Failed to create IBaseFilter interface");
            }

            if (vc.GraphBuilder.AddFilter(pSGBaseFilter, "Sample Grabber") != 0)
            {
                throw new Exception("Failed to add SampleGrabber to graph");
            }

            AMMediaType mediaType = new AMMediaType();
            mediaType.majorType = MediaType.Video;
            mediaType.subType = MediaSubType.RGB24;
            mediaType.formatType = FormatType.VideoInfo;
            if (pSampleGrabber.SetMediaType(mediaType) != 0)
            {
                throw new Exception("Failed to set media type to SampleGrabber");
            }
            DsUtils.FreeAMMediaType(mediaType);

            if (pSampleGrabber.SetBufferSamples(true) != 0)
            {
                throw new Exception("Failed to set SetBufferSamples");
            }

            vc.VideoSampleGrabber = videoSampleGrabber;
            if (pSampleGrabber.SetCallback((ISampleGrabberCB)videoSampleGrabber, 1) != 0)
            {
                throw new Exception("Failed to set Callback");
            }
            if (!GraphHelper.ConnectFilters(vc.GraphBuilder, sourceFilter, 0, pSGBaseFilter, 0))
            {
                throw new Exception("Failed to connect filter");
            }

            if (addNullRenderer)
            {
                IBaseFilter nullRenderer = (IBaseFilter)new NullRenderer();
                if (nullRenderer == null)
                {
                    throw new Exception("Failed to create NullRenderer");
                }
                if (vc.GraphBuilder.AddFilter(nullRenderer, "NullRenderer") != 0)
                {
                    throw new Exception("Failed add nullRenderer to graph");
                }
                if (!GraphHelper.ConnectFilters(vc.GraphBuilder, pSGBaseFilter, 0, nullRenderer, 0))
                {
                    throw new Exception("Failed to connect filter");
                }
            }

            AMMediaType AMMedia = new AMMediaType();
            if (pSampleGrabber.GetConnectedMediaType(AMMedia) != 0)
            {
                throw new Exception("Failed to change connect media type");
            }

            // Frees the type before throwing, because there is no finally block on this path.
            if (AMMedia.formatType != FormatType.VideoInfo)
            {
                DsUtils.FreeAMMediaType(AMMedia);
                throw new Exception("Invalid media type");
            }

            VideoInfoHeader VIH = new VideoInfoHeader();
            Marshal.PtrToStructure<VideoInfoHeader>(AMMedia.formatPtr, VIH);
            videoSampleGrabber.SetBitmapInfoHeader(VIH.BmiHeader);
            DsUtils.FreeAMMediaType(AMMedia);
        }
    }
}
