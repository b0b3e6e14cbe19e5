/*
 * Draws the viewer's scene through Managed DirectX Direct3D, supplying device-backed versions of
 * the drawing operations declared by Renderer. Initialize creates the device, tries the highest
 * multisample level the hardware accepts, and sets up fonts and two small shared vertex buffers;
 * every later call needs that device. A frame runs Begin (clear and load the view and projection
 * matrices), then line, polygon, box and text calls, then End (finish the scene and present).
 * Boxes are built once into vertex buffers held by an HlpDxMesh, and the renderer keeps a list of
 * those meshes so that Dispose can release their buffers. A viewport or antialiasing change
 * re-runs Initialize, which disposes the old device and clears every cached mesh, so each box is
 * rebuilt on its next draw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using TELRETIA.AWoodWall;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace TELRETIA.AWoodWall
{
    //
    // HlpDxMesh
    //

    public class HlpDxMesh : HlpMesh
    {
        /// <summary>
        /// Filled triangles: 36 vertices for a box, 6 faces of 2 triangles each.
        /// </summary>
        public Microsoft.DirectX.Direct3D.VertexBuffer _TriangleBuffer = null;
        /// <summary>
        /// Box edges: 24 vertices for 12 lines. Stays null if DrawBox built the box without a pen.
        /// </summary>
        public Microsoft.DirectX.Direct3D.VertexBuffer _LineBuffer = null;

        public override bool Draw(Renderer vwr)
        {
            return true;
        }

        /// <summary>
        /// Releases the device buffers as well as the base data. Setting the fields to null makes
        /// IsValid false, so DrawBox rebuilds the buffers on the next call.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            if (_TriangleBuffer != null)    { _TriangleBuffer.Dispose();    _TriangleBuffer = null;     }
            if (_LineBuffer != null)        { _LineBuffer.Dispose();        _LineBuffer = null;         }
        }

        public override bool IsValid
        {  
            get { return (_TriangleBuffer != null || _LineBuffer != null); } 
        }
    }

    //
    // RendererMDX : Renderer
    //

    public class RendererMDX : Renderer
    {
        /// <summary>
        /// Staging arrays for DrawBox. Their sizes match the vertex counts of HlpDxMesh: 12 edges ×
        /// 2 = 24 and 6 faces × 6 = 36.
        /// </summary>
        private CustomVertex.PositionColored[] _DrawBoxLineBuffer = new CustomVertex.PositionColored[24];
        private CustomVertex.PositionColored[] _DrawBoxTriangleBuffer = new CustomVertex.PositionColored[36];

        protected Microsoft.DirectX.Direct3D.Font _DxFont;
        protected Microsoft.DirectX.Direct3D.Font _DxFontBold;
        protected Microsoft.DirectX.Direct3D.Device _DxDevice;
        /// <summary>
        /// Two-vertex buffer that every DrawLine call refills and redraws.
        /// </summary>
        protected Microsoft.DirectX.Direct3D.VertexBuffer _DxLineBuffer;
        /// <summary>
        /// Six-vertex buffer that every DrawPoly call refills. It holds up to two triangles.
        /// </summary>
        protected Microsoft.DirectX.Direct3D.VertexBuffer _DxQuadBuffer;
        /// <summary>
        /// Receives the transposed _Model matrix in Begin and is loaded as the device's view
        /// transform.
        /// </summary>
        protected Microsoft.DirectX.Matrix _DxModel;    
        protected Microsoft.DirectX.Matrix _DxProjection;
        protected Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[] _DxQuadVerts;
        protected Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[] _DxLineVerts;
        protected Microsoft.DirectX.Direct3D.PresentParameters _DxPresentParams;
        /// <summary>
        /// The mesh that DrawBox is building or drawing right now.
        /// </summary>
        protected HlpDxMesh _DxMesh;

        /// <summary>
        /// Every mesh DrawBox has used since the last Dispose. Dispose clears each one before it
        /// releases the device.
        /// </summary>
        private List<HlpMesh> _DxObjects = new List<HlpMesh>();

        public RendererMDX()
        {
            _Type = ViewerType.DirectX;
        }

        public RendererMDX(Control ctrl) : base(ctrl)
        {
            _Type = ViewerType.DirectX;
        }

        public override void DrawString(string str, int x, int y)
        {
            if (_DxDevice != null)
            {
                _DxFont.DrawText(null, str, x, y, _FontColor);
            }
        }

        public override void DrawString(string str, int x, int y, Color color, bool bold)
        {
            if (_DxDevice != null)
            {
                Microsoft.DirectX.Direct3D.Font f = bold ? _DxFontBold : _DxFont;
                f.DrawText(null, str, x, y, color);
            }
        }
      
      /// <summary>
      /// Creates the device and all device-owned resources. It runs again from SetViewport and the
      /// Antialiasing setter, and those runs replace everything created earlier.
      /// </summary>
      public override void Initialize()
        {
            base.Initialize();

            // Dispose also clears every cached mesh, because those buffers belong to the old
            // device.
            if (_DxDevice != null) Dispose();
                        
            _DxPresentParams = new PresentParameters();
            _DxPresentParams.Windowed = true;    
            _DxPresentParams.AutoDepthStencilFormat = DepthFormat.D16;
            _DxPresentParams.EnableAutoDepthStencil = true;

            _DxPresentParams.SwapEffect = SwapEffect.Discard;                    
            // Antialiasing starts from the highest level in MultiSampleType. The loop below steps
            // down from there.
            _DxPresentParams.MultiSample = _Antialiasing ? MultiSampleType.SixteenSamples : MultiSampleType.None;
                            
            if(_Antialiasing)
            {

                bool success = false;
                // Each failed device creation lowers the enum value by one: 16 samples, then 15,
                // down to 2, then NonMaskable, then None. For example, hardware that accepts 4
                // samples fails 16 through 5 and succeeds at 4.
                while(_DxPresentParams.MultiSample!=MultiSampleType.None && !success)
                {
                    try
                    {
                        _DxDevice = new Device(0, DeviceType.Hardware, _ParentCtrl, CreateFlags.MixedVertexProcessing, 
                                               new PresentParameters[] { _DxPresentParams });
                        success = true;
                    }
                    catch
                    {
                        _DxPresentParams.MultiSample--;
                    }                    
                }
                // The loop has reached None without success, so this tries once more with no
                // multisampling. An exception here is not caught and passes to the caller.
                if (!success)
                {
                    _DxDevice = new Device(0, DeviceType.Hardware, _ParentCtrl, CreateFlags.MixedVertexProcessing,
                                           new PresentParameters[] { _DxPresentParams });
                }
            }
            else
            {
                _DxDevice = new Device(0, DeviceType.Hardware, _ParentCtrl, CreateFlags.MixedVertexProcessing,
                                      new PresentParameters[] { _DxPresentParams }); 
            }
            
            // These are the default depth and cull states. DrawPoly, DrawCursor and DrawHelpers
            // reset the device to these exact values after they change them.
            _DxDevice.RenderState.CullMode = Culling ? Cull.Clockwise : Cull.None;
            _DxDevice.RenderState.ZBufferEnable = true;
            _DxDevice.RenderState.ZBufferFunction = Compare.LessEqual;
            _DxDevice.RenderState.ZBufferWriteEnable = true;
            
               
            _DxDevice.RenderState.AlphaBlendEnable = true;
            _DxDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            _DxDevice.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            // Lighting is off, so the per-vertex PositionColored colours are drawn as given.
            _DxDevice.RenderState.Lighting = false;

            _DxLineBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 2, _DxDevice, 0, 
                CustomVertex.PositionColored.Format, Pool.Default);
            _DxQuadBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 6, _DxDevice, 0,
                CustomVertex.PositionColored.Format, Pool.Default);

            // The enum value is the sample count. The 4-sample case above yields "DirectX (4
            // samples)".
            if (_DxPresentParams.MultiSample != MultiSampleType.None)
                _ViewerVersion = "DirectX (" + ((int)_DxPresentParams.MultiSample).ToString() + " samples)";
            else
                _ViewerVersion = "DirectX";

            _DxQuadVerts = new CustomVertex.PositionColored[6];
            _DxLineVerts = new CustomVertex.PositionColored[2];
            // A negative height asks for a character height of _FontSize rather than a cell
            // height, as in GDI font creation.
            _DxFont = new Microsoft.DirectX.Direct3D.Font(_DxDevice, -_FontSize, 0, FontWeight.Normal,    1, false, CharacterSet.Default, Precision.Default, FontQuality.ClearTypeNatural, PitchAndFamily.DefaultPitch, _FontName);
            _DxFontBold = new Microsoft.DirectX.Direct3D.Font(_DxDevice, -_FontSize, 0, FontWeight.Bold, 1, false, CharacterSet.Default, Precision.Default, FontQuality.ClearTypeNatural, PitchAndFamily.DefaultPitch, _FontName);
            _DxDevice.DeviceResizing += new System.ComponentModel.CancelEventHandler(this._DxDevice_DeviceResizing);
            _DxDevice.DeviceLost += new System.EventHandler(this._DxDevice_DeviceLost);
            _DxDevice.DeviceReset += new System.EventHandler(this._DxDevice_DeviceReset);
        }

        void _DxDevice_DeviceReset(object sender, EventArgs e)
        {
            
        }

        void _DxDevice_DeviceLost(object sender, EventArgs e)
        {
            
        }

        void _DxDevice_DeviceResizing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Clears colour and depth (depth to 1.0, the far plane) and opens the scene. base.Begin
        /// runs last, so anything it draws already uses the new view and projection.
        /// </summary>
        public override void Begin()
        {
            if (_DxDevice == null) return;

            _DxDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer, _ClearColor, 1.0f, 0);
            _DxDevice.BeginScene();
 
            // The model matrix is copied transposed and the projection matrix as stored. The two
            // helpers differ only in that index order.
            SetDxMatrixTransposed(_Model, ref _DxModel);
            SetDxMatrix(_Projection, ref _DxProjection);
            _DxDevice.Transform.View = _DxModel;
            _DxDevice.Transform.Projection = _DxProjection;

            base.Begin();
        }

        /// <summary>
        /// Passes the change straight to the device, so it applies to the next draw call.
        /// Initialize also reads this value when it creates a device.
        /// </summary>
        public override bool Culling
        {
            get
            {
                return base.Culling;
            }
            set
            {
                base.Culling = value;
                if (value)
                {
                    _DxDevice.RenderState.CullMode = Cull.Clockwise;
                }
                else
                {
                    _DxDevice.RenderState.CullMode = Cull.None;
                }
            }
        }

        /// <summary>
        /// Accepts only 3 or 4 points; any other count draws nothing. The outline is drawn before
        /// the fill, so the fill is drawn after the edges.
        /// </summary>
        public override void DrawPoly(Pen pen, Color brush, Point[] poly)
        {
    
            if (poly.Length == 3)
            {

                if (pen  != null)
                {
                    DrawLine(pen, poly[0], poly[1]);
                    DrawLine(pen, poly[1], poly[2]);
                    DrawLine(pen, poly[2], poly[0]);

                }
                
                // Lock(0, 0) locks the whole buffer. All six slots are written, but only the first
                // triangle is drawn, so slots 3 to 5 hold old data that is never drawn.
                GraphicsStream stream = _DxQuadBuffer.Lock(0,0, LockFlags.None);
                _DxQuadVerts[0].X = poly[0].X;
                _DxQuadVerts[0].Y = poly[0].Y;
                _DxQuadVerts[0].Z = poly[0].Z;
                _DxQuadVerts[0].Color = brush.ToArgb();
                _DxQuadVerts[1].X = poly[1].X;
                _DxQuadVerts[1].Y = poly[1].Y;
                _DxQuadVerts[1].Z = poly[1].Z;
                _DxQuadVerts[1].Color = brush.ToArgb();
                _DxQuadVerts[2].X = poly[2].X;
                _DxQuadVerts[2].Y = poly[2].Y;
                _DxQuadVerts[2].Z = poly[2].Z;
                _DxQuadVerts[2].Color = brush.ToArgb();

                stream.Write(_DxQuadVerts);
                _DxQuadBuffer.Unlock();
                _DxDevice.SetStreamSource(0, _DxQuadBuffer, 0);
                _DxDevice.VertexFormat = CustomVertex.PositionColored.Format; 
           
                _DxDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 1);
            }
            else if (poly.Length == 4)
            {
                if (pen != null)
                {                   
                    DrawLine(pen, poly[0], poly[1]);
                    DrawLine(pen, poly[1], poly[2]);
                    DrawLine(pen, poly[2], poly[3]);
                    DrawLine(pen, poly[3], poly[0]);
                }
                GraphicsStream stream = _DxQuadBuffer.Lock(0, 0, LockFlags.None);
                
                _DxQuadVerts[0].X = poly[0].X;
                _DxQuadVerts[0].Y = poly[0].Y;
                _DxQuadVerts[0].Z = poly[0].Z;
                _DxQuadVerts[0].Color = brush.ToArgb();
                _DxQuadVerts[1].X = poly[1].X;
                _DxQuadVerts[1].Y = poly[1].Y;
                _DxQuadVerts[1].Z = poly[1].Z;
                _DxQuadVerts[1].Color = brush.ToArgb();
                _DxQuadVerts[2].X = poly[2].X;
                _DxQuadVerts[2].Y = poly[2].Y;
                _DxQuadVerts[2].Z = poly[2].Z;
                _DxQuadVerts[2].Color = brush.ToArgb();
                // The quad is split along its diagonal 0–2 into triangles (0,1,2) and (0,2,3),
                // which is why points 0 and 2 appear twice.
                _DxQuadVerts[3].X = poly[0].X;
                _DxQuadVerts[3].Y = poly[0].Y;
                _DxQuadVerts[3].Z = poly[0].Z;
                _DxQuadVerts[3].Color = brush.ToArgb();
                _DxQuadVerts[4].X = poly[2].X;
                _DxQuadVerts[4].Y = poly[2].Y;
                _DxQuadVerts[4].Z = poly[2].Z;
                _DxQuadVerts[4].Color = brush.ToArgb();
                _DxQuadVerts[5].X = poly[3].X;
                _DxQuadVerts[5].Y = poly[3].Y;
                _DxQuadVerts[5].Z = poly[3].Z;
                _DxQuadVerts[5].Color = brush.ToArgb();
               
                stream.Write(_DxQuadVerts);
                _DxQuadBuffer.Unlock();
                _DxDevice.SetStreamSource(0, _DxQuadBuffer, 0);
                _DxDevice.VertexFormat = CustomVertex.PositionColored.Format;   
                _DxDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
            }
        }

        /// <summary>
        /// Needs at least four points and always draws them as a quad. When cullFace is false, the
        /// fill and the outline ignore and leave the depth buffer unchanged and are not back-face
        /// culled, so they show on top of earlier geometry from either side.
        /// </summary>
        public override void DrawPoly(Pen pen, Color brush, Point[] poly, Boolean cullFace)
        {
            
            GraphicsStream stream = _DxQuadBuffer.Lock(0, 0, LockFlags.None);

            _DxQuadVerts[0].X = poly[0].X;
            _DxQuadVerts[0].Y = poly[0].Y;
            _DxQuadVerts[0].Z = poly[0].Z;
            _DxQuadVerts[0].Color = brush.ToArgb();
            _DxQuadVerts[1].X = poly[1].X;
            _DxQuadVerts[1].Y = poly[1].Y;
            _DxQuadVerts[1].Z = poly[1].Z;
            _DxQuadVerts[1].Color = brush.ToArgb();
            _DxQuadVerts[2].X = poly[2].X;
            _DxQuadVerts[2].Y = poly[2].Y;
            _DxQuadVerts[2].Z = poly[2].Z;
            _DxQuadVerts[2].Color = brush.ToArgb();
            _DxQuadVerts[3].X = poly[0].X;
            _DxQuadVerts[3].Y = poly[0].Y;
            _DxQuadVerts[3].Z = poly[0].Z;
            _DxQuadVerts[3].Color = brush.ToArgb();
            _DxQuadVerts[4].X = poly[2].X;
            _DxQuadVerts[4].Y = poly[2].Y;
            _DxQuadVerts[4].Z = poly[2].Z;
            _DxQuadVerts[4].Color = brush.ToArgb();
            _DxQuadVerts[5].X = poly[3].X;
            _DxQuadVerts[5].Y = poly[3].Y;
            _DxQuadVerts[5].Z = poly[3].Z;
            _DxQuadVerts[5].Color = brush.ToArgb();

            stream.Write(_DxQuadVerts);
            _DxQuadBuffer.Unlock();
          
            if (!cullFace)
            {
                _DxDevice.RenderState.ZBufferWriteEnable = false;
                _DxDevice.RenderState.ZBufferFunction = Compare.Always;
                _DxDevice.RenderState.CullMode = Cull.None;
            }

            _DxDevice.SetStreamSource(0, _DxQuadBuffer, 0);
            _DxDevice.VertexFormat = CustomVertex.PositionColored.Format;
            _DxDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);

            // The outline is drawn while the relaxed states are still in force, so it overlays in
            // the same way as the fill.
            if (pen != null)
            {
                DrawLine(pen, poly[0], poly[1]);
                DrawLine(pen, poly[1], poly[2]);
                DrawLine(pen, poly[2], poly[3]);
                DrawLine(pen, poly[3], poly[0]);
            }

            // Resets the states to the defaults from Initialize, not to whatever they were before
            // this call.
            if (!cullFace)
            {
                _DxDevice.RenderState.ZBufferWriteEnable = true;
                _DxDevice.RenderState.ZBufferFunction = Compare.LessEqual;
                _DxDevice.RenderState.CullMode = Culling ? Cull.Clockwise : Cull.None;
            }
            
        }

        /// <summary>
        /// Only the pen's colour is used. The shared two-vertex buffer is rewritten and one line is
        /// drawn for each call.
        /// </summary>
        public override void DrawLine(Pen pen, Point p1, Point p2)
        {
            
            GraphicsStream stream = _DxLineBuffer.Lock(0, 0, LockFlags.None);

            _DxLineVerts[0].X = p1.X;
            _DxLineVerts[0].Y = p1.Y;
            _DxLineVerts[0].Z = p1.Z;
            _DxLineVerts[0].Color = pen.Color.ToArgb();
            _DxLineVerts[1].X = p2.X;
            _DxLineVerts[1].Y = p2.Y;
            _DxLineVerts[1].Z = p2.Z;
            _DxLineVerts[1].Color = pen.Color.ToArgb();

            stream.Write(_DxLineVerts);
            _DxLineBuffer.Unlock();
            _DxDevice.SetStreamSource(0, _DxLineBuffer, 0);
            _DxDevice.VertexFormat = CustomVertex.PositionColored.Format;

            _DxDevice.DrawPrimitives(PrimitiveType.LineList, 0, 1);  
            
        }

        /// <summary>
        /// Source element k goes to row k % 4 + 1, column k / 4 + 1. For example, GetM(1) lands in
        /// M21 and GetM(12) in M14.
        /// </summary>
        protected void SetDxMatrixTransposed(Matrix4 src, ref Matrix dst)
        {
            dst.M11 = (float)src.GetM(0);
            dst.M12 = (float)src.GetM(4);
            dst.M13 = (float)src.GetM(8);
            dst.M14 = (float)src.GetM(12);
            dst.M21 = (float)src.GetM(1);
            dst.M22 = (float)src.GetM(5);
            dst.M23 = (float)src.GetM(9);
            dst.M24 = (float)src.GetM(13);
            dst.M31 = (float)src.GetM(2);
            dst.M32 = (float)src.GetM(6);
            dst.M33 = (float)src.GetM(10);
            dst.M34 = (float)src.GetM(14);
            dst.M41 = (float)src.GetM(3);
            dst.M42 = (float)src.GetM(7);
            dst.M43 = (float)src.GetM(11);
            dst.M44 = (float)src.GetM(15);
        }

        /// <summary>
        /// Source element k goes to row k / 4 + 1, column k % 4 + 1, so GetM(12) lands in M41.
        /// </summary>
        protected void SetDxMatrix(Matrix4 src, ref Matrix dst)
        {
            dst.M11 = (float)src.GetM(0);
            dst.M12 = (float)src.GetM(1);
            dst.M13 = (float)src.GetM(2);
            dst.M14 = (float)src.GetM(3);
            dst.M21 = (float)src.GetM(4);
            dst.M22 = (float)src.GetM(5);
            dst.M23 = (float)src.GetM(6);
            dst.M24 = (float)src.GetM(7);
            dst.M31 = (float)src.GetM(8);
            dst.M32 = (float)src.GetM(9);
            dst.M33 = (float)src.GetM(10);
            dst.M34 = (float)src.GetM(11);
            dst.M41 = (float)src.GetM(12);
            dst.M42 = (float)src.GetM(13);
            dst.M43 = (float)src.GetM(14);
            dst.M44 = (float)src.GetM(15);
        }

        /// <summary>
        /// base.End runs first so that its drawing happens inside the scene. Present then shows the
        /// back buffer in the control.
        /// </summary>
        public override void End()
        {
            base.End();
            _DxDevice.EndScene();
            _DxDevice.Present();
        }

        public override void DrawCursor(Point p, Matrix4 _Orientation)
        {
            // With depth writes off and the depth test set to Always, the cursor is drawn over the
            // scene and does not hide anything drawn later.
            _DxDevice.RenderState.ZBufferWriteEnable = false;
            _DxDevice.RenderState.ZBufferFunction = Compare.Always;

            base.DrawCursor(p, _Orientation);

            _DxDevice.RenderState.ZBufferWriteEnable = true;
            _DxDevice.RenderState.ZBufferFunction = Compare.LessEqual;
        }

        protected override void DrawHelpers()
        {
            // Helpers are drawn over the scene in the same way as the cursor, and the states are
            // then reset to their defaults.
            _DxDevice.RenderState.ZBufferWriteEnable = false;
            _DxDevice.RenderState.ZBufferFunction = Compare.Always;

            base.DrawHelpers();

            _DxDevice.RenderState.ZBufferWriteEnable = true;
            _DxDevice.RenderState.ZBufferFunction = Compare.LessEqual;
        }

        /// <summary>
        /// Writes one quad as two triangles, (0,1,2) and (0,2,3), into six vertices starting at
        /// polyIdx × 6. For example, polyIdx 3 fills slots 18 to 23, so vtx must hold 6 × (polyIdx
        /// + 1) entries.
        /// </summary>
        protected void PushQuad (Color brush, Point[] _poly, ref CustomVertex.PositionColored[] vtx, int polyIdx)
        {
            int off = polyIdx * 6;

            vtx[off].X = _poly[0].X;
            vtx[off].Y = _poly[0].Y;
            vtx[off].Z = _poly[0].Z;
            vtx[off].Color = brush.ToArgb();
            
            vtx[1 + off].X = _poly[1].X;
            vtx[1 + off].Y = _poly[1].Y;
            vtx[1 + off].Z = _poly[1].Z;
            vtx[1 + off].Color = brush.ToArgb();
            
            vtx[2 + off].X = _poly[2].X;
            vtx[2 + off].Y = _poly[2].Y;
            vtx[2 + off].Z = _poly[2].Z;
            vtx[2 + off].Color = brush.ToArgb();
            
            vtx[3 + off].X = _poly[0].X;
            vtx[3 + off].Y = _poly[0].Y;
            vtx[3 + off].Z = _poly[0].Z;
            vtx[3 + off].Color = brush.ToArgb();
            
            vtx[4 + off].X = _poly[2].X;
            vtx[4 + off].Y = _poly[2].Y;
            vtx[4 + off].Z = _poly[2].Z;
            vtx[4 + off].Color = brush.ToArgb();
            
            vtx[5 + off].X = _poly[3].X;
            vtx[5 + off].Y = _poly[3].Y;
            vtx[5 + off].Z = _poly[3].Z;
            vtx[5 + off].Color = brush.ToArgb();
        }

        protected void PushLine(Color brush, Point p1, Point p2, ref CustomVertex.PositionColored[] vtx, int lnIdx)
        {
            // Two vertices per line. For example, lnIdx 11 fills slots 22 and 23, the last two of
            // a 24-entry array.
            int off = lnIdx << 1;

            vtx[off].X = p1.X;
            vtx[off].Y = p1.Y;
            vtx[off].Z = p1.Z;
            vtx[off].Color = brush.ToArgb();

            vtx[1 + off].X = p2.X;
            vtx[1 + off].Y = p2.Y;
            vtx[1 + off].Z = p2.Z;
            vtx[1 + off].Color = vtx[off].Color;
        }

        /// <summary>
        /// Builds the box's buffers only while the mesh is invalid. After that, new start, dim,
        /// brush or pen values have no effect until the mesh is cleared, for example by Initialize
        /// through Dispose. The mesh must be an HlpDxMesh, or the casts below throw.
        /// </summary>
        public override void DrawBox(Pen pen, Color brush, Point start, Point dim, ref HlpMesh mesh)
        {
            // A mesh created here goes back to the caller through ref, so the caller can pass it
            // again and reuse the cached buffers.
            if (mesh == null) mesh = new HlpDxMesh();
            // Adding the mesh to the list lets Dispose release its buffers along with the device.
            // The Contains check stops the same mesh from being added twice.
            if (!_DxObjects.Contains(mesh)) _DxObjects.Add(mesh);

            if (!mesh.IsValid)
            {
                // InitializeBox fills the base box corners from start and dim. Each group below
                // copies four of those corners into _poly, one face at a time.
                InitializeBox(start, dim);

                Color fill = brush;

                //Front (-z)
                _poly[0] = box[0];
                _poly[1] = box[3];
                _poly[2] = box[2];
                _poly[3] = box[1];
                PushQuad(fill, _poly, ref _DrawBoxTriangleBuffer, 0);

                //Back (+z)
                _poly[0] = box[4];
                _poly[1] = box[5];
                _poly[2] = box[6];
                _poly[3] = box[7];
                PushQuad(fill, _poly, ref _DrawBoxTriangleBuffer, 1);

                //Left (-x)
                _poly[0] = box[0];
                _poly[1] = box[1];
                _poly[2] = box[5];
                _poly[3] = box[4];
                PushQuad(fill, _poly, ref _DrawBoxTriangleBuffer, 2);

                //Right (+x)
                _poly[0] = box[3];
                _poly[1] = box[7];
                _poly[2] = box[6];
                _poly[3] = box[2];
                PushQuad(fill, _poly, ref _DrawBoxTriangleBuffer, 3);

                //Bottom (+y)
                _poly[0] = box[0];
                _poly[1] = box[4];
                _poly[2] = box[7];
                _poly[3] = box[3];
                PushQuad(fill, _poly, ref _DrawBoxTriangleBuffer, 4);

                //Top (-y)
                _poly[0] = box[1];
                _poly[1] = box[2];
                _poly[2] = box[6];
                _poly[3] = box[5];
                PushQuad(fill, _poly, ref _DrawBoxTriangleBuffer, 5);

                _DxMesh = (HlpDxMesh)mesh;

                // A new buffer is created for every build. A mesh is only rebuilt after Clear has
                // disposed and nulled its old buffers.
                _DxMesh._TriangleBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 36, _DxDevice, 0,
                    CustomVertex.PositionColored.Format, Pool.Default);

                GraphicsStream stream = _DxMesh._TriangleBuffer.Lock(0, 0, LockFlags.None);
                stream.Write(_DrawBoxTriangleBuffer);
                _DxMesh._TriangleBuffer.Unlock();

                // Edges are stored only if a pen was given at build time. Later calls with a pen
                // draw no edges for a mesh built without one.
                if (pen != null)
                {
                    // The first four lines join box[0..3] in a loop, the next four join box[4..7],
                    // and the last four connect each corner i to corner i + 4.
                    PushLine(pen.Color, box[0], box[1], ref _DrawBoxLineBuffer, 0);
                    PushLine(pen.Color, box[1], box[2], ref _DrawBoxLineBuffer, 1);
                    PushLine(pen.Color, box[2], box[3], ref _DrawBoxLineBuffer, 2);
                    PushLine(pen.Color, box[3], box[0], ref _DrawBoxLineBuffer, 3);

                    PushLine(pen.Color, box[4], box[5], ref _DrawBoxLineBuffer, 4);
                    PushLine(pen.Color, box[5], box[6], ref _DrawBoxLineBuffer, 5);
                    PushLine(pen.Color, box[6], box[7], ref _DrawBoxLineBuffer, 6);
                    PushLine(pen.Color, box[7], box[4], ref _DrawBoxLineBuffer, 7);

                    PushLine(pen.Color, box[0], box[4], ref _DrawBoxLineBuffer, 8);
                    PushLine(pen.Color, box[1], box[5], ref _DrawBoxLineBuffer, 9);
                    PushLine(pen.Color, box[2], box[6], ref _DrawBoxLineBuffer, 10);
                    PushLine(pen.Color, box[3], box[7], ref _DrawBoxLineBuffer, 11);

                    _DxMesh._LineBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 24, _DxDevice, 0,
                        CustomVertex.PositionColored.Format, Pool.Default);

                    stream = _DxMesh._LineBuffer.Lock(0, 0, LockFlags.None);
                    stream.Write(_DrawBoxLineBuffer);
                    _DxMesh._LineBuffer.Unlock();
                }
            }

            // Assigned again because a mesh that is already valid skips the build block above.
            _DxMesh = (HlpDxMesh)mesh;

            _DxDevice.SetStreamSource(0, _DxMesh._TriangleBuffer, 0);
            _DxDevice.VertexFormat = CustomVertex.PositionColored.Format;
            // 36 vertices make 12 triangles, and 24 vertices make 12 lines.
            _DxDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 12);

            if (_DxMesh._LineBuffer != null)
            {
                _DxDevice.SetStreamSource(0, _DxMesh._LineBuffer, 0);
                _DxDevice.VertexFormat = CustomVertex.PositionColored.Format;
                _DxDevice.DrawPrimitives(PrimitiveType.LineList, 0, 12);
            }
        }

        /// <summary>
        /// Each viewport change recreates the device, so every cached mesh is cleared and rebuilt
        /// on its next draw.
        /// </summary>
        public override void SetViewport(int x, int y, int width, int height)
        {
            base.SetViewport(x, y, width, height);
            Initialize();           
        }

        /// <summary>
        /// Releases the cached mesh buffers before the device they belong to. Any exception raised
        /// during the release is caught and ignored.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (_DxDevice != null)
            {
                try
                {
                    for (int i = 0; i < _DxObjects.Count; i++)
                    {
                        _DxObjects[i].Clear();
                    }
                    _DxObjects.Clear();

                    if (_DxFont != null) _DxFont.Dispose();
                    if (_DxFontBold != null) _DxFontBold.Dispose();
                    if (_DxLineBuffer != null) _DxLineBuffer.Dispose();
                    if (_DxQuadBuffer != null) _DxQuadBuffer.Dispose();
                    if (_DxDevice != null) _DxDevice.Dispose();

                    _DxFont = null;
                    _DxFontBold = null;
                    _DxLineBuffer = null;
                    _DxQuadBuffer = null;
                    _DxDevice = null;
                    _DxPresentParams = null;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Setting this value recreates the device so that the new multisample choice takes effect.
        /// </summary>
        public override bool Antialiasing
        {
            get
            {
                return base.Antialiasing;
            }
            set
            {
                base.Antialiasing = value;
                Initialize();
            }
        }
    }
}
