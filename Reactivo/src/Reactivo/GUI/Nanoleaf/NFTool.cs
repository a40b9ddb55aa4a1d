/*
 * Base class for editor tools that work on an NFContext. It draws every device with its selection
 * flag, tracks whether the mouse moved since the last left press, and routes mouse events to
 * protected hooks that subclasses override. LeftMouseDown records the start position and clears
 * the moved flag before calling OnLeftDown. MouseMove sets the flag. LeftMouseUp calls OnLeftUp
 * before clearing the flag, so OnLeftUp can still read HasMouseMoved.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Reactivo.GUI.Nanoleaf
{
	abstract class NFTool
	{
		NFContext nfContext;

		Point startMovePos;
		bool mouseMoved;

		public NFTool(NFContext context)
		{
			nfContext = context;
		}

		public abstract string Name { get; }
		public virtual BitmapImage ToolIcon
		{
			get
			{
				return null; // "null" means default icon
			}
		}

		public abstract void Delete();

		public virtual void Activate()
		{
		}

		public virtual void Draw(Reactivo.Data.Devices.DeviceDrawContext ddc)
		{
			// IsSelected is set on the shared draw context just before each device draws, so each
			// device sees only its own state.
			foreach (Reactivo.Data.Devices.Nanoleaf.NanoleafDevice n in Context.Data.Devices)
			{
				ddc.IsSelected = Context.IsSelected(n);
				n.Draw(ddc);
			}
		}


		public bool LeftMouseDown(PointerState mc)
		{
			startMovePos = mc.GetPosition(); //no flip
			mouseMoved = false;
			return OnLeftDown(mc);
		}

		public void MouseMove(PointerState mc)
		{
			mouseMoved = true;
			OnMouseMove(mc);
		}

		public void LeftMouseUp(PointerState mc)
		{
			OnLeftUp(mc);
			mouseMoved = false;
		}


		public virtual bool MouseWheel(PointerState mc, MouseWheelEventArgs e)
		{
			return false;
		}

		public virtual bool KeyDown(Key key, uint counter)
		{
			return false;
		}

		public virtual bool KeyUp(Key key, uint counter)
		{
			return false;
		}

		public virtual void DragOver(Point pos, IDataObject d)
		{
		}

		public virtual void Drop(Point pos, IDataObject d)
		{
		}

		public virtual void MouseEnter()
		{
			// Entering the canvas forces the arrow cursor for the whole application, and
			// MouseLeave removes the override.
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		public virtual void MouseLeave()
		{
			Mouse.OverrideCursor = null;
		}

		// return true if action performed
		protected virtual bool OnLeftDown(PointerState mc)
		{
			return false;
		}

		protected virtual void OnMouseMove(PointerState mc)
		{
		}

		protected virtual void OnLeftUp(PointerState mc)
		{
		}



		/// <summary>
		/// The offset is converted to device units before comparing, so points count as near when
		/// less than 8 device units apart (squared distance below 64). With PixelSize 2, a screen
		/// offset of (10, 6) becomes (5, 3), which squares to 34 and is near. The distSquared
		/// output is also in device units.
		/// </summary>
		protected bool ArePointsNear(Point p1, Point p2, out double distSquared)
		{
			Vector vDistance = p1 - p2;
			distSquared = Math.Pow(Context.DrawSettings.ToDevice(vDistance.X), 2) + Math.Pow(Context.DrawSettings.ToDevice(vDistance.Y), 2);
			return distSquared < 64;
		}

		protected bool HasMouseMoved
		{
			get { return mouseMoved; }
		}

		protected Point StartMovePos
		{
			get { return startMovePos; }
		}

		internal NFContext Context
		{
			get { return nfContext; }
		}

	}
}
