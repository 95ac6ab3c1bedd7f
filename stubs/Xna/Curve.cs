// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Curve, CurveKey, CurveKeyCollection and their enums (see README):
// keys sorted by position, cubic Hermite segments between them.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
	/// <summary>What the curve gives outside its keys. Constant: the first or last key's value.</summary>
	public enum CurveLoopType
	{
		Constant
	}

	public enum CurveTangent
	{
		Flat,
		Linear,
		Smooth
	}

	[Serializable]
	public class CurveKey
	{
		private readonly float position;

		public float Position { get { return position; } }
		public float Value { get; set; }
		public float TangentIn { get; set; }
		public float TangentOut { get; set; }

		public CurveKey(float position, float value)
		{
			this.position = position;
			Value = value;
		}
	}

	/// <summary>Keys kept in position order; a key at a position already held goes after it.</summary>
	[Serializable]
	public class CurveKeyCollection : List<CurveKey>
	{
		public new void Add(CurveKey item)
		{
			int i = Count;
			while (i > 0 && this[i - 1].Position > item.Position)
				i--;
			Insert(i, item);
		}
	}

	[Serializable]
	public class Curve
	{
		private readonly CurveKeyCollection keys = new CurveKeyCollection();

		public CurveKeyCollection Keys { get { return keys; } }
		public CurveLoopType PreLoop { get; set; }
		public CurveLoopType PostLoop { get; set; }

		public float Evaluate(float position)
		{
			if (keys.Count == 0)
				return 0f;
			CurveKey first = keys[0], last = keys[keys.Count - 1];
			if (position <= first.Position)
				return first.Value;
			if (position >= last.Position)
				return last.Value;

			int i = 1;
			while (keys[i].Position < position)
				i++;
			CurveKey k0 = keys[i - 1], k1 = keys[i];
			float span = k1.Position - k0.Position;
			float t = span > 0f ? (position - k0.Position) / span : 0f;
			return MathHelper.Hermite(k0.Value, k0.TangentOut, k1.Value, k1.TangentIn, t);
		}

		public void ComputeTangents(CurveTangent tangentType)
		{
			for (int i = 0; i < keys.Count; i++)
				ComputeTangent(i, tangentType, tangentType);
		}

		/// <summary>
		/// Tangents are scaled to the segment they belong to (Hermite over 0..1 per segment): Linear takes the
		/// value step to the neighbour, Smooth the slope through both neighbours times the segment length.
		/// An end key uses itself as its missing neighbour.
		/// </summary>
		public void ComputeTangent(int keyIndex, CurveTangent tangentInType, CurveTangent tangentOutType)
		{
			CurveKey key = keys[keyIndex];
			CurveKey prev = keyIndex > 0 ? keys[keyIndex - 1] : key;
			CurveKey next = keyIndex < keys.Count - 1 ? keys[keyIndex + 1] : key;
			float p0 = prev.Position, v0 = prev.Value, p1 = key.Position, v1 = key.Value, p2 = next.Position, v2 = next.Value;
			float span = p2 - p0;
			float smoothIn = span > 0f ? (v2 - v0) * (p1 - p0) / span : 0f;
			float smoothOut = span > 0f ? (v2 - v0) * (p2 - p1) / span : 0f;

			key.TangentIn = tangentInType == CurveTangent.Linear ? v1 - v0 : (tangentInType == CurveTangent.Smooth ? smoothIn : 0f);
			key.TangentOut = tangentOutType == CurveTangent.Linear ? v2 - v1 : (tangentOutType == CurveTangent.Smooth ? smoothOut : 0f);
		}
	}
}
