/*
 * Writes values into an XmlDocument and reads them back from XmlNode trees: numbers, points,
 * sizes, rectangles, fonts, colours, dates, byte arrays and file paths. Each Save method creates
 * nodes through the owning XmlDocument and attaches them to a parent the caller supplies. Points,
 * Drawing sizes and colours are stored as attributes; rectangles and WPF sizes are stored as child
 * elements named X, Y, W and H. The TryToLoad methods are meant to be called on each child while a
 * caller walks siblings, and they return false at once when the node name does not match, so one
 * node can be offered to several loaders. Every attribute read goes through GetNodeAttribute, and
 * the compound loaders read their numeric children through the TryToLoadInt, TryToLoadFloat and
 * TryToLoadDouble family.
 */
using System;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Windows;
using System.Windows.Media;

using System.Collections.Generic;
using System.IO;
using ValneVio.Mathematics;

namespace ValneVio.Xml
{
	/// <summary>
	/// Holds only static helpers, and no state is kept between calls, so the constructor has
	/// nothing to set up.
	/// </summary>
	public class XmlUtils
	{
		public XmlUtils()
		{
		}

		/// <summary>
		/// Creates an element named elemName that belongs to doc, sets its text and appends it as
		/// the last child of parent. Setting InnerText escapes markup characters, so a value such
		/// as "a&lt;b" is stored as text and not parsed. The rectangle, size, font and DateTime
		/// savers use this to write one child per field.
		/// </summary>
		public static void AppendElement( XmlDocument doc, XmlNode parent, String elemName, String elemValue )
		{
			XmlElement xe = doc.CreateElement( elemName );
			xe.InnerText = elemValue; // e.g. = "35"
			parent.AppendChild(xe);
		}

		/// <summary>
		/// Parses xmlTree in a separate document and grafts a deep copy of its first child under
		/// parent. LoadXml throws XmlException on malformed text, so the method either throws or
		/// returns true.
		/// </summary>
		public static bool AddXmlTree( XmlDocument doc, XmlNode parent, String xmlTree )
		{
			XmlDocument subDoc = new XmlDocument();
			subDoc.LoadXml( xmlTree );
			// ImportNode is needed because a node created by subDoc cannot be appended into doc
			// directly. The deep flag copies the whole subtree, attributes included.
			XmlNode subtree = doc.ImportNode( subDoc.FirstChild, true );
			parent.AppendChild( subtree );

			return true;
		}

		/// <summary>
		/// Format: "parent/child/endOfPath"
		/// </summary>
		public static bool AddElementWithPath(XmlDocument doc, XmlNode parent, String path)
		{
			// Splits on both forward slash and backslash, so "a/b\c" and "a/b/c" give the same
			// result.
			return AddElementWithPath(doc, parent, path, new char[] {'/', '\\'}); // Linux/MacOSX style, Windoze-style
		}


		/// <summary>
		/// Format: "parent/child/endOfPath"
		/// </summary>
		/// <param name="separators">Separates the items in path. Can be '/', backslash '\', or any other.</param>
		public static bool AddElementWithPath( XmlDocument doc, XmlNode parent, string path, char[] separators )
		{
			// Every segment but the last becomes a nested element, and the last segment becomes
			// the text of the innermost one: "Layer/Name/Background" under parent yields
			// <Layer><Name>Background</Name></Layer>. With a single segment such as "x", no
			// element is made and parent's own InnerText is set, which replaces parent's existing
			// children.
			string[] nodes = path.Split( separators );
			if ( nodes.Length < 1 )
			{
				return false;
			}

			XmlNode currentParent = parent;
			// currentParent moves down one level for each element created, so each new element is
			// a child of the one before it.
			for ( int i = 0 ; i < nodes.Length - 1 ; i++ )
			{
				XmlElement xe = doc.CreateElement( nodes[i] );

				currentParent.AppendChild( xe );
				currentParent = xe;
			}

			// Last part
			currentParent.InnerText = nodes[nodes.Length - 1];

			return true;
		}

		/// <summary>
		/// Creates the attribute through doc so it belongs to the same document as elem. Appending
		/// replaces an existing attribute of the same name.
		/// </summary>
		public static void AppendAttribute( XmlDocument doc, XmlElement elem, String attName, String attValue )
		{
			XmlAttribute xa = doc.CreateAttribute( attName );
			xa.InnerText = attValue;
			elem.Attributes.Append( xa );
		}

		/// <summary>
		/// Returns false with attValue null when the node is null, when it has no attribute
		/// collection (as with a text node) or when the attribute is missing. The scan compares
		/// Name, which is the qualified name, so a prefixed attribute must be asked for with its
		/// prefix. The first match wins.
		/// </summary>
		public static bool GetNodeAttribute( XmlNode node, String attName, out String attValue )
		{
			attValue = null;
			if ( (node == null) || (node.Attributes == null) )
			{
				return false;
			}

			// Loop through attributes of teh node
			for( int j = 0; j < node.Attributes.Count; j ++)
			{
				// Find the attribute we need
				if( node.Attributes[ j ].Name == attName)
				{
					attValue = node.Attributes[ j ].InnerText;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Reads a float attribute and clamps it to [min, max]: with min 0 and max 1, "1.5" yields
		/// 1 and "-2" yields 0. A missing attribute sets attValue to min and returns false.
		/// Single.Parse throws on non-numeric text instead of returning false.
		/// </summary>
		public static bool GetFloatAttribute( XmlNode node, String attName, float min, float max, out float attValue)
		{
			String attStringValue;
			if(GetNodeAttribute( node, attName, out attStringValue ) )
			{
				float temp = Single.Parse(attStringValue);
				if( temp < min ) attValue = min;
				else if( max < temp ) attValue = max;
				else attValue = temp;

				return true;
			}

			attValue = min;
			return false;
		}

		/// <summary>
		/// Uses the same clamping and missing-attribute behaviour as GetFloatAttribute, applied to
		/// Int32.
		/// </summary>
		public static bool GetInt32Attribute( XmlNode node, String attName, Int32 min, Int32 max, out Int32 attValue)
		{
			String attStringValue;
			if(GetNodeAttribute( node, attName, out attStringValue ) )
			{
				// Must check because of old versions of executables
				Int32 temp;
				try 
				{
					temp = Int32.Parse(attStringValue);
				}
				catch
				{
					// Text that is not an integer is read as a float and scaled by one million
					// before truncation, so "0.25" becomes 250000. Text that is neither throws
					// from Single.Parse.
					temp = (Int32)(Single.Parse(attStringValue) * 1000000.0f);
				}
				
				if( temp < min ) attValue = min;
				else if( max < temp ) attValue = max;
				else attValue = temp;

				return true;
			}

			attValue = min;
			return false;
		}

		/// <summary>
		/// If pathToStore points to some other place than relativeTo, than
		/// path store exactly. Otherwise path with have just a filename stored.
		/// </summary>
		public static void StoreRelativePathIfPossible( XmlDocument doc, XmlElement parent, String elemName, string pathToStore, string relativeTo )
		{
			// The element is filled before it is attached, so it joins parent with both its
			// IsAbsolutePath attribute and its text already present.
			XmlElement pathElem = doc.CreateElement( elemName );
			StoreRelativePathIfPossibleNoElemCreation(doc, pathElem, pathToStore, relativeTo);
			parent.AppendChild( pathElem );
		}

		/// <summary>
		/// If pathToStore points to some other place than relativeTo, than
		/// path store exactly. Otherwise path with have just a filename stored.
		/// </summary>
		public static void StoreRelativePathIfPossibleNoElemCreation( XmlDocument doc, XmlElement elem, string pathToStore, string relativeTo )
		{
			// Starts from the full path, so a null or empty relativeTo stores pathToStore
			// unchanged with IsAbsolutePath="False".
			string path = pathToStore;
			bool convertedToRelative = false;
			if ( !String.IsNullOrEmpty( relativeTo ) )
			{
				// We are relative to some file
				// Remove filename for "relativeTo"
				string strippedPath = relativeTo.Remove( relativeTo.Length - Path.GetFileName( relativeTo ).Length );
				// For example, relativeTo "C:\proj\scene.xml" strips to "C:\proj\". pathToStore
				// "C:\proj\img\a.png" starts with that prefix and is stored as "img\a.png", while
				// "D:\a.png" is stored whole. Files in subfolders of the reference directory are
				// shortened too, not only files directly in it.
				if ( pathToStore.StartsWith( strippedPath ) )
				{
					// The original file is really in the same directory as some other file,
					// So just store name of this file
					convertedToRelative = true;
					path = pathToStore.Remove( 0, strippedPath.Length );
				}
				else
				{
					// The original file is in another folder with respect 
					// to the reference file, so simply store the original file path
					convertedToRelative = false;
					path = pathToStore;
				}
			}

			// The attribute holds convertedToRelative, so "True" marks text that is relative to
			// the reference file's folder. bool.ToString writes "True" or "False", and
			// GetPathFromNode compares the value after lowercasing it.
			AppendAttribute( doc, elem, "IsAbsolutePath", convertedToRelative.ToString() );
			elem.InnerText = path;
		}

		// Gets path modified by using relativeTo to construct absolute path from relative path if possible.
		public static bool GetPathFromNode( XmlNode node, string relativeTo, out string finalPath )
		{
			// Reverses StoreRelativePathIfPossibleNoElemCreation. Without a reference file, the
			// text is returned as stored and the IsAbsolutePath attribute is never read.
			if ( String.IsNullOrEmpty( relativeTo ) )
			{
				finalPath = node.InnerText;
				return true;
			}
			string filename = Path.GetFileName( relativeTo );
			string fullRelativeTo = Path.GetFullPath( relativeTo ); // To get absolute path if input is relative
			// relativeTo now holds only its directory part, including the trailing separator, e.g.
			// "C:\proj\" from "C:\proj\scene.xml".
			relativeTo = relativeTo.Remove( relativeTo.Length - filename.Length );

			finalPath = null;
			// How the loaded object should interpret paths in XML file
			string interpretAs;
			// A node without the attribute fails with finalPath null, even if it has text.
			if ( !GetNodeAttribute( node, "IsAbsolutePath", out interpretAs ) )
			{
				return false;
			}

			// When the text was stored as relative, it is appended to the reference directory:
			// "C:\proj\" plus "img\a.png" gives "C:\proj\img\a.png". Any other attribute value
			// returns the text unchanged.
			if ( interpretAs.ToLower() == "true" )
			{
				finalPath = relativeTo.PadRight( Path.GetFileName( relativeTo ).Length ) + node.InnerText;
			}
			else
			{
				finalPath = node.InnerText;
			}
			return true;
		}

		/// <summary>
		/// Writes the numbers as decimal text, each followed by one space, so {1, 20, 3} becomes "1
		/// 20 3 ". The array loaders skip the trailing space.
		/// </summary>
		public static void SaveUInt32Array( XmlDocument doc, XmlElement parent, String elemName, uint[] array )
		{
			XmlElement xe = doc.CreateElement( elemName );

			StringBuilder strTemp = new StringBuilder();
			for ( int i = 0; i < array.Length; i++ )
			{
				strTemp.Append( array[i].ToString() + " " );
			}

			xe.InnerText = strTemp.ToString();
			parent.AppendChild( xe );
		}

		public static bool TryToLoadUInt32Array( XmlNode node, String elemName, ref List<uint> list )
		{
			return TryToLoadUInt32Array(node, elemName, uint.MinValue, uint.MaxValue, ref list);
		}

		/// <summary>
		/// Replaces list with a new List even when the text holds no numbers, so an empty element
		/// yields an empty list and true. Only a name mismatch leaves list untouched.
		/// </summary>
		public static bool TryToLoadUInt32Array( XmlNode node, String elemName, uint min, uint max, ref List<uint> list )
		{
			if ( node.Name != elemName ) return false;

			list = new List<uint>();

			// Splitting on spaces and commas leaves empty strings between doubled separators and
			// after a trailing one. uint.TryParse rejects these, so "1, 2 ,3 " gives [1, 2, 3].
			// Negative or non-numeric tokens are dropped the same way.
			string[] strNumbers = node.InnerText.Split( new char[] { ' ', ',' } );
			// Now remove all empty (,,) strings
			list = new List<uint>();
			for ( int j = 0; j < strNumbers.Length; j++ )
			{
				uint value;
				if ( uint.TryParse( strNumbers[j], out value ) )
				{
					list.Add( value );
				}
			}

			return true;
		}

		/// <summary>
		/// Signed counterpart of SaveUInt32Array with the same space-terminated format, so {-1, 4}
		/// becomes "-1 4 ".
		/// </summary>
		public static void SaveInt32Array( XmlDocument doc, XmlElement parent, String elemName, int[] array )
		{
			XmlElement xe = doc.CreateElement( elemName );

			StringBuilder strTemp = new StringBuilder();
			for ( int i = 0; i < array.Length; i++ )
			{
				strTemp.Append( array[i].ToString() + " " );
			}

			xe.InnerText = strTemp.ToString();
			parent.AppendChild( xe );
		}

		public static bool TryToLoadInt32Array( XmlNode node, String elemName, ref List<int> list )
		{
			return TryToLoadInt32Array(node, elemName, Int32.MinValue, Int32.MaxValue, ref list);
		}

		/// <summary>
		/// Splits and skips tokens exactly as the uint loader does: "-1,,4" gives [-1, 4], while a
		/// token such as "4.5" or "x" is silently left out.
		/// </summary>
		public static bool TryToLoadInt32Array( XmlNode node, String elemName, int min, int max, ref List<int> list )
		{
			if ( node.Name != elemName ) return false;

			list = new List<int>();

			string[] strNumbers = node.InnerText.Split( new char[] { ' ', ',' } );
			// Now remove all empty (,,) strings
			list = new List<int>();
			for ( int j = 0; j < strNumbers.Length; j++ )
			{
				int value;
				if ( int.TryParse( strNumbers[j], out value ) )
				{
					list.Add( value );
				}
			}

			return true;
		}

		#region Point

		/// <summary>
		/// Always names the element "Position" and stores the coordinates as X and Y attributes,
		/// the layout LoadPosition reads back.
		/// </summary>
		public static void SavePosition( XmlDocument doc, XmlElement parent, System.Drawing.Point pos )
		{
			XmlElement xe3 = doc.CreateElement( "Position" );
			AppendAttribute( doc, xe3, "X", pos.X.ToString() );
			AppendAttribute( doc, xe3, "Y", pos.Y.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Does not check the node name, so the caller must pass the Position element itself. Both
		/// coordinates are parsed with Int32.Parse, which throws on non-integer text, and are then
		/// passed to MathUtils.PutToRange with the signed 16-bit bounds. If either attribute is
		/// missing, pos becomes (0, 0) and the result is false.
		/// </summary>
		public static bool LoadPosition( XmlNode node, out System.Drawing.Point pos )
		{
			// Create Position and initialize it
			string strX, strY;
			if ( GetNodeAttribute( node, "X", out strX ) && GetNodeAttribute( node, "Y", out strY ) )
			{
				int x = Int32.Parse( strX );
				int y = Int32.Parse( strY );
				
				MathUtils.PutToRange( ref x, -32768, 32767 );
				MathUtils.PutToRange( ref y, -32768, 32767 );

				pos = new System.Drawing.Point( x, y );

				return true;
			}
			
			pos = new System.Drawing.Point( 0, 0 );
			return false;
		}

		/// <summary>
		/// Creates the element, lets the attribute-only overload fill it, then attaches it, so the
		/// stored form is &lt;elemName X=".." Y=".."/&gt;.
		/// </summary>
		public static void SavePoint( XmlDocument doc, XmlElement parent, String elemName, System.Drawing.Point pos )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			SavePoint( doc, xe3, pos );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Writes X and Y directly onto an element the caller already owns, which suits elements
		/// that carry other data too.
		/// </summary>
		public static void SavePoint( XmlDocument doc, XmlElement parent, System.Drawing.Point pos )
		{
			AppendAttribute( doc, parent, "X", pos.X.ToString() );
			AppendAttribute( doc, parent, "Y", pos.Y.ToString() );
		}

		/// <summary>
		/// Reads the layout written by SavePoint. pos keeps its old value when the name differs or
		/// either attribute is missing. Malformed numbers throw from Int32.Parse instead of
		/// returning false.
		/// </summary>
		public static bool TryToLoadPoint( XmlNode node, String elemName, ref System.Drawing.Point pos )
		{
			// See if we are ok
			if ( node.Name != elemName ) return false;

			// Create Position and initialize it
			string strX, strY;
			if ( GetNodeAttribute( node, "X", out strX ) && GetNodeAttribute( node, "Y", out strY ) )
			{
				int x = Int32.Parse( strX );
				int y = Int32.Parse( strY );
				pos = new System.Drawing.Point( x, y );
				
				return true;
			}
		
			return false;
		}

		#endregion


		#region Point

		/// <summary>
		/// Float version of SavePoint; float.ToString writes X and Y in the current culture.
		/// </summary>
		public static void SavePointF( XmlDocument doc, XmlElement parent, String elemName, System.Drawing.PointF pos )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			SavePointF( doc, xe3, pos );
			parent.AppendChild( xe3 );
		}

		public static void SavePointF( XmlDocument doc, XmlElement parent, System.Drawing.PointF pos )
		{
			AppendAttribute( doc, parent, "X", pos.X.ToString() );
			AppendAttribute( doc, parent, "Y", pos.Y.ToString() );
		}

		/// <summary>
		/// Mirrors TryToLoadPoint but parses with Single.Parse, so a fractional value is accepted.
		/// pos changes only when both attributes exist.
		/// </summary>
		public static bool TryToLoadPointF( XmlNode node, String elemName, ref System.Drawing.PointF pos )
		{
			// See if we are ok
			if ( node.Name != elemName ) return false;

			// Create Position and initialize it
			string strX, strY;
			if ( GetNodeAttribute( node, "X", out strX ) && GetNodeAttribute( node, "Y", out strY ) )
			{
				float x = Single.Parse( strX );
				float y = Single.Parse( strY );
				pos = new System.Drawing.PointF( x, y );
				
				return true;
			}
		
			return false;
		}


		/// <summary>
		/// Attribute-only form for System.Windows.Point, writing the double values as X and Y on
		/// parent.
		/// </summary>
		public static void SaveWPFPoint( XmlDocument doc, XmlElement parent, System.Windows.Point pos )
		{
			AppendAttribute( doc, parent, "X", pos.X.ToString() );
			AppendAttribute( doc, parent, "Y", pos.Y.ToString() );
		}

		/// <summary>
		/// Element-creating form. It appends the attributes itself instead of calling the overload
		/// above, but produces the same &lt;elemName X Y/&gt; layout.
		/// </summary>
		public static void SaveWPFPoint( XmlDocument doc, XmlElement parent, String elemName, System.Windows.Point pos )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendAttribute( doc, xe3, "X", pos.X.ToString() );
			AppendAttribute( doc, xe3, "Y", pos.Y.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Parses doubles with Double.Parse, which throws on malformed text. A missing attribute or
		/// a wrong name leaves pos unchanged and returns false.
		/// </summary>
		public static bool TryToLoadWPFPoint( XmlNode node, String elemName, ref System.Windows.Point pos )
		{
			// See if we are ok
			if ( node.Name != elemName ) return false;

			// Create Position and initialize it
			string strX, strY;
			if ( GetNodeAttribute( node, "X", out strX ) && GetNodeAttribute( node, "Y", out strY ) )
			{
				double x = Double.Parse( strX );
				double y = Double.Parse( strY );
				pos = new System.Windows.Point( x, y );
				
				return true;
			}
		
			return false;
		}



		/// <summary>
		/// Stores a WPF Vector under the same X and Y attribute names as a point, so the point and
		/// vector loaders read identical attributes.
		/// </summary>
		public static void SaveWPFVector( XmlDocument doc, XmlElement parent, System.Windows.Vector v )
		{
			AppendAttribute( doc, parent, "X", v.X.ToString() );
			AppendAttribute( doc, parent, "Y", v.Y.ToString() );
		}

		/// <summary>
		/// Follows the same flow as TryToLoadWPFPoint but produces a Vector; v is replaced only
		/// when both attributes exist.
		/// </summary>
		public static bool TryToLoadWPFVector( XmlNode node, String elemName, ref System.Windows.Vector v )
		{
			// See if we are ok
			if ( node.Name != elemName ) return false;

			// Create Position and initialize it
			string strX, strY;
			if ( GetNodeAttribute( node, "X", out strX ) && GetNodeAttribute( node, "Y", out strY ) )
			{
				double x = Double.Parse( strX );
				double y = Double.Parse( strY );
				v = new System.Windows.Vector( x, y );
				
				return true;
			}
		
			return false;
		}



		#endregion

		#region Size

		/// <summary>
		/// Drawing sizes use W and H attributes, unlike WPF sizes and rectangles, which use child
		/// elements.
		/// </summary>
		public static void SaveSize( XmlDocument doc, XmlElement parent, String elemName, System.Drawing.Size size )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendAttribute( doc, xe3, "W", size.Width.ToString() );
			AppendAttribute( doc, xe3, "H", size.Height.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Int32.Parse throws on non-integer text. size stays unchanged on a name mismatch or when
		/// W or H is missing.
		/// </summary>
		public static bool TryToLoadSize( XmlNode node, String nodeName, ref System.Drawing.Size size )
		{
			// See if we are ok
			if ( node.Name != nodeName ) return false;

			// Create Position and initialize it
			String strW, strH;
			if ( GetNodeAttribute( node, "W", out strW ) && GetNodeAttribute( node, "H", out strH ) )
			{
				int w = Int32.Parse( strW );
				int h = Int32.Parse( strH );
				size = new System.Drawing.Size( w, h );

				return true;
			}
			return false;
		}

		#endregion

		#region SizeF

		/// <summary>
		/// Float form of SaveSize with the same W and H attribute layout.
		/// </summary>
		public static void SaveSizeF( XmlDocument doc, XmlElement parent, String elemName, System.Drawing.SizeF size )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendAttribute( doc, xe3, "W", size.Width.ToString() );
			AppendAttribute( doc, xe3, "H", size.Height.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Works like TryToLoadSize but parses with Single.Parse.
		/// </summary>
		public static bool TryToLoadSizeF( XmlNode node, String nodeName, ref System.Drawing.SizeF size )
		{
			// See if we are ok
			if ( node.Name != nodeName ) return false;

			// Create Position and initialize it
			String strW, strH;
			if ( GetNodeAttribute( node, "W", out strW ) && GetNodeAttribute( node, "H", out strH ) )
			{
				float w = Single.Parse( strW );
				float h = Single.Parse( strH );
				size = new System.Drawing.SizeF( w, h );

				return true;
			}
			return false;
		}

		#endregion

		#region Rectangle

		/// <summary>
		/// Writes the rectangle as four child elements, X, Y, W and H, not as attributes, so it
		/// must be read with TryToLoadRectange and not with the point loaders.
		/// </summary>
		public static void SaveRectangle( XmlDocument doc, XmlElement parent, String elemName, System.Drawing.Rectangle rect )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendElement( doc, xe3, "X", rect.X.ToString() );
			AppendElement( doc, xe3, "Y", rect.Y.ToString() );
			AppendElement( doc, xe3, "W", rect.Width.ToString() );
			AppendElement( doc, xe3, "H", rect.Height.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Walks every child of parent and offers it to each of the four field loaders. A child can
		/// match at most one name, and only the loader whose name matches can touch x or rect.
		/// </summary>
		public static bool TryToLoadRectange( XmlNode parent, String nodeName, ref System.Drawing.Rectangle rect )
		{
			// See if we are ok
			if ( parent.Name != nodeName ) return false;

			XmlNode tempN = parent.FirstChild;
			int x = 0;
			int numLoaded = 0;
			for ( ; tempN != null; tempN = tempN.NextSibling )
			{
				// The TryToLoadInt overload with a default sets x to 0 and returns false on
				// unparsable text, so the field stays as it was and is not counted.
				if ( TryToLoadInt( tempN, "X", Int32.MinValue, Int32.MaxValue, 0, ref x ) )
				{
					rect.X = x;
					numLoaded++;
				}
				if ( TryToLoadInt( tempN, "Y", Int32.MinValue, Int32.MaxValue, 0, ref x ) )
				{
					rect.Y = x;
					numLoaded++;
				}
				if ( TryToLoadInt( tempN, "W", Int32.MinValue, Int32.MaxValue, 0, ref x ) )
				{
					rect.Width = x;
					numLoaded++;
				}
				if ( TryToLoadInt( tempN, "H", Int32.MinValue, Int32.MaxValue, 0, ref x ) )
				{
					rect.Height = x;
					numLoaded++;
				}
			}

			// numLoaded counts matched children, not distinct names. With all four fields present
			// it is 4; a rectangle missing H gives 3 and false. Fields loaded before this check
			// stay written to rect even when false is returned.
			if ( numLoaded != 4 )
				return false;

			return true;
		}



		/// <summary>
		/// Writes the four rectangle fields as children of an element the caller already made.
		/// TryToLoadWPFRect then expects that element's own name.
		/// </summary>
		public static void SaveWPFRect( XmlDocument doc, XmlElement parent, System.Windows.Rect rect )
		{
			AppendElement( doc, parent, "X", rect.X.ToString() );
			AppendElement( doc, parent, "Y", rect.Y.ToString() );
			AppendElement( doc, parent, "W", rect.Width.ToString() );
			AppendElement( doc, parent, "H", rect.Height.ToString() );
		}

		/// <summary>
		/// Uses the same four-child layout as SaveRectangle, with double values.
		/// </summary>
		public static void SaveWPFRect( XmlDocument doc, XmlElement parent, String elemName, System.Windows.Rect rect )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendElement( doc, xe3, "X", rect.X.ToString() );
			AppendElement( doc, xe3, "Y", rect.Y.ToString() );
			AppendElement( doc, xe3, "W", rect.Width.ToString() );
			AppendElement( doc, xe3, "H", rect.Height.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Walks the children like TryToLoadRectange but reads through TryToLoadDouble, which
		/// rejects out-of-range values instead of bounding them and leaves x unchanged on failure.
		/// </summary>
		public static bool TryToLoadWPFRect( XmlNode parent, String nodeName, ref System.Windows.Rect rect )
		{
			// See if we are ok
			if ( parent.Name != nodeName ) return false;

			XmlNode tempN = parent.FirstChild;
			double x = 0;
			int numLoaded = 0;
			for ( ; tempN != null; tempN = tempN.NextSibling )
			{
				if ( TryToLoadDouble( tempN, "X", double.MinValue, double.MaxValue, ref x ) )
				{
					rect.X = x;
					numLoaded++;
				}
				if ( TryToLoadDouble( tempN, "Y", Int32.MinValue, Int32.MaxValue, ref x ) )
				{
					rect.Y = x;
					numLoaded++;
				}
				if ( TryToLoadDouble( tempN, "W", Int32.MinValue, Int32.MaxValue, ref x ) )
				{
					rect.Width = x;
					numLoaded++;
				}
				if ( TryToLoadDouble( tempN, "H", Int32.MinValue, Int32.MaxValue, ref x ) )
				{
					rect.Height = x;
					numLoaded++;
				}
			}

			if ( numLoaded != 4 )
				return false;

			return true;
		}



		/// <summary>
		/// Writes W and H children into parent. There is no element-creating overload, so the
		/// caller supplies and names the element.
		/// </summary>
		public static void SaveWPFSize( XmlDocument doc, XmlElement parent, System.Windows.Size size )
		{
			AppendElement( doc, parent, "W", size.Width.ToString() );
			AppendElement( doc, parent, "H", size.Height.ToString() );
		}

		/// <summary>
		/// Walks the children with only two fields and succeeds only when exactly two W or H
		/// children parse within range.
		/// </summary>
		public static bool TryToLoadWPFSize( XmlNode parent, String nodeName, ref System.Windows.Size size )
		{
			// See if we are ok
			if ( parent.Name != nodeName ) return false;

			XmlNode tempN = parent.FirstChild;
			double x = 0;
			int numLoaded = 0;
			for ( ; tempN != null; tempN = tempN.NextSibling )
			{
				if ( TryToLoadDouble( tempN, "W", Int32.MinValue, Int32.MaxValue, ref x ) )
				{
					size.Width = x;
					numLoaded++;
				}
				if ( TryToLoadDouble( tempN, "H", Int32.MinValue, Int32.MaxValue, ref x ) )
				{
					size.Height = x;
					numLoaded++;
				}
			}

			if ( numLoaded != 2 )
				return false;

			return true;
		}

		#endregion

		#region RectangleF

		/// <summary>
		/// Creates the element and delegates to the overload below, so both overloads produce the
		/// same four-child layout.
		/// </summary>
		public static void SaveRectangleF( XmlDocument doc, XmlElement parent, String elemName, System.Drawing.RectangleF rect )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			SaveRectangleF( doc, xe3, rect );
			parent.AppendChild( xe3 );
		}

		public static void SaveRectangleF( XmlDocument doc, XmlElement parent, System.Drawing.RectangleF rect )
		{
			AppendElement( doc, parent, "X", rect.X.ToString() );
			AppendElement( doc, parent, "Y", rect.Y.ToString() );
			AppendElement( doc, parent, "W", rect.Width.ToString() );
			AppendElement( doc, parent, "H", rect.Height.ToString() );
		}

		/// <summary>
		/// Reads through the TryToLoadFloat overload with a default, which passes the value through
		/// MathUtils.PutToRange instead of rejecting it. On unparsable text, x becomes 0 and the
		/// field is skipped.
		/// </summary>
		public static bool TryToLoadRectangeF( XmlNode parent, String nodeName, ref System.Drawing.RectangleF rect )
		{
			// See if we are ok
			if ( parent.Name != nodeName ) return false;

			XmlNode tempN = parent.FirstChild;
			float x = 0;
			int numLoaded = 0;
			for ( ; tempN != null; tempN = tempN.NextSibling )
			{
				if ( TryToLoadFloat( tempN, "X", Single.MinValue, Single.MaxValue, 0, ref x ) )
				{
					rect.X = x;
					numLoaded++;
				}
				if ( TryToLoadFloat( tempN, "Y", Single.MinValue, Single.MaxValue, 0, ref x ) )
				{
					rect.Y = x;
					numLoaded++;
				}
				if ( TryToLoadFloat( tempN, "W", Single.MinValue, Single.MaxValue, 0, ref x ) )
				{
					rect.Width = x;
					numLoaded++;
				}
				if ( TryToLoadFloat( tempN, "H", Single.MinValue, Single.MaxValue, 0, ref x ) )
				{
					rect.Height = x;
					numLoaded++;
				}
			}

			if ( numLoaded != 4 )
				return false;

			return true;
		}

		#endregion

		#region Font

		/// <summary>
		/// Style and Unit are stored as their integer enum values and GdiCharSet as a byte.
		/// TryToLoadFont validates these and casts them back.
		/// </summary>
		public static void SaveFont( XmlDocument doc, XmlElement parent, System.Drawing.Font font, String elemName )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendElement( doc, xe3, "Name", font.Name );
			AppendElement( doc, xe3, "Size", font.Size.ToString() );
			AppendElement( doc, xe3, "Style", ((Int32)font.Style).ToString() );
			AppendElement( doc, xe3, "FontCharSet", font.GdiCharSet.ToString() );
			AppendElement( doc, xe3, "Unit", ((Int32)font.Unit).ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Collects the five fields from the children in any order, then builds a new Font from
		/// them. Size goes through TryToLoadFloat with bounds 0 and 10000 and a default of 10.
		/// </summary>
		public static bool TryToLoadFont( XmlNode parent, String nodeName, ref System.Drawing.Font loadedFont )
		{
			// See if we are ok
			if ( parent.Name != nodeName ) return false;

			XmlNode tempN = parent.FirstChild;
			int val = 0;
			int numLoaded = 0;
			string fontName = String.Empty;
			float size = 10;
			System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
			byte fontCharSet = 0;
			System.Drawing.GraphicsUnit unit = System.Drawing.GraphicsUnit.Pixel;
			for ( ; tempN != null; tempN = tempN.NextSibling )
			{
				// Name is read as raw text, so an empty Name element still counts as loaded.
				if ( tempN.Name == "Name" )
				{
					fontName = tempN.InnerText;
					numLoaded++;
				}
				TryToLoadFloat( tempN, "Size", 0, 10000, 10, ref size );
				// FontStyle is a flags enum, so a combined style such as Bold|Italic (3) is accepted.
				if ( TryToLoadEnumAsInt( tempN, "Style", typeof( System.Drawing.FontStyle ), out val ) )
				{
					style = (System.Drawing.FontStyle)val;
				}
				// val is shared with the enum reads. TryToLoadInt matches only the FontCharSet
				// child and receives 0 and 255 as bounds before the byte cast.
				if ( TryToLoadInt( tempN, "FontCharSet", 0, 255, 0, ref val ) )
				{
					fontCharSet = (byte)val;
				}
				if ( TryToLoadEnumAsInt( tempN, "Unit", typeof( System.Drawing.GraphicsUnit ), out val ) )
				{
					unit = (System.Drawing.GraphicsUnit)val;
				}
			}

			// Only Name is required. A missing Size, Style, FontCharSet or Unit keeps its default
			// (10, Regular, 0, Pixel).
			if ( numLoaded == 0 )
				return false;

			try
			{
				// Size is read back in the saved unit. On ArgumentException, loadedFont is left as
				// it was.
				loadedFont = new System.Drawing.Font( fontName, size, style, unit, fontCharSet );
			}
			catch (System.ArgumentException)
			{
				return false;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Reads an integer child and accepts it only if it equals a member of enumType or, for a
		/// [Flags] enum, consists only of member bits. For FontStyle (members 0, 1, 2, 4 and 8),
		/// the value 5 is not a member, but 5 &amp; ~15 is 0, so it is accepted; 16 is rejected.
		/// loadedValue keeps the parsed number even when false is returned.
		/// </summary>
		public static bool TryToLoadEnumAsInt( XmlNode node, String nodeName, Type enumType, out int loadedValue )
		{
			loadedValue = 0;
			if ( !TryToLoadInt( node, nodeName, Int32.MinValue, Int32.MaxValue, 0, ref loadedValue) )
				return false;

			// Check if the values is a valid value for a given enum type
			Array values = Enum.GetValues( enumType );
			int allFlags = 0;
			for ( int i = 0; i < values.Length; i++ )
			{
				if ( (int)values.GetValue( i ) == loadedValue )
				{
					return true;
				}
				allFlags |= (int)values.GetValue( i );
			}
			// A flags enum also accepts any combination of its members.
			return enumType.IsDefined( typeof( FlagsAttribute ), false ) && ( loadedValue & ~allFlags ) == 0;
		}

		/// <summary>
		/// Forwards to the five-argument overload, which rejects rather than bounds, with the full
		/// float range as limits.
		/// </summary>
		public static bool TryToLoadFloat( XmlNode node, String nodeName, ref float value )
		{
			return TryToLoadFloat( node, nodeName, Single.MinValue, Single.MaxValue, ref value );
		}

  
		/// <summary>
		/// Unlike the overload below, this one passes an accepted value through
		/// MathUtils.PutToRange. On unparsable text it writes defaultValue into value before
		/// returning false. Any exception from Single.Parse, including one for null text, becomes a
		/// false result.
		/// </summary>
		public static bool TryToLoadFloat( XmlNode node, String nodeName, float min, float max, float defaultValue, ref float value )
		{
			if ( node.Name != nodeName ) return false;

			try 
			{
				value = Single.Parse( node.InnerText );
			}
			catch (System.Exception)
			{
				value = defaultValue;
				return false;
			}

			MathUtils.PutToRange( ref value, min, max );
			return true;
		}

		/// <summary>
		/// Leaves value untouched unless the text parses and IsInRange accepts it. With min 0 and
		/// max 10, "12" returns false and value keeps its previous number.
		/// </summary>
		public static bool TryToLoadFloat( XmlNode node, String nodeName, float min, float max, ref float value )
		{
			if ( node.Name != nodeName ) return false;

			float tempValue;
			if ( !Single.TryParse( node.InnerText, out tempValue ) )
			{ 
				return false;
			}

			if ( MathUtils.IsInRange( tempValue, min, max ) )
			{
				value = tempValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Double counterpart of the rejecting float loader; value changes only for a parsed,
		/// in-range number.
		/// </summary>
		public static bool TryToLoadDouble( XmlNode node, String nodeName, double min, double max, ref double value )
		{
			if ( node.Name != nodeName ) return false;

			double tempValue;
			if ( !Double.TryParse( node.InnerText, out tempValue ) )
			{ 
				return false;
			}

			if ( MathUtils.IsInRange( tempValue, min, max ) )
			{
				value = tempValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Int64.TryParse writes 0 into value on failure, so a false result from unparsable text
		/// also clears value.
		/// </summary>
		public static bool TryToLoadInt64( XmlNode node, String nodeName, Int64 min, Int64 max, ref Int64 value )
		{
			if ( node.Name != nodeName ) return false;
			if ( !Int64.TryParse( node.InnerText, out value ) )
			{ 
				return false;
			}

			MathUtils.PutToRange( ref value, min, max );

			return true;
		}

		/// <summary>
		/// On unparsable text, value gets defaultValue. On success, value is passed through
		/// MathUtils.PutToRange with min and max.
		/// </summary>
		public static bool TryToLoadInt( XmlNode node, String nodeName, int min, int max, int defaultValue, ref int value )
		{
			if ( node.Name != nodeName ) return false;

			if ( !Int32.TryParse( node.InnerText, out value ) )
			{
				value = defaultValue;
				return false;
			}

			MathUtils.PutToRange( ref value, min, max );

			return true;
		}

		/// <summary>
		/// Without a default, a failed Int32.TryParse still overwrites value with 0 before false is
		/// returned.
		/// </summary>
		public static bool TryToLoadInt( XmlNode node, String nodeName, int min, int max, ref int value )
		{
			if ( node.Name != nodeName ) return false;

			if ( !Int32.TryParse( node.InnerText, out value ) )
			{
				return false;
			}

			MathUtils.PutToRange( ref value, min, max );

			return true;
		}

		/// <summary>
		/// Same as the defaulted TryToLoadInt but for uint. A negative number such as "-1" fails to
		/// parse and yields defaultValue.
		/// </summary>
		public static bool TryToLoadUInt32( XmlNode node, String nodeName, uint min, uint max, uint defaultValue, ref uint value )
		{
			if ( node.Name != nodeName ) return false;

			if ( !UInt32.TryParse( node.InnerText, out value ) )
			{
				value = defaultValue;
				return false;
			}

			MathUtils.PutToRange( ref value, min, max );

			return true;
		}

		/// <summary>
		/// Parses into a temporary, so value is untouched when the text is not a ushort or lies
		/// outside [min, max]. With min 1 and max 10, "0" and "11" both return false.
		/// </summary>
		public static bool TryToLoadUInt16( XmlNode node, String nodeName, ushort min, ushort max, ref ushort value )
		{
			if ( node.Name != nodeName ) return false;

			ushort tempValue;
			if ( !UInt16.TryParse( node.InnerText, out tempValue ) || ( tempValue < min ) || ( max < tempValue ) )
			{
				return false;
			}

			value = tempValue;
			return true;
		}

		/// <summary>
		/// Same rejecting behaviour as TryToLoadUInt16, applied to uint.
		/// </summary>
		public static bool TryToLoadUInt32( XmlNode node, String nodeName, uint min, uint max, ref uint value )
		{
			if ( node.Name != nodeName ) return false;

			uint tempValue;
			if ( !UInt32.TryParse( node.InnerText, out tempValue ) || ( tempValue < min ) || ( max < tempValue ) )
			{
				return false;
			}

			value = tempValue;
			return true;
		}

		/// <summary>
		/// Byte.Parse throws on text outside 0..255 or on non-numeric text. The catch turns that
		/// into defaultValue and false.
		/// </summary>
		public static bool TryToLoadByte( XmlNode node, String nodeName, byte min, byte max, byte defaultValue, ref byte value )
		{
			if ( node.Name != nodeName ) return false;

			try 
			{
				value = Byte.Parse( node.InnerText );
			}
			catch (System.Exception)
			{
				value = defaultValue;
				return false;
			}
  
			MathUtils.PutToRange( ref value, min, max );

			return true;
		}

		/// <summary>
		/// Same as above but without a default. On failure value keeps its previous content,
		/// because Byte.Parse never assigned it.
		/// </summary>
		public static bool TryToLoadByte( XmlNode node, String nodeName, byte min, byte max, ref byte value )
		{
			if ( node.Name != nodeName ) return false;

			try 
			{
				value = Byte.Parse( node.InnerText );
			}
			catch (System.Exception)
			{
				return false;
			}
  
			MathUtils.PutToRange( ref value, min, max );

			return true;
		}

		/// <summary>
		/// Accepts "true" or "false" in any letter case, which matches the "True" and "False" that
		/// bool.ToString writes. Any other text, including "1", gives defaultValue and false.
		/// </summary>
		public static bool TryToLoadBool( XmlNode node, String nodeName, bool defaultValue, ref bool value )
		{
			if ( node.Name != nodeName ) return false;

			if ( node.InnerText.ToLower() == "true" )
			{
				value = true;
				return true;
			}
			else if ( node.InnerText.ToLower() == "false" )
			{
				value = false;
				return true;
			}
			value = defaultValue;
			return false;
		}

		/// <summary>
		/// Same test without a default; unrecognised text leaves value unchanged.
		/// </summary>
		public static bool TryToLoadBool( XmlNode node, String nodeName, ref bool value )
		{
			if ( node.Name != nodeName ) return false;

			if ( node.InnerText.ToLower() == "true" )
			{
				value = true;
				return true;
			}
			else if ( node.InnerText.ToLower() == "false" ) 
			{
				value = false;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Takes the text as it is, so an empty element yields an empty string and true.
		/// </summary>
		public static bool TryToLoadString( XmlNode node, String nodeName, ref String value )
		{
			if ( node.Name != nodeName ) return false;
			value = node.InnerText;
			return true;
		}



		/// <summary>
		/// Stores the four channels as byte-valued attributes R, G, B and A on a new element.
		/// </summary>
		public static void SaveWPFColor( XmlDocument doc, XmlElement parent, String elemName, System.Windows.Media.Color color )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendAttribute( doc, xe3, "R", color.R.ToString() );
			AppendAttribute( doc, xe3, "G", color.G.ToString() );
			AppendAttribute( doc, xe3, "B", color.B.ToString() );
			AppendAttribute( doc, xe3, "A", color.A.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Every attribute must exist and parse as a byte, so text such as "256" or "-1" fails.
		/// Channels are checked in R, G, B, A order, and the first failure returns.
		/// </summary>
		public static bool TryToLoadWPFColor( XmlNode node, String nodeName, ref System.Windows.Media.Color color )
		{
			if ( node.Name != nodeName )
				return false;
			// color is reset to Transparent once the name matches, so a failed parse leaves it so.
			color = Colors.Transparent;

			// Create Position and initialize it
			string strR, strG, strB, strA;
			if ( !GetNodeAttribute( node, "R", out strR ) )
				return false;
			byte r;
			if ( !byte.TryParse(strR, out r ) )
				return false;

			if ( !GetNodeAttribute( node, "G", out strG ) )
				return false;
			byte g;
			if ( !byte.TryParse( strG, out g ) )
				return false;

			if ( !GetNodeAttribute( node, "B", out strB ) )
				return false;
			byte b;
			if ( !byte.TryParse( strB, out b ) )
				return false;

			if ( !GetNodeAttribute( node, "A", out strA ) )
				return false;
			byte a;
			if ( !byte.TryParse( strA, out a ) )
				return false;

			color = System.Windows.Media.Color.FromArgb( a, r, g, b );
			return true;
			
		}
		/// <summary>
		/// Uses the same R, G, B, A attribute layout for the ValneVio.Performance.Color type.
		/// </summary>
		public static void SaveSoltetixColor( XmlDocument doc, XmlElement parent, String elemName, ValneVio.Performance.Color color )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendAttribute( doc, xe3, "R", color.R.ToString() );
			AppendAttribute( doc, xe3, "G", color.G.ToString() );
			AppendAttribute( doc, xe3, "B", color.B.ToString() );
			AppendAttribute( doc, xe3, "A", color.A.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Makes the same checks as TryToLoadWPFColor, but color is not reset first, so it keeps
		/// its previous value on any failure.
		/// </summary>
		public static bool TryToLoadSoltetixColor( XmlNode node, String nodeName, ref ValneVio.Performance.Color color )
		{
			if ( node.Name != nodeName )
				return false;

			// Create Position and initialize it
			string strR, strG, strB, strA;
			if ( !GetNodeAttribute( node, "R", out strR ) )
				return false;
			byte r;
			if ( !byte.TryParse(strR, out r ) )
				return false;

			if ( !GetNodeAttribute( node, "G", out strG ) )
				return false;
			byte g;
			if ( !byte.TryParse( strG, out g ) )
				return false;

			if ( !GetNodeAttribute( node, "B", out strB ) )
				return false;
			byte b;
			if ( !byte.TryParse( strB, out b ) )
				return false;

			if ( !GetNodeAttribute( node, "A", out strA ) )
				return false;
			byte a;
			if ( !byte.TryParse( strA, out a ) )
				return false;

			color = ValneVio.Performance.Color.FromArgb( a, r, g, b );
			return true;
		}

		/// <summary>
		/// Adds a W channel between B and A. The loader below treats W as optional.
		/// </summary>
		public static void SaveRGBWColor( XmlDocument doc, XmlElement parent, String elemName, ValneVio.Performance.ColorRGBW color )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendAttribute( doc, xe3, "R", color.R.ToString() );
			AppendAttribute( doc, xe3, "G", color.G.ToString() );
			AppendAttribute( doc, xe3, "B", color.B.ToString() );
			AppendAttribute( doc, xe3, "W", color.W.ToString() );
			AppendAttribute( doc, xe3, "A", color.A.ToString() );
			parent.AppendChild( xe3 );
		}

		public static bool TryToLoadRGBWColor( XmlNode node, String nodeName, ref ValneVio.Performance.ColorRGBW color )
		{
			if ( node.Name != nodeName )
				return false;

			// Create Position and initialize it
			string strR, strG, strB, strW, strA;
			if ( !GetNodeAttribute( node, "R", out strR ) )
				return false;
			byte r;
			if ( !byte.TryParse(strR, out r ) )
				return false;

			if ( !GetNodeAttribute( node, "G", out strG ) )
				return false;
			byte g;
			if ( !byte.TryParse( strG, out g ) )
				return false;

			if ( !GetNodeAttribute( node, "B", out strB ) )
				return false;
			byte b;
			if ( !byte.TryParse( strB, out b ) )
				return false;

			if ( !GetNodeAttribute( node, "A", out strA ) )
				return false;
			byte a;
			if ( !byte.TryParse( strA, out a ) )
				return false;

			// W is optional, so elements written without it still load. A missing W gives 0, and
			// an unparsable W also gives 0 because byte.TryParse writes 0 on failure.
			byte w = 0;
			if ( GetNodeAttribute( node, "W", out strW ) )
				byte.TryParse( strW, out w );
			
			color = new ValneVio.Performance.ColorRGBW( r, g, b, w, a );
			return true;
		}

		/// <summary>
		/// Attribute-only form that writes the same five channels onto an element the caller owns.
		/// </summary>
		public static void SaveRGBWColor( XmlDocument doc, XmlElement parent, ValneVio.Performance.ColorRGBW color )
		{
			AppendAttribute( doc, parent, "R", color.R.ToString() );
			AppendAttribute( doc, parent, "G", color.G.ToString() );
			AppendAttribute( doc, parent, "B", color.B.ToString() );
			AppendAttribute( doc, parent, "W", color.W.ToString() );
			AppendAttribute( doc, parent, "A", color.A.ToString() );
		}

		/// <summary>
		/// Element-creating form for System.Drawing.Color. Alpha is written too, so a transparent
		/// colour round-trips.
		/// </summary>
		public static void SaveColor( XmlDocument doc, XmlElement parent, String elemName, System.Drawing.Color color )
		{
			XmlElement xe3 = doc.CreateElement( elemName );
			AppendAttribute( doc, xe3, "R", color.R.ToString() );
			AppendAttribute( doc, xe3, "G", color.G.ToString() );
			AppendAttribute( doc, xe3, "B", color.B.ToString() );
			AppendAttribute( doc, xe3, "A", color.A.ToString() );
			parent.AppendChild( xe3 );
		}

		/// <summary>
		/// Writes the channels onto parent without creating an element; TryToLoadColor reads them
		/// back when parent carries nodeName.
		/// </summary>
		public static void SaveColor( XmlDocument doc, XmlElement parent, System.Drawing.Color color )
		{
			AppendAttribute( doc, parent, "R", color.R.ToString() );
			AppendAttribute( doc, parent, "G", color.G.ToString() );
			AppendAttribute( doc, parent, "B", color.B.ToString() );
			AppendAttribute( doc, parent, "A", color.A.ToString() );
		}

		/// <summary>
		/// Applies the same attribute rules as TryToLoadWPFColor. color is replaced only after all
		/// four channels parse.
		/// </summary>
		public static bool TryToLoadColor( XmlNode node, String nodeName, ref System.Drawing.Color color )
		{
			if ( node.Name != nodeName )
				return false;

			// Create Position and initialize it
			string strR, strG, strB, strA;
			if ( !GetNodeAttribute( node, "R", out strR ) )
				return false;
			byte r;
			if ( !byte.TryParse(strR, out r ) )
				return false;

			if ( !GetNodeAttribute( node, "G", out strG ) )
				return false;
			byte g;
			if ( !byte.TryParse( strG, out g ) )
				return false;

			if ( !GetNodeAttribute( node, "B", out strB ) )
				return false;
			byte b;
			if ( !byte.TryParse( strB, out b ) )
				return false;

			if ( !GetNodeAttribute( node, "A", out strA ) )
				return false;
			byte a;
			if ( !byte.TryParse( strA, out a ) )
				return false;

			color = System.Drawing.Color.FromArgb( a, r, g, b );
			return true;
		}

		/// <summary>
		/// ToBinary packs the ticks and the DateTime Kind into one Int64, written as decimal text,
		/// so TryToLoadDateTime restores both.
		/// </summary>
		public static void SaveDateTime( XmlDocument doc, XmlElement parent, String elemName, DateTime dateTime )
		{
			XmlUtils.AppendElement( doc, parent, elemName, dateTime.ToBinary().ToString() );
		}

		/// <summary>
		/// Accepts any Int64 text and rebuilds the value with FromBinary. dateTime is untouched
		/// when the name differs or the text is not an integer.
		/// </summary>
		public static bool TryToLoadDateTime( XmlNode node, String elemName, ref DateTime dateTime )
		{
			if ( node.Name != elemName )
				return false;

			Int64 timeValue = 0;
			if ( !Int64.TryParse( node.InnerText, out timeValue ) )
			{
				return false;
			}

			dateTime = DateTime.FromBinary( timeValue );

			return true;
		}




		/// <summary>
		/// Writes Base64 on a single line, so three bytes, for example, become four characters with
		/// Length="3". Setting InnerText replaces parent's existing text and children but keeps its
		/// attributes.
		/// </summary>
		public static void SaveByteArray( XmlDocument doc, XmlElement parent, byte[] data )
		{
			// Save array length so we can restore it correctly later
			XmlUtils.AppendAttribute( doc, parent, "Length", data.Length.ToString() );
			// Save the array
			parent.InnerText = System.Convert.ToBase64String( data, Base64FormattingOptions.None );

		}


		/// <summary>
		/// Requires a positive Length attribute, so an empty array never loads. Int32.Parse throws
		/// on non-integer Length text.
		/// </summary>
		public static bool TryToLoadByteArray( XmlNode node, String elemName, ref byte[] data )
		{
			if ( node.Name != elemName )
				return false;

			string strLength;
			if ( !XmlUtils.GetNodeAttribute( node, "Length", out strLength ) )
				return false;
			int length = Int32.Parse( strLength );
			if ( length <= 0 ) return false;


			// Check that the decoded data length are consistent with whats written in
			// file.
			data = System.Convert.FromBase64String( node.InnerText );
			// data already holds the decoded bytes here, so a length mismatch returns false with
			// data replaced. FromBase64String throws FormatException on text that is not valid
			// Base64.
			if ( length != data.Length ) return false;

			return true;
		}
    }
}
