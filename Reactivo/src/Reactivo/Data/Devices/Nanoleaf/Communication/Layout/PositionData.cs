/*
 * Position, rotation and shape type of one panel, read from device JSON or from saved XML. ToShape
 * turns a triangle entry into its three corner points around (X, Y).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValneVio.Mathematics;
using ValneVio.Xml;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Reactivo.Data.Devices.Nanoleaf.Communication.Layout
{
	public class PositionData
	{
		[XmlStclSerialized(SaveName = "PanelID")]
		private int _panelId;
		[XmlStclSerialized(SaveName = "X")]
		private int _x;
		[XmlStclSerialized(SaveName = "Y")]
		private int _y;
		[XmlStclSerialized(SaveName = "O")]
		private int _o;
		[XmlStclSerialized(SaveName = "ShapeType")]
		private int _shapeType;
		public enum Shapes
		{
			Triangle = 0
		};

		public PositionData() { }

		public int panelId
		{
			get { return _panelId; }
			set { _panelId = value; }
		}

		public int X
		{
			get { return _x; }
			set { _x = value; }
		}

		public int Y
		{
			get { return _y; }
			set { _y = value; }
		}

		/// <summary>
		/// The device JSON names this field "o"; its value is taken as degrees in ToShape.
		/// </summary>
		[JsonProperty("o")]
		public int Rotation
		{
			get { return _o; }
			set { _o = value; }
		}

		public int shapeType
		{
			get { return _shapeType; }
			set { _shapeType = value; }
		}
		// Return the triangle centroid
		public Point Centroid
		{
			get { return new Point(X, Y); }
		}

		public override string ToString()
		{
			return "Panel: " + panelId.ToString();
		}

		public PositionData Clone()
		{
			return new PositionData()
			{
				panelId = this.panelId,
				X = this.X,
				Y = this.Y,
				Rotation = this.Rotation,
				shapeType = this.shapeType
			};
		}

		/// <summary>
		/// The triangle is equilateral with its centroid at (X, Y). For side 150 the height is
		/// about 129.9, which gives corners (X−75, Y−43.3), (X+75, Y−43.3) and (X, Y+86.6).
		/// </summary>
		public List<Point> ToShape(int sideLength)
		{
			if (shapeType == (int)Shapes.Triangle)
			{
				List<Point> shape = new List<Point>();
				Point center = new Point(X, Y);
				double height = sideLength * Math.Sqrt(3) / 2;
				double halfSide = sideLength / 2.0;
				// Corners
				shape.Add(new Point(X - halfSide, Y - height / 3.0));
				shape.Add(new Point(X + halfSide, Y - height / 3.0));
				shape.Add(new Point(X, Y + 2.0 * height / 3.0));
				// Calculate and adjust rotation
				double angleToRotateInRadians = -Math.PI * Rotation / 180.0;
				// The degree value is negated, converted to radians and passed to RotateVectorCW,
				// which rotates each corner's offset from the center. The center is then added
				// back.
				for (int c = 0; c < shape.Count; c++)
				{
					shape[c] = center + MathUtils.RotateVectorCW(angleToRotateInRadians, shape[c] - center);
				}
				return shape;
			}
			// Any shapeType other than Triangle has no outline, and the caller gets null.
			return null;
		}
	}
}
