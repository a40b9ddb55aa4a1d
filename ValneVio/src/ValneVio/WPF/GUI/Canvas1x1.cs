/*
 * A 1x1 canvas whose drawing goes through Redraw, which calls OnRedraw unless a counted lock is
 * held. Requests made under the lock are remembered and replayed once when the last UnlockRedraw
 * runs. The constructor takes one lock, so a new instance does not draw until UnlockRedraw is
 * called.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// 1x1[pixel]のキャンバスです
    /// </summary>
    public class Canvas1x1 : Canvas
    {
        protected RedrawContext DrawContext = new RedrawContext();
        /// <summary>
        /// Nesting depth of LockRedraw calls; Redraw draws only while this is 0.
        /// </summary>
        private int lockRedrawCount = 0;
        /// <summary>
        /// Set by the outermost lock; when false, requests made during that lock are dropped
        /// instead of deferred.
        /// </summary>
        private bool isEnableDrawing = true;
        private bool isDrawingLocked = false;

        public Canvas1x1()
        {
            LockRedraw();
            Width = 1;
            Height = 1;
        }

        /// <summary>
        /// 再描画コンテキストを取得します
        /// </summary>
        public RedrawContext RC
        {
            get
            {
                return DrawContext;
            }
            // Replacing the context redraws at once, or marks a pending redraw if the canvas is
            // locked.
            set
            {
                DrawContext = value;
                Redraw();
            }
        }

        /// <summary>
        /// ピクセルサイズを取得します
        /// </summary>
        public double PixelSize => DrawContext.PixelSize;

        /// <summary>
        /// 再描画を行います
        /// </summary>
        public void Redraw()
        {
            if (0 < lockRedrawCount)
            {
                if (isEnableDrawing)
                {
                    isDrawingLocked = true;
                }
                return;
            }

            OnRedraw();
        }

        /// <summary>
        /// 実際の再描画処理を行います
        /// </summary>
        protected virtual void OnRedraw()
        { }

        /// <summary>
        /// 再描画要求を受け取らないようにします
        /// </summary>
        /// <param name="allowDrawing">True: DrawingFlagありのまま, False: DrawingFlagを常にfalse</param>
        public void LockRedraw(bool allowDrawing = true)
        {
            if (lockRedrawCount == 0)
            {
                isEnableDrawing = allowDrawing;
                // Taking the outermost lock starts with no redraw pending; a nested lock keeps one.
                isDrawingLocked = false;
            }
            lockRedrawCount++;
        }

        /// <summary>
        /// 再描画要求を受け取れるようにします
        /// </summary>
        public void UnlockRedraw()
        {
            // Extra unlock calls at depth 0 are ignored. Releasing the last lock runs OnRedraw
            // once if any request was deferred, then resets both flags for the next lock.
            if (0 < lockRedrawCount)
            {
                lockRedrawCount--;
                if (lockRedrawCount == 0)
                {
                    if (isDrawingLocked)
                    {
                        OnRedraw();
                    }
                    isEnableDrawing = true;
                    isDrawingLocked = false;
                }
            }
        }
    }
}
