/*
 * Identifies a device by its type, serial, output and custom string, and gives it value equality.
 * The == operator, Equals and GetHashCode all use these same four fields, so equal identifiers
 * behave as one key in hashed collections.
 */
using ValneVio.Xml;
using System;

namespace Reactivo.Data.Devices
{
	public class DeviceIdentifier : IEquatable<DeviceIdentifier>
	{
		public enum DevType
		{
			None,
			Reactivo,
			Nanoleaf
		};

		public DeviceIdentifier()
		{ }

		/// <summary>
		/// Two nulls are equal, one null is unequal, and anything else goes to Equals.
		/// </summary>
		public static bool operator ==(DeviceIdentifier obj1, DeviceIdentifier obj2)
		{
			if (ReferenceEquals(obj1, obj2))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)obj1 == null) || ((object)obj2 == null))
			{
				return false;
			}

			return obj1.Equals(obj2);
		}

		public static bool operator !=(DeviceIdentifier obj1, DeviceIdentifier obj2)
		{
			return !(obj1 == obj2);
		}

		public DevType Type { get; set; }
		public int Serial { get; set; }
		public int Output { get; set; }
		public string CustomIdentifier { get; set; }

		public DeviceIdentifier Clone()
		{
			return new DeviceIdentifier()
			{
				Type = this.Type,
				Serial = this.Serial,
				Output = this.Output,
				CustomIdentifier = this.CustomIdentifier
			};
		}

		public bool Equals(DeviceIdentifier other)
		{
			if ((object)other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// String inequality compares contents, so two null custom identifiers count as a
			// match.
			if(CustomIdentifier!=other.CustomIdentifier)
			{
				return false;
			}

			return Serial.Equals(other.Serial) && Output.Equals(other.Output) && Type.Equals(other.Type);
		}
		public override bool Equals(object obj)
		{
			return Equals(obj as DeviceIdentifier);
		}
		/// <summary>
		/// Mixes the fields by repeated multiply-by-397 and XOR; a null custom identifier adds 0.
		/// The properties have setters, so changing one while the object is a dictionary key makes
		/// the object unfindable.
		/// </summary>
		public override int GetHashCode()
		{
			return 
				((Type.GetHashCode() * 397 ^ Serial.GetHashCode()) *397 ^ Output.GetHashCode()) * 397 ^ (CustomIdentifier?.GetHashCode() ?? 0);
		}
	}
}
