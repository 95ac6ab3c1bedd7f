// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Content.ContentManager (see README). Compiled assets are not read:
// a Texture2D is read from "<RootDirectory>/<name>.png" when that file is there; otherwise, and for every other type,
// Load gives a blank placeholder (a 1x1 white texture, a silent sound, a font without glyphs). Loads are cached by name.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentLoadException : Exception
	{
		public ContentLoadException(string message) : base(message) { }
	}

	public class ContentManager
	{
		private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

		public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, string.Empty) { }

		public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
		{
			ServiceProvider = serviceProvider;
			RootDirectory = rootDirectory;
		}

		public IServiceProvider ServiceProvider { get; private set; }
		public string RootDirectory { get; set; }

		public virtual T Load<T>(string assetName)
		{
			string key = assetName.Replace('\\', '/');
			object asset;
			if (!loaded.TryGetValue(key, out asset))
			{
				asset = Create(typeof(T), Path.Combine(RootDirectory ?? string.Empty, key));
				loaded[key] = asset;
			}
			return (T)asset;
		}

		private object Create(Type type, string path)
		{
			IGraphicsDeviceService service = ServiceProvider == null ? null
				: ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
			GraphicsDevice device = service == null ? null : service.GraphicsDevice;

			if (type == typeof(Texture2D))
			{
				if (File.Exists(path + ".png"))
				{
					using (FileStream stream = File.OpenRead(path + ".png"))
						return Texture2D.FromStream(device, stream);
				}
				Texture2D texture = new Texture2D(device, 1, 1);
				texture.SetData(new[] { Color.White });
				return texture;
			}
			if (type == typeof(SoundEffect))
				return new SoundEffect(TimeSpan.Zero);
			if (type == typeof(SpriteFont))
				return new SpriteFont(16);
			throw new ContentLoadException("No placeholder for asset type " + type.Name + ": " + path);
		}
	}
}
