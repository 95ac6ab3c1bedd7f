/*
 * Pairs an obstacle's composite scene entity with the obstacle it belongs to.
 */
using Microsoft.Xna.Framework;

using MelodyEngine;
using MelodyEngine.SceneItems;

namespace MelodyEscape.Gameplay
{
	public struct ObstacleSceneItem
	{
		public CompositeEntity CompositeEntity;
		public Obstacle ParentObstacle;
	}
}
