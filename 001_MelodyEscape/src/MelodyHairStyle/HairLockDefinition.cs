/*
 * Describes one hair lock as plain data for XML serialization and for editing in a property grid,
 * which reads the Description and Category attributes. Tag is excluded from the XML. The ranges in
 * the descriptions are not checked here.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace MelodyHairStyle
{
	public class HairLockDefinition
	{
		[XmlIgnore]
		public Object Tag;

		[Description("The name of this hairlock")]
		[Category("Hairlock")]
		public string Name { get; set; }

		[Description("The number of verlet nodes to simulate hair movement, ranges from 2 (static) to 20.")]
		[Category("Hairlock")]
		public int TotalNodes { get; set; }
		
		[Category("Hairlock")]
		[Description("The angle at which the hairlock is oriented (from 0 to 360)")]
		public float DirectionAngle { get; set; }
		
		[Description("The factor by which to multiply impulses from Melody's movement, from 0 (static, won't react) to 1")]
		[Category("Hairlock")]
		public float ImpulseFactor { get; set; }
		
		[Category("Hairlock")]
		[Description("The position of the hairlock on the haircut")]
		public Vector2 AnchorPosition { get; set; }

		[Category("Hairlock")]
		[Description("The area of the spritesheet containing the desired hairlock sprite")]
		public Rectangle SpriteArea { get; set; }

		[Description("Override the local hairstyle gravity")]
		[Category("Hairlock")]
		public Vector2? GravityOverride { get; set; }

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to rebuild instances from XML.
		/// </summary>
		public HairLockDefinition() {}

		/// <summary>
		/// The arguments take impulseFactor before direction, which is not the order of the
		/// properties, so callers must pass them in this order.
		/// </summary>
		public HairLockDefinition(string name, int totalNodes, float impulseFactor, float direction,
			Vector2 anchorPos, Rectangle spriteArea)
		{
			Name = name;
			TotalNodes = totalNodes;
			DirectionAngle = direction;
			ImpulseFactor = impulseFactor;
			AnchorPosition = anchorPos;
			SpriteArea = spriteArea;
			// With no override set, the lock has no gravity of its own.
			GravityOverride = null;
		}
	}
}
