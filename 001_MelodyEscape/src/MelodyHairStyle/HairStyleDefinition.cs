/*
 * Holds the base settings of one hairstyle: the static sprite, its offset, the gravity applied to
 * dynamic locks, and the list of lock definitions.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace MelodyHairStyle
{
	public class HairStyleDefinition
	{
		[XmlIgnore]
		public Object Tag;

		[Description("The position/offset of the hairstyle static sprite")]
		[Category("Hairstyle Definition")]
		public Vector2 Offset { get; set; }

		[Category("Hairstyle Definition")]
		[Description("The gravity to apply to each dynamic hairlocks")]
		public Vector2 Gravity { get; set; }

		[Description("The area of the spritesheet containing the desired static sprite to act as the base of the hairstyle. Can be set to 0 to hide.")]
		[Category("Hairstyle Definition")]
		public Rectangle StaticSpriteArea { get; set; }

		/// <summary>
		/// Hidden from the property grid and null after construction, so code that reads it must
		/// allow for null.
		/// </summary>
		[Browsable(false)]
		public List<HairLockDefinition> HairLocks { get; set; }

		public HairStyleDefinition()
		{
			Offset = Vector2.Zero;
			// Default gravity points straight down, with 1.75 on the Y axis.
			Gravity = new Vector2(0, 1.75f);
			StaticSpriteArea = new Rectangle(0, 0, 0, 0);
			HairLocks = null;
		}
	}
}
