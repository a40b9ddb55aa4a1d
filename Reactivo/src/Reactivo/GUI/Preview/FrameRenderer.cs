/*
 * Turns each incoming RenderFrame into textured quads and draws them as a preview of glowing dots.
 * Present fills the write side of a DoubleBuffer<DXFrame> with one dark quad and one larger light
 * quad per point. Render takes the read side, uploads it into two DX3DRectBuffers, and draws the
 * dark quads with the Dark texture before the light quads with the Glow texture. Both sides lock
 * dbVertexes only around the buffer hand-offs. Render draws nothing until InitDX has created both
 * textures.
 */
using SharpDX.Direct3D11;
using ValneVio;
using ValneVio.Performance;
using ValneVio.SystemUtils;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpDX.DXGI;
using D3D = SharpDX.Direct3D11;
using SharpDX;
using SharpDX.WPF;
using System.Windows;
using Reactivo.Data.Frames;

namespace Reactivo.GUI.Preview
{
    class FrameRenderer : OutputDevice
    {
        /// <summary>
        /// Decoded once in the constructor from application resources; InitDX turns them into GPU
        /// textures for each device.
        /// </summary>
        BitmapImage biGlow;
        BitmapImage biDark;
        SharpDX.Direct3D11.ShaderResourceView srvGlow = null;
        SharpDX.Direct3D11.ShaderResourceView srvDark = null;

        DX3DRectBuffer<ColorTextureVertex> darkRects = new DX3DRectBuffer<ColorTextureVertex>();
        DX3DRectBuffer<ColorTextureVertex> lightRects = new DX3DRectBuffer<ColorTextureVertex>();



        /// <summary>
        /// Hands DXFrame batches from Present (the writer) to Render (the reader); every access
        /// goes through a lock on this object.
        /// </summary>
        DoubleBuffer<DXFrame> dbVertexes = new DoubleBuffer<DXFrame>();

        IncreasingArray<ColorRGBW> previewColors = new IncreasingArray<ColorRGBW>();
        public FrameRenderer()
        {
            biGlow = new BitmapImage();
            biGlow.BeginInit();
            biGlow.UriSource = new Uri("pack://application:,,,/Reactivo;component/resources/Glow.png");
            biGlow.EndInit();

            biDark = new BitmapImage();
            biDark.BeginInit();
            biDark.UriSource = new Uri("pack://application:,,,/Reactivo;component/resources/Dark.png");
            biDark.EndInit();

        }

        public void InitDX(D3D.Device device)
        {
            // Drops the old textures and buffers first, then rebuilds both rect buffers, since
            // CloseDX leaves them null.
            CloseDX();
            Disposer.Set(ref srvGlow, DXUtils.WPFBS2DX11ShaderResourceView(device, biGlow));
            Disposer.Set(ref srvDark, DXUtils.WPFBS2DX11ShaderResourceView(device, biDark));
            lightRects = new DX3DRectBuffer<ColorTextureVertex>();
            darkRects = new DX3DRectBuffer<ColorTextureVertex>();
        }

        #region Render
        public void Render(SharpDXContext dxContext)
        {
            if (srvGlow == null || srvDark == null)
            {
                return;
            }
            DXFrame drawBatch = null;
            lock (dbVertexes)
            {
                drawBatch = dbVertexes.GetReadBuffer();
            }
            // When no new batch is ready, the previous upload stays in the rect buffers and is
            // drawn again.
            if (drawBatch != null)
            {
                lightRects.SetVectors(dxContext.Device, drawBatch.LightVertices);
                darkRects.SetVectors(dxContext.Device, drawBatch.DarkVertices);
            }
            // Dark quads go first so the glow quads blend over them.
            dxContext.Context.PixelShader.SetShaderResource(0, srvDark);
            darkRects.Draw(dxContext.Context);
            dxContext.Context.PixelShader.SetShaderResource(0, srvGlow);
            lightRects.Draw(dxContext.Context);

            if (drawBatch != null)
            {
                // Emptied before EndReading returns it to the double buffer.
                drawBatch.Clear();
                lock (dbVertexes)
                {
                    dbVertexes.EndReading();
                }
            }
        }
        #endregion

        public void Dispose()
        {
            CloseDX();
        }
        public void Present(RenderFrame frame)
        {
            DXFrame drawBatch = null;
            lock(dbVertexes)
            {
                drawBatch = dbVertexes.GetWriteBuffer();
            }

            // No write buffer is free, so this frame is dropped.
            if(drawBatch==null)
            {
                return;
            }

            drawBatch.Clear();

            // Overwritten for each point before it is used.
            uint blackColor = uint.MaxValue;

            // Half the size of a dark quad, which is therefore 0.05 wide. The light quad's half
            // size is a third larger, about 0.0333, so the glow extends past the dark square.
            float halfPoint = 0.025f;
            float halfPointLight = halfPoint * 4f / 3f;

            foreach (DeviceFrame df in frame.Frames)
            {
                var points = df.Points;
                for (int i = 0; i < points.Count; i++)
                {
                    ColorRGBW col = points[i].Color;
                    col.ConvertToRGBPreview();

                    // Normalises the colour to full brightness and moves its intensity into alpha.
                    // For R 100, G 50, B 0 the maximum is 100, so alpha becomes 100 and the colour
                    // becomes 255, 127, 0 (the cast truncates 127.5).
                    byte maxcolor = col.R;
                    if (maxcolor < col.G)
                    {
                        maxcolor = col.G;
                    }
                    if (maxcolor < col.B)
                    {
                        maxcolor = col.B;
                    }

                    col.A = maxcolor;
                    col.R = (byte)(255f * col.R / maxcolor);
                    col.G = (byte)(255f * col.G / maxcolor);
                    col.B = (byte)(255f * col.B / maxcolor);

                    uint color = col.ToUInt32RGBA();
                    col.Set(0, 0, 0);
                    // The dark quad is black with alpha 255 minus the maximum, 155 in that
                    // example. Dim points therefore darken their spot, while points at full
                    // brightness leave it untouched.
                    col.A = (byte)(255 - maxcolor);
                    blackColor = col.ToUInt32RGBA();

                    // Both coordinates are shifted by 0.5, with Y flipped first: x 0.75, y 0.2
                    // becomes 0.25, 0.3. A larger Pos.Y lands lower in the y-up view.
                    float x = (float)df.Points[i].Pos.X;
                    x -= 0.5f;

                    float y = (float)df.Points[i].Pos.Y;
                    y = 1 - y;
                    y -= 0.5f;

                    ColorTextureVertex ctv = new ColorTextureVertex();
                    // Corners go top-left, top-right, bottom-right, bottom-left, matching
                    // DX3DRectBuffer's index order (0,1,2),(2,3,0); texture v is 1 at the top.
                    ctv.Set(x - halfPoint, y + halfPoint, 0, 0, 1, blackColor);
                    drawBatch.DarkVertices.Add(ctv);
                    ctv.Set(x + halfPoint, y + halfPoint, 0, 1, 1, blackColor);
                    drawBatch.DarkVertices.Add(ctv);
                    ctv.Set(x + halfPoint, y - halfPoint, 0, 1, 0, blackColor);
                    drawBatch.DarkVertices.Add(ctv);
                    ctv.Set(x - halfPoint, y - halfPoint, 0, 0, 0, blackColor);
                    drawBatch.DarkVertices.Add(ctv);

                    ctv = new ColorTextureVertex();
                    ctv.Set(x - halfPointLight, y + halfPointLight, 0, 0, 1, color);
                    drawBatch.LightVertices.Add(ctv);
                    ctv.Set(x + halfPointLight, y + halfPointLight, 0, 1, 1, color);
                    drawBatch.LightVertices.Add(ctv);
                    ctv.Set(x + halfPointLight, y - halfPointLight, 0, 1, 0, color);
                    drawBatch.LightVertices.Add(ctv);
                    ctv.Set(x - halfPointLight, y - halfPointLight, 0, 0, 0, color);
                    drawBatch.LightVertices.Add(ctv);
                }
            }
            lock (dbVertexes)
            {
                dbVertexes.EndWriting();
            }
        }

        #region Disposal
        public void CloseDX()
        {
            // Render's texture check returns early while these are null, so the null rect buffers
            // left here are not drawn before the next InitDX.
            Disposer.Set(ref srvGlow, null);
            Disposer.Set(ref srvDark, null);
            Disposer.Set(ref lightRects, null);
            Disposer.Set(ref darkRects, null);
        }

        public void Close()
        {
        }
        #endregion
    }
}
