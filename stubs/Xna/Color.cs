// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Color (see README): 8-bit RGBA packed as R | G<<8 | B<<16 | A<<24.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		private uint packedValue;

		public Color(int r, int g, int b) : this(r, g, b, 255) { }

		public Color(int r, int g, int b, int a)
		{
			packedValue = Pack(r, g, b, a);
		}

		public Color(float r, float g, float b) : this(r, g, b, 1f) { }

		public Color(float r, float g, float b, float a)
		{
			packedValue = Pack(ToByte(r), ToByte(g), ToByte(b), ToByte(a));
		}

		public Color(Vector3 rgb) : this(rgb.X, rgb.Y, rgb.Z, 1f) { }

		private static int ToByte(float value) { return (int)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f); }
		private static int ClampByte(int value) { return value < 0 ? 0 : (value > 255 ? 255 : value); }

		private static uint Pack(int r, int g, int b, int a)
		{
			return (uint)ClampByte(r) | ((uint)ClampByte(g) << 8) | ((uint)ClampByte(b) << 16) | ((uint)ClampByte(a) << 24);
		}

		public uint PackedValue
		{
			get { return packedValue; }
			set { packedValue = value; }
		}

		public byte R
		{
			get { return (byte)packedValue; }
			set { packedValue = (packedValue & 0xFFFFFF00u) | value; }
		}

		public byte G
		{
			get { return (byte)(packedValue >> 8); }
			set { packedValue = (packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
		}

		public byte B
		{
			get { return (byte)(packedValue >> 16); }
			set { packedValue = (packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
		}

		public byte A
		{
			get { return (byte)(packedValue >> 24); }
			set { packedValue = (packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
		}

		public static Color Lerp(Color a, Color b, float amount)
		{
			return new Color(
				(int)MathHelper.Lerp(a.R, b.R, amount), (int)MathHelper.Lerp(a.G, b.G, amount),
				(int)MathHelper.Lerp(a.B, b.B, amount), (int)MathHelper.Lerp(a.A, b.A, amount));
		}

		public static Color operator *(Color c, float scale)
		{
			return new Color((int)(c.R * scale), (int)(c.G * scale), (int)(c.B * scale), (int)(c.A * scale));
		}

		public static bool operator ==(Color a, Color b) { return a.packedValue == b.packedValue; }
		public static bool operator !=(Color a, Color b) { return a.packedValue != b.packedValue; }

		public bool Equals(Color other) { return packedValue == other.packedValue; }
		public override bool Equals(object obj) { return obj is Color && ((Color)obj).packedValue == packedValue; }
		public override int GetHashCode() { return packedValue.GetHashCode(); }
		public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }

		public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
		public static Color Black { get { return new Color(0, 0, 0); } }
		public static Color White { get { return new Color(255, 255, 255); } }
		public static Color Gray { get { return new Color(128, 128, 128); } }
		public static Color Red { get { return new Color(255, 0, 0); } }
		public static Color Orange { get { return new Color(255, 165, 0); } }
		public static Color Yellow { get { return new Color(255, 255, 0); } }
		public static Color Green { get { return new Color(0, 128, 0); } }
		public static Color Blue { get { return new Color(0, 0, 255); } }
		public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
	}
}
