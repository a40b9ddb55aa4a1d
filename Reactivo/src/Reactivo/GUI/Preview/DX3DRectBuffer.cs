/*
 * Keeps a GPU vertex buffer and a matching index buffer that draw a list of quads, four vertices
 * per quad, as pairs of triangles. SetVectors uploads the vertices on every call, and rebuilds
 * both buffers only when the vertex count changes or after a clear. ClearVectors overwrites the
 * vertex buffer with default values and zeroes the count. Draw binds both buffers and issues one
 * indexed draw, so SetVectors must have run first for Draw to show anything.
 */
using ValneVio.Performance;
using System;
using System.Linq;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
using SharpDX;
using D3D = SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.WPF;

namespace Reactivo.GUI.Preview
{
    class DX3DRectBuffer<T> : IDisposable where T : struct
    {
        /// <summary>
        /// Count of vertices last uploaded. It is zero after ClearVectors, which makes Draw return
        /// early and makes the next SetVectors rebuild the buffers.
        /// </summary>
        int numOfVertices = 0;
        D3D.Buffer vertices;
        /// <summary>
        /// Set by ClearVectors so that repeated clears skip mapping the buffer; SetVectors resets
        /// it.
        /// </summary>
        bool verticesCleared = false;
        VertexBufferBinding verticesBinding;
        D3D.Buffer indices;
        IncreasingArray<uint> indicesBuffer = new IncreasingArray<uint>();


        public DX3DRectBuffer()
        {

        }

        private int CurrentMaxVerticeCount
        {
            get
            {
                if (vertices == null)
                {
                    return 0;
                }
                else
                {
                    // Capacity in vertices, taken from the buffer's byte size: a 192-byte buffer
                    // with a 24-byte T holds 8.
                    return vertices.Description.SizeInBytes / Marshal.SizeOf(typeof(T));
                }
            }
        }

        private int NumOfRects
        {
            get
            {
                // Integer division, so vertices past the last full group of four are uploaded but
                // no index refers to them; 10 vertices give 2 quads.
                return numOfVertices / 4;
            }
        }

        private int NumOfTriangles
        {
            get
            {
                return NumOfRects * 2;
            }
        }

        public void SetVectors(D3D.Device device, IncreasingArray<T> vertexes)
        {
            if (vertexes.Count == 0)
            {
                ClearVectors(device);
                return;
            }
            // A count equal to the capacity reuses both buffers. A changed count, or the first
            // call after ClearVectors (numOfVertices 0), reallocates them and rebuilds the
            // indices.
            if (CurrentMaxVerticeCount != vertexes.Count || numOfVertices == 0)
            {
                var vertexBufferDescription = new BufferDescription()
                {
                    BindFlags = BindFlags.VertexBuffer,
                    CpuAccessFlags = CpuAccessFlags.Write,
                    OptionFlags = ResourceOptionFlags.None,
                    SizeInBytes = Marshal.SizeOf(typeof(T)) * vertexes.Count,
                    StructureByteStride = Marshal.SizeOf(typeof(Vector4)),
                    Usage = ResourceUsage.Dynamic
                };
                // Created zero-filled as Dynamic with CPU write access, so each call can refill it
                // through MapSubresource below.
                Disposer.Set(ref vertices, D3D.Buffer.Create<T>(device, new T[vertexes.Count], vertexBufferDescription));
                verticesBinding = new VertexBufferBinding(vertices, Marshal.SizeOf(typeof(T)), 0);
                numOfVertices = vertexes.Count;

                // Each quad needs two triangles of three indices: 8 vertices give 2 quads, 4
                // triangles and 12 indices.
                indicesBuffer.IncreaseMaxSizeTo(NumOfTriangles * 3);
                indicesBuffer.Clear();
                for (int i = 0; i < NumOfRects; i++)
                {
                    // Quad i uses vertices 4i..4i+3, split into triangles (0,1,2) and (2,3,0); for
                    // i = 1 this adds 4,5,6,6,7,4.
                    var vertexCount = (uint)(i * 4);
                    indicesBuffer.Add(vertexCount);
                    indicesBuffer.Add(vertexCount + 1);
                    indicesBuffer.Add(vertexCount + 2);
                    indicesBuffer.Add(vertexCount + 2);
                    indicesBuffer.Add(vertexCount + 3);
                    indicesBuffer.Add(vertexCount);
                }
                // The size is 4 bytes per uint, matching the R32_UInt format that Draw binds.
                var indiceBufferDesc = new BufferDescription()
                {
                    BindFlags = BindFlags.IndexBuffer,
                    CpuAccessFlags = CpuAccessFlags.Write,
                    OptionFlags = ResourceOptionFlags.None,
                    SizeInBytes = 4 * indicesBuffer.Count,
                    StructureByteStride = Marshal.SizeOf(typeof(Vector4)),
                    Usage = ResourceUsage.Dynamic
                };


                Disposer.Set(ref indices, D3D.Buffer.Create<uint>(device, indicesBuffer.Items, indiceBufferDesc));
            }
            DataStream stream;
            // WriteDiscard leaves the old contents undefined, so the whole vertex list is written
            // on every call, even when the buffers were reused.
            device.ImmediateContext.MapSubresource(vertices, 0, MapMode.WriteDiscard, D3D.MapFlags.None, out stream);
            if (vertexes.Count > 0)
            {
                stream.WriteRange(vertexes.Items, 0, vertexes.Count);
            }
            device.ImmediateContext.UnmapSubresource(vertices, 0);

            // For the same reason the indices are written again on every call, even when they have
            // not changed.
            device.ImmediateContext.MapSubresource(indices, 0, MapMode.WriteDiscard, D3D.MapFlags.None, out stream);
            if (vertexes.Count > 0)
            {
                stream.WriteRange(indicesBuffer.Items, 0, indicesBuffer.Count);
            }
            device.ImmediateContext.UnmapSubresource(indices, 0);
            


            verticesCleared = false;

        }

        public void ClearVectors(D3D.Device device)
        {
            // There is nothing to clear before the first SetVectors.
            if (vertices == null)
            {
                return;
            }
            if (verticesCleared)
            {
                return;
            }
            DataStream stream;
            device.ImmediateContext.MapSubresource(vertices, 0, MapMode.WriteDiscard, D3D.MapFlags.None, out stream);

            // Fills every slot of the buffer's capacity with a default T, not only the slots last
            // used.
            for (int i = 0; i < CurrentMaxVerticeCount; i++)
            {
                stream.Write(new T());
            }
            device.ImmediateContext.UnmapSubresource(vertices, 0);
            numOfVertices = 0;
            verticesCleared = true;
        }

        public void Draw(DeviceContext context)
        {
            // Skips drawing before any upload and after ClearVectors.
            if (vertices == null || numOfVertices == 0)
            {
                return;
            }

            context.InputAssembler.PrimitiveTopology = SharpDX.Direct3D.PrimitiveTopology.TriangleList;
            context.InputAssembler.SetIndexBuffer(indices, SharpDX.DXGI.Format.R32_UInt, 0);
            

            context.InputAssembler.SetVertexBuffers(0, verticesBinding);

            // Draws six indices per quad, e.g. 12 for 8 vertices, starting at index 0 with no base
            // vertex offset.
            context.DrawIndexed(NumOfTriangles * 3, 0, 0);

        }

        public void Dispose()
        {
            Disposer.Set(ref vertices, null);
            Disposer.Set(ref indices, null);
        }
    }
}
