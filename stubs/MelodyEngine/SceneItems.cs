// Stand-in for the engine's scene items (namespace MelodyEngine.SceneItems): sprites, text items,
// composite entities (a bank of child items moved by bones and keyframed animations) and
// particle effects. Items keep every value set on them; composite animations advance with time
// and raise their keyframe and end events. Nothing is drawn.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MelodyEngine.Drawing;
using MelodyEngine.SceneItems.ParticlesClasses;

namespace MelodyEngine.SceneItems
{
	public class Sprite : SceneItem
	{
		public Material Material;
		public Rectangle? SourceRectangle;
		public string MaterialArea;
		public DrawingBlendingType BlendingType = DrawingBlendingType.AlphaBlend;

		/// <summary>Takes the source rectangle (and pivot, when the area has one) of the material's named area.</summary>
		public void ApplyMaterialArea(string areaName)
		{
			MaterialArea = areaName;
			MaterialAreaDefinition area;
			if (Material != null && areaName != null && Material.Areas.TryGetValue(areaName, out area))
			{
				SourceRectangle = area.Rectangle;
				BoundingRectSize = new Vector2(area.Rectangle.Width, area.Rectangle.Height);
				if (area.Pivot.HasValue)
				{
					Pivot = area.Pivot.Value;
					IsPivotRelative = false;
				}
			}
		}

		public override void UpdateBoundingRect()
		{
			if (SourceRectangle.HasValue)
				BoundingRectSize = new Vector2(SourceRectangle.Value.Width, SourceRectangle.Value.Height);
			else if (Material != null && Material.Texture != null)
				BoundingRectSize = new Vector2(Material.Texture.Width, Material.Texture.Height);
		}

		protected override void InitializeBlank()
		{
			Material = Material.CreateBlank(Name);
			SourceRectangle = new Rectangle(0, 0, 1, 1);
			BoundingRectSize = Vector2.One;
		}
	}

	public class TextItem : SceneItem
	{
		private string text = "";

		public IceFont Font;
		/// <summary>When above 0, the text is scaled down to fit this width.</summary>
		public float MaxWidthAutoScale;
		public bool ForceIntegerPosition;

		public TextItem()
		{
			Font = SceneManager.GlobalDataHolder.GetFont("NormalFont");
		}

		public string Text
		{
			get { return text; }
			set
			{
				text = value ?? "";
				UpdateBoundingRect();
			}
		}

		/// <summary>The measured size of the text (before Scale).</summary>
		public override void UpdateBoundingRect()
		{
			if (Font == null || Font.Font == null)
				return;
			BoundingRectSize = Font.Font.MeasureString(text);
		}
	}

	/// <summary>The child items of a composite entity by name.</summary>
	public class SceneItemBank : Dictionary<string, SceneItem>
	{
		/// <summary>
		/// The child of that name. A name the bank does not hold gives a blank child (a text
		/// item for text parts, a sprite otherwise), kept under that name.
		/// </summary>
		public new SceneItem this[string name]
		{
			get
			{
				SceneItem item;
				if (!TryGetValue(name, out item))
				{
					if (name.IndexOf("text", StringComparison.OrdinalIgnoreCase) >= 0)
						item = SceneItem.CreateBlank<TextItem>(name);
					else
						item = SceneItem.CreateBlank<Sprite>(name);
					base[name] = item;
				}
				return item;
			}
			set { base[name] = value; }
		}
	}

	public class CompositeBone
	{
		public string Name;
		public bool MasterVisibility = true;
		/// <summary>The name of the bank item this bone moves.</summary>
		public string SceneItem;

		public CompositeBone(string name)
		{
			Name = name;
			SceneItem = name;
		}

		public CompositeBone CreateCopy()
		{
			return (CompositeBone)MemberwiseClone();
		}
	}

	public class CompositeBoneTransform
	{
		public string BoneReference;
		public Vector2 Position;
		public Vector2 Scale = Vector2.One;
		public float Rotation;

		public CompositeBoneTransform(string boneReference)
		{
			BoneReference = boneReference;
		}

		public CompositeBoneTransform CreateCopy()
		{
			return (CompositeBoneTransform)MemberwiseClone();
		}
	}

	public class CompositeKeyFrame
	{
		public string Name;
		/// <summary>Length of the keyframe in 60 Hz frames.</summary>
		public float Duration = 30f;
		public List<CompositeBoneTransform> BoneTransforms = new List<CompositeBoneTransform>();

		public CompositeKeyFrame(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}

		/// <summary>The transform of that bone in this keyframe (a neutral one is added when absent).</summary>
		public CompositeBoneTransform GetBoneTransform(string boneReference)
		{
			foreach (CompositeBoneTransform transform in BoneTransforms)
			{
				if (transform.BoneReference == boneReference)
					return transform;
			}

			CompositeBoneTransform newTransform = new CompositeBoneTransform(boneReference);
			BoneTransforms.Add(newTransform);
			return newTransform;
		}

		public CompositeKeyFrame CreateCopy()
		{
			CompositeKeyFrame copy = (CompositeKeyFrame)MemberwiseClone();
			copy.BoneTransforms = new List<CompositeBoneTransform>();
			foreach (CompositeBoneTransform transform in BoneTransforms)
				copy.BoneTransforms.Add(transform.CreateCopy());
			return copy;
		}
	}

	/// <summary>
	/// A keyframed animation of a composite entity. Its life runs in 60 Hz frames; LoopMax 0
	/// loops for ever, otherwise it stops after LoopMax loops.
	/// </summary>
	public class CompositeAnimation
	{
		public string Name;
		/// <summary>Free for the game's use; -1 when unset.</summary>
		public int Tag = -1;
		public int LoopMax = 1;
		public List<CompositeKeyFrame> KeyFrames = new List<CompositeKeyFrame>();

		internal float Life;
		internal int LoopCount;
		internal int CurrentKeyFrameIndex = -1;
		public bool IsStopped = true;
		public bool IsPaused;

		public CompositeAnimation(string name)
		{
			Name = name;
		}

		internal float TotalLife
		{
			get
			{
				float total = 0f;
				foreach (CompositeKeyFrame keyFrame in KeyFrames)
					total += keyFrame.Duration;
				return total;
			}
		}

		internal CompositeKeyFrame CurrentKeyFrame
		{
			get
			{
				if (CurrentKeyFrameIndex < 0 || CurrentKeyFrameIndex >= KeyFrames.Count)
					return null;
				return KeyFrames[CurrentKeyFrameIndex];
			}
		}

		public void Play()
		{
			IsStopped = false;
			IsPaused = false;
		}

		/// <summary>Stops and rewinds to the start.</summary>
		public void Stop()
		{
			IsStopped = true;
			IsPaused = false;
			Life = 0f;
			LoopCount = 0;
			CurrentKeyFrameIndex = -1;
		}

		/// <summary>Moves the animation to that point of its life (in frames).</summary>
		public void SetCurrentLife(float life)
		{
			float total = TotalLife;
			Life = total > 0f ? life % total : 0f;
			CurrentKeyFrameIndex = GetKeyFrameIndexAt(Life);
		}

		internal int GetKeyFrameIndexAt(float life)
		{
			float start = 0f;
			for (int i = 0; i < KeyFrames.Count; i++)
			{
				start += KeyFrames[i].Duration;
				if (life < start)
					return i;
			}
			return KeyFrames.Count - 1;
		}

		internal float GetKeyFrameStart(int index)
		{
			float start = 0f;
			for (int i = 0; i < index && i < KeyFrames.Count; i++)
				start += KeyFrames[i].Duration;
			return start;
		}

		public CompositeAnimation CreateCopy()
		{
			CompositeAnimation copy = (CompositeAnimation)MemberwiseClone();
			copy.KeyFrames = new List<CompositeKeyFrame>();
			foreach (CompositeKeyFrame keyFrame in KeyFrames)
				copy.KeyFrames.Add(keyFrame.CreateCopy());
			return copy;
		}

		/// <summary>An animation the entity does not hold: one blank keyframe of half a second.</summary>
		public static CompositeAnimation CreateBlank(string name)
		{
			CompositeAnimation animation = new CompositeAnimation(name);
			animation.KeyFrames.Add(new CompositeKeyFrame("0", 30f));
			return animation;
		}
	}

	/// <summary>
	/// An item made of child items (the bank) placed by bones and moved by keyframed animations.
	/// </summary>
	public class CompositeEntity : SceneItem
	{
		public SceneItemBank SceneItemBank = new SceneItemBank();
		public List<CompositeBone> Bones = new List<CompositeBone>();
		public List<CompositeAnimation> Animations = new List<CompositeAnimation>();
		public float AnimationSpeed = 1f;

		/// <summary>Raised as a keyframe is reached; the sender is the CompositeKeyFrame.</summary>
		public event EventHandler KeyFrameReached;
		/// <summary>Raised at the end of each loop of an animation; the sender is the CompositeAnimation.</summary>
		public event EventHandler EndOfAnimLoopReached;

		private int currentAnimationID = -1;
		private CompositeAnimation noAnimation = new CompositeAnimation("");
		private Queue<string> animationQueue = new Queue<string>();
		private bool keyFramePending;

		public int CurrentAnimationID
		{
			get { return currentAnimationID; }
		}

		/// <summary>The animation playing (a stopped empty one when none is).</summary>
		public CompositeAnimation CurrentAnimation
		{
			get
			{
				if (currentAnimationID < 0 || currentAnimationID >= Animations.Count)
					return noAnimation;
				return Animations[currentAnimationID];
			}
		}

		/// <summary>The bone of that name (a blank one is added when absent).</summary>
		public CompositeBone FindBone(string name)
		{
			foreach (CompositeBone bone in Bones)
			{
				if (bone.Name == name)
					return bone;
			}

			CompositeBone newBone = new CompositeBone(name);
			Bones.Add(newBone);
			return newBone;
		}

		private int GetAnimationID(string name)
		{
			for (int i = 0; i < Animations.Count; i++)
			{
				if (Animations[i].Name == name)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Plays the animation of that index from that keyframe. An index the entity does not
		/// hold is added as a blank animation; a negative index stops the current animation.
		/// </summary>
		public void PlayAnimationID(int id, int startingKeyFrameIndex = 0)
		{
			animationQueue.Clear();
			StartAnimation(id, startingKeyFrameIndex);
		}

		public void PlayAnimation(string name)
		{
			animationQueue.Clear();
			StartAnimation(GetOrAddAnimationID(name), 0);
		}

		/// <summary>Plays that animation once the current one has ended (at once when none plays).</summary>
		public void EnqueueAnimation(string name)
		{
			if (CurrentAnimation.IsStopped)
				StartAnimation(GetOrAddAnimationID(name), 0);
			else
				animationQueue.Enqueue(name);
		}

		private int GetOrAddAnimationID(string name)
		{
			int id = GetAnimationID(name);
			if (id < 0)
			{
				Animations.Add(CompositeAnimation.CreateBlank(name));
				id = Animations.Count - 1;
			}
			return id;
		}

		private void StartAnimation(int id, int startingKeyFrameIndex)
		{
			if (id < 0)
			{
				CurrentAnimation.Stop();
				currentAnimationID = -1;
				keyFramePending = false;
				return;
			}

			while (Animations.Count <= id)
				Animations.Add(CompositeAnimation.CreateBlank(Animations.Count.ToString()));

			if (currentAnimationID >= 0 && currentAnimationID != id)
				CurrentAnimation.Stop();

			currentAnimationID = id;
			CompositeAnimation animation = Animations[id];
			animation.Stop();
			int keyFrameIndex = Math.Max(0, Math.Min(startingKeyFrameIndex, animation.KeyFrames.Count - 1));
			animation.Life = animation.GetKeyFrameStart(keyFrameIndex);
			animation.CurrentKeyFrameIndex = animation.KeyFrames.Count > 0 ? keyFrameIndex : -1;
			animation.Play();
			// The first keyframe is reported by the next update.
			keyFramePending = animation.KeyFrames.Count > 0;
		}

		public override void Update(float elapsed)
		{
			UpdateAnimation(elapsed);

			base.Update(elapsed);
		}

		private void UpdateAnimation(float elapsed)
		{
			CompositeAnimation animation = CurrentAnimation;
			if (animation.IsStopped || animation.IsPaused)
				return;

			if (keyFramePending)
			{
				keyFramePending = false;
				OnKeyFrameReached(animation.CurrentKeyFrame);
				if (animation != CurrentAnimation || animation.IsStopped)
					return;
			}

			float total = animation.TotalLife;
			animation.Life += elapsed * 60f * AnimationSpeed;

			// Keyframes passed during this update.
			int index = animation.GetKeyFrameIndexAt(Math.Min(animation.Life, Math.Max(0f, total - 0.0001f)));
			while (animation.CurrentKeyFrameIndex < index)
			{
				animation.CurrentKeyFrameIndex++;
				OnKeyFrameReached(animation.CurrentKeyFrame);
				if (animation != CurrentAnimation || animation.IsStopped)
					return;
			}

			if (animation.Life < total)
				return;

			// End of a loop
			animation.LoopCount++;
			bool loopsAgain = animation.LoopMax == 0 || animation.LoopCount < animation.LoopMax;
			if (loopsAgain)
			{
				animation.Life = total > 0f ? animation.Life % total : 0f;
				animation.CurrentKeyFrameIndex = 0;
				keyFramePending = animation.KeyFrames.Count > 0;
			}
			else
			{
				animation.IsStopped = true;
				animation.Life = total;
			}

			if (EndOfAnimLoopReached != null)
				EndOfAnimLoopReached(animation, EventArgs.Empty);

			// The end handler may have started another animation.
			if (animation == CurrentAnimation && animation.IsStopped && animationQueue.Count > 0)
				StartAnimation(GetOrAddAnimationID(animationQueue.Dequeue()), 0);
		}

		private void OnKeyFrameReached(CompositeKeyFrame keyFrame)
		{
			if (keyFrame != null && KeyFrameReached != null)
				KeyFrameReached(keyFrame, EventArgs.Empty);
		}

		/// <summary>An entity the scene does not hold: no children yet and one blank animation.</summary>
		protected override void InitializeBlank()
		{
			Animations.Add(CompositeAnimation.CreateBlank("0"));
		}

		public override SceneItem CreateCopy()
		{
			CompositeEntity copy = (CompositeEntity)base.CreateCopy();

			copy.SceneItemBank = new SceneItemBank();
			foreach (KeyValuePair<string, SceneItem> pair in SceneItemBank)
				copy.SceneItemBank[pair.Key] = pair.Value.CreateCopy();

			copy.Bones = new List<CompositeBone>();
			foreach (CompositeBone bone in Bones)
				copy.Bones.Add(bone.CreateCopy());

			copy.Animations = new List<CompositeAnimation>();
			foreach (CompositeAnimation animation in Animations)
				copy.Animations.Add(animation.CreateCopy());

			copy.noAnimation = new CompositeAnimation("");
			copy.animationQueue = new Queue<string>();
			copy.KeyFrameReached = null;
			copy.EndOfAnimLoopReached = null;
			return copy;
		}
	}

	/// <summary>A particle system: one emitter with its particle types. Nothing is drawn.</summary>
	public class ParticleEffect : SceneItem
	{
		public ParticleEmitter Emitter = new ParticleEmitter();
		public bool IsStopped;
		public bool IsPaused;
		public bool HideWhenStopped;

		public void Play()
		{
			IsStopped = false;
			IsPaused = false;
			if (HideWhenStopped)
				Visible = true;
		}

		public void Pause()
		{
			IsPaused = true;
		}

		public void Stop()
		{
			IsStopped = true;
			if (HideWhenStopped)
				Visible = false;
		}

		public void Reset()
		{
			IsStopped = false;
			IsPaused = false;
		}

		public override SceneItem CreateCopy()
		{
			ParticleEffect copy = (ParticleEffect)base.CreateCopy();
			copy.Emitter = Emitter.CreateCopy();
			return copy;
		}

		protected override void InitializeBlank()
		{
			Emitter.ParticleTypes.Add(new ParticleType(Name));
		}
	}

	public class ParticleEmitter
	{
		public List<ParticleType> ParticleTypes = new List<ParticleType>();
		public ParticleAttribute EmissionAngle = new ParticleAttribute();

		public ParticleEmitter CreateCopy()
		{
			ParticleEmitter copy = new ParticleEmitter();
			copy.EmissionAngle = EmissionAngle.CreateCopy();
			foreach (ParticleType type in ParticleTypes)
				copy.ParticleTypes.Add(type.CreateCopy());
			return copy;
		}
	}
}

namespace MelodyEngine.SceneItems.ParticlesClasses
{
	/// <summary>A value over the effect's life: keys (time, value).</summary>
	public class ParticleAttribute
	{
		public List<Vector2> Values = new List<Vector2>() { Vector2.Zero };

		public ParticleAttribute CreateCopy()
		{
			ParticleAttribute copy = new ParticleAttribute();
			copy.Values = new List<Vector2>(Values);
			return copy;
		}
	}

	public class ParticleType
	{
		public string Name;
		public Color Tint = Color.White;
		public ParticleAttribute Quantity = new ParticleAttribute();
		public ParticleAttribute Life = new ParticleAttribute();
		public ParticleAttribute Width = new ParticleAttribute();
		public ParticleAttribute Height = new ParticleAttribute();
		public ParticleAttribute Velocity = new ParticleAttribute();
		public ParticleAttribute Opacity = new ParticleAttribute();

		public ParticleType(string name)
		{
			Name = name;
		}

		public ParticleType CreateCopy()
		{
			ParticleType copy = (ParticleType)MemberwiseClone();
			copy.Quantity = Quantity.CreateCopy();
			copy.Life = Life.CreateCopy();
			copy.Width = Width.CreateCopy();
			copy.Height = Height.CreateCopy();
			copy.Velocity = Velocity.CreateCopy();
			copy.Opacity = Opacity.CreateCopy();
			return copy;
		}
	}
}
