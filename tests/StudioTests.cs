using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using MelodyEngine.Drawing;
using MelodyEscape;
using MelodyEscape.Gameplay;
using MelodyHairStyle;
using MHairStyleStudio;
using Microsoft.Xna.Framework;
using Xunit;

namespace MelodyEscape.Tests
{
	/// <summary>
	/// The mod studio's jobs, driven through its own handlers. The studio window is shown once (its view control
	/// loads the content) with the install folder pointed at a temporary folder holding Mods/.
	/// </summary>
	public class StudioFixture : IDisposable
	{
		public readonly string InstallFolder;
		public readonly MelodyModStudio Studio;

		public StudioFixture()
		{
			InstallFolder = Path.Combine(Path.GetTempPath(), "StudioTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(InstallFolder, "Mods"));
			// The game's content beside it: Melody's default sprite areas.
			Directory.CreateDirectory(Path.Combine(InstallFolder, "Content", "Characters"));
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Characters", "melody_sprites.xml"),
				Path.Combine(InstallFolder, "Content", "Characters", "melody_sprites.xml"));

			// The studio runs without the game.
			MGame.Instance = null;
			MelodyModStudio.GAME_INSTALL_PATH = InstallFolder;
			MelodyModStudio.ContentLoaded = false;

			Studio = new MelodyModStudio();
			Studio.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			Studio.Close();
			Studio.Dispose();
			Directory.Delete(InstallFolder, true);
		}
	}

	public class StudioTests : IClassFixture<StudioFixture>
	{
		private readonly StudioFixture fixture;
		private readonly MelodyModStudio studio;

		public StudioTests(StudioFixture fixture)
		{
			this.fixture = fixture;
			studio = fixture.Studio;
		}

		private object Call(string method, params object[] args)
		{
			MethodInfo info = typeof(MelodyModStudio).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			try
			{
				return info.Invoke(studio, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		private T Field<T>(string name)
		{
			return (T)typeof(MelodyModStudio).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(studio);
		}

		private string WritePng(string folder, string fileName, int width, int height)
		{
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, fileName);
			TestGame.WritePng(path, width, height);
			return path;
		}

		/// <summary>
		/// Clicks the handler and, once its modal box is up, lets the user act on it; returns that box.
		/// </summary>
		private Form WhileModal(Action<Form> user, string handler, EventArgs args = null)
		{
			Form shown = null;
			var timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form != studio && form.Modal)
					{
						timer.Stop();
						shown = form;
						user(form);
						return;
					}
				}
			};
			timer.Start();
			Call(handler, null, args ?? EventArgs.Empty);
			timer.Dispose();
			return shown;
		}

		private string ModFolder(string name)
		{
			return Path.Combine(fixture.InstallFolder, "Mods", name);
		}

		[Fact]
		public void NewProjectAfterConfirmingResetsTheEditedHairStyle()
		{
			studio.LoadNewHairStyle();
			Call("toolStripButtonAddLock_Click", null, EventArgs.Empty);
			Assert.Equal(5, studio.CurrentHairStyleData.FrontHairStyle.HairLocks.Count);

			// Answers the confirmation box with OK.
			WhileModal(form => form.DialogResult = DialogResult.OK, "toolStripButtonNewModProject_Click");

			Assert.Equal(4, studio.CurrentHairStyleData.FrontHairStyle.HairLocks.Count);
			Assert.Equal("Default", studio.CurrentHairStyleData.Name);
			Assert.EndsWith("[Unsaved New Project]", studio.Text);
		}

		[Fact]
		public void OpeningAModFolderLoadsItsSkinHairStyleAndColors()
		{
			string folder = ModFolder("Opened");
			WritePng(folder, "character_skin.png", 64, 32);
			var hairStyle = new HairStyleData();
			hairStyle.FrontHairStyle.HairLocks = new System.Collections.Generic.List<HairLockDefinition>
			{
				new HairLockDefinition("Only Lock", 5, 0.5f, 0, new Vector2(3, 4), new Rectangle(0, 0, 20, 60))
			};
			hairStyle.BackHairStyle.HairLocks = new System.Collections.Generic.List<HairLockDefinition>();
			hairStyle.Save(Path.Combine(folder, "hairstyle.xml"));
			var colors = new StringBuilder();
			for (int i = 0; i < 20; i++)
				colors.AppendLine(i == 18 ? "Desc = Opened colours" : "Color" + i + " = " + (10 + i) + ",20,30");
			File.WriteAllText(Path.Combine(folder, "colors.txt"), colors.ToString(), Encoding.Unicode);

			Assert.True(studio.CheckForAndLoadModFiles(folder, Directory.GetFiles(folder)));

			Assert.Equal("Opened", studio.CurrentSkinData.Name);
			Assert.Equal(64, studio.CurrentSkinData.Material.Texture.Width);
			Assert.Equal("Only Lock", Assert.Single(studio.CurrentHairStyleData.FrontHairStyle.HairLocks).Name);
			Assert.Equal(new Color(10, 20, 30), studio.CurrentColorPaletteData.ObstacleColors[0]);
			Assert.Equal("Opened colours", studio.CurrentColorPaletteData.Description);
		}

		[Fact]
		public void SavingAModWritesItsFilesUnderMods()
		{
			studio.LoadNewHairStyle();
			studio.LoadNewColorScheme();
			string texture = WritePng(Path.Combine(fixture.InstallFolder, "textures"), "my_skin.png", 128, 128);
			Call("LoadSkinTexture", texture, studio.CurrentSkinData, null);

			Call("SaveModProject", "Saved", true, true, true);

			string folder = ModFolder("Saved");
			Assert.True(File.Exists(Path.Combine(folder, "character_skin.png")));
			// A new project's skin has Melody's default areas.
			Assert.Contains("Key=\"pelvis_A\"", File.ReadAllText(Path.Combine(folder, "skin_sprites_areas.xml")));
			Assert.Equal(4, HairStyleData.Load(Path.Combine(folder, "hairstyle.xml")).FrontHairStyle.HairLocks.Count);
			string[] colorLines = File.ReadAllLines(Path.Combine(folder, "colors.txt"), Encoding.Unicode);
			Assert.Equal(20, colorLines.Length);
			Assert.Equal("Desc = New color theme", colorLines[18]);
			Assert.Equal("Saved", studio.CurrentModName);
		}

		[Fact]
		public void ASkinTextureOver2048PixelsIsRefused()
		{
			object before = studio.CurrentSkinData.Material.Texture;
			string texture = WritePng(Path.Combine(fixture.InstallFolder, "textures"), "too_wide.png", 2049, 4);

			Exception refused = Assert.ThrowsAny<Exception>(() => Call("LoadSkinTexture", texture, studio.CurrentSkinData, null));

			Assert.Contains("Invalid texture size (2049x4)", refused.Message);
			Assert.Contains("cannot be larger than 2048 pixels", refused.Message);
			Assert.Same(before, studio.CurrentSkinData.Material.Texture);
		}

		/// <summary>
		/// As Mono's property grid does: it sets the value on the lock first and then reports the change, with the
		/// new value also given as the old one.
		/// </summary>
		private void EditTotalNodes(HairLockDefinition hairLock, int value)
		{
			hairLock.TotalNodes = value;
			var item = new EditedGridItem(TypeDescriptor.GetProperties(hairLock)["TotalNodes"], value);
			Call("propertyGrid_PropertyValueChanged", Field<PropertyGrid>("propertyGridHair"), new PropertyValueChangedEventArgs(item, value));
		}

		[Fact]
		public void AHairLockIsAddedEditedWithinTwoToTwentyNodesAndDeleted()
		{
			studio.LoadNewHairStyle();
			var tree = Field<TreeView>("treeViewHairStyle");

			// With the back definition selected, the new lock goes there.
			tree.SelectedNode = tree.Nodes[1];
			Call("toolStripButtonAddLock_Click", null, EventArgs.Empty);
			HairLockDefinition hairLock = studio.CurrentHairStyleData.BackHairStyle.HairLocks[3];
			Assert.Equal("New Lock", hairLock.Name);
			Field<PropertyGrid>("propertyGridHair").SelectedObject = hairLock;

			EditTotalNodes(hairLock, 25);
			Assert.Equal(8, hairLock.TotalNodes);
			EditTotalNodes(hairLock, 1);
			Assert.Equal(8, hairLock.TotalNodes);
			EditTotalNodes(hairLock, 12);
			Assert.Equal(12, hairLock.TotalNodes);
			Assert.Equal(12, studio.HairRenderer.HaircutBack.HairLocks[3].Nodes);

			tree.SelectedNode = tree.Nodes[1].Nodes[3];
			Call("toolStripButtonDelLock_Click", null, EventArgs.Empty);
			Assert.Equal(3, studio.CurrentHairStyleData.BackHairStyle.HairLocks.Count);
			Assert.Equal(3, studio.HairRenderer.HaircutBack.HairLocks.Count);
		}

		private class EditedGridItem : GridItem
		{
			private readonly PropertyDescriptor descriptor;
			private readonly object value;

			public EditedGridItem(PropertyDescriptor descriptor, object value)
			{
				this.descriptor = descriptor;
				this.value = value;
			}

			public override GridItemCollection GridItems { get { return null; } }
			public override GridItemType GridItemType { get { return GridItemType.Property; } }
			public override string Label { get { return descriptor.Name; } }
			public override GridItem Parent { get { return null; } }
			public override PropertyDescriptor PropertyDescriptor { get { return descriptor; } }
			public override object Value { get { return value; } }
			public override bool Select() { return true; }
		}

		[Fact]
		public void ColourEditsByRgbLightnessAndPickerChangeColorsTxt()
		{
			studio.LoadNewColorScheme();
			var list = Field<ListBox>("listBoxColorElements");

			// RGB sliders on ObstacleColorUp.
			list.SelectedIndex = 0;
			Field<TrackBar>("trackBarColorRed").Value = 10;
			Field<TrackBar>("trackBarColorGreen").Value = 20;
			Field<TrackBar>("trackBarColorBlue").Value = 30;
			Call("trackBarColor_Scroll", null, EventArgs.Empty);

			// Picker on ObstacleColorDown: a click at the middle of the top row is hue 0.5, full saturation,
			// whatever size the form's scaling gave the picker.
			list.SelectedIndex = 1;
			Control picker = Field<Control>("colorPickerRect");
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(picker, new object[] { new MouseEventArgs(MouseButtons.Left, 1, picker.Width / 2, 0, 0) });
			Color picked = studio.HSL2RGB(0.5, 1.0, studio.ControlLum);

			// Lightness slider on ObstacleColorLeft: full lightness is white.
			list.SelectedIndex = 2;
			Field<TrackBar>("trackBarLum").Value = 240;
			Call("trackBarLum_Scroll", null, EventArgs.Empty);

			Call("SaveModProject", "Colours", false, false, true);

			string[] lines = File.ReadAllLines(Path.Combine(ModFolder("Colours"), "colors.txt"), Encoding.Unicode);
			Assert.Equal("ObstacleColorUp = 10,20,30", lines[0]);
			Assert.Equal("ObstacleColorDown = " + picked.R + "," + picked.G + "," + picked.B, lines[1]);
			Assert.Equal("ObstacleColorLeft = 255,255,255", lines[2]);
		}

		[Fact]
		public void TheSpriteAreaToolChangesASkinAreaAndTheHeadShowingIt()
		{
			string folder = ModFolder("Areas");
			WritePng(folder, "character_skin.png", 64, 64);
			File.WriteAllText(Path.Combine(folder, "skin_sprites_areas.xml"), "<Areas><Area Key=\"head_A\" X=\"0\" Y=\"0\" W=\"16\" H=\"16\" PX=\"8\" PY=\"8\" /></Areas>");
			Assert.True(studio.CheckForAndLoadModFiles(folder, Directory.GetFiles(folder)));
			var tree = Field<TreeView>("treeViewSkinParts");
			tree.SelectedNode = tree.Nodes[0].Nodes[0];

			// In the tool the user types X 4 and pivot X 2 in its grid, then OK.
			WhileModal(form =>
			{
				object area = ((PropertyGrid)form.Controls.Find("propertyGrid", true)[0]).SelectedObject;
				TypeDescriptor.GetProperties(area)["X"].SetValue(area, 4);
				TypeDescriptor.GetProperties(area)["PivotX"].SetValue(area, 2f);
				((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
			}, "toolStripButtonSkinSelectRect_Click");

			var head_A = studio.CurrentSkinData.Material.Areas["head_A"];
			Assert.Equal(new Rectangle(4, 0, 16, 16), head_A.Rectangle);
			Assert.Equal(new Vector2(2, 8), head_A.Pivot);
			var head = (MelodyEngine.SceneItems.Sprite)studio.TrackScene.SceneItems.Find(item => item.Name == "HeadSprite");
			Assert.Equal(new Rectangle(4, 0, 16, 16), head.SourceRectangle);
		}

		[Fact]
		public void PreviewAnimationsPlayOnMelody()
		{
			Call("toolStripButtonSkinPlayAnimJogging_Click", null, EventArgs.Empty);
			Assert.Equal(Anim.Jogging, studio.Melody.CurrentAnim);
			Assert.False(Field<ToolStripButton>("toolStripButtonSkinPlayAnimJogging").Enabled);

			var list = Field<ToolStripSplitButton>("toolStripSplitButtonSkinPlayAnimList");
			Call("toolStripSplitButtonSkinPlayAnimList_DropDownItemClicked", list, new ToolStripItemClickedEventArgs(list.DropDownItems[(int)Anim.Walking]));
			Assert.Equal(Anim.Walking, studio.Melody.CurrentAnim);
			Assert.Equal("Walking", list.Text);
		}

		[Fact]
		public void AChosenHairTextureDrawsTheHairAndIsSavedWithTheMod()
		{
			studio.LoadNewHairStyle();
			string texture = WritePng(Path.Combine(fixture.InstallFolder, "textures"), "my_hair.png", 256, 128);

			// In the open box the user types the file name, then Open.
			WhileModal(form =>
			{
				foreach (Control control in form.Controls)
				{
					if (control.GetType() == typeof(ComboBox) && control.Text == "")
						control.Text = texture;
				}
				foreach (Control control in form.Controls)
				{
					if (control is Button && control.Text == "Open")
						((Button)control).PerformClick();
				}
			}, "toolStripButtonSelectTexture_Click");

			Assert.Equal(256, studio.HairRenderer.HairTexture.Width);

			// Reloaded after the file grew too large: refused in a message box, the texture kept.
			TestGame.WritePng(texture, 2049, 4);
			Form refused = WhileModal(form => form.Close(), "toolStripButtonHairReloadTexture_Click");
			Assert.Equal("Opening Error", refused.Text);
			Assert.Equal(256, studio.HairRenderer.HairTexture.Width);

			Call("SaveModProject", "Haired", false, true, false);
			Assert.True(File.Exists(Path.Combine(ModFolder("Haired"), "hairstyle.png")));
		}

		[Fact]
		public void DraggingInTheHairViewMovesTheSelectedLocksAnchor()
		{
			studio.LoadNewHairStyle();
			var tree = Field<TreeView>("treeViewHairStyle");
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			HairLockDefinition hairLock = studio.CurrentHairStyleData.FrontHairStyle.HairLocks[0];
			Vector2 before = hairLock.AnchorPosition;

			Control view = Field<Control>("hairStyleEditorViewControl");
			Action<string, int, int> mouse = (name, x, y) => typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
			mouse("OnMouseDown", 100, 50);
			mouse("OnMouseMove", 103, 48);
			mouse("OnMouseMove", 110, 48);
			mouse("OnMouseUp", 110, 48);

			Assert.Equal(before + new Vector2(10, -2), hairLock.AnchorPosition);
			Assert.Equal(hairLock.AnchorPosition, studio.HairRenderer.HaircutFront.HairLocks[0].AnchorPos);

			// The Right arrow key is the view's own, not the form's next-control or tab key: it moves the anchor.
			Message keyDown = Message.Create(view.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.Right, IntPtr.Zero);
			Assert.Equal(PreProcessControlState.MessageNeeded, view.PreProcessControlMessage(ref keyDown));
			typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { keyDown });
			Assert.Equal(before + new Vector2(11, -2), hairLock.AnchorPosition);
		}

		[Fact]
		public void AColourChosenInTheColourDialogIsApplied()
		{
			studio.LoadNewColorScheme();
			Field<ListBox>("listBoxColorElements").SelectedIndex = 3;
			System.Drawing.Color chosen = System.Drawing.Color.Empty;

			// The user double-clicks ObstacleColorRight, clicks a base colour other than white, then OK.
			WhileModal(form =>
			{
				foreach (Control swatch in System.Linq.Enumerable.SelectMany(System.Linq.Enumerable.Cast<Control>(form.Controls), c => System.Linq.Enumerable.Cast<Control>(c.Controls)))
				{
					var color = swatch.GetType().GetField("internalcolor", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(swatch);
					if (color != null && (System.Drawing.Color)color != System.Drawing.Color.White)
					{
						chosen = (System.Drawing.Color)color;
						typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(swatch, new object[] { EventArgs.Empty });
						break;
					}
				}
				foreach (Control button in form.Controls)
					if (button is Button && button.Text == "OK")
						((Button)button).PerformClick();
			}, "listBoxColorElements_MouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));

			Assert.Equal(new Color(chosen.R, chosen.G, chosen.B), studio.CurrentColorPaletteData.ObstacleColors[3]);
		}

		[Fact]
		public void TheEditedColourDescriptionIsSavedInColorsTxt()
		{
			studio.LoadNewColorScheme();
			Field<TextBox>("textBoxColorDescription").Text = "  Night sky  ";

			Call("SaveModProject", "Described", false, false, true);

			string[] lines = File.ReadAllLines(Path.Combine(ModFolder("Described"), "colors.txt"), Encoding.Unicode);
			Assert.Equal("Desc = Night sky", lines[18]);
		}

		[Fact]
		public void BloomTogglesPostProcessingOffAndOn()
		{
			DrawingManager.PostProcessingQuality = DrawingManager.PostProcessingQualityType.Low;
			var button = Field<ToolStripButton>("toolStripButtonToggleBloom");

			Call("toolStripButtonToggleBloom_Click", null, EventArgs.Empty);
			Assert.Equal(DrawingManager.PostProcessingQualityType.None, DrawingManager.PostProcessingQuality);
			Assert.Equal("Bloom: [Off]", button.Text);
			Call("toolStripButtonToggleBloom_Click", null, EventArgs.Empty);
			Assert.Equal(DrawingManager.PostProcessingQualityType.High, DrawingManager.PostProcessingQuality);
			Assert.Equal("Bloom: [On]", button.Text);
		}

		[Fact]
		public void SlowMotionSlowsMelodysAnimationsAndBack()
		{
			Call("toolStripButtonSlowMo_Click", null, EventArgs.Empty);
			Assert.Equal(0.2f, studio.MelodyEntity.AnimationSpeed);
			Assert.Equal("Slow-Motion: [On]", Field<ToolStripButton>("toolStripButtonSlowMo").Text);
			Call("toolStripButtonSlowMo_Click", null, EventArgs.Empty);
			Assert.Equal(1f, studio.MelodyEntity.AnimationSpeed);
		}

		[Fact]
		public void AboutShowsTheAboutBox()
		{
			Form shown = WhileModal(form => form.Close(), "toolStripMenuItemAbout_Click");
			Assert.IsType<AboutForm>(shown);
		}

		[Fact]
		public void ExitClosesTheStudio()
		{
			// The close is refused here, as the other tests still use the window.
			bool closing = false;
			FormClosingEventHandler refuse = (sender, e) => { closing = true; e.Cancel = true; };
			studio.FormClosing += refuse;
			Call("exitToolStripMenuItem_Click", null, EventArgs.Empty);
			studio.FormClosing -= refuse;
			Assert.True(closing);
		}
	}
}
