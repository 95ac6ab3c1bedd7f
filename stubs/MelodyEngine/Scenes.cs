// Stand-in for the engine's scene layer (namespace MelodyEngine): SceneManager, IceScene,
// SceneItem, materials, fonts and the global data holder. Engine scene files (.icescene) are
// not read: a scene loads empty under its file's name, and an item, material or font that a
// scene does not hold is created blank under the asked name (blank placeholder art) and kept,
// so later lookups find the same one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MelodyEngine.Components;
using MelodyEngine.Drawing;

namespace MelodyEngine
{
	public static class SceneManager
	{
		public static List<IceScene> Scenes = new List<IceScene>();
		public static GlobalDataHolder GlobalDataHolder = new GlobalDataHolder();

		private static IceScene activeScene;
		private static Material embeddedPixelMaterial;

		public static IceScene ActiveScene
		{
			get { return activeScene; }
			set
			{
				if (activeScene != value)
					IceCore.ActiveSceneChanged = true;
				activeScene = value;
			}
		}

		public static void InitializeEmbedded(IServiceProvider services)
		{
			if (GlobalDataHolder.ContentManager == null)
				GlobalDataHolder.ContentManager = new ContentManager(services, "Content");
		}

		public static void LoadGlobalData(string contentDirectory)
		{
			GlobalDataHolder.ContentDirectory = contentDirectory;
		}

		public static void InitializeGlobal(IServiceProvider services, bool loadContent, string contentDirectory)
		{
			GlobalDataHolder.ContentDirectory = contentDirectory;
			GlobalDataHolder.ContentManager = new ContentManager(services, contentDirectory);
		}

		/// <summary>Readies a loaded scene: items registered so far join it.</summary>
		public static void InitializeScene(IceScene scene)
		{
			scene.Initialize();
		}

		/// <summary>The engine's own 1x1 white pixel material.</summary>
		public static Material GetEmbeddedPixelMaterial()
		{
			if (embeddedPixelMaterial == null)
				embeddedPixelMaterial = new Material("EmbeddedPixel", DrawingManager.PixelTexture, AssetScope.System);
			return embeddedPixelMaterial;
		}

		public static IceScene LoadScene(string sceneFilePath)
		{
			return LoadScene(sceneFilePath, false);
		}

		/// <summary>
		/// Loads the scene of that file (held empty: engine scene files are not read) and adds it
		/// to the loaded scenes; initializeContent also prepares its content.
		/// </summary>
		public static IceScene LoadScene(string sceneFilePath, bool initializeContent)
		{
			IceScene scene = new IceScene(Path.GetFileNameWithoutExtension(sceneFilePath));

			lock (Scenes)
				Scenes.Add(scene);

			if (initializeContent)
			{
				ContentManager content = GlobalDataHolder.ContentManager;
				scene.InitializeContent(content == null ? null : content.ServiceProvider, GlobalDataHolder.ContentDirectory);
				InitializeScene(scene);
			}

			return scene;
		}

		public static void UnLoadScene(IceScene scene)
		{
			if (scene == null)
				return;

			lock (Scenes)
				Scenes.Remove(scene);

			scene.UnloadContent();

			if (ActiveScene == scene)
				ActiveScene = null;
		}

		/// <summary>Updates every enabled scene (items then components).</summary>
		public static void Update(float elapsed)
		{
			IceScene[] scenes;
			lock (Scenes)
				scenes = Scenes.ToArray();

			foreach (IceScene scene in scenes)
			{
				if (scene.Enabled)
					scene.Update(elapsed);
			}
		}
	}

	/// <summary>Materials, fonts and content shared by every scene.</summary>
	public class GlobalDataHolder
	{
		public List<Material> Materials = new List<Material>();
		public List<IceFont> Fonts = new List<IceFont>();
		public ContentManager ContentManager;
		public string ContentDirectory = "Content";

		public Material GetMaterial(string name)
		{
			lock (Materials)
			{
				// The last one added under a name wins, so a material added again replaces the older one.
				for (int i = Materials.Count - 1; i >= 0; i--)
				{
					if (Materials[i].Name == name)
						return Materials[i];
				}

				Material material = Material.CreateBlank(name);
				Materials.Add(material);
				return material;
			}
		}

		public IceFont GetFont(string name)
		{
			lock (Fonts)
			{
				foreach (IceFont font in Fonts)
				{
					if (font.Name == name)
						return font;
				}

				IceFont newFont = new IceFont(name);
				Fonts.Add(newFont);
				return newFont;
			}
		}
	}

	/// <summary>A named font; Font is the sprite font that measures and draws the text.</summary>
	public class IceFont
	{
		public string Name;
		public SpriteFont Font;

		public IceFont(string name)
		{
			Name = name;
			Font = DrawingManager.LoadFont(name);
		}
	}

	/// <summary>The rectangle (and optional pivot) of a named area of a material's texture.</summary>
	public struct MaterialAreaDefinition
	{
		public Rectangle Rectangle;
		public Vector2? Pivot;

		public MaterialAreaDefinition(Rectangle rectangle, Vector2? pivot)
		{
			Rectangle = rectangle;
			Pivot = pivot;
		}
	}

	public class Material
	{
		public string Name;
		public Texture2D Texture;
		public bool IgnoreDrawRequest;
		public Dictionary<string, MaterialAreaDefinition> Areas = new Dictionary<string, MaterialAreaDefinition>();

		public Material(string name, Texture2D texture, AssetScope scope = AssetScope.Local)
		{
			Name = name;
			Texture = texture;
		}

		/// <summary>
		/// Reads the named areas of the texture from an xml file:
		/// &lt;Areas&gt;&lt;Area Key="" X="" Y="" W="" H="" PX="" PY="" /&gt;...&lt;/Areas&gt; (the pivot is optional).
		/// </summary>
		public void LoadAreasDefinition(string xmlFilePath)
		{
			XmlDocument document = new XmlDocument();
			document.Load(xmlFilePath);

			foreach (XmlNode node in document.GetElementsByTagName("Area"))
			{
				XmlAttributeCollection attributes = node.Attributes;
				Rectangle rectangle = new Rectangle(ReadInt(attributes, "X"), ReadInt(attributes, "Y"), ReadInt(attributes, "W"), ReadInt(attributes, "H"));
				Vector2? pivot = null;
				if (attributes["PX"] != null && attributes["PY"] != null)
					pivot = new Vector2(ReadFloat(attributes, "PX"), ReadFloat(attributes, "PY"));
				Areas[attributes["Key"].Value] = new MaterialAreaDefinition(rectangle, pivot);
			}
		}

		private static int ReadInt(XmlAttributeCollection attributes, string name)
		{
			return (int)Math.Round(ReadFloat(attributes, name));
		}

		private static float ReadFloat(XmlAttributeCollection attributes, string name)
		{
			XmlAttribute attribute = attributes[name];
			if (attribute == null)
				return 0f;
			// Written with the writer's culture: a decimal comma reads as a point.
			return float.Parse(attribute.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A material that is not in the content: a blank placeholder texture. The areas that the
		/// absent scene would give it are read from "Characters/&lt;name in snake case&gt;.xml" under
		/// the content directory when that file ships (MelodySprites: Characters/melody_sprites.xml).
		/// </summary>
		public static Material CreateBlank(string name)
		{
			Material material = new Material(name, DrawingManager.CreateBlankTexture(), AssetScope.Local);
			string areasPath = Path.Combine(SceneManager.GlobalDataHolder.ContentDirectory.Replace('\\', '/'), "Characters",
				Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", "_").ToLowerInvariant() + ".xml");
			if (File.Exists(areasPath))
				material.LoadAreasDefinition(areasPath);
			return material;
		}
	}

	/// <summary>
	/// A scene: its items, its scene components, its materials and cameras.
	/// </summary>
	public class IceScene
	{
		public string Name;
		public bool Enabled = true;
		public bool WillRenderNotActive;
		public Color ClearColor = Color.Black;

		public List<SceneItem> SceneItems = new List<SceneItem>();
		public List<IceSceneComponent> SceneComponents = new List<IceSceneComponent>();
		private List<Material> materials = new List<Material>();
		public List<Camera> ActiveCameras = new List<Camera>();

		private List<SceneItem> pendingItems = new List<SceneItem>();
		/// <summary>The items the scene holds by name (blank ones made on first lookup).</summary>
		private Dictionary<string, SceneItem> heldItems = new Dictionary<string, SceneItem>();

		public IceScene(string name)
		{
			Name = name;
			ActiveCameras.Add(new Camera());
		}

		/// <summary>Loads the scene's content: it holds none (engine scene files are not read).</summary>
		public void InitializeContent(IServiceProvider services, string contentDirectory)
		{
		}

		public void Initialize()
		{
			RegisterPendingItems();
		}

		public void UnloadContent()
		{
			lock (SceneItems)
			{
				SceneItems.Clear();
				pendingItems.Clear();
				heldItems.Clear();
			}
			SceneComponents.Clear();
		}

		/// <summary>
		/// The item of that name and type the scene holds (else one registered under that name);
		/// when there is none, a blank one is made under that name and registered in the scene, so
		/// later lookups give the same item.
		/// </summary>
		public T GetSceneItem<T>(string name) where T : SceneItem, new()
		{
			return (T)GetHeldItem<T>(name, true);
		}

		/// <summary>
		/// A copy (not registered) of the item of that name the scene holds; when it holds none, a
		/// blank one is made under that name first.
		/// </summary>
		public T CreateCopy<T>(string name) where T : SceneItem, new()
		{
			return (T)GetHeldItem<T>(name, false).CreateCopy();
		}

		private SceneItem GetHeldItem<T>(string name, bool lookInRegisteredItems) where T : SceneItem, new()
		{
			string key = typeof(T).FullName + "/" + name;
			SceneItem item;

			lock (SceneItems)
			{
				if (heldItems.TryGetValue(key, out item))
					return item;

				if (lookInRegisteredItems)
				{
					foreach (SceneItem registered in SceneItems)
					{
						if (registered.Name == name && registered is T)
							return registered;
					}
					foreach (SceneItem registered in pendingItems)
					{
						if (registered.Name == name && registered is T)
							return registered;
					}
				}

				item = SceneItem.CreateBlank<T>(name);
				heldItems[key] = item;
			}

			RegisterSceneItemNow(item);
			return item;
		}

		/// <summary>The material of that name (a blank one, kept, when there is none).</summary>
		public Material GetMaterial(string name)
		{
			lock (materials)
			{
				// The scene holds no materials of its own but blank ones: a global one of that name comes first.
				for (int i = SceneManager.GlobalDataHolder.Materials.Count - 1; i >= 0; i--)
				{
					if (SceneManager.GlobalDataHolder.Materials[i].Name == name)
						return SceneManager.GlobalDataHolder.Materials[i];
				}

				foreach (Material material in materials)
				{
					if (material.Name == name)
						return material;
				}

				Material blank = Material.CreateBlank(name);
				materials.Add(blank);
				return blank;
			}
		}

		/// <summary>Registers the item at the start of the scene's next update.</summary>
		public void RegisterSceneItem(SceneItem item)
		{
			lock (SceneItems)
			{
				if (item.SceneParent == this && (SceneItems.Contains(item) || pendingItems.Contains(item)))
					return;
				item.SceneParent = this;
				pendingItems.Add(item);
			}
		}

		/// <summary>Registers the item now: it joins the scene and its OnRegister runs.</summary>
		public void RegisterSceneItemNow(SceneItem item)
		{
			lock (SceneItems)
			{
				pendingItems.Remove(item);
				if (SceneItems.Contains(item))
					return;
				item.SceneParent = this;
				SceneItems.Add(item);
			}

			item.IsRegistered = true;
			item.OnRegister();
		}

		/// <summary>Attaches a scene component: it gets this scene as Owner and its OnRegister runs.</summary>
		public void RegisterComponent(IceSceneComponent component)
		{
			component.Owner = this;
			SceneComponents.Add(component);
			component.OnRegister();
		}

		public T GetComponent<T>() where T : IceSceneComponent
		{
			foreach (IceSceneComponent component in SceneComponents)
			{
				if (component is T)
					return (T)component;
			}
			return null;
		}

		/// <summary>Draws the visible items on visible layers, layer by layer.</summary>
		public void Draw(float elapsed)
		{
			SceneItem[] items;
			lock (SceneItems)
			{
				items = SceneItems.ToArray();
			}

			List<SceneItem> visible = new List<SceneItem>();
			foreach (SceneItem item in items)
			{
				if (item.Visible && !item.MarkForDelete && DrawingManager.GetLayerVisibility(item.Layer))
					visible.Add(item);
			}

			// A stable sort keeps the registration order within a layer.
			foreach (SceneItem item in visible.OrderBy(item => item.Layer))
				item.Draw(elapsed);
		}

		private void RegisterPendingItems()
		{
			SceneItem[] pending;
			lock (SceneItems)
			{
				pending = pendingItems.ToArray();
			}
			foreach (SceneItem item in pending)
				RegisterSceneItemNow(item);
		}

		public void Update(float elapsed)
		{
			RegisterPendingItems();

			SceneItem[] items;
			lock (SceneItems)
			{
				items = SceneItems.ToArray();
			}

			foreach (SceneItem item in items)
			{
				if (item.MarkForDelete || (item.UpdateOnlyIfVisible && !item.Visible))
					continue;
				item.Update(elapsed);
			}

			IceSceneComponent[] components = SceneComponents.ToArray();
			foreach (IceSceneComponent component in components)
			{
				if (component.Enabled)
					component.Update(elapsed);
			}

			lock (SceneItems)
			{
				SceneItems.RemoveAll(item => item.MarkForDelete);
			}
		}
	}

	/// <summary>
	/// Anything placed in a scene. Keeps every value set on it; its components are updated with it.
	/// </summary>
	public class SceneItem
	{
		public string Name = "";
		public Vector2 Position;
		public Vector2 Scale = Vector2.One;
		public float Rotation;
		public byte Opacity = 255;
		public Color Tint = Color.White;
		public bool Visible = true;
		public int Layer = 1;
		public int LayerModifier;
		public Vector2 Pivot;
		public bool IsPivotRelative;
		public bool FlipHorizontal;
		public bool FlipVertical;
		public Vector2 BoundingRectSize;
		public object Tag;
		public bool MarkForDelete;
		/// <summary>When set, the scene updates the item only while it is visible.</summary>
		public bool UpdateOnlyIfVisible = true;
		internal bool IsRegistered;
		public IceScene SceneParent;
		public List<IceComponent> Components = new List<IceComponent>();

		public SceneItem()
		{
		}

		public float PositionX
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public float PositionY
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		/// <summary>The pivot in pixels (a relative pivot is a fraction of the size), scaled by Scale when asked.</summary>
		public Vector2 GetAbsolutePivot(bool scaled)
		{
			Vector2 pivot = IsPivotRelative ? Pivot * BoundingRectSize : Pivot;
			if (scaled)
				pivot *= new Vector2(Math.Abs(Scale.X), Math.Abs(Scale.Y));
			return pivot;
		}

		/// <summary>The screen rectangle: the scaled size placed at Position minus the pivot.</summary>
		public Rectangle BoundingRect
		{
			get
			{
				Vector2 size = BoundingRectSize * new Vector2(Math.Abs(Scale.X), Math.Abs(Scale.Y));
				Vector2 topLeft = Position - GetAbsolutePivot(true);
				return new Rectangle((int)Math.Round(topLeft.X), (int)Math.Round(topLeft.Y),
					(int)Math.Round(size.X), (int)Math.Round(size.Y));
			}
		}

		public virtual void UpdateBoundingRect()
		{
		}

		/// <summary>Called when the item joins a scene: registers its components.</summary>
		public virtual void OnRegister()
		{
			foreach (IceComponent component in Components.ToArray())
				component.OnRegister();
		}

		public virtual void Update(float elapsed)
		{
			foreach (IceComponent component in Components.ToArray())
			{
				if (component.Enabled)
					component.Update(elapsed);
			}
		}

		public virtual void Draw(float elapsed)
		{
		}

		public void AddComponent(IceComponent component)
		{
			component.Owner = this;
			Components.Add(component);
			if (IsRegistered)
				component.OnRegister();
		}

		public T GetComponent<T>() where T : IceComponent
		{
			foreach (IceComponent component in Components)
			{
				if (component is T)
					return (T)component;
			}
			return null;
		}

		/// <summary>A copy of this item, outside any scene, with fresh components of the same types.</summary>
		public virtual SceneItem CreateCopy()
		{
			SceneItem copy = (SceneItem)MemberwiseClone();
			copy.SceneParent = null;
			copy.IsRegistered = false;
			copy.MarkForDelete = false;
			copy.Components = new List<IceComponent>();
			foreach (IceComponent component in Components)
			{
				IceComponent newComponent = (IceComponent)Activator.CreateInstance(component.GetType());
				newComponent.Enabled = component.Enabled;
				copy.AddComponent(newComponent);
			}
			return copy;
		}

		/// <summary>A blank item of that type under that name (the scene does not hold it).</summary>
		public static T CreateBlank<T>(string name) where T : SceneItem, new()
		{
			T item = new T();
			item.Name = name;
			item.InitializeBlank();
			return item;
		}

		/// <summary>Sets up a blank placeholder (no art) of this item's type.</summary>
		protected virtual void InitializeBlank()
		{
		}

		public override string ToString()
		{
			return GetType().Name + " " + Name;
		}
	}
}
