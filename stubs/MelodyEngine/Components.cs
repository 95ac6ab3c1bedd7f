// Stand-in for the engine's components (namespaces MelodyEngine.Components and
// MelodyEngine.Attributes): behaviours attached to a scene item (IceComponent) or to a scene
// (IceSceneComponent), registered with their owner and updated each frame while enabled.
using System;

namespace MelodyEngine.Components
{
	/// <summary>A behaviour attached to a scene item.</summary>
	public class IceComponent
	{
		public SceneItem Owner;
		public bool Enabled = true;

		/// <summary>Called when the owner joins a scene (or when added to a registered owner).</summary>
		public virtual void OnRegister()
		{
		}

		public virtual void Update(float elapsedTime)
		{
		}
	}

	/// <summary>A behaviour attached to a scene.</summary>
	public class IceSceneComponent
	{
		public IceScene Owner;
		public bool Enabled = true;

		/// <summary>Called when the component is attached to its scene.</summary>
		public virtual void OnRegister()
		{
		}

		public virtual void Update(float elapsedTime)
		{
		}
	}
}

namespace MelodyEngine.Attributes
{
	/// <summary>Names a component class for the engine's editor and scene files.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class IceComponentAttribute : Attribute
	{
		public string Name;

		public IceComponentAttribute(string name)
		{
			Name = name;
		}
	}
}
