/*
 * Runs a Windows Forms editor that loads the game's own content into embedded scenes. In it the
 * user builds a character skin, a hairstyle and a color scheme, previews each on an animated
 * character, and writes them into a mod folder. The constructor checks the install directory and
 * builds the controls. LoadContent must then run with a graphics device to create the textures,
 * scenes, preview entities and the three default data sets. Handlers change the shared
 * CurrentSkinData, CurrentHairStyleData and CurrentColorPaletteData objects, then push them back
 * into the scenes through ReApplySkinMaterial, ReloadHairStyle and ApplyColorScheme. Saving and
 * opening work on subfolders of the Mods directory under the install path.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using MelodyEngine;
using MelodyEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Microsoft.Xna.Framework.Content;
using System.Reflection;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;
using  MHairStyleStudio.Properties;
using MelodyEngine.SceneItems;
using MelodyEscape.Drawing;
using MelodyEscape.Gameplay;
using MelodyHairStyle;



namespace MHairStyleStudio
{
    public class MelodyModStudio : Form
    {
        /// <summary>
        /// Set to the most recently constructed form at the top of the constructor. PlayAnim and
        /// UpdateHeadphoneDisplay reach the Melody component through it rather than through this.
        /// </summary>
        public static MelodyModStudio Instance;

        /// <summary>
        /// Compared with ==, so case-sensitively, against file names when a mod folder is opened.
        /// It is also the name WriteColorScheme writes to, so a saved palette is always found again
        /// on open.
        /// </summary>
        public const string COLOR_PALETTE_FILENAME = "colors.txt";
        /// <summary>
        /// Subfolder of the roaming application-data folder that CheckForAppDirectory expects to
        /// exist.
        /// </summary>
        public const string LOCAL_FOLDER_NAME = "MelodyEscape";
        /// <summary>
        /// Appended to a name to build a material name. A folder named "Neon" gives
        /// "NeonHairsSprites", and a texture file "my_skin.png" gives "My_skinHairsSprites" through
        /// LoadSkinTexture's capitalisation.
        /// </summary>
        public const string MATERIAL_SUFFIX = "HairsSprites";

        /// <summary>
        /// When false, IsValidPowerOf2Texture skips the power-of-two test and keeps only the size
        /// bounds. The thrown message also drops its power-of-two clause.
        /// </summary>
        public static bool CHECK_FOR_POWER_OF_2 = false;
        /// <summary>
        /// Inclusive upper bound on both width and height for textures picked through
        /// LoadHairsTexture and LoadSkinTexture. CheckForSkinsInFolder checks its own literal 2048
        /// instead.
        /// </summary>
        public static int MAX_TEXTURE_SIZE = 2048;

        /// <summary>
        /// Becomes true only as the last step of LoadContent, so it stays false if any loading step
        /// throws.
        /// </summary>
        public static bool ContentLoaded = false;
        /// <summary>
        /// Slot 0 is the skin texture and slot 1 the area definition XML. Both are matched exactly
        /// against folder file names on open and reused as output names by WriteSkin.
        /// </summary>
        public static string[] SKIN_FILENAMES = new[] {"character_skin.png", "skin_sprites_areas.xml"};
        /// <summary>
        /// Slot 0 is the hair texture and slot 1 the hairstyle XML. On open the XML alone is enough
        /// to count as a hairstyle, and the texture is optional.
        /// </summary>
        public static string[] HAIRSTYLE_FILENAMES = new[] {"hairstyle.png", "hairstyle.xml"};

        /// <summary>
        /// Defaults to the executable's folder, so the tool treats the folder it runs from as the
        /// game install. Content is read from its Content subfolder and mods go to its Mods
        /// subfolder.
        /// </summary>
        public static string GAME_INSTALL_PATH = Application.StartupPath;


        /// <summary>
        /// Assigned in LoadContent and used by LoadTextureFromStream. The file-based texture
        /// loaders use DrawingManager.GraphicsDevice instead.
        /// </summary>
        public GraphicsDevice GraphicsDevice;
        /// <summary>
        /// Built from an embedded resource in LoadContent and handed to the HairRenderer
        /// constructor.
        /// </summary>
        public Texture2D PixelTexture;
        /// <summary>
        /// Taken from the track scene. Its texture is the hair texture of every new hairstyle and
        /// the fallback when an opened mod has no hair PNG.
        /// </summary>
        public Material DefaultHairsMaterial;
        /// <summary>
        /// Becomes the texture of CheckerPatternSprite's material.
        /// </summary>
        public Texture2D CheckerTexture;
        /// <summary>
        /// Becomes the texture of CrossPatternSprite's material.
        /// </summary>
        public Texture2D CrossTexture;
        public Texture2D PivotTexture;

        /// <summary>
        /// Template skin material from the track scene. New skins, and skins without an area XML,
        /// copy its area table key by key.
        /// </summary>
        public Material DefaultMelodySkinMaterial;

        /// <summary>
        /// Overwritten by ApplyColorScheme with the palette entry chosen by CurrentHairColor.
        /// </summary>
        public Color HairColor = new Color(105, 192, 255);
        /// <summary>
        /// Base RGB color whose hue and saturation trackBarLum_Scroll keeps while it replaces only
        /// the lightness. It is set by SetLumControlColor and OnColorControlPicked.
        /// </summary>
        public Color LumControlColor = Color.Black;
        /// <summary>
        /// Lightness in the 0..1 range. It is taken from the last applied color or the lum track
        /// bar, and OnColorControlPicked builds new colors with it.
        /// </summary>
        public double ControlLum = 0.0;
        public Melody Melody;

        /// <summary>
        /// Last animation requested through PlayAnim. UpdateToolStripMenu disables the preset
        /// buttons that match it.
        /// </summary>
        public Anim CurrentAnim = Anim.Running;

        /// <summary>
        /// Index 0..3 into IntensityColors. It chooses the background tint that ApplyColorScheme
        /// applies.
        /// </summary>
        public int CurrentIntensity = 0;
        /// <summary>
        /// Values 0..3 pick one of the four obstacle colors and 4 picks the direction color as the
        /// character's hair tint. The toolbar buttons and list entries 0..4 set it.
        /// </summary>
        public int CurrentHairColor = 0;

        public CompositeEntity MelodyEntity;
        public CompositeEntity HUDEntity;
        public CompositeEntity TrackProgressEntity;
        public CompositeEntity HeartsEntity;
        public CompositeEntity ScoreMultiplierEntity;
        public CompositeEntity FPSWarningEntity;
        /// <summary>
        /// One orb per direction. Index i is tinted with ObstacleColors[i] and rotated by its own
        /// angle in LoadContent.
        /// </summary>
        public CompositeEntity[] ObstaclesOrbs = new CompositeEntity[4];
        public CompositeEntity ObstacleArrow;
        public ColorPalettesManager ColorPaletteManager = new ColorPalettesManager();


        /// <summary>
        /// Path of the user-chosen hair PNG, or null while the default hair texture is in use.
        /// WriteHairStyle copies the file only when this is set and still exists.
        /// </summary>
        public string HairsTexturePath;
        /// <summary>
        /// Path of the user-chosen skin PNG. The save dialog disables the skin checkbox unless this
        /// file exists.
        /// </summary>
        public string SkinTexturePath;
        /// <summary>
        /// Starting folder for both texture open dialogs. It is updated to the folder of each
        /// chosen file.
        /// </summary>
        public string LastFolder = Application.StartupPath;
        /// <summary>
        /// Filled only by CheckForAppDirectory; the constructor resets it to null.
        /// </summary>
        public string AppDataFilesDirectory;
        /// <summary>
        /// Stays null when the install path check fails, since it is assigned only after that check
        /// passes.
        /// </summary>
        public string GameInstallDirectory;
        public string GameContentDirectory;

        public Sprite CheckerPatternSprite;
        public Sprite CrossPatternSprite;

        public Sprite GradientBackgroundSprite;
        public Sprite SolidGroundSprite;
        public Sprite GrassBorderSprite;
        public Sprite StarField;
        public ParticleEffect[] BackgroundLightsEffects;
        /// <summary>
        /// Four slots, each meant to hold the Far, Middle and Front sprites of one background.
        /// LoadContent fills only slot 0, and SetBackgroundColor reads only slot 0.
        /// </summary>
        public Sprite[][] BackgroundSprites = new Sprite[4][];

        public Sprite InterfaceBackgroundSprite;
        public CompositeEntity InterfaceSampleTextSelected;
        public CompositeEntity InterfaceSampleTextRegular;
        public CompositeEntity InterfaceSampleTextRegular2;
        public CompositeEntity InterfaceSampleTextSpecial;

        /// <summary>
        /// True while hair locks are edited, false while the animated preview runs.
        /// SetHairStyleEditorMode keeps the field, the translucency button and the view control in
        /// step.
        /// </summary>
        public bool IsHairStyleEditorMode = true;
        /// <summary>
        /// Flipped by the skin tab's toggle button. When true the renderer shows
        /// BlankHairStyleData, so the character appears without hair.
        /// </summary>
        public bool IsHairStyleToggled = false;
        /// <summary>
        /// When true WriteSkin writes the area XML next to the copied texture; when false only the
        /// texture is copied.
        /// </summary>
        public bool IsCustomSkinDefinition = true;

        /// <summary>
        /// Hairstyle with empty front and back lock lists and the default texture.
        /// ApplyHairToogleStatus loads it to hide the hair.
        /// </summary>
        public HairStyleData BlankHairStyleData;
        public HairStyleData CurrentHairStyleData;
        /// <summary>
        /// A 1024x512 target without depth or multisampling, whose contents are discarded between
        /// uses. It is passed to HairRenderer.
        /// </summary>
        public RenderTarget2D HairRendererRenderTarget;
        public HairRenderer HairRenderer;

        /// <summary>
        /// Definition of the side (front or back) holding the selected lock. It is set by
        /// SelectHairLock and cleared by UnSelectHairLock and ReloadHairStyleTreeview.
        /// </summary>
        public HairStyleDefinition SelectedHairStyle;
        /// <summary>
        /// Selected lock definition. The same calls that set and clear SelectedHairStyle set and
        /// clear this field.
        /// </summary>
        public HairLockDefinition SelectedHairLock;

        /// <summary>
        /// Null or empty shows "[Unsaved New Project]" in the title. It is set by a save or a
        /// successful open and cleared by a new project.
        /// </summary>
        public string CurrentModName;

        public CustomSkinData CurrentSkinData;
        public CustomColorPaletteData CurrentColorPaletteData;

        /// <summary>
        /// Scene holding the character, obstacles, HUD and backgrounds. It becomes active in
        /// LoadContent and whenever the skin or hair tab is shown.
        /// </summary>
        public IceScene TrackScene;
        /// <summary>
        /// Loaded disabled and not rendered while inactive. It holds the interface background and
        /// the four sample texts tinted by ApplyColorScheme.
        /// </summary>
        public IceScene InterfaceScene;

        /// <summary>
        /// Seeds the save dialog's skin checkbox. Loading a custom skin sets it, LoadNewSkin clears
        /// it, and a successful save stores the saved choice.
        /// </summary>
        public bool HasCustomSkin = false;
        /// <summary>
        /// Seeds the hairstyle checkbox. Choosing a hair texture or opening a hairstyle sets it,
        /// and LoadNewHairStyle clears it.
        /// </summary>
        public bool HasCustomHairStyle = false;
        /// <summary>
        /// Seeds the color scheme checkbox. Any color edit through ApplyNewColor sets it, and
        /// LoadNewColorScheme clears it.
        /// </summary>
        public bool HasCustomColorScheme = false;

        /// <summary>
        /// Rooted at GameContentDirectory. Asset names passed to it are relative to that folder and
        /// have no extension.
        /// </summary>
        private ContentManager contentManager;


        /// <summary>
        /// Disposes the designer component container when disposing managed resources, then lets
        /// the Form release the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree: a menu and main toolbar at the top, and four tabs below (skin,
        /// hair style, color scheme, thumbnail). Each of the first three tabs is split into a fixed
        /// 286-pixel side panel and an editor view capped at 1280x720. The lum track bar spans
        /// 0..240 and the RGB bars 0..255, the ranges the color handlers scale by. The order of the
        /// color list items is the index map GetColorFromID and ApplyNewColor rely on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof (MelodyModStudio));
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Skin Elements");
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonNewModProject = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSaveModProject = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonOpenHairStyle = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonToggleBloom = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSlowMo = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonExportCode = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonScreenshot = new System.Windows.Forms.ToolStripButton();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainerHairStyle = new System.Windows.Forms.SplitContainer();
            this.toolStripHairStyle = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonAddLock = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDelLock = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSelectArea = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonHairStyleSelectTexture = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonHairReloadTexture = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonToggleHeadphones = new System.Windows.Forms.ToolStripButton();
            this.propertyGridHair = new System.Windows.Forms.PropertyGrid();
            this.treeViewHairStyle = new System.Windows.Forms.TreeView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonEditionMode = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonHairOpacityToggle = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonHairPreviewRunning = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonHairPreviewJogging = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonHairPreviewWalking = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonHairPreviewFlying = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSplitButtonHairStyleAnimList = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelPolygons = new System.Windows.Forms.ToolStripLabel();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.skinTab = new System.Windows.Forms.TabPage();
            this.splitContainerSkin = new System.Windows.Forms.SplitContainer();
            this.treeViewSkinParts = new System.Windows.Forms.TreeView();
            this.toolStripSkin = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonSkinSelectRect = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSkinSelectTexture = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSkinReloadTexture = new System.Windows.Forms.ToolStripButton();
            this.toolStripSkinMenu = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonSkinToggleHair = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSkinPlayAnimRunning = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSkinPlayAnimJogging = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSkinPlayAnimWalking = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSkinPlayAnimFlying = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSplitButtonSkinPlayAnimList = new System.Windows.Forms.ToolStripSplitButton();
            this.hairTab = new System.Windows.Forms.TabPage();
            this.colorTab = new System.Windows.Forms.TabPage();
            this.splitContainerColor = new System.Windows.Forms.SplitContainer();
            this.groupBoxColor = new System.Windows.Forms.GroupBox();
            this.trackBarLum = new System.Windows.Forms.TrackBar();
            this.labelLumValue = new System.Windows.Forms.Label();
            this.labelLum = new System.Windows.Forms.Label();
            this.trackBarColorBlue = new System.Windows.Forms.TrackBar();
            this.trackBarColorGreen = new System.Windows.Forms.TrackBar();
            this.labelColorBlueValue = new System.Windows.Forms.Label();
            this.labelColorBlue = new System.Windows.Forms.Label();
            this.labelColorGreenValue = new System.Windows.Forms.Label();
            this.labelColorGreen = new System.Windows.Forms.Label();
            this.labelColorRedValue = new System.Windows.Forms.Label();
            this.labelColorRed = new System.Windows.Forms.Label();
            this.trackBarColorRed = new System.Windows.Forms.TrackBar();
            this.labelColorElement = new System.Windows.Forms.Label();
            this.textBoxColorPreview = new System.Windows.Forms.TextBox();
            this.textBoxColorDescription = new System.Windows.Forms.TextBox();
            this.labelDesc = new System.Windows.Forms.Label();
            this.listBoxColorElements = new System.Windows.Forms.ListBox();
            this.toolStripColor = new System.Windows.Forms.ToolStrip();
            this.toolStripColorEditor = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonIntensityLow = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonIntensityNormal = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonIntensityHigh = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonIntensityVeryHigh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonHairColorUp = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonHairColorDown = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonHairColorLeft = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonHairColorRight = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonHairColorDirection = new System.Windows.Forms.ToolStripButton();
            this.thumbTab = new System.Windows.Forms.TabPage();
            this.textBoxThumbnail = new System.Windows.Forms.TextBox();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.skinEditorViewControl = new GraphicsDeviceControls.SkinEditorViewControl();
            this.hairStyleEditorViewControl = new GraphicsDeviceControls.HairStyleEditorViewControl();
            this.colorPickerRect = new ColorPickerRect();
            this.colorSchemeEditorViewControl = new GraphicsDeviceControls.ColorSchemeEditorViewControl();
            this.toolStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerHairStyle)).BeginInit();
            this.splitContainerHairStyle.Panel1.SuspendLayout();
            this.splitContainerHairStyle.Panel2.SuspendLayout();
            this.splitContainerHairStyle.SuspendLayout();
            this.toolStripHairStyle.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.skinTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerSkin)).BeginInit();
            this.splitContainerSkin.Panel1.SuspendLayout();
            this.splitContainerSkin.Panel2.SuspendLayout();
            this.splitContainerSkin.SuspendLayout();
            this.toolStripSkin.SuspendLayout();
            this.toolStripSkinMenu.SuspendLayout();
            this.hairTab.SuspendLayout();
            this.colorTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerColor)).BeginInit();
            this.splitContainerColor.Panel1.SuspendLayout();
            this.splitContainerColor.Panel2.SuspendLayout();
            this.splitContainerColor.SuspendLayout();
            this.groupBoxColor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLum)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarColorBlue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarColorGreen)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarColorRed)).BeginInit();
            this.toolStripColorEditor.SuspendLayout();
            this.thumbTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.toolStripButtonNewModProject,
                    this.toolStripButtonSaveModProject,
                    this.toolStripButtonOpenHairStyle,
                    this.toolStripSeparator11,
                    this.toolStripButtonToggleBloom,
                    this.toolStripSeparator14,
                    this.toolStripButtonSlowMo,
                    this.toolStripButtonExportCode,
                    this.toolStripButtonScreenshot
                });
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1584, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonNewModProject
            // 
            this.toolStripButtonNewModProject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonNewModProject.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonNewModProject.Image")));
            this.toolStripButtonNewModProject.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNewModProject.Name = "toolStripButtonNewModProject";
            this.toolStripButtonNewModProject.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonNewModProject.Text = "New Mod Project";
            this.toolStripButtonNewModProject.Click += new System.EventHandler(this.toolStripButtonNewModProject_Click);
            // 
            // toolStripButtonSaveModProject
            // 
            this.toolStripButtonSaveModProject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveModProject.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSaveModProject.Image")));
            this.toolStripButtonSaveModProject.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveModProject.Name = "toolStripButtonSaveModProject";
            this.toolStripButtonSaveModProject.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonSaveModProject.Text = "Save Mod Project...";
            this.toolStripButtonSaveModProject.Click += new System.EventHandler(this.toolStripButtonSaveModProject_Click);
            // 
            // toolStripButtonOpenHairStyle
            // 
            this.toolStripButtonOpenHairStyle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonOpenHairStyle.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonOpenHairStyle.Image")));
            this.toolStripButtonOpenHairStyle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonOpenHairStyle.Name = "toolStripButtonOpenHairStyle";
            this.toolStripButtonOpenHairStyle.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonOpenHairStyle.Text = "Open Mod Project...";
            this.toolStripButtonOpenHairStyle.Click += new System.EventHandler(this.toolStripButtonOpenHairStyle_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonToggleBloom
            // 
            this.toolStripButtonToggleBloom.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonToggleBloom.Image")));
            this.toolStripButtonToggleBloom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonToggleBloom.Name = "toolStripButtonToggleBloom";
            this.toolStripButtonToggleBloom.Size = new System.Drawing.Size(92, 22);
            this.toolStripButtonToggleBloom.Text = "Bloom: [On]";
            this.toolStripButtonToggleBloom.Click += new System.EventHandler(this.toolStripButtonToggleBloom_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            this.toolStripSeparator14.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonSlowMo
            // 
            this.toolStripButtonSlowMo.Image = ((System.Drawing.Image) (resources.GetObject("toolStripButtonSlowMo.Image")));
            this.toolStripButtonSlowMo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSlowMo.Name = "toolStripButtonSlowMo";
            this.toolStripButtonSlowMo.Size = new System.Drawing.Size(127, 22);
            this.toolStripButtonSlowMo.Text = "Slow-Motion: [Off]";
            this.toolStripButtonSlowMo.Click += new System.EventHandler(this.toolStripButtonSlowMo_Click);
            // 
            // toolStripButtonExportCode
            // 
            this.toolStripButtonExportCode.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonExportCode.Image")));
            this.toolStripButtonExportCode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonExportCode.Name = "toolStripButtonExportCode";
            this.toolStripButtonExportCode.Size = new System.Drawing.Size(103, 22);
            this.toolStripButtonExportCode.Text = "Export to code";
            this.toolStripButtonExportCode.Click += new System.EventHandler(this.toolStripButtonExportCode_Click);
            // 
            // toolStripButtonScreenshot
            // 
            this.toolStripButtonScreenshot.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonScreenshot.Image")));
            this.toolStripButtonScreenshot.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonScreenshot.Name = "toolStripButtonScreenshot";
            this.toolStripButtonScreenshot.Size = new System.Drawing.Size(85, 22);
            this.toolStripButtonScreenshot.Text = "Screenshot";
            this.toolStripButtonScreenshot.Click += new System.EventHandler(this.toolStripButtonScreenshot_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.fileToolStripMenuItem,
                    this.toolStripMenuItem1
                });
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1584, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.newToolStripMenuItem,
                    this.openToolStripMenuItem,
                    this.toolStripSeparator2,
                    this.saveToolStripMenuItem,
                    this.toolStripSeparator1,
                    this.exitToolStripMenuItem
                });
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.newToolStripMenuItem.Text = "New Mod Project";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.openToolStripMenuItem.Text = "Open Mod Project...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(177, 6);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.saveToolStripMenuItem.Text = "Save Mod Project";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(177, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.toolStripMenuItemAbout
                });
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(44, 20);
            this.toolStripMenuItem1.Text = "Help";
            // 
            // toolStripMenuItemAbout
            // 
            this.toolStripMenuItemAbout.Name = "toolStripMenuItemAbout";
            this.toolStripMenuItemAbout.Size = new System.Drawing.Size(107, 22);
            this.toolStripMenuItemAbout.Text = "About";
            this.toolStripMenuItemAbout.Click += new System.EventHandler(this.toolStripMenuItemAbout_Click);
            // 
            // splitContainerHairStyle
            // 
            this.splitContainerHairStyle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerHairStyle.IsSplitterFixed = true;
            this.splitContainerHairStyle.Location = new System.Drawing.Point(3, 3);
            this.splitContainerHairStyle.Name = "splitContainerHairStyle";
            // 
            // splitContainerHairStyle.Panel1
            // 
            this.splitContainerHairStyle.Panel1.Controls.Add(this.toolStripHairStyle);
            this.splitContainerHairStyle.Panel1.Controls.Add(this.propertyGridHair);
            this.splitContainerHairStyle.Panel1.Controls.Add(this.treeViewHairStyle);
            this.splitContainerHairStyle.Panel1MinSize = 286;
            // 
            // splitContainerHairStyle.Panel2
            // 
            this.splitContainerHairStyle.Panel2.Controls.Add(this.hairStyleEditorViewControl);
            this.splitContainerHairStyle.Panel2.Controls.Add(this.toolStrip2);
            this.splitContainerHairStyle.Size = new System.Drawing.Size(1570, 745);
            this.splitContainerHairStyle.SplitterDistance = 286;
            this.splitContainerHairStyle.TabIndex = 2;
            // 
            // toolStripHairStyle
            // 
            this.toolStripHairStyle.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripHairStyle.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.toolStripButtonAddLock,
                    this.toolStripButtonDelLock,
                    this.toolStripSeparator4,
                    this.toolStripButtonSelectArea,
                    this.toolStripSeparator5,
                    this.toolStripButtonHairStyleSelectTexture,
                    this.toolStripSeparator7,
                    this.toolStripButtonHairReloadTexture,
                    this.toolStripSeparator13,
                    this.toolStripButtonToggleHeadphones
                });
            this.toolStripHairStyle.Location = new System.Drawing.Point(0, 0);
            this.toolStripHairStyle.Name = "toolStripHairStyle";
            this.toolStripHairStyle.Size = new System.Drawing.Size(286, 25);
            this.toolStripHairStyle.TabIndex = 2;
            this.toolStripHairStyle.Text = "toolStrip3";
            // 
            // toolStripButtonAddLock
            // 
            this.toolStripButtonAddLock.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAddLock.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonAddLock.Image")));
            this.toolStripButtonAddLock.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAddLock.Name = "toolStripButtonAddLock";
            this.toolStripButtonAddLock.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonAddLock.Text = "Add Hair Lock";
            this.toolStripButtonAddLock.Click += new System.EventHandler(this.toolStripButtonAddLock_Click);
            // 
            // toolStripButtonDelLock
            // 
            this.toolStripButtonDelLock.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDelLock.Enabled = false;
            this.toolStripButtonDelLock.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonDelLock.Image")));
            this.toolStripButtonDelLock.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDelLock.Name = "toolStripButtonDelLock";
            this.toolStripButtonDelLock.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonDelLock.Text = "Delete Hair Lock";
            this.toolStripButtonDelLock.Click += new System.EventHandler(this.toolStripButtonDelLock_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonSelectArea
            // 
            this.toolStripButtonSelectArea.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectArea.Enabled = false;
            this.toolStripButtonSelectArea.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSelectArea.Image")));
            this.toolStripButtonSelectArea.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectArea.Name = "toolStripButtonSelectArea";
            this.toolStripButtonSelectArea.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonSelectArea.Text = "Select Sprite Area";
            this.toolStripButtonSelectArea.Click += new System.EventHandler(this.toolStripButtonSelectArea_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonHairStyleSelectTexture
            // 
            this.toolStripButtonHairStyleSelectTexture.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonHairStyleSelectTexture.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairStyleSelectTexture.Image")));
            this.toolStripButtonHairStyleSelectTexture.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairStyleSelectTexture.Name = "toolStripButtonHairStyleSelectTexture";
            this.toolStripButtonHairStyleSelectTexture.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonHairStyleSelectTexture.Text = "Select a Custom Texture";
            this.toolStripButtonHairStyleSelectTexture.Click += new System.EventHandler(this.toolStripButtonSelectTexture_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonHairReloadTexture
            // 
            this.toolStripButtonHairReloadTexture.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonHairReloadTexture.Enabled = false;
            this.toolStripButtonHairReloadTexture.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairReloadTexture.Image")));
            this.toolStripButtonHairReloadTexture.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairReloadTexture.Name = "toolStripButtonHairReloadTexture";
            this.toolStripButtonHairReloadTexture.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonHairReloadTexture.Text = "Reload Texture";
            this.toolStripButtonHairReloadTexture.Click += new System.EventHandler(this.toolStripButtonHairReloadTexture_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonToggleHeadphones
            // 
            this.toolStripButtonToggleHeadphones.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonToggleHeadphones.Image")));
            this.toolStripButtonToggleHeadphones.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonToggleHeadphones.Name = "toolStripButtonToggleHeadphones";
            this.toolStripButtonToggleHeadphones.Size = new System.Drawing.Size(96, 22);
            this.toolStripButtonToggleHeadphones.Text = "HPs: Enabled";
            this.toolStripButtonToggleHeadphones.Click += new System.EventHandler(this.toolStripButtonToggleHeadphones_Click);
            // 
            // propertyGridHair
            // 
            this.propertyGridHair.Anchor =
                ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) |
                 System.Windows.Forms.AnchorStyles.Right);
            this.propertyGridHair.Location = new System.Drawing.Point(3, 432);
            this.propertyGridHair.MinimumSize = new System.Drawing.Size(280, 10);
            this.propertyGridHair.Name = "propertyGridHair";
            this.propertyGridHair.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.propertyGridHair.Size = new System.Drawing.Size(280, 313);
            this.propertyGridHair.TabIndex = 1;
            this.propertyGridHair.ToolbarVisible = false;
            this.propertyGridHair.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid_PropertyValueChanged);

            // 
            // treeViewHairStyle
            // 
            this.treeViewHairStyle.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) |
                 System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.treeViewHairStyle.FullRowSelect = true;
            this.treeViewHairStyle.HideSelection = false;
            this.treeViewHairStyle.Location = new System.Drawing.Point(3, 28);
            this.treeViewHairStyle.MinimumSize = new System.Drawing.Size(280, 405);
            this.treeViewHairStyle.Name = "treeViewHairStyle";
            this.treeViewHairStyle.Size = new System.Drawing.Size(280, 405);
            this.treeViewHairStyle.TabIndex = 0;
            this.treeViewHairStyle.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeViewHairStyle.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseDoubleClick);
            // 
            // toolStrip2
            // 
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.toolStripButtonEditionMode,
                    this.toolStripButtonHairOpacityToggle,
                    this.toolStripSeparator3,
                    this.toolStripButtonHairPreviewRunning,
                    this.toolStripButtonHairPreviewJogging,
                    this.toolStripButtonHairPreviewWalking,
                    this.toolStripButtonHairPreviewFlying,
                    this.toolStripSeparator8,
                    this.toolStripLabel2,
                    this.toolStripSplitButtonHairStyleAnimList,
                    this.toolStripSeparator15,
                    this.toolStripLabelPolygons
                });
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1280, 25);
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripButtonEditionMode
            // 
            this.toolStripButtonEditionMode.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonEditionMode.Image")));
            this.toolStripButtonEditionMode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonEditionMode.Name = "toolStripButtonEditionMode";
            this.toolStripButtonEditionMode.Size = new System.Drawing.Size(98, 22);
            this.toolStripButtonEditionMode.Text = "Edition Mode";
            this.toolStripButtonEditionMode.Click += new System.EventHandler(this.toolStripButtonEditionMode_Click);
            // 
            // toolStripButtonHairOpacityToggle
            // 
            this.toolStripButtonHairOpacityToggle.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairOpacityToggle.Image")));
            this.toolStripButtonHairOpacityToggle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairOpacityToggle.Name = "toolStripButtonHairOpacityToggle";
            this.toolStripButtonHairOpacityToggle.Size = new System.Drawing.Size(134, 22);
            this.toolStripButtonHairOpacityToggle.Text = "Toggle translucency";
            this.toolStripButtonHairOpacityToggle.Click += new System.EventHandler(this.toolStripButtonHairOpacityToggle_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonHairPreviewRunning
            // 
            this.toolStripButtonHairPreviewRunning.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairPreviewRunning.Image")));
            this.toolStripButtonHairPreviewRunning.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairPreviewRunning.Name = "toolStripButtonHairPreviewRunning";
            this.toolStripButtonHairPreviewRunning.Size = new System.Drawing.Size(72, 22);
            this.toolStripButtonHairPreviewRunning.Text = "Running";
            this.toolStripButtonHairPreviewRunning.Click += new System.EventHandler(this.toolStripButtonHairPreviewRunning_Click);
            // 
            // toolStripButtonHairPreviewJogging
            // 
            this.toolStripButtonHairPreviewJogging.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairPreviewJogging.Image")));
            this.toolStripButtonHairPreviewJogging.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairPreviewJogging.Name = "toolStripButtonHairPreviewJogging";
            this.toolStripButtonHairPreviewJogging.Size = new System.Drawing.Size(69, 22);
            this.toolStripButtonHairPreviewJogging.Text = "Jogging";
            this.toolStripButtonHairPreviewJogging.Click += new System.EventHandler(this.toolStripButtonHairPreviewJogging_Click);
            // 
            // toolStripButtonHairPreviewWalking
            // 
            this.toolStripButtonHairPreviewWalking.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairPreviewWalking.Image")));
            this.toolStripButtonHairPreviewWalking.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairPreviewWalking.Name = "toolStripButtonHairPreviewWalking";
            this.toolStripButtonHairPreviewWalking.Size = new System.Drawing.Size(70, 22);
            this.toolStripButtonHairPreviewWalking.Text = "Walking";
            this.toolStripButtonHairPreviewWalking.Click += new System.EventHandler(this.toolStripButtonHairPreviewWalking_Click);
            // 
            // toolStripButtonHairPreviewFlying
            // 
            this.toolStripButtonHairPreviewFlying.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairPreviewFlying.Image")));
            this.toolStripButtonHairPreviewFlying.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairPreviewFlying.Name = "toolStripButtonHairPreviewFlying";
            this.toolStripButtonHairPreviewFlying.Size = new System.Drawing.Size(59, 22);
            this.toolStripButtonHairPreviewFlying.Text = "Flying";
            this.toolStripButtonHairPreviewFlying.Click += new System.EventHandler(this.toolStripButtonHairPreviewFlying_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(52, 22);
            this.toolStripLabel2.Text = "Custom:";
            // 
            // toolStripSplitButtonHairStyleAnimList
            // 
            this.toolStripSplitButtonHairStyleAnimList.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripSplitButtonHairStyleAnimList.Image")));
            this.toolStripSplitButtonHairStyleAnimList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButtonHairStyleAnimList.Name = "toolStripSplitButtonHairStyleAnimList";
            this.toolStripSplitButtonHairStyleAnimList.Size = new System.Drawing.Size(113, 22);
            this.toolStripSplitButtonHairStyleAnimList.Text = "Custom Anim";
            this.toolStripSplitButtonHairStyleAnimList.ButtonClick += new System.EventHandler(this.toolStripSplitButtonHairStyleAnimList_ButtonClick);
            this.toolStripSplitButtonHairStyleAnimList.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripSplitButtonHairStyleAnimList_DropDownItemClicked);
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabelPolygons
            // 
            this.toolStripLabelPolygons.Name = "toolStripLabelPolygons";
            this.toolStripLabelPolygons.Size = new System.Drawing.Size(56, 22);
            this.toolStripLabelPolygons.Text = "Polygons";
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.skinTab);
            this.tabControl.Controls.Add(this.hairTab);
            this.tabControl.Controls.Add(this.colorTab);
            this.tabControl.Controls.Add(this.thumbTab);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 49);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(1584, 777);
            this.tabControl.TabIndex = 3;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // skinTab
            // 
            this.skinTab.Controls.Add(this.splitContainerSkin);
            this.skinTab.Location = new System.Drawing.Point(4, 22);
            this.skinTab.Name = "skinTab";
            this.skinTab.Padding = new System.Windows.Forms.Padding(3);
            this.skinTab.Size = new System.Drawing.Size(1576, 751);
            this.skinTab.TabIndex = 0;
            this.skinTab.Text = "Skin";
            this.skinTab.UseVisualStyleBackColor = true;
            // 
            // splitContainerSkin
            // 
            this.splitContainerSkin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerSkin.IsSplitterFixed = true;
            this.splitContainerSkin.Location = new System.Drawing.Point(3, 3);
            this.splitContainerSkin.Name = "splitContainerSkin";
            // 
            // splitContainerSkin.Panel1
            // 
            this.splitContainerSkin.Panel1.Controls.Add(this.treeViewSkinParts);
            this.splitContainerSkin.Panel1.Controls.Add(this.toolStripSkin);
            this.splitContainerSkin.Panel1MinSize = 286;
            // 
            // splitContainerSkin.Panel2
            // 
            this.splitContainerSkin.Panel2.Controls.Add(this.skinEditorViewControl);
            this.splitContainerSkin.Panel2.Controls.Add(this.toolStripSkinMenu);
            this.splitContainerSkin.Size = new System.Drawing.Size(1570, 745);
            this.splitContainerSkin.SplitterDistance = 286;
            this.splitContainerSkin.TabIndex = 0;
            // 
            // treeViewSkinParts
            // 
            this.treeViewSkinParts.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) |
                 System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.treeViewSkinParts.HideSelection = false;
            this.treeViewSkinParts.Location = new System.Drawing.Point(3, 28);
            this.treeViewSkinParts.MinimumSize = new System.Drawing.Size(280, 717);
            this.treeViewSkinParts.Name = "treeViewSkinParts";
            treeNode1.Name = "Node1";
            treeNode1.Text = "Skin Elements";
            this.treeViewSkinParts.Nodes.AddRange(new System.Windows.Forms.TreeNode[]
                {
                    treeNode1
                });
            this.treeViewSkinParts.Size = new System.Drawing.Size(280, 717);
            this.treeViewSkinParts.TabIndex = 1;
            this.treeViewSkinParts.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewSkinParts_AfterSelect);
            this.treeViewSkinParts.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewSkinParts_NodeMouseDoubleClick);
            // 
            // toolStripSkin
            // 
            this.toolStripSkin.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSkin.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.toolStripButtonSkinSelectRect,
                    this.toolStripButtonSkinSelectTexture,
                    this.toolStripSeparator6,
                    this.toolStripButtonSkinReloadTexture
                });
            this.toolStripSkin.Location = new System.Drawing.Point(0, 0);
            this.toolStripSkin.Name = "toolStripSkin";
            this.toolStripSkin.Size = new System.Drawing.Size(286, 25);
            this.toolStripSkin.TabIndex = 0;
            this.toolStripSkin.Text = "toolStrip3";
            // 
            // toolStripButtonSkinSelectRect
            // 
            this.toolStripButtonSkinSelectRect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSkinSelectRect.Enabled = false;
            this.toolStripButtonSkinSelectRect.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSkinSelectRect.Image")));
            this.toolStripButtonSkinSelectRect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSkinSelectRect.Name = "toolStripButtonSkinSelectRect";
            this.toolStripButtonSkinSelectRect.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonSkinSelectRect.Text = "Select Sprite Area";
            this.toolStripButtonSkinSelectRect.ToolTipText = "Select Sprite Area and Pivot Point";
            this.toolStripButtonSkinSelectRect.Click += new System.EventHandler(this.toolStripButtonSkinSelectRect_Click);
            // 
            // toolStripButtonSkinSelectTexture
            // 
            this.toolStripButtonSkinSelectTexture.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSkinSelectTexture.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSkinSelectTexture.Image")));
            this.toolStripButtonSkinSelectTexture.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSkinSelectTexture.Name = "toolStripButtonSkinSelectTexture";
            this.toolStripButtonSkinSelectTexture.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonSkinSelectTexture.Text = "Select a Custom Texture";
            this.toolStripButtonSkinSelectTexture.Click += new System.EventHandler(this.toolStripButtonSkinSelectTexture_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonSkinReloadTexture
            // 
            this.toolStripButtonSkinReloadTexture.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSkinReloadTexture.Enabled = false;
            this.toolStripButtonSkinReloadTexture.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSkinReloadTexture.Image")));
            this.toolStripButtonSkinReloadTexture.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSkinReloadTexture.Name = "toolStripButtonSkinReloadTexture";
            this.toolStripButtonSkinReloadTexture.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonSkinReloadTexture.Text = "Reload Texture";
            this.toolStripButtonSkinReloadTexture.Click += new System.EventHandler(this.toolStripButtonSkinReloadTexture_Click);
            // 
            // toolStripSkinMenu
            // 
            this.toolStripSkinMenu.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSkinMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.toolStripButtonSkinToggleHair,
                    this.toolStripSeparator10,
                    this.toolStripButtonSkinPlayAnimRunning,
                    this.toolStripButtonSkinPlayAnimJogging,
                    this.toolStripButtonSkinPlayAnimWalking,
                    this.toolStripButtonSkinPlayAnimFlying,
                    this.toolStripSeparator9,
                    this.toolStripLabel1,
                    this.toolStripSplitButtonSkinPlayAnimList
                });
            this.toolStripSkinMenu.Location = new System.Drawing.Point(0, 0);
            this.toolStripSkinMenu.Name = "toolStripSkinMenu";
            this.toolStripSkinMenu.Size = new System.Drawing.Size(1280, 25);
            this.toolStripSkinMenu.TabIndex = 0;
            this.toolStripSkinMenu.Text = "toolStrip3";
            // 
            // toolStripButtonSkinToggleHair
            // 
            this.toolStripButtonSkinToggleHair.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSkinToggleHair.Image")));
            this.toolStripButtonSkinToggleHair.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSkinToggleHair.Name = "toolStripButtonSkinToggleHair";
            this.toolStripButtonSkinToggleHair.Size = new System.Drawing.Size(155, 22);
            this.toolStripButtonSkinToggleHair.Text = "Toggle HairStyle Display";
            this.toolStripButtonSkinToggleHair.Click += new System.EventHandler(this.toolStripButtonSkinToggleHair_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonSkinPlayAnimRunning
            // 
            this.toolStripButtonSkinPlayAnimRunning.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSkinPlayAnimRunning.Image")));
            this.toolStripButtonSkinPlayAnimRunning.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSkinPlayAnimRunning.Name = "toolStripButtonSkinPlayAnimRunning";
            this.toolStripButtonSkinPlayAnimRunning.Size = new System.Drawing.Size(72, 22);
            this.toolStripButtonSkinPlayAnimRunning.Text = "Running";
            this.toolStripButtonSkinPlayAnimRunning.Click += new System.EventHandler(this.toolStripButtonSkinPlayAnimRunning_Click);
            // 
            // toolStripButtonSkinPlayAnimJogging
            // 
            this.toolStripButtonSkinPlayAnimJogging.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSkinPlayAnimJogging.Image")));
            this.toolStripButtonSkinPlayAnimJogging.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSkinPlayAnimJogging.Name = "toolStripButtonSkinPlayAnimJogging";
            this.toolStripButtonSkinPlayAnimJogging.Size = new System.Drawing.Size(69, 22);
            this.toolStripButtonSkinPlayAnimJogging.Text = "Jogging";
            this.toolStripButtonSkinPlayAnimJogging.Click += new System.EventHandler(this.toolStripButtonSkinPlayAnimJogging_Click);
            // 
            // toolStripButtonSkinPlayAnimWalking
            // 
            this.toolStripButtonSkinPlayAnimWalking.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSkinPlayAnimWalking.Image")));
            this.toolStripButtonSkinPlayAnimWalking.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSkinPlayAnimWalking.Name = "toolStripButtonSkinPlayAnimWalking";
            this.toolStripButtonSkinPlayAnimWalking.Size = new System.Drawing.Size(70, 22);
            this.toolStripButtonSkinPlayAnimWalking.Text = "Walking";
            this.toolStripButtonSkinPlayAnimWalking.Click += new System.EventHandler(this.toolStripButtonSkinPlayAnimWalking_Click);
            // 
            // toolStripButtonSkinPlayAnimFlying
            // 
            this.toolStripButtonSkinPlayAnimFlying.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonSkinPlayAnimFlying.Image")));
            this.toolStripButtonSkinPlayAnimFlying.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSkinPlayAnimFlying.Name = "toolStripButtonSkinPlayAnimFlying";
            this.toolStripButtonSkinPlayAnimFlying.Size = new System.Drawing.Size(59, 22);
            this.toolStripButtonSkinPlayAnimFlying.Text = "Flying";
            this.toolStripButtonSkinPlayAnimFlying.Click += new System.EventHandler(this.toolStripButtonSkinPlayAnimFlying_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(52, 22);
            this.toolStripLabel1.Text = "Custom:";
            // 
            // toolStripSplitButtonSkinPlayAnimList
            // 
            this.toolStripSplitButtonSkinPlayAnimList.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripSplitButtonSkinPlayAnimList.Image")));
            this.toolStripSplitButtonSkinPlayAnimList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButtonSkinPlayAnimList.Name = "toolStripSplitButtonSkinPlayAnimList";
            this.toolStripSplitButtonSkinPlayAnimList.Size = new System.Drawing.Size(95, 22);
            this.toolStripSplitButtonSkinPlayAnimList.Text = "Animation";
            this.toolStripSplitButtonSkinPlayAnimList.ButtonClick += new System.EventHandler(this.toolStripSplitButtonSkinPlayAnimList_ButtonClick);
            this.toolStripSplitButtonSkinPlayAnimList.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripSplitButtonSkinPlayAnimList_DropDownItemClicked);
            // 
            // hairTab
            // 
            this.hairTab.Controls.Add(this.splitContainerHairStyle);
            this.hairTab.Location = new System.Drawing.Point(4, 22);
            this.hairTab.Name = "hairTab";
            this.hairTab.Padding = new System.Windows.Forms.Padding(3);
            this.hairTab.Size = new System.Drawing.Size(1576, 751);
            this.hairTab.TabIndex = 1;
            this.hairTab.Text = "Hair Style";
            this.hairTab.UseVisualStyleBackColor = true;
            // 
            // colorTab
            // 
            this.colorTab.Controls.Add(this.splitContainerColor);
            this.colorTab.Location = new System.Drawing.Point(4, 22);
            this.colorTab.Name = "colorTab";
            this.colorTab.Padding = new System.Windows.Forms.Padding(3);
            this.colorTab.Size = new System.Drawing.Size(1576, 751);
            this.colorTab.TabIndex = 2;
            this.colorTab.Text = "Color Scheme";
            this.colorTab.UseVisualStyleBackColor = true;
            // 
            // splitContainerColor
            // 
            this.splitContainerColor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerColor.IsSplitterFixed = true;
            this.splitContainerColor.Location = new System.Drawing.Point(3, 3);
            this.splitContainerColor.Name = "splitContainerColor";
            // 
            // splitContainerColor.Panel1
            // 
            this.splitContainerColor.Panel1.Controls.Add(this.groupBoxColor);
            this.splitContainerColor.Panel1.Controls.Add(this.textBoxColorDescription);
            this.splitContainerColor.Panel1.Controls.Add(this.labelDesc);
            this.splitContainerColor.Panel1.Controls.Add(this.listBoxColorElements);
            this.splitContainerColor.Panel1.Controls.Add(this.toolStripColor);
            this.splitContainerColor.Panel1MinSize = 286;
            // 
            // splitContainerColor.Panel2
            // 
            this.splitContainerColor.Panel2.Controls.Add(this.colorSchemeEditorViewControl);
            this.splitContainerColor.Panel2.Controls.Add(this.toolStripColorEditor);
            this.splitContainerColor.Size = new System.Drawing.Size(1570, 745);
            this.splitContainerColor.SplitterDistance = 286;
            this.splitContainerColor.TabIndex = 0;
            // 
            // groupBoxColor
            // 
            this.groupBoxColor.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) |
                 System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.groupBoxColor.Controls.Add(this.colorPickerRect);
            this.groupBoxColor.Controls.Add(this.trackBarLum);
            this.groupBoxColor.Controls.Add(this.labelLumValue);
            this.groupBoxColor.Controls.Add(this.labelLum);
            this.groupBoxColor.Controls.Add(this.trackBarColorBlue);
            this.groupBoxColor.Controls.Add(this.trackBarColorGreen);
            this.groupBoxColor.Controls.Add(this.labelColorBlueValue);
            this.groupBoxColor.Controls.Add(this.labelColorBlue);
            this.groupBoxColor.Controls.Add(this.labelColorGreenValue);
            this.groupBoxColor.Controls.Add(this.labelColorGreen);
            this.groupBoxColor.Controls.Add(this.labelColorRedValue);
            this.groupBoxColor.Controls.Add(this.labelColorRed);
            this.groupBoxColor.Controls.Add(this.trackBarColorRed);
            this.groupBoxColor.Controls.Add(this.labelColorElement);
            this.groupBoxColor.Controls.Add(this.textBoxColorPreview);
            this.groupBoxColor.Location = new System.Drawing.Point(9, 331);
            this.groupBoxColor.Name = "groupBoxColor";
            this.groupBoxColor.Size = new System.Drawing.Size(264, 408);
            this.groupBoxColor.TabIndex = 4;
            this.groupBoxColor.TabStop = false;
            this.groupBoxColor.Text = "Color Selection";
            // 
            // trackBarLum
            // 
            this.trackBarLum.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.trackBarLum.AutoSize = false;
            this.trackBarLum.BackColor = System.Drawing.SystemColors.Window;
            this.trackBarLum.LargeChange = 1;
            this.trackBarLum.Location = new System.Drawing.Point(57, 128);
            this.trackBarLum.Maximum = 240;
            this.trackBarLum.Name = "trackBarLum";
            this.trackBarLum.Size = new System.Drawing.Size(201, 23);
            this.trackBarLum.TabIndex = 13;
            this.trackBarLum.TickFrequency = 26;
            this.trackBarLum.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarLum.Value = 128;
            this.trackBarLum.Scroll += new System.EventHandler(this.trackBarLum_Scroll);
            // 
            // labelLumValue
            // 
            this.labelLumValue.AutoSize = true;
            this.labelLumValue.Location = new System.Drawing.Point(34, 132);
            this.labelLumValue.Name = "labelLumValue";
            this.labelLumValue.Size = new System.Drawing.Size(25, 13);
            this.labelLumValue.TabIndex = 12;
            this.labelLumValue.Text = "128";
            // 
            // labelLum
            // 
            this.labelLum.AutoSize = true;
            this.labelLum.Location = new System.Drawing.Point(6, 132);
            this.labelLum.Name = "labelLum";
            this.labelLum.Size = new System.Drawing.Size(30, 13);
            this.labelLum.TabIndex = 11;
            this.labelLum.Text = "Lum:";
            // 
            // trackBarColorBlue
            // 
            this.trackBarColorBlue.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.trackBarColorBlue.AutoSize = false;
            this.trackBarColorBlue.BackColor = System.Drawing.SystemColors.Window;
            this.trackBarColorBlue.LargeChange = 1;
            this.trackBarColorBlue.Location = new System.Drawing.Point(57, 100);
            this.trackBarColorBlue.Maximum = 255;
            this.trackBarColorBlue.Name = "trackBarColorBlue";
            this.trackBarColorBlue.Size = new System.Drawing.Size(201, 23);
            this.trackBarColorBlue.TabIndex = 10;
            this.trackBarColorBlue.TickFrequency = 26;
            this.trackBarColorBlue.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarColorBlue.Value = 128;
            this.trackBarColorBlue.Scroll += new System.EventHandler(this.trackBarColor_Scroll);
            // 
            // trackBarColorGreen
            // 
            this.trackBarColorGreen.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.trackBarColorGreen.AutoSize = false;
            this.trackBarColorGreen.BackColor = System.Drawing.SystemColors.Window;
            this.trackBarColorGreen.LargeChange = 1;
            this.trackBarColorGreen.Location = new System.Drawing.Point(57, 74);
            this.trackBarColorGreen.Maximum = 255;
            this.trackBarColorGreen.Name = "trackBarColorGreen";
            this.trackBarColorGreen.Size = new System.Drawing.Size(201, 23);
            this.trackBarColorGreen.TabIndex = 9;
            this.trackBarColorGreen.TickFrequency = 26;
            this.trackBarColorGreen.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarColorGreen.Value = 128;
            this.trackBarColorGreen.Scroll += new System.EventHandler(this.trackBarColor_Scroll);
            // 
            // labelColorBlueValue
            // 
            this.labelColorBlueValue.AutoSize = true;
            this.labelColorBlueValue.Location = new System.Drawing.Point(34, 104);
            this.labelColorBlueValue.Name = "labelColorBlueValue";
            this.labelColorBlueValue.Size = new System.Drawing.Size(25, 13);
            this.labelColorBlueValue.TabIndex = 8;
            this.labelColorBlueValue.Text = "128";
            // 
            // labelColorBlue
            // 
            this.labelColorBlue.AutoSize = true;
            this.labelColorBlue.Location = new System.Drawing.Point(6, 104);
            this.labelColorBlue.Name = "labelColorBlue";
            this.labelColorBlue.Size = new System.Drawing.Size(17, 13);
            this.labelColorBlue.TabIndex = 7;
            this.labelColorBlue.Text = "B:";
            // 
            // labelColorGreenValue
            // 
            this.labelColorGreenValue.AutoSize = true;
            this.labelColorGreenValue.Location = new System.Drawing.Point(34, 77);
            this.labelColorGreenValue.Name = "labelColorGreenValue";
            this.labelColorGreenValue.Size = new System.Drawing.Size(25, 13);
            this.labelColorGreenValue.TabIndex = 6;
            this.labelColorGreenValue.Text = "128";
            // 
            // labelColorGreen
            // 
            this.labelColorGreen.AutoSize = true;
            this.labelColorGreen.Location = new System.Drawing.Point(6, 77);
            this.labelColorGreen.Name = "labelColorGreen";
            this.labelColorGreen.Size = new System.Drawing.Size(18, 13);
            this.labelColorGreen.TabIndex = 5;
            this.labelColorGreen.Text = "G:";
            // 
            // labelColorRedValue
            // 
            this.labelColorRedValue.AutoSize = true;
            this.labelColorRedValue.Location = new System.Drawing.Point(34, 51);
            this.labelColorRedValue.Name = "labelColorRedValue";
            this.labelColorRedValue.Size = new System.Drawing.Size(25, 13);
            this.labelColorRedValue.TabIndex = 4;
            this.labelColorRedValue.Text = "128";
            // 
            // labelColorRed
            // 
            this.labelColorRed.AutoSize = true;
            this.labelColorRed.Location = new System.Drawing.Point(6, 51);
            this.labelColorRed.Name = "labelColorRed";
            this.labelColorRed.Size = new System.Drawing.Size(18, 13);
            this.labelColorRed.TabIndex = 3;
            this.labelColorRed.Text = "R:";
            // 
            // trackBarColorRed
            // 
            this.trackBarColorRed.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.trackBarColorRed.AutoSize = false;
            this.trackBarColorRed.BackColor = System.Drawing.SystemColors.Window;
            this.trackBarColorRed.LargeChange = 1;
            this.trackBarColorRed.Location = new System.Drawing.Point(57, 48);
            this.trackBarColorRed.Maximum = 255;
            this.trackBarColorRed.Name = "trackBarColorRed";
            this.trackBarColorRed.Size = new System.Drawing.Size(201, 23);
            this.trackBarColorRed.TabIndex = 2;
            this.trackBarColorRed.TickFrequency = 26;
            this.trackBarColorRed.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarColorRed.Value = 128;
            this.trackBarColorRed.Scroll += new System.EventHandler(this.trackBarColor_Scroll);
            // 
            // labelColorElement
            // 
            this.labelColorElement.AutoSize = true;
            this.labelColorElement.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F,
                System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.labelColorElement.Location = new System.Drawing.Point(6, 25);
            this.labelColorElement.Name = "labelColorElement";
            this.labelColorElement.Size = new System.Drawing.Size(52, 13);
            this.labelColorElement.TabIndex = 1;
            this.labelColorElement.Text = "Element";
            // 
            // textBoxColorPreview
            // 
            this.textBoxColorPreview.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.textBoxColorPreview.Enabled = false;
            this.textBoxColorPreview.Location = new System.Drawing.Point(203, 22);
            this.textBoxColorPreview.Name = "textBoxColorPreview";
            this.textBoxColorPreview.Size = new System.Drawing.Size(55, 20);
            this.textBoxColorPreview.TabIndex = 0;
            // 
            // textBoxColorDescription
            // 
            this.textBoxColorDescription.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) |
                 System.Windows.Forms.AnchorStyles.Right);
            this.textBoxColorDescription.Location = new System.Drawing.Point(9, 304);
            this.textBoxColorDescription.Name = "textBoxColorDescription";
            this.textBoxColorDescription.Size = new System.Drawing.Size(264, 20);
            this.textBoxColorDescription.TabIndex = 3;
            this.textBoxColorDescription.TextChanged += new System.EventHandler(this.textBoxColorDescription_TextChanged);
            // 
            // labelDesc
            // 
            this.labelDesc.AutoSize = true;
            this.labelDesc.Location = new System.Drawing.Point(6, 287);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Size = new System.Drawing.Size(129, 13);
            this.labelDesc.TabIndex = 2;
            this.labelDesc.Text = "Color Scheme Description";
            // 
            // listBoxColorElements
            // 
            this.listBoxColorElements.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) |
                 System.Windows.Forms.AnchorStyles.Right);
            this.listBoxColorElements.FormattingEnabled = true;
            this.listBoxColorElements.Items.AddRange(new object[]
                {
                    "ObstacleColorUp",
                    "ObstacleColorDown",
                    "ObstacleColorLeft",
                    "ObstacleColorRight",
                    "ObstacleDirectionColor",
                    "IntensityColorLow",
                    "IntensityColorNormal",
                    "IntensityColorHigh",
                    "IntensityColorVeryHigh",
                    "GroundColor",
                    "OutlineColor",
                    "ObstacleActivedColor",
                    "ObstacleFailedColor",
                    "ObstacleGraceColor",
                    "InterfaceBackgroundColor",
                    "InterfaceTextColor",
                    "InterfaceSpecialTextColor",
                    "InterfaceMenuBackgroundColor",
                    "HUDColor"
                });
            this.listBoxColorElements.Location = new System.Drawing.Point(3, 29);
            this.listBoxColorElements.MinimumSize = new System.Drawing.Size(280, 251);
            this.listBoxColorElements.Name = "listBoxColorElements";
            this.listBoxColorElements.Size = new System.Drawing.Size(280, 251);
            this.listBoxColorElements.TabIndex = 1;
            this.listBoxColorElements.SelectedIndexChanged += new System.EventHandler(this.listBoxColorElements_SelectedIndexChanged);
            this.listBoxColorElements.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBoxColorElements_MouseDoubleClick);
            // 
            // toolStripColor
            // 
            this.toolStripColor.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripColor.Location = new System.Drawing.Point(0, 0);
            this.toolStripColor.Name = "toolStripColor";
            this.toolStripColor.Size = new System.Drawing.Size(286, 25);
            this.toolStripColor.TabIndex = 0;
            this.toolStripColor.Text = "toolStrip3";
            // 
            // toolStripColorEditor
            // 
            this.toolStripColorEditor.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripColorEditor.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                {
                    this.toolStripLabel3,
                    this.toolStripButtonIntensityLow,
                    this.toolStripButtonIntensityNormal,
                    this.toolStripButtonIntensityHigh,
                    this.toolStripButtonIntensityVeryHigh,
                    this.toolStripSeparator12,
                    this.toolStripLabel4,
                    this.toolStripButtonHairColorUp,
                    this.toolStripButtonHairColorDown,
                    this.toolStripButtonHairColorLeft,
                    this.toolStripButtonHairColorRight,
                    this.toolStripButtonHairColorDirection
                });
            this.toolStripColorEditor.Location = new System.Drawing.Point(0, 0);
            this.toolStripColorEditor.Name = "toolStripColorEditor";
            this.toolStripColorEditor.Size = new System.Drawing.Size(1280, 25);
            this.toolStripColorEditor.TabIndex = 0;
            this.toolStripColorEditor.Text = "toolStrip4";
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(55, 22);
            this.toolStripLabel3.Text = "Intensity:";
            // 
            // toolStripButtonIntensityLow
            // 
            this.toolStripButtonIntensityLow.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonIntensityLow.Image")));
            this.toolStripButtonIntensityLow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonIntensityLow.Name = "toolStripButtonIntensityLow";
            this.toolStripButtonIntensityLow.Size = new System.Drawing.Size(49, 22);
            this.toolStripButtonIntensityLow.Text = "Low";
            this.toolStripButtonIntensityLow.Click += new System.EventHandler(this.toolStripButtonIntensityLow_Click);
            // 
            // toolStripButtonIntensityNormal
            // 
            this.toolStripButtonIntensityNormal.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonIntensityNormal.Image")));
            this.toolStripButtonIntensityNormal.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonIntensityNormal.Name = "toolStripButtonIntensityNormal";
            this.toolStripButtonIntensityNormal.Size = new System.Drawing.Size(67, 22);
            this.toolStripButtonIntensityNormal.Text = "Normal";
            this.toolStripButtonIntensityNormal.Click += new System.EventHandler(this.toolStripButtonIntensityNormal_Click);
            // 
            // toolStripButtonIntensityHigh
            // 
            this.toolStripButtonIntensityHigh.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonIntensityHigh.Image")));
            this.toolStripButtonIntensityHigh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonIntensityHigh.Name = "toolStripButtonIntensityHigh";
            this.toolStripButtonIntensityHigh.Size = new System.Drawing.Size(53, 22);
            this.toolStripButtonIntensityHigh.Text = "High";
            this.toolStripButtonIntensityHigh.Click += new System.EventHandler(this.toolStripButtonIntensityHigh_Click);
            // 
            // toolStripButtonIntensityVeryHigh
            // 
            this.toolStripButtonIntensityVeryHigh.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonIntensityVeryHigh.Image")));
            this.toolStripButtonIntensityVeryHigh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonIntensityVeryHigh.Name = "toolStripButtonIntensityVeryHigh";
            this.toolStripButtonIntensityVeryHigh.Size = new System.Drawing.Size(79, 22);
            this.toolStripButtonIntensityVeryHigh.Text = "Very High";
            this.toolStripButtonIntensityVeryHigh.Click += new System.EventHandler(this.toolStripButtonIntensityVeryHigh_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(62, 22);
            this.toolStripLabel4.Text = "Hair color:";
            // 
            // toolStripButtonHairColorUp
            // 
            this.toolStripButtonHairColorUp.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairColorUp.Image")));
            this.toolStripButtonHairColorUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairColorUp.Name = "toolStripButtonHairColorUp";
            this.toolStripButtonHairColorUp.Size = new System.Drawing.Size(42, 22);
            this.toolStripButtonHairColorUp.Text = "Up";
            this.toolStripButtonHairColorUp.Click += new System.EventHandler(this.toolStripButtonHairColorUp_Click);
            // 
            // toolStripButtonHairColorDown
            // 
            this.toolStripButtonHairColorDown.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairColorDown.Image")));
            this.toolStripButtonHairColorDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairColorDown.Name = "toolStripButtonHairColorDown";
            this.toolStripButtonHairColorDown.Size = new System.Drawing.Size(58, 22);
            this.toolStripButtonHairColorDown.Text = "Down";
            this.toolStripButtonHairColorDown.Click += new System.EventHandler(this.toolStripButtonHairColorDown_Click);
            // 
            // toolStripButtonHairColorLeft
            // 
            this.toolStripButtonHairColorLeft.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairColorLeft.Image")));
            this.toolStripButtonHairColorLeft.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairColorLeft.Name = "toolStripButtonHairColorLeft";
            this.toolStripButtonHairColorLeft.Size = new System.Drawing.Size(47, 22);
            this.toolStripButtonHairColorLeft.Text = "Left";
            this.toolStripButtonHairColorLeft.Click += new System.EventHandler(this.toolStripButtonHairColorLeft_Click);
            // 
            // toolStripButtonHairColorRight
            // 
            this.toolStripButtonHairColorRight.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairColorRight.Image")));
            this.toolStripButtonHairColorRight.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairColorRight.Name = "toolStripButtonHairColorRight";
            this.toolStripButtonHairColorRight.Size = new System.Drawing.Size(55, 22);
            this.toolStripButtonHairColorRight.Text = "Right";
            this.toolStripButtonHairColorRight.Click += new System.EventHandler(this.toolStripButtonHairColorRight_Click);
            // 
            // toolStripButtonHairColorDirection
            // 
            this.toolStripButtonHairColorDirection.Image =
                ((System.Drawing.Image) (resources.GetObject("toolStripButtonHairColorDirection.Image")));
            this.toolStripButtonHairColorDirection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonHairColorDirection.Name = "toolStripButtonHairColorDirection";
            this.toolStripButtonHairColorDirection.Size = new System.Drawing.Size(75, 22);
            this.toolStripButtonHairColorDirection.Text = "Direction";
            this.toolStripButtonHairColorDirection.Click += new System.EventHandler(this.toolStripButtonHairColorDirection_Click);
            // 
            // thumbTab
            // 
            this.thumbTab.Controls.Add(this.textBoxThumbnail);
            this.thumbTab.Location = new System.Drawing.Point(4, 22);
            this.thumbTab.Name = "thumbTab";
            this.thumbTab.Padding = new System.Windows.Forms.Padding(3);
            this.thumbTab.Size = new System.Drawing.Size(1576, 751);
            this.thumbTab.TabIndex = 3;
            this.thumbTab.Text = "Thumbnail";
            this.thumbTab.UseVisualStyleBackColor = true;
            // 
            // textBoxThumbnail
            // 
            this.textBoxThumbnail.Anchor =
                ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) |
                 System.Windows.Forms.AnchorStyles.Right);
            this.textBoxThumbnail.Location = new System.Drawing.Point(9, 7);
            this.textBoxThumbnail.Multiline = true;
            this.textBoxThumbnail.Name = "textBoxThumbnail";
            this.textBoxThumbnail.ReadOnly = true;
            this.textBoxThumbnail.Size = new System.Drawing.Size(1564, 73);
            this.textBoxThumbnail.TabIndex = 0;
            this.textBoxThumbnail.Text = "Thumbnail";
            // 
            // skinEditorViewControl
            // 
            this.skinEditorViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.skinEditorViewControl.IsInitialized = false;
            this.skinEditorViewControl.Location = new System.Drawing.Point(0, 25);
            this.skinEditorViewControl.MaximumSize = new System.Drawing.Size(1280, 720);
            this.skinEditorViewControl.Name = "skinEditorViewControl";
            this.skinEditorViewControl.Size = new System.Drawing.Size(1280, 720);
            this.skinEditorViewControl.TabIndex = 1;
            this.skinEditorViewControl.Text = "skinEditorViewControl1";
            // 
            // hairStyleEditorViewControl
            // 
            this.hairStyleEditorViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hairStyleEditorViewControl.IsInitialized = false;
            this.hairStyleEditorViewControl.Location = new System.Drawing.Point(0, 25);
            this.hairStyleEditorViewControl.MaximumSize = new System.Drawing.Size(1280, 720);
            this.hairStyleEditorViewControl.Name = "hairStyleEditorViewControl";
            this.hairStyleEditorViewControl.Size = new System.Drawing.Size(1280, 720);
            this.hairStyleEditorViewControl.TabIndex = 1;
            this.hairStyleEditorViewControl.Text = "hairStyleEditorViewControl";
            // 
            // colorPickerRect
            // 
            this.colorPickerRect.BackColor = System.Drawing.Color.Gray;
            this.colorPickerRect.Location = new System.Drawing.Point(9, 157);
            this.colorPickerRect.Margin = new System.Windows.Forms.Padding(4);
            this.colorPickerRect.Name = "colorPickerRect";
            this.colorPickerRect.Size = new System.Drawing.Size(240, 240);
            this.colorPickerRect.TabIndex = 14;
            // 
            // colorSchemeEditorViewControl
            // 
            this.colorSchemeEditorViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorSchemeEditorViewControl.IsInitialized = false;
            this.colorSchemeEditorViewControl.Location = new System.Drawing.Point(0, 25);
            this.colorSchemeEditorViewControl.MaximumSize = new System.Drawing.Size(1280, 720);
            this.colorSchemeEditorViewControl.Name = "colorSchemeEditorViewControl";
            this.colorSchemeEditorViewControl.Size = new System.Drawing.Size(1280, 720);
            this.colorSchemeEditorViewControl.TabIndex = 1;
            this.colorSchemeEditorViewControl.Text = "colorSchemeEditorViewControl1";
            // 
            // MelodyModStudio
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1584, 826);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.Name = "MelodyModStudio";
            this.Text = "Melody's Escape Mod Studio";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainerHairStyle.Panel1.ResumeLayout(false);
            this.splitContainerHairStyle.Panel1.PerformLayout();
            this.splitContainerHairStyle.Panel2.ResumeLayout(false);
            this.splitContainerHairStyle.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerHairStyle)).EndInit();
            this.splitContainerHairStyle.ResumeLayout(false);
            this.toolStripHairStyle.ResumeLayout(false);
            this.toolStripHairStyle.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.skinTab.ResumeLayout(false);
            this.splitContainerSkin.Panel1.ResumeLayout(false);
            this.splitContainerSkin.Panel1.PerformLayout();
            this.splitContainerSkin.Panel2.ResumeLayout(false);
            this.splitContainerSkin.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerSkin)).EndInit();
            this.splitContainerSkin.ResumeLayout(false);
            this.toolStripSkin.ResumeLayout(false);
            this.toolStripSkin.PerformLayout();
            this.toolStripSkinMenu.ResumeLayout(false);
            this.toolStripSkinMenu.PerformLayout();
            this.hairTab.ResumeLayout(false);
            this.colorTab.ResumeLayout(false);
            this.splitContainerColor.Panel1.ResumeLayout(false);
            this.splitContainerColor.Panel1.PerformLayout();
            this.splitContainerColor.Panel2.ResumeLayout(false);
            this.splitContainerColor.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerColor)).EndInit();
            this.splitContainerColor.ResumeLayout(false);
            this.groupBoxColor.ResumeLayout(false);
            this.groupBoxColor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarLum)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarColorBlue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarColorGreen)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarColorRed)).EndInit();
            this.toolStripColorEditor.ResumeLayout(false);
            this.toolStripColorEditor.PerformLayout();
            this.thumbTab.ResumeLayout(false);
            this.thumbTab.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Disposed by Dispose when not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonNewModProject;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveModProject;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainerHairStyle;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton toolStripButtonEditionMode;

        private GraphicsDeviceControls.HairStyleEditorViewControl hairStyleEditorViewControl;
        private System.Windows.Forms.TreeView treeViewHairStyle;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAbout;
        private System.Windows.Forms.PropertyGrid propertyGridHair;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStrip toolStripHairStyle;
        private System.Windows.Forms.ToolStripButton toolStripButtonAddLock;
        private System.Windows.Forms.ToolStripButton toolStripButtonDelLock;
        private System.Windows.Forms.ToolStripButton toolStripButtonOpenHairStyle;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton toolStripButtonSelectArea;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairStyleSelectTexture;

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage skinTab;
        private System.Windows.Forms.TabPage hairTab;
        private System.Windows.Forms.TabPage colorTab;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairPreviewRunning;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairPreviewJogging;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairPreviewWalking;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairPreviewFlying;
        private System.Windows.Forms.SplitContainer splitContainerSkin;
        private System.Windows.Forms.ToolStrip toolStripSkin;
        private System.Windows.Forms.ToolStripButton toolStripButtonSkinSelectTexture;
        private System.Windows.Forms.ToolStrip toolStripSkinMenu;
        private GraphicsDeviceControls.SkinEditorViewControl skinEditorViewControl;
        private System.Windows.Forms.SplitContainer splitContainerColor;
        /// <summary>
        /// Item order is a contract. Items 0..3 are the obstacle colors, 4 is the direction color
        /// and 5..8 are the intensity colors. Every other item is looked up as a public palette
        /// field with exactly its text as the name.
        /// </summary>
        private System.Windows.Forms.ListBox listBoxColorElements;
        private System.Windows.Forms.ToolStrip toolStripColor;
        private System.Windows.Forms.ToolStrip toolStripColorEditor;
        private GraphicsDeviceControls.ColorSchemeEditorViewControl colorSchemeEditorViewControl;
        private System.Windows.Forms.TreeView treeViewSkinParts;
        private System.Windows.Forms.ToolStripButton toolStripButtonSkinSelectRect;
        private System.Windows.Forms.ToolStripButton toolStripButtonSkinReloadTexture;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairReloadTexture;
        private System.Windows.Forms.ToolStripButton toolStripButtonSkinPlayAnimRunning;
        private System.Windows.Forms.ToolStripButton toolStripButtonSkinPlayAnimJogging;
        private System.Windows.Forms.ToolStripButton toolStripButtonSkinPlayAnimWalking;
        private System.Windows.Forms.ToolStripButton toolStripButtonSkinPlayAnimFlying;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonSkinPlayAnimList;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonHairStyleAnimList;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.ToolStripButton toolStripButtonSkinToggleHair;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripButton toolStripButtonToggleHeadphones;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripButton toolStripButtonToggleBloom;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripButton toolStripButtonIntensityLow;
        private System.Windows.Forms.ToolStripButton toolStripButtonIntensityNormal;
        private System.Windows.Forms.ToolStripButton toolStripButtonIntensityHigh;
        private System.Windows.Forms.ToolStripButton toolStripButtonIntensityVeryHigh;
        private System.Windows.Forms.TextBox textBoxColorDescription;
        private System.Windows.Forms.Label labelDesc;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripLabel toolStripLabel4;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairColorUp;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairColorDown;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairColorLeft;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairColorRight;
        private System.Windows.Forms.GroupBox groupBoxColor;
        private System.Windows.Forms.TextBox textBoxColorPreview;
        private System.Windows.Forms.Label labelColorElement;
        private System.Windows.Forms.TrackBar trackBarColorRed;
        private System.Windows.Forms.Label labelColorRed;
        private System.Windows.Forms.Label labelColorBlueValue;
        private System.Windows.Forms.Label labelColorBlue;
        private System.Windows.Forms.Label labelColorGreenValue;
        private System.Windows.Forms.Label labelColorGreen;
        private System.Windows.Forms.Label labelColorRedValue;
        private System.Windows.Forms.TrackBar trackBarColorBlue;
        private System.Windows.Forms.TrackBar trackBarColorGreen;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairColorDirection;
        /// <summary>
        /// Ranges 0..240 and is read as lightness divided by 240. For example 120 means a lightness
        /// of 0.5.
        /// </summary>
        private System.Windows.Forms.TrackBar trackBarLum;
        private System.Windows.Forms.Label labelLumValue;
        private System.Windows.Forms.Label labelLum;
        /// <summary>
        /// Sized 240x240, the same span OnColorControlPicked divides its x and y arguments by.
        /// </summary>
        private ColorPickerRect colorPickerRect;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripButton toolStripButtonHairOpacityToggle;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripButton toolStripButtonSlowMo;
        private System.Windows.Forms.ToolStripButton toolStripButtonExportCode;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        /// <summary>
        /// RefreshHairPolyCount writes the front and back segment totals here.
        /// </summary>
        private System.Windows.Forms.ToolStripLabel toolStripLabelPolygons;
        private System.Windows.Forms.ToolStripButton toolStripButtonScreenshot;
        private System.Windows.Forms.TabPage thumbTab;
        /// <summary>
        /// Read-only multiline box whose text the constructor replaces with the thumbnail
        /// instructions.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxThumbnail;

        /// <summary>
        /// Order matters here. Instance is published first, and the install-directory check runs
        /// before InitializeComponent, so on failure the message box appears before any control is
        /// built. Graphics content is not loaded here; LoadContent does that once a graphics device
        /// exists.
        /// </summary>
        public MelodyModStudio()
        {
            Instance = this;

            // Switches the engine to fixed-step updates for every scene this process drives.
            MelodyEngine.IceCore.IsUsingFixedTimeStep = true;
            AutoScroll = false;


            CheckForGameInstallDirectory();

            // LastFolder is reset to the startup path, and the AppData directory stays unknown
            // until CheckForAppDirectory runs.
            LastFolder = Application.StartupPath;
            AppDataFilesDirectory = null;

            InitializeComponent();

            // Both buttons are hidden, so their Click handlers cannot be reached from the toolbar.
            toolStripButtonExportCode.Visible = false;
            toolStripButtonScreenshot.Visible = false;

            // The instructions are built in three appends. The "\r\n" pairs are the line breaks
            // the multiline text box shows.
            textBoxThumbnail.Text =
                "To add a thumbnail to your Workshop item, you simply need to add a squared JPEG (not PNG!) image inside the folder of your mod";
            textBoxThumbnail.Text +=
                ", with the filename \"preview.jpg\".\r\nIdeally its size should be 360x360 pixels.";

            textBoxThumbnail.Text +=
                "\r\n\r\nIf you missed it during the initial submission of your mod to the Workshop, you can still add the thumbnail file in the folder, and then update your mod via the Workshop Upload interface of Melody's Escape.";
        }

        /// <summary>
        /// Combines the roaming application-data folder with LOCAL_FOLDER_NAME. If that folder is
        /// missing it shows a message and closes the form; otherwise it only logs the path.
        /// AppDataFilesDirectory keeps the combined path in both cases.
        /// </summary>
        public void CheckForAppDirectory()
        {
            string appdataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AppDataFilesDirectory = Path.Combine(appdataFolder, LOCAL_FOLDER_NAME);

            bool result = Directory.Exists(AppDataFilesDirectory);
            if (result == false)
            {
                MessageBox.Show("Melody's Escape local AppData folder not found!");
                Close();
                return;
            }

            Console.WriteLine("Local files directory \"{0}\" found.", AppDataFilesDirectory);
        }

        /// <summary>
        /// GameInstallDirectory is assigned only when GAME_INSTALL_PATH exists. On failure it stays
        /// null and the form is asked to close.
        /// </summary>
        public void CheckForGameInstallDirectory()
        {
            bool result = Directory.Exists(GAME_INSTALL_PATH);

            if (result == false)
            {
                MessageBox.Show("Melody's Escape installation directory not found!");
                Close();
                return;
            }

            GameInstallDirectory = GAME_INSTALL_PATH;
        }

        /// <summary>
        /// Zero parallax plus ignoring the camera keeps every sprite on the layer at its screen
        /// position whatever the camera does.
        /// </summary>
        private void SetFixedCameraLayer(int layer)
        {
            DrawingManager.SetLayerParallax(layer, new Vector3(0, 0, 0));
            DrawingManager.SetLayerIgnoreCamera(layer, true);
        }

        /// <summary>
        /// Resource mode uses only the bare file name as the resource key, so
        /// "/Resources/pixel.png" looks up "pixel". It re-encodes that Bitmap as PNG into memory,
        /// and file mode opens the path directly. Both results are alpha-premultiplied before being
        /// returned.
        /// </summary>
        private Texture2D LoadTextureFromStream(string filename, bool isResource = false)
        {
            Stream stream;

            if (isResource)
            {
                string name = Path.GetFileNameWithoutExtension(filename);
                System.Drawing.Bitmap resource = (System.Drawing.Bitmap) Resources.ResourceManager.GetObject(name);
                stream = new MemoryStream();
                resource.Save(stream, ImageFormat.Png);
                // Save leaves the stream at its end; without rewinding, FromStream would start
                // reading past the image data.
                stream.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                stream = File.OpenRead(filename);
            }

            Texture2D returnTexture = Texture2D.FromStream(GraphicsDevice, stream);
            DrawingManager.PreMultiplyAlphas(returnTexture);
            return returnTexture;
        }

        /// <summary>
        /// ContentManager takes asset names without an extension, relative to its root. So
        /// "Textures/sky.png" is loaded as "Textures\sky" under GameContentDirectory.
        /// </summary>
        private Texture2D LoadTextureFromXNB(string filename, bool isLocal = true)
        {
            string name = Path.GetFileNameWithoutExtension(filename);
            string directory = Path.GetDirectoryName(filename);
            return contentManager.Load<Texture2D>(Path.Combine(directory, name));
        }

        /// <summary>
        /// All three checks must pass. For example 1024x2048 passes and 2049x16 fails the size
        /// bound. A 300x200 texture passes only while CHECK_FOR_POWER_OF_2 is false, because then
        /// the two power-of-two results are forced to true.
        /// </summary>
        private bool IsValidPowerOf2Texture(Texture2D texture)
        {
            bool check1 = IsPowerOfTwo(texture.Height);
            bool check2 = IsPowerOfTwo(texture.Width);
            bool check3 = (texture.Width > 0) && (texture.Width <= MAX_TEXTURE_SIZE) && (texture.Height > 0) &&
                          (texture.Height <= MAX_TEXTURE_SIZE);

            if (!CHECK_FOR_POWER_OF_2)
                check1 = check2 = true;

            return check1 && check2 && check3;
        }

        /// <summary>
        /// x &amp; (x - 1) clears the lowest set bit, so the result is zero only when at most one
        /// bit is set. 512 &amp; 511 is 0 (true) while 384 &amp; 383 is 256 (false). Zero also
        /// returns true, which is why the size check separately demands values above zero.
        /// </summary>
        private bool IsPowerOfTwo(int x)
        {
            return ((x & (x - 1)) == 0);
        }

        /// <summary>
        /// Sets the window caption from CurrentModName, e.g. "Melody's Escape Mod Studio - [Neon]".
        /// </summary>
        private void UpdateTitle()
        {
            string title = "Melody's Escape Mod Studio - ";

            if (string.IsNullOrEmpty(CurrentModName))
            {
                title += "[Unsaved New Project]";
            }
            else
            {
                title += "[" + CurrentModName + "]";
            }

            Text = title;
        }

        /// <summary>
        /// Keeps the directory, upper-cases the first letter of the file name and lower-cases the
        /// rest, so "C:\x\HAIR.PNG" becomes "C:\x\Hair.png". The file name must be non-empty
        /// because its first character is read.
        /// </summary>
        private string GetCorrectedFileName(string fullPath)
        {
            string filename = Path.GetFileName(fullPath);
            char separator = Path.DirectorySeparatorChar;
            string returnName = Path.GetDirectoryName(fullPath) + separator + char.ToUpperInvariant(filename[0]) +
                                filename.Substring(1).ToLowerInvariant();
            return returnName;
        }

        /// <summary>
        /// Copies the Far, Middle and Front prefab sprites named after rootName into one slot,
        /// tints them black and registers them. It then builds the shared row of light-pillar
        /// effects.
        /// </summary>
        private void LoadBackgroundSprites(int index, string rootName)
        {
            BackgroundSprites[index] = new Sprite[3];
            BackgroundSprites[index][0] = TrackScene.CreateCopy<Sprite>(rootName + "Far");
            BackgroundSprites[index][1] = TrackScene.CreateCopy<Sprite>(rootName + "Middle");
            BackgroundSprites[index][2] = TrackScene.CreateCopy<Sprite>(rootName + "Front");

            for (int i = 0; i < 3; i++)
            {
                Sprite s = BackgroundSprites[index][i];
                s.Tint = Color.Black;
                s.Position = new Vector2(0, 0);
                float scale = 1.0f;

                // The far layer is drawn at 2x from y=150, the middle layer at 2.5x from y=100 and
                // the front layer at 3x from y=-80, so nearer layers are larger and higher.
                if (i == 0)
                {
                    scale = 2.0f;
                    s.PositionY = 150;
                }

                if (i == 1)
                {
                    scale = 2.5f;
                    s.PositionY = 100;
                }

                if (i == 2)
                {
                    scale = 3.0f;
                    s.PositionY = -80;
                }

                s.Scale = new Vector2(scale);
                s.Pivot = Vector2.Zero;
                // The source width is the screen width divided by the scale, rounded up, so the
                // scaled sprite still spans 1280 pixels. At 2.5x that is 512 texels, giving
                // exactly 1280; at 3x it is ceil(426.67)=427, giving 1281.
                s.SourceRectangle = new Rectangle(0, 0, (int) Math.Ceiling(1280.0f/scale), s.Material.Texture.Height);
                TrackScene.RegisterSceneItemNow(s);
            }

            bool backwards = false;
            // Twenty-seven pillars spaced 48 pixels apart from x=24 put the last one at
            // 24+48*26=1272, covering the 1280-wide view.
            BackgroundLightsEffects = new ParticleEffect[27];

            for (int i = 0; i < BackgroundLightsEffects.Length; i++)
            {
                BackgroundLightsEffects[i] = TrackScene.CreateCopy<ParticleEffect>("LightPillars");
                BackgroundLightsEffects[i].Position = new Vector2(24 + 48*i, 250);
                BackgroundLightsEffects[i].Emitter.ParticleTypes[0].Life.Values[0] = new Vector2(0f, 10f);

                // The height step zigzags: the direction flips every fourth pillar and small
                // values are raised to 2. Pillars 0..3 get 2,2,2,3, pillars 4..7 get 3,2,2,2, then
                // the pattern repeats. The maximum height factor is therefore 0.4 or 0.6.
                int h = i%4;

                if (i > 0 && h == 0)
                    backwards = !backwards;
                if (backwards)
                    h = 3 - h;

                if (h < 2)
                    h = 2;

                BackgroundLightsEffects[i].Emitter.ParticleTypes[0].Height.Values[0] = new Vector2(0f, h*0.2f);


                BackgroundLightsEffects[i].Visible = true;
                TrackScene.RegisterSceneItemNow(BackgroundLightsEffects[i]);
                BackgroundLightsEffects[i].Play();

                // Four hundred steps of 1/60 s pre-simulate about 6.7 seconds, so the pillars
                // appear already populated. Pausing with HideWhenStopped off then freezes them
                // visible.
                for (int j = 0; j < 400; j++)
                    BackgroundLightsEffects[i].Update(1.0f/60);

                BackgroundLightsEffects[i].HideWhenStopped = false;
                BackgroundLightsEffects[i].Pause();
            }
        }

        /// <summary>
        /// Tints the sky gradient with the color and blends the three background layers from black
        /// toward it. Far reaches 0.7 of the color, middle 0.55 and front 0.4, so nearer layers
        /// stay darker. Only slot 0 of BackgroundSprites is touched.
        /// </summary>
        private void SetBackgroundColor(int index, Color color)
        {
            GradientBackgroundSprite.Tint = color;
            for (int i = 0; i < 3; i++)
            {
                Sprite s = BackgroundSprites[0][i];
                s.Tint = IceMath.Lerp(Color.Black, color, 0.4f + (2 - i)*0.15f, true);
            }
        }

        /// <summary>
        /// Loads everything in dependency order. The engine's drawing and scene managers come
        /// first, then the track and interface scenes, then the template materials, character, HUD,
        /// backgrounds, renderer and obstacles. The three default data sets come last, because
        /// ApplyColorScheme and ReApplySkinMaterial tint and re-skin the entities created above.
        /// </summary>
        public void LoadContent(GraphicsDevice graphicsDevice, IServiceProvider service)
        {
            // Call content loading functions
            GraphicsDevice = graphicsDevice;
            // The content folder is built by string concatenation with a backslash, so it relies
            // on GameInstallDirectory having been set by the constructor.
            GameContentDirectory = GameInstallDirectory + "\\Content\\";
            contentManager = new ContentManager(service, GameContentDirectory);

            PixelTexture = LoadTextureFromStream("/Resources/pixel.png", true);
            CheckerTexture = LoadTextureFromStream("/Resources/checker.png", true);
            CrossTexture = LoadTextureFromStream("/Resources/cross.png", true);
            PivotTexture = LoadTextureFromStream("/Resources/pivot.png", true);

            int multisamples = 0;
            // Zero multisamples. The target is later handed to HairRenderer together with
            // PixelTexture.
            HairRendererRenderTarget = new RenderTarget2D(GraphicsDevice, 1024, 512, false,
                SurfaceFormat.Color, DepthFormat.None, multisamples, RenderTargetUsage.DiscardContents);


            /** Load Melody's Core scenes */
            DrawingManager.Intialize();
            DrawingManager.LoadContent(GraphicsDevice);
            SceneManager.InitializeEmbedded(service);
            SceneManager.LoadGlobalData(GameContentDirectory);
            SceneManager.InitializeGlobal(service, true, GameContentDirectory);

            TrackScene = SceneManager.LoadScene(GameContentDirectory + "/Scenes/Track.icescene");
            TrackScene.InitializeContent(service, GameContentDirectory);
            TrackScene.ClearColor = new Color(new Vector3(0.34f));
            SceneManager.InitializeScene(TrackScene);

            InterfaceScene = SceneManager.LoadScene(GameContentDirectory + "/Scenes/InterfaceBackground.icescene");
            InterfaceScene.InitializeContent(service, GameContentDirectory);
            SceneManager.InitializeScene(InterfaceScene);
            // The interface scene stays disabled and is not rendered while inactive. Only the
            // track scene becomes active here.
            InterfaceScene.Enabled = false;
            InterfaceScene.WillRenderNotActive = false;

            SceneManager.ActiveScene = TrackScene;


            /** Load current material resources */
            DefaultHairsMaterial = TrackScene.GetMaterial("DefaultHairsSprites");
            DefaultMelodySkinMaterial = TrackScene.GetMaterial("MelodySprites");


            /** Load Melody character and HairStyle */
            MelodyEntity = TrackScene.CreateCopy<CompositeEntity>("Melody");
            // A new Melody component is attached to a copy of the "Melody" prefab.
            // ApplyColorScheme, PlayAnim and the headphone toggle all act on this component.
            Melody = new Melody();
            MelodyEntity.AddComponent(Melody);
            MelodyEntity.Position = new Vector2(700, 200);

            TrackScene.RegisterSceneItemNow(MelodyEntity);

            // The blank hairstyle gets fresh empty lock lists on both sides, so loading it into
            // the renderer produces no locks.
            BlankHairStyleData = new HairStyleData();
            BlankHairStyleData.Texture = DefaultHairsMaterial.Texture;
            BlankHairStyleData.FrontHairStyle.HairLocks = new List<HairLockDefinition>();
            BlankHairStyleData.BackHairStyle.HairLocks = new List<HairLockDefinition>();

            /** Create a few HUD objects */
            HUDEntity = TrackScene.GetSceneItem<CompositeEntity>("Hud");
            HUDEntity.PlayAnimationID(1, 0);

            HeartsEntity = TrackScene.GetSceneItem<CompositeEntity>("Hearts");
            FPSWarningEntity = TrackScene.GetSceneItem<CompositeEntity>("LowFPSWarning");
            FPSWarningEntity.Visible = false;

            // Every sprite in the hearts entity except its root is pointed at the same material
            // area key.
            foreach (SceneItem s in HeartsEntity.SceneItemBank.Values)
            {
                if (s is Sprite && s.Name != "root")
                    ((Sprite) s).MaterialArea = "14";
            }

            ScoreMultiplierEntity = TrackScene.GetSceneItem<CompositeEntity>("ScoreMultiplier");
            TrackProgressEntity = TrackScene.GetSceneItem<CompositeEntity>("TrackProgress");
            TrackProgressEntity.Visible = false;
            StarField = TrackScene.CreateCopy<Sprite>("SmallStarfield");
            TrackScene.RegisterSceneItemNow(StarField);


            /** Background Sprites */
            SolidGroundSprite = new Sprite();
            SolidGroundSprite.Name = "SolidGround";
            SolidGroundSprite.Material = SceneManager.GetEmbeddedPixelMaterial();
            SolidGroundSprite.Layer = 6;
            SolidGroundSprite.Tint = Color.Black;
            SolidGroundSprite.Scale = new Vector2(1280, 160);
            SolidGroundSprite.Position = new Vector2(0, 720 - SolidGroundSprite.Scale.Y);
            TrackScene.RegisterSceneItemNow(SolidGroundSprite);

            GrassBorderSprite = new Sprite();
            GrassBorderSprite.Name = "GrassBorderSprite";
            GrassBorderSprite.Material = TrackScene.GetMaterial("GrassBorder");
            GrassBorderSprite.Layer = 6;
            GrassBorderSprite.BlendingType = DrawingBlendingType.SeeThrough;
            GrassBorderSprite.Tint = Color.Black;
            GrassBorderSprite.Scale = new Vector2(1);
            GrassBorderSprite.SourceRectangle = new Rectangle(0, 0, 1280, 64);
            // The grass strip sits at y=720-160-60=500 and is 64 pixels tall. It reaches y=564 and
            // overlaps the top 4 pixels of the ground band.
            GrassBorderSprite.Position = new Vector2(0, 720 - SolidGroundSprite.Scale.Y - 60);
            TrackScene.RegisterSceneItemNow(GrassBorderSprite);

            LoadBackgroundSprites(0, "CityBackground");
            // Sky gradient from the scene; SetBackgroundColor tints it with the intensity color.
            GradientBackgroundSprite = TrackScene.GetSceneItem<Sprite>("SkyGradient");

            /** HairStyleViewControl instructions */

            HairRenderer = new HairRenderer(GraphicsDevice, HairRendererRenderTarget, PixelTexture);

            // Full-view 1280x720 cross pattern at the origin on layer 2, drawn see-through and
            // tinted light gray.
            CrossPatternSprite = new Sprite();
            CrossPatternSprite.Layer = 2;
            CrossPatternSprite.Name = "CrossPatternSprite";
            CrossPatternSprite.Material = new Material("CrossPatternSpriteMat", CrossTexture, AssetScope.System);
            CrossPatternSprite.IsPivotRelative = true;
            CrossPatternSprite.Pivot = new Vector2(0, 0);
            CrossPatternSprite.IsPivotRelative = false;
            CrossPatternSprite.Position = new Vector2(0, 0);
            CrossPatternSprite.SourceRectangle = new Rectangle(0, 0, 1280, 720);
            CrossPatternSprite.BlendingType = DrawingBlendingType.SeeThrough;
            CrossPatternSprite.Visible = true;
            CrossPatternSprite.Tint = new Color(164, 164, 164);
            TrackScene.RegisterSceneItemNow(CrossPatternSprite);

            // A 1024x440 checker pattern at (20,20), also on layer 2 and tinted a dark blue-gray.
            CheckerPatternSprite = new Sprite();
            CheckerPatternSprite.Layer = 2;
            CheckerPatternSprite.Name = "CheckerPatternSprite";
            CheckerPatternSprite.Material = new Material("CheckerPatternSpriteMat", CheckerTexture, AssetScope.System);
            CheckerPatternSprite.IsPivotRelative = true;
            CheckerPatternSprite.Pivot = new Vector2(0, 0);
            CheckerPatternSprite.IsPivotRelative = false;
            CheckerPatternSprite.Position = new Vector2(20, 20);
            CheckerPatternSprite.SourceRectangle = new Rectangle(0, 0, 1024, 440);
            CheckerPatternSprite.BlendingType = DrawingBlendingType.SeeThrough;
            CheckerPatternSprite.Visible = true;
            CheckerPatternSprite.Tint = new Color(64, 64, 92);
            TrackScene.RegisterSceneItemNow(CheckerPatternSprite);

            /** Obstacle Arrows */
            for (int i = 0; i < 4; i++)
            {
                // Orbs sit 160 pixels apart at x=660, 820, 980 and 1140 on the line y=524, shrunk
                // to 0.8.
                ObstaclesOrbs[i] = TrackScene.CreateCopy<CompositeEntity>("ObstacleIntermediateNormal");
                ObstaclesOrbs[i].Scale = new Vector2(0.8f);
                ObstaclesOrbs[i].Position = new Vector2(660 + 160*i, 524);

                float angle = 0f;

                // Orb 0 keeps 0 degrees, orb 1 turns 180, orb 2 turns 270 and orb 3 turns 90. This
                // matches list items 0..3 (up, down, left, right), which tint the same indices.
                switch (i)
                {
                    case 1:
                        angle = MathHelper.ToRadians(180);
                        break;
                    case 2:
                        angle = MathHelper.ToRadians(270);
                        break;
                    case 3:
                        angle = MathHelper.ToRadians(90);
                        break;
                    default:
                        angle = 0f;
                        break;
                }

                // The angle is written into the keyframes of every animation and only onto the
                // Approach and Outline bones. The other bones keep their keyframed rotation.
                foreach (CompositeAnimation a in ObstaclesOrbs[i].Animations)
                {
                    foreach (CompositeKeyFrame k in a.KeyFrames)
                    {
                        for (int j = 0; j < k.BoneTransforms.Count; j++)
                        {
                            string reference = k.BoneTransforms[j].BoneReference;

                            if (reference == "Approach" || reference == "Outline")
                                k.BoneTransforms[j].Rotation = angle;
                        }
                    }
                }

                // Resets only the X of the Approach sprite's source rectangle and keeps its size.
                // The sprite must already have a source rectangle, since Value is read.
                Sprite spr = (Sprite) ObstaclesOrbs[i].SceneItemBank["Approach"];
                Rectangle rect = spr.SourceRectangle.Value;
                rect.X = 0;
                spr.SourceRectangle = rect;

                TrackScene.RegisterSceneItemNow(ObstaclesOrbs[i]);
            }

            ObstacleArrow = TrackScene.CreateCopy<CompositeEntity>("ObstacleArrow");
            ObstacleArrow.Position = new Vector2(100, 560);
            ObstacleArrow.Scale = new Vector2(0.85f);
            // The pillar is pushed 4 layers forward and the held-arrow bone is hidden. Every
            // keyframe below then stretches the pillar to 1.4 by 2.4.
            ObstacleArrow.SceneItemBank["Pillar"].LayerModifier = 4;
            ObstacleArrow.FindBone("HeldArrow").MasterVisibility = false;

            foreach (var animation in ObstacleArrow.Animations)
            {
                foreach (CompositeKeyFrame k in animation.KeyFrames)
                {
                    for (int j = 0; j < k.BoneTransforms.Count; j++)
                    {
                        string name = k.BoneTransforms[j].BoneReference;
                        CompositeBoneTransform bt = k.BoneTransforms[j];

                        if (name == "Pillar")
                        {
                            bt.Scale = new Vector2(1.4f, 2.4f);
                        }
                    }
                }
            }

            TrackScene.RegisterSceneItemNow(ObstacleArrow);

            /** Interface Background Sprites */
            InterfaceBackgroundSprite = InterfaceScene.GetSceneItem<Sprite>("Background");
            // Four copies of the same selectable-text prefab. ApplyColorScheme tints three with
            // InterfaceTextColor and the "special" one with InterfaceSpecialTextColor.
            InterfaceSampleTextSelected = InterfaceScene.CreateCopy<CompositeEntity>("GUISelectableText");
            InterfaceSampleTextSelected.PlayAnimationID(3, 0);
            InterfaceSampleTextRegular = InterfaceScene.CreateCopy<CompositeEntity>("GUISelectableText");
            InterfaceSampleTextRegular2 = InterfaceScene.CreateCopy<CompositeEntity>("GUISelectableText");
            InterfaceSampleTextSpecial = InterfaceScene.CreateCopy<CompositeEntity>("GUISelectableText");
            InterfaceSampleTextSpecial.PlayAnimationID(3, 0);
            InterfaceScene.RegisterSceneItemNow(InterfaceSampleTextSelected);
            InterfaceScene.RegisterSceneItemNow(InterfaceSampleTextRegular);
            InterfaceScene.RegisterSceneItemNow(InterfaceSampleTextRegular2);
            InterfaceScene.RegisterSceneItemNow(InterfaceSampleTextSpecial);


            /** Extra background layers fix */
            SetFixedCameraLayer((int) Layer.SceneBackground1);
            SetFixedCameraLayer((int) Layer.SceneBackground2);
            SetFixedCameraLayer((int) Layer.SceneBackground3);
            SetFixedCameraLayer((int) Layer.SceneBackground4);
            SetFixedCameraLayer((int) Layer.SceneBackground5);
            SetFixedCameraLayer((int) Layer.BackgroundSprites);
            SetFixedCameraLayer((int) Layer.BackgroundDarkening);
            SetFixedCameraLayer((int) Layer.PlayerHUDTower);
            SetFixedCameraLayer((int) Layer.PlayerHUDText);
            SetFixedCameraLayer((int) Layer.Interface);
            SetFixedCameraLayer((int) Layer.Interface2);
            SetFixedCameraLayer((int) Layer.Player1);
            SetFixedCameraLayer((int) Layer.Player2);
            SetFixedCameraLayer((int) Layer.Player3);
            SetFixedCameraLayer((int) Layer.Player4);
            SetFixedCameraLayer((int) Layer.Player5);

            // Both split buttons start at "Idle". Their ButtonClick parses the text as an Anim
            // name, ignoring case, so the text must stay a valid member name.
            toolStripSplitButtonHairStyleAnimList.Text = "Idle";
            toolStripSplitButtonSkinPlayAnimList.Text = "Idle";

            // Each Anim member name is added to both drop-downs, so every member can be played
            // from either tab.
            Anim[] anims = (Anim[]) Enum.GetValues(typeof (Anim));

            foreach (Anim a in anims)
            {
                toolStripSplitButtonSkinPlayAnimList.DropDownItems.Add(a.ToString());
                toolStripSplitButtonHairStyleAnimList.DropDownItems.Add(a.ToString());
            }

            // The defaults load last because they tint and re-skin the entities created above and
            // fill the tree views.
            LoadNewSkin();
            LoadNewHairStyle();
            LoadNewColorScheme();

            // Matches the 80-character cut WriteColorScheme applies to the saved description.
            textBoxColorDescription.MaxLength = 80;

            ContentLoaded = true;
        }

        void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        void toolStripMenuItemAbout_Click(object sender, EventArgs e)
        {
            AboutForm form = new AboutForm();
            form.ShowDialog();
        }

        /// <summary>
        /// Any post-processing quality other than None counts as "on". Turning it back on always
        /// selects High, whatever the earlier setting was.
        /// </summary>
        void toolStripButtonToggleBloom_Click(object sender, EventArgs e)
        {
            bool bloomEnabled = (DrawingManager.PostProcessingQuality != DrawingManager.PostProcessingQualityType.None);

            if (bloomEnabled)
            {
                DrawingManager.PostProcessingQuality = DrawingManager.PostProcessingQualityType.None;
                toolStripButtonToggleBloom.Text = "Bloom: [Off]";
            }
            else
            {
                DrawingManager.PostProcessingQuality = DrawingManager.PostProcessingQualityType.High;
                toolStripButtonToggleBloom.Text = "Bloom: [On]";
            }
        }

        /// <summary>
        /// Shows only the view control of the chosen tab. The other views get HideTab and the
        /// chosen one gets ShowTab, each only once the control reports IsInitialized. Tab 3
        /// (thumbnail) matches no case, so all three views are hidden and nothing else changes.
        /// </summary>
        public void OnNewTabSelected(int tabIndex)
        {
            skinEditorViewControl.Visible = (tabIndex == 0);
            hairStyleEditorViewControl.Visible = (tabIndex == 1);
            colorSchemeEditorViewControl.Visible = (tabIndex == 2);

            switch (tabIndex)
            {
                    // Skin Editor
                case 0:
                    if (hairStyleEditorViewControl.IsInitialized)
                        hairStyleEditorViewControl.HideTab();
                    if (colorSchemeEditorViewControl.IsInitialized)
                        colorSchemeEditorViewControl.HideTab();

                    if (skinEditorViewControl.IsInitialized)
                        skinEditorViewControl.ShowTab();

                    SceneManager.ActiveScene = TrackScene;
                    break;
                    // HairStyle Editor
                case 1:
                    if (colorSchemeEditorViewControl.IsInitialized)
                        colorSchemeEditorViewControl.HideTab();
                    if (skinEditorViewControl.IsInitialized)
                        skinEditorViewControl.HideTab();

                    if (hairStyleEditorViewControl.IsInitialized)
                        hairStyleEditorViewControl.ShowTab();

                    // Re-applies the stored editor mode so the view control matches the toolbar
                    // state after a tab switch.
                    SetHairStyleEditorMode(IsHairStyleEditorMode);
                    SceneManager.ActiveScene = TrackScene;
                    break;
                    // ColorScheme Editor
                case 2:
                    if (hairStyleEditorViewControl.IsInitialized)
                        hairStyleEditorViewControl.HideTab();
                    if (skinEditorViewControl.IsInitialized)
                        skinEditorViewControl.HideTab();

                    if (colorSchemeEditorViewControl.IsInitialized)
                        colorSchemeEditorViewControl.ShowTab();


                    // Setting SelectedIndex raises SelectedIndexChanged and so runs the handler.
                    // When an item is already selected the handler is called directly, because
                    // re-selecting the same index raises no event.
                    if (listBoxColorElements.SelectedItem == null)
                    {
                        listBoxColorElements.SelectedIndex = 0;
                    }
                    else
                    {
                        listBoxColorElements_SelectedIndexChanged(listBoxColorElements, EventArgs.Empty);
                    }

                    break;
            }
        }

        /// <summary>
        /// Shows or hides the HUD, hearts and score multiplier together.
        /// </summary>
        public void SetHUDVisible(bool state)
        {
            HUDEntity.Visible = state;
            HeartsEntity.Visible = state;
            ScoreMultiplierEntity.Visible = state;
        }

        void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnNewTabSelected(tabControl.SelectedIndex);
        }

        /// <summary>
        /// Replaces the hairstyle with the built-in default: the default hair texture, four front
        /// locks and three back locks at fixed coordinates. It clears the custom texture path and
        /// disables texture reloading. HasCustomHairStyle is cleared last, so the save dialog
        /// starts with hair unchecked.
        /// </summary>
        public void LoadNewHairStyle()
        {
            HairsTexturePath = null;
            toolStripButtonHairReloadTexture.Enabled = false;
            UpdateTitle();

            HairStyleData newHairStyle = new HairStyleData();
            newHairStyle.Name = "Default";
            newHairStyle.Texture = DefaultHairsMaterial.Texture;

            // Front hairs
            newHairStyle.FrontHairStyle.Offset = new Vector2(222, 100);
            newHairStyle.FrontHairStyle.StaticSpriteArea = new Rectangle(0, 5, 86, 80);
            newHairStyle.FrontHairStyle.HairLocks = new List<HairLockDefinition>();
            newHairStyle.FrontHairStyle.HairLocks.Add(new HairLockDefinition("Lock A", 8, 1.00f, 0, new Vector2(19, 33),
                new Rectangle(11, 94, 53, 160)));
            newHairStyle.FrontHairStyle.HairLocks.Add(new HairLockDefinition("Lock B", 8, 0.75f, 0, new Vector2(32, 16),
                new Rectangle(90, 96, 42, 156)));
            newHairStyle.FrontHairStyle.HairLocks.Add(new HairLockDefinition("Lock C", 6, 0.10f, 0, new Vector2(60, 15),
                new Rectangle(224, 192, 35, 54)));
            newHairStyle.FrontHairStyle.HairLocks.Add(new HairLockDefinition("Lock D", 8, 0.18f, 0, new Vector2(76, 16),
                new Rectangle(144, 159, 42, 90)));

            // Back Hairs
            newHairStyle.BackHairStyle.Offset = new Vector2(732, 100);
            newHairStyle.BackHairStyle.HairLocks = new List<HairLockDefinition>();
            newHairStyle.BackHairStyle.HairLocks.Add(new HairLockDefinition("Lock A", 8, 0.75f, 0, new Vector2(52, 20),
                new Rectangle(11, 94, 53, 160)));
            newHairStyle.BackHairStyle.HairLocks.Add(new HairLockDefinition("Lock B", 8, 0.70f, 0, new Vector2(65, 33),
                new Rectangle(223, 5, 42, 156)));
            newHairStyle.BackHairStyle.HairLocks.Add(new HairLockDefinition("Lock C", 8, 0.40f, 0, new Vector2(72, 21),
                new Rectangle(160, 6, 34, 119)));

            // The tree is rebuilt before the renderer load, and that rebuild writes each lock's
            // Tag back to its tree node.
            CurrentHairStyleData = newHairStyle;
            ReloadHairStyleTreeview();
            HairRenderer.LoadHairStyle(CurrentHairStyleData);
            UpdateHeadphoneDisplay();
            HasCustomHairStyle = false;
        }

        /// <summary>
        /// Counts a lock as Length-1 segments, with Length truncated to an integer. A lock of
        /// length 8 counts 7. A lock with exactly two points, or with zero impulse factor, counts
        /// as 1 whatever its length.
        /// </summary>
        private int GetVerticesCountFromHairLock(HairLock hairLock)
        {
            int t = (int) hairLock.Length - 1;

            if (hairLock.Points.Count == 2 || hairLock.ImpulseFactor == 0.0f)
                t = 1;

            return t;
        }

        /// <summary>
        /// Sums the segment counts of the renderer's front and back locks separately. The label
        /// reads e.g. "Polygons front: 25/1280 back: 18/1280".
        /// </summary>
        public void RefreshHairPolyCount()
        {
            const int numberOfPixelsOnTouchPad = 1280;
            int[] vertices = new int[2];

            foreach (HairLock hairLock in HairRenderer.HaircutFront.HairLocks)
            {
                vertices[0] += GetVerticesCountFromHairLock(hairLock);
            }

            foreach (HairLock hairLock in HairRenderer.HaircutBack.HairLocks)
            {
                vertices[1] += GetVerticesCountFromHairLock(hairLock);
            }

            toolStripLabelPolygons.Text = "Polygons front: " + vertices[0] + "/" + numberOfPixelsOnTouchPad + " back: " +
                                          vertices[1] + "/" + numberOfPixelsOnTouchPad;
        }

        /// <summary>
        /// Pushes CurrentHairStyleData into the renderer. If a lock node is selected it is
        /// reselected so the editor view follows the rebuilt lock, and then the headphone state and
        /// polygon count are refreshed.
        /// </summary>
        public void ReloadHairStyle()
        {
            HairRenderer.LoadHairStyle(CurrentHairStyleData);

            // If the selected item is a hairlock, reselect it and update the hair styel editor to update the matching hairlock shape
            if (treeViewHairStyle.SelectedNode != null && treeViewHairStyle.SelectedNode.Tag != null &&
                treeViewHairStyle.SelectedNode.Tag is HairLockDefinition)
            {
                SelectHairLockNode(treeViewHairStyle.SelectedNode);
            }

            UpdateHeadphoneDisplay();
            RefreshHairPolyCount();
        }

        /// <summary>
        /// Rebuilds the two root nodes from CurrentHairStyleData. Selection state is dropped and
        /// the delete button is disabled first, because the old nodes and their locks no longer
        /// exist in the tree. The property grid is emptied for the same reason.
        /// </summary>
        public void ReloadHairStyleTreeview()
        {
            SelectedHairStyle = null;
            SelectedHairLock = null;
            toolStripButtonDelLock.Enabled = false;

            // Mono's tree keeps a removed node as SelectedNode, so the selection is dropped first.
            treeViewHairStyle.SelectedNode = null;
            treeViewHairStyle.Nodes.Clear();

            TreeNode frontHairRootNode = new TreeNode("Front Hairs Definition");
            TreeNode backHairRootNode = new TreeNode("Back Hairs Definition");

            LoadHairStyleDefinitionNodes(frontHairRootNode, CurrentHairStyleData.FrontHairStyle);
            LoadHairStyleDefinitionNodes(backHairRootNode, CurrentHairStyleData.BackHairStyle);


            treeViewHairStyle.Nodes.Add(frontHairRootNode);
            treeViewHairStyle.Nodes.Add(backHairRootNode);

            treeViewHairStyle.ExpandAll();

            propertyGridHair.SelectedObject = null;
        }

        /// <summary>
        /// The translucency button is usable only in edit mode. Entering edit mode reselects the
        /// current lock node so the view control highlights it again.
        /// </summary>
        public void SetHairStyleEditorMode(bool enabled)
        {
            IsHairStyleEditorMode = enabled;
            toolStripButtonHairOpacityToggle.Enabled = enabled;

            hairStyleEditorViewControl.SetHairStyleEditorMode(enabled);

            if (enabled)
            {
                if (treeViewHairStyle.SelectedNode != null && treeViewHairStyle.SelectedNode.Tag != null &&
                    treeViewHairStyle.SelectedNode.Tag is HairLockDefinition)
                    SelectHairLockNode(treeViewHairStyle.SelectedNode);
            }
        }

        /// <summary>
        /// When the hair is toggled off, restores the real hairstyle in the renderer but leaves
        /// IsHairStyleToggled set.
        /// </summary>
        public void DiscardHairToggleStatus()
        {
            if (IsHairStyleToggled)
            {
                HairRenderer.LoadHairStyle(CurrentHairStyleData);
            }
        }

        /// <summary>
        /// Loads the blank hairstyle while the toggle is on and the current one otherwise.
        /// </summary>
        public void ApplyHairToogleStatus()
        {
            if (IsHairStyleToggled)
            {
                HairRenderer.LoadHairStyle(BlankHairStyleData);
            }
            else
            {
                HairRenderer.LoadHairStyle(CurrentHairStyleData);
            }
        }

        /// <summary>
        /// The label reads "Off" when HideHeadphones is true, and the same flag goes to the Melody
        /// component found through Instance.
        /// </summary>
        private void UpdateHeadphoneDisplay()
        {
            toolStripButtonToggleHeadphones.Text = "Headphones: " + (CurrentHairStyleData.HideHeadphones ? "Off" : "On");
            Instance.Melody.ApplyHeadphonesVisibility(CurrentHairStyleData.HideHeadphones);
        }

        void toolStripButtonToggleHeadphones_Click(object sender, EventArgs e)
        {
            CurrentHairStyleData.HideHeadphones = !CurrentHairStyleData.HideHeadphones;
            UpdateHeadphoneDisplay();
        }

        void toolStripButtonSkinToggleHair_Click(object sender, EventArgs e)
        {
            IsHairStyleToggled = !IsHairStyleToggled;
            ApplyHairToogleStatus();
        }

        /// <summary>
        /// Links nodes and data both ways. Each node's Tag holds its definition or lock, and each
        /// lock's Tag holds its node, which lets a rename in the property grid update the node
        /// text.
        /// </summary>
        private void LoadHairStyleDefinitionNodes(TreeNode definitionNode, HairStyleDefinition definition)
        {
            definitionNode.Tag = definition;

            for (int i = 0; i < definition.HairLocks.Count; i++)
            {
                HairLockDefinition hairLock = definition.HairLocks[i];

                // Locks with an empty name show as "Unnamed lock" in the tree.
                TreeNode hairLockNode = new TreeNode(string.IsNullOrEmpty(hairLock.Name) ? "Unnamed lock" : hairLock.Name);
                hairLockNode.Tag = definition.HairLocks[i];
                definitionNode.Nodes.Add(hairLockNode);

                hairLock.Tag = hairLockNode;
            }
        }

        /// <summary>
        /// Records the animation, updates the preset buttons of both tabs, then starts the
        /// animation on the character.
        /// </summary>
        public void PlayAnim(Anim anim)
        {
            Instance.CurrentAnim = anim;
            Instance.UpdateToolStripMenu();
            Instance.Melody.PlayAnim(anim, 0);
        }

        /// <summary>
        /// The "Flying" buttons stand for Anim.Dashing. Each preset button is disabled while its
        /// animation is the current one.
        /// </summary>
        public void UpdateToolStripMenu()
        {
            toolStripButtonHairPreviewRunning.Enabled = (CurrentAnim != Anim.Running);
            toolStripButtonHairPreviewJogging.Enabled = (CurrentAnim != Anim.Jogging);
            toolStripButtonHairPreviewWalking.Enabled = (CurrentAnim != Anim.Walking);
            toolStripButtonHairPreviewFlying.Enabled = (CurrentAnim != Anim.Dashing);

            toolStripButtonSkinPlayAnimRunning.Enabled = (CurrentAnim != Anim.Running);
            toolStripButtonSkinPlayAnimJogging.Enabled = (CurrentAnim != Anim.Jogging);
            toolStripButtonSkinPlayAnimWalking.Enabled = (CurrentAnim != Anim.Walking);
            toolStripButtonSkinPlayAnimFlying.Enabled = (CurrentAnim != Anim.Dashing);
        }

        void toolStripButtonEditionMode_Click(object sender, EventArgs e)
        {
            SetHairStyleEditorMode(true);
        }

        /// <summary>
        /// Any definition other than the back one counts as front, so an unknown tag selects the
        /// front haircut.
        /// </summary>
        private void SelectHairCutNode(TreeNode node)
        {
            bool isFront = true;
            HairStyleDefinition definition = (HairStyleDefinition) (node.Tag);

            if (definition == CurrentHairStyleData.BackHairStyle)
                isFront = false;


            hairStyleEditorViewControl.SelectHairCut(isFront);
        }

        /// <summary>
        /// The lock's index is its position among its siblings. That equals its position in the
        /// definition's list, because the tree is always rebuilt from that list in order. The node
        /// must have a parent whose Tag is a definition.
        /// </summary>
        private void SelectHairLockNode(TreeNode node)
        {
            int hairLockID = node.Parent.Nodes.IndexOf(node);
            bool isFront = true;
            HairStyleDefinition definition = (HairStyleDefinition) (node.Parent.Tag);

            if (definition == CurrentHairStyleData.BackHairStyle)
                isFront = false;

            SelectHairLock(isFront, hairLockID, (HairLockDefinition) node.Tag);
        }

        /// <summary>
        /// Records the selected side and lock, then highlights the lock by side and index in the
        /// view control.
        /// </summary>
        private void SelectHairLock(bool isFront, int hairLockID, HairLockDefinition hairLockDef)
        {
            SelectedHairStyle = isFront ? CurrentHairStyleData.FrontHairStyle : CurrentHairStyleData.BackHairStyle;
            SelectedHairLock = hairLockDef;

            hairStyleEditorViewControl.SelectLock(isFront, hairLockID);
        }

        /// <summary>
        /// Clears the selection fields and resets the view control's lock highlight colors.
        /// </summary>
        public void UnSelectHairLock()
        {
            SelectedHairStyle = null;
            SelectedHairLock = null;
            hairStyleEditorViewControl.ResetVolumeColors();
        }

        /// <summary>
        /// Redraws the property grid so values changed elsewhere show up.
        /// </summary>
        public void RefreshHairStylePropertyGrid()
        {
            propertyGridHair.Refresh();
        }

        /// <summary>
        /// Opens the area picker on the current hair texture with the lock's current area. Only OK
        /// stores the new rectangle and rebuilds the renderer; cancel leaves the lock unchanged.
        /// </summary>
        private void SelectHairLockDefinitionSpriteArea(HairLockDefinition hairLockDef)
        {
            SpriteAreaSelectionTool form = new SpriteAreaSelectionTool(CurrentHairStyleData.Texture,
                                                                       hairLockDef.SpriteArea);

            if (form.ShowDialog() == DialogResult.OK)
            {
                hairLockDef.SpriteArea = form.Rectangle;
                ReloadHairStyle();
            }
        }

        /// <summary>
        /// Same as the lock version, but edits the side's static sprite area.
        /// </summary>
        private void SelectHairStyleDefinitionSpriteArea(HairStyleDefinition hairStyleDef)
        {
            SpriteAreaSelectionTool form = new SpriteAreaSelectionTool(CurrentHairStyleData.Texture,
                hairStyleDef.StaticSpriteArea);

            if (form.ShowDialog() == DialogResult.OK)
            {
                hairStyleDef.StaticSpriteArea = form.Rectangle;
                ReloadHairStyle();
            }
        }

        /// <summary>
        /// Dispatches on the tag's type. Any other tag type is ignored.
        /// </summary>
        private void SelectHairStyleSpriteArea(object target)
        {
            if (target is HairStyleDefinition)
                SelectHairStyleDefinitionSpriteArea((HairStyleDefinition) target);
            else if (target is HairLockDefinition)
                SelectHairLockDefinitionSpriteArea((HairLockDefinition) target);
        }

        /// <summary>
        /// Double-clicking a root or lock node opens the area picker for the object in its tag.
        /// </summary>
        void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode clickedNode = e.Node;

            if (clickedNode.Tag != null)
            {
                SelectHairStyleSpriteArea(clickedNode.Tag);
            }
        }

        /// <summary>
        /// Runs after the grid has already written the new value into the selected object. A Name
        /// change updates the linked tree node, and a TotalNodes change is range-checked. Every
        /// change ends with a full renderer reload.
        /// </summary>
        void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            object grid = propertyGridHair.SelectedObject;

            if (grid is HairLockDefinition)
            {
                HairLockDefinition hairLock = (HairLockDefinition) grid;

                if (e.ChangedItem.PropertyDescriptor.Name == "Name")
                {
                    string name = (string) e.ChangedItem.Value;
                    // An empty name shows as "Unnamed Lock" in the tree; the lock's own Name is
                    // left as typed.
                    name = string.IsNullOrEmpty(name) ? "Unnamed Lock" : name;

                    if (hairLock.Tag != null && hairLock.Tag is TreeNode)
                    {
                        TreeNode hairLockNode = (TreeNode) hairLock.Tag;
                        hairLockNode.Text = name;
                    }
                }
                else if (e.ChangedItem.PropertyDescriptor.Name == "TotalNodes")
                {
                    int total = (int) e.ChangedItem.Value;

                    // Keeps the node count between 2 and 20; out-of-range input reverts to the
                    // previous value, which the renderer still holds until the reload below (Mono's
                    // grid passes the new value as OldValue).
                    if (total < 2 || total > 20)
                    {
                        // The lock's side is found by list membership. Its renderer counterpart is
                        // then taken at the same index as in the definition list.
                        bool isBack = CurrentHairStyleData.BackHairStyle.HairLocks.Contains(hairLock);
                        HairStyleDefinition definition = isBack ? CurrentHairStyleData.BackHairStyle : CurrentHairStyleData.FrontHairStyle;
                        Haircut haircut = isBack ? HairRenderer.HaircutBack : HairRenderer.HaircutFront;
                        total = haircut.HairLocks[definition.HairLocks.IndexOf(hairLock)].Nodes;
                    }

                    hairLock.TotalNodes = total;
                }
            }

            ReloadHairStyle();
        }

        /// <summary>
        /// Relies on a lock node being selected; treeView_AfterSelect enables this button only
        /// then. The tree is rebuilt before the renderer so lock indices stay aligned.
        /// </summary>
        void toolStripButtonDelLock_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewHairStyle.SelectedNode;

            if (node.Tag != null && node.Tag is HairLockDefinition)
            {
                HairLockDefinition hairLock = (HairLockDefinition) node.Tag;
                HairStyleDefinition parentHairStyle = (HairStyleDefinition) node.Parent.Tag;
                parentHairStyle.HairLocks.Remove(hairLock);
                ReloadHairStyleTreeview();
                ReloadHairStyle();
            }
        }

        /// <summary>
        /// Adds a lock to the side of the selected node, or to the front side when nothing is
        /// selected or the node has no tag. The rebuilt tree has no selection afterwards.
        /// </summary>
        void toolStripButtonAddLock_Click(object sender, EventArgs e)
        {
            bool isInFrontHairsRoot = true;
            TreeNode node = treeViewHairStyle.SelectedNode;

            if (node != null && node.Tag != null)
            {
                if (node.Tag is HairLockDefinition)
                {
                    HairStyleDefinition definition = (HairStyleDefinition) node.Parent.Tag;

                    if (definition == CurrentHairStyleData.BackHairStyle)
                        isInFrontHairsRoot = false;
                }
                else if (node.Tag is HairStyleDefinition)
                {
                    HairStyleDefinition definition = (HairStyleDefinition) node.Tag;

                    if (definition == CurrentHairStyleData.BackHairStyle)
                        isInFrontHairsRoot = false;
                }
            }

            // New locks share fixed defaults and an area of 52x158 at (5,25) on the hair texture.
            HairLockDefinition newHairLockDefinition = new HairLockDefinition("New Lock", 8, 1.0f, 0,
                new Vector2(0, 0), new Rectangle(5, 25, 52, 158));
            HairStyleDefinition hairStyleDefinition = isInFrontHairsRoot
                                                          ? CurrentHairStyleData.FrontHairStyle
                                                          : CurrentHairStyleData.BackHairStyle;
            hairStyleDefinition.HairLocks.Add(newHairLockDefinition);
            ReloadHairStyleTreeview();
            ReloadHairStyle();
        }

        /// <summary>
        /// Enabled only while the selected node has a tag, so SelectedNode is set here.
        /// </summary>
        void toolStripButtonSelectArea_Click(object sender, EventArgs e)
        {
            if (treeViewHairStyle.SelectedNode.Tag != null)
            {
                SelectHairStyleSpriteArea(treeViewHairStyle.SelectedNode.Tag);
            }
        }

        /// <summary>
        /// A lock node selects that lock. A side node clears the lock selection and selects that
        /// haircut. A node without a tag just clears the lock selection. The grid then shows
        /// whatever the tag holds, which is null for untagged nodes.
        /// </summary>
        void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            bool isRoot = e.Node.Tag == null;
            bool isNotHairLock = true;
            TreeNode selectedNode = e.Node;

            if (selectedNode.Tag != null)
            {
                if (selectedNode.Tag is HairLockDefinition)
                {
                    isNotHairLock = false;
                    SelectHairLockNode(selectedNode);
                }
                else
                {
                    UnSelectHairLock();
                    SelectHairCutNode(selectedNode);
                }
            }
            else
            {
                UnSelectHairLock();
            }

            // Delete is enabled only for lock nodes, and area selection for any node with a tag.
            toolStripButtonDelLock.Enabled = !isNotHairLock;
            toolStripButtonSelectArea.Enabled = !isRoot;
            propertyGridHair.SelectedObject = selectedNode.Tag;
        }

        void toolStripButtonNewModProject_Click(object sender, EventArgs e)
        {
            NewModProject();
        }

        void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NewModProject();
        }

        void toolStripButtonSaveModProject_Click(object sender, EventArgs e)
        {
            SaveModProjectDialog();
        }

        void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveModProjectDialog();
        }

        /// <summary>
        /// Opens the same save dialog as the plain save entries.
        /// </summary>
        void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveModProjectDialog();
        }

        /// <summary> Saves the selected parts of the mod project into the game's mod folder. </summary>
        /// <param name="modName"> Name.</param>
        /// <param name="skin"> true to skin.</param>
        /// <param name="hairStyle"> true to hair style.</param>
        /// <param name="colorScheme"> true to color scheme.</param>
        private void SaveModProject(string modName, bool skin, bool hairStyle, bool colorScheme)
        {
            // A name that is null, empty or only whitespace throws. SaveModProjectDialog catches
            // it and shows the message.
            if (String.IsNullOrWhiteSpace(modName))
                throw new System.Exception("Empty Mod Project name");

            string melodyInstallPath = GAME_INSTALL_PATH;
            // The target is <install>\Mods\<modName>, so a mod named "Neon" is written to
            // Mods\Neon. The folder is created when missing.
            string modsDir = System.IO.Path.Combine(melodyInstallPath, "Mods");
            string modDir = System.IO.Path.Combine(modsDir, modName);

            if (!Directory.Exists(modDir))
                System.IO.Directory.CreateDirectory(modDir);

            // The name is stored before the parts are written. Each writer catches and reports its
            // own errors, so the name is kept even when a part fails.
            CurrentModName = modName;

            if (skin)
            {
                WriteSkin(modDir);
            }

            if (hairStyle)
            {
                WriteHairStyle(modDir);
            }

            if (colorScheme)
            {
                WriteColorScheme(modDir);
            }
        }

        /// <summary>
        /// Pre-checks each part from its Has flag. The skin box is disabled and unchecked unless
        /// SkinTexturePath names an existing file, since WriteSkin needs that texture to copy.
        /// After a save the flags record exactly what was saved.
        /// </summary>
        private void SaveModProjectDialog()
        {
            SaveForm form = new SaveForm();
            form.ModName = CurrentModName;
            form.CheckBoxSkin.Enabled = form.CheckBoxHairStyle.Enabled = form.CheckBoxColorScheme.Enabled = true;
            form.CheckBoxSkin.Checked = HasCustomSkin;
            form.CheckBoxHairStyle.Checked = HasCustomHairStyle;
            form.CheckBoxColorScheme.Checked = HasCustomColorScheme;

            if (String.IsNullOrWhiteSpace(SkinTexturePath) || !File.Exists(SkinTexturePath))
            {
                form.CheckBoxSkin.Checked = false;
                form.CheckBoxSkin.Enabled = false;
            }

            if (form.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The typed name is trimmed before use, so " Neon " is saved as "Neon".
                    SaveModProject(form.ModName.Trim(), form.CheckBoxSkin.Checked, form.CheckBoxHairStyle.Checked,
                        form.CheckBoxColorScheme.Checked);
                    HasCustomSkin = form.CheckBoxSkin.Checked;
                    HasCustomHairStyle = form.CheckBoxHairStyle.Checked;
                    HasCustomColorScheme = form.CheckBoxColorScheme.Checked;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not save mod:\n\n\"" + ex.Message + "\"", "Save Error");
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then resets all three parts to their defaults, clears the mod
        /// name and returns to the skin tab.
        /// </summary>
        private void NewModProject()
        {
            if (MessageBox.Show("Starting a new Mod Project will reset each skin/hairstyle/color data.\nDo you confirm?",
                                "New Project", MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;

            CurrentModName = null;

            LoadNewSkin();
            LoadNewHairStyle();
            LoadNewColorScheme();

            tabControl.SelectedIndex = 0;
            UpdateTitle();
        }

        /// <summary>
        /// Lists the folders under Mods and loads the chosen one. Only files directly inside it are
        /// considered, since GetFiles is not recursive. On success the folder name becomes the mod
        /// name and title; any exception in the whole flow is reported by the outer catch.
        /// </summary>
        private void OpenModProject()
        {
            try
            {
                string melodyInstallPath = GAME_INSTALL_PATH;
                string modsDir = System.IO.Path.Combine(melodyInstallPath, "Mods");
                OpenModForm form = new OpenModForm();
                form.LoadModFolders(modsDir);

                if (form.ShowDialog() == DialogResult.OK)
                {
                    if (!String.IsNullOrWhiteSpace(form.SelectedPath))
                    {
                        string[] files = Directory.GetFiles(form.SelectedPath);

                        if (files.Length > 0 && CheckForAndLoadModFiles(form.SelectedPath, files))
                        {
                            CurrentModName = new DirectoryInfo(form.SelectedPath).Name;
                            UpdateTitle();
                        }
                        else
                        {
                            MessageBox.Show("Could not open mod project:\n\nNo suitable mod files found",
                                "Open Mod Error");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open mod loading form:\n\n\"" + ex.Message + "\"", "Open Form Error");
            }
        }

        /// <summary> Checks for and load mod files.</summary>
        /// <param name="dir"> The dir.</param>
        /// <param name="paths"> Full pathnames of the files.</param>
        /// <returns> true if it succeeds, false if it fails.</returns>
        public bool CheckForAndLoadModFiles(string dir, string[] paths)
        {
            // Slots are skin, hairstyle and palette, in that order.
            bool[] result = new[] {false, false, false};
            string[] fileNames = new string[paths.Length];

            for (int i = 0; i < paths.Length; i++)
            {
                fileNames[i] = Path.GetFileName(paths[i]);
            }

            // The folder's name becomes the name of the loaded skin material, hairstyle and
            // palette.
            string name = new DirectoryInfo(dir).Name;

            result[0] = CheckForSkinsInFolder(name, paths, fileNames);
            result[1] = CheckForHairstylesInFolder(name, paths, fileNames);
            result[2] = CheckForColorPalettesInFolder(name, paths, fileNames);

            HasCustomSkin = result[0];
            HasCustomHairStyle = result[1];
            HasCustomColorScheme = result[2];

            // When nothing is found it returns false without touching the data already loaded. The
            // three Has flags have already been cleared by then.
            if (!result[0] && !result[1] && !result[2])
            {
                tabControl.SelectedIndex = 0;
                return false;
            }

            // Picks a tab to show with the hairstyle first, then the skin, then the palette. A
            // folder with a skin and a palette opens on the skin tab; one with only a palette
            // opens on the color tab.
            tabControl.SelectedIndex = 2;

            if (result[1])
                tabControl.SelectedIndex = 1;
            else if (result[0])
                tabControl.SelectedIndex = 0;

            // Parts the folder lacks are reset to defaults, so a partial mod does not mix with the
            // parts of the previous project.
            if (!result[0])
                LoadNewSkin();
            if (!result[1])
                LoadNewHairStyle();
            if (!result[2])
                LoadNewColorScheme();

            return true;
        }

        /// <summary>
        /// Requires the skin PNG; the area XML is optional and defaults are copied without it.
        /// Textures wider or taller than 2048 are disposed and rejected with a message. A loaded
        /// skin gets a new material in the global list, becomes CurrentSkinData and is applied to
        /// the character.
        /// </summary>
        private bool CheckForSkinsInFolder(string name, string[] paths, string[] fileNames)
        {
            int? skinIndex = null;
            int? xmlIndex = null;

            for (int i = 0; i < fileNames.Length; i++)
            {
                if (fileNames[i] == SKIN_FILENAMES[0])
                {
                    skinIndex = i;
                }
                else if (fileNames[i] == SKIN_FILENAMES[1])
                {
                    xmlIndex = i;
                }
            }

            if (skinIndex.HasValue)
            {
                string texturePath = paths[skinIndex.Value];
                string xmlPath = null;

                if (xmlIndex.HasValue)
                {
                    xmlPath = paths[xmlIndex.Value];
                }

                try
                {
                    Texture2D tx;
                    using (FileStream fileStream = File.OpenRead(texturePath))
                    {
                        tx = Texture2D.FromStream(DrawingManager.GraphicsDevice, fileStream);
                    }

                    if (tx.Width > 2048 || tx.Height > 2048)
                    {
                        tx.Dispose();
                        MessageBox.Show(
                            "The texture size of Custom Skin \"" + name + "\" is higher than 2048x2048",
                            "Skin Loading Error");
                        return false;
                    }

                    DrawingManager.PreMultiplyAlphas(tx);

                    // The material is named after the folder plus MATERIAL_SUFFIX and registered
                    // globally, like the materials made by LoadSkinTexture.
                    Material skinMat = new Material(name + MATERIAL_SUFFIX, tx, AssetScope.System);
                    LoadSkinMaterialAreas(skinMat, xmlPath);
                    SceneManager.GlobalDataHolder.Materials.Add(skinMat);

                    CustomSkinData newSkinData = new CustomSkinData(name, skinMat, 0);

                    CurrentSkinData = newSkinData;

                    Console.WriteLine("Loaded Custom Skin \"{0}\" (id: {1})", name, 0);
                    SkinTexturePath = texturePath;

                    toolStripButtonSkinReloadTexture.Enabled = true;
                    ReloadSkinTreeView();
                    ReApplySkinMaterial(skinMat);

                    return true;
                }
                catch (Exception ex)
                {
                    string message = "Error while trying to open file \"" + texturePath + "\":\n\n" + ex.Message;
                    MessageBox.Show(message, "Skin Loading Error");
                    return false;
                }
            }

            return false;
        }


        /// <summary>
        /// Requires the hairstyle XML; the PNG is optional. The data starts with the default
        /// texture and switches to the PNG only when the file exists. A texture that fails size
        /// validation throws into the catch, so the method returns false and CurrentHairStyleData
        /// is left unchanged.
        /// </summary>
        private bool CheckForHairstylesInFolder(string name, string[] paths, string[] fileNames)
        {
            int? textureIndex = null;
            int? xmlIndex = null;

            for (int i = 0; i < fileNames.Length; i++)
            {
                if (fileNames[i] == HAIRSTYLE_FILENAMES[0])
                {
                    textureIndex = i;
                }
                else if (fileNames[i] == HAIRSTYLE_FILENAMES[1])
                {
                    xmlIndex = i;
                }
            }

            if (xmlIndex.HasValue)
            {
                string xmlPath = paths[xmlIndex.Value];
                string texturePath = null;

                if (textureIndex.HasValue)
                {
                    texturePath = paths[textureIndex.Value];
                }

                try
                {
                    HairStyleData data = HairStyleData.Load(xmlPath);
                    data.Name = name;
                    data.Texture = DefaultHairsMaterial.Texture;
                    HairsTexturePath = null;

                    // File.Exists returns false for a null path, so a folder without a PNG keeps
                    // the default texture.
                    if (File.Exists(texturePath))
                        LoadHairsTexture(texturePath, data);

                    CurrentHairStyleData = data;
                    ReloadHairStyleTreeview();
                    ReloadHairStyle();

                    return true;
                }
                catch (Exception ex)
                {
                    string message = "Error while trying to open file \"" + xmlPath + "\":\n\n" + ex.Message;
                    MessageBox.Show(message, "Opening Error");
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the first file named exactly like the palette file under the folder's name. A load
        /// error is reported and returns false.
        /// </summary>
        private bool CheckForColorPalettesInFolder(string name, string[] paths, string[] fileNames)
        {
            for (int i = 0; i < fileNames.Length; i++)
            {
                if (fileNames[i] == COLOR_PALETTE_FILENAME)
                {
                    try
                    {
                        CustomColorPaletteData newData = ColorPaletteManager.LoadColorPalette(name, paths[i], 0);
                        CurrentColorPaletteData = newData;
                        ApplyColorScheme();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        string message = "Error while trying to open file \"" + fileNames[i] + "\":\n\n" + ex.Message;
                        MessageBox.Show(message, "Opening Error");
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the area XML when the path names an existing file; a null path counts as missing.
        /// Otherwise it clears the material's areas and copies every area of the default skin
        /// material under the same keys.
        /// </summary>
        private void LoadSkinMaterialAreas(Material material, string xmlFilePath)
        {
            if (File.Exists(xmlFilePath))
            {
                material.LoadAreasDefinition(xmlFilePath);
            }
            else
            {
                material.Areas.Clear();

                foreach (string key in DefaultMelodySkinMaterial.Areas.Keys)
                {
                    material.Areas.Add(key, DefaultMelodySkinMaterial.Areas[key]);
                }
            }
        }

        void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenModProject();
        }

        void toolStripButtonOpenHairStyle_Click(object sender, EventArgs e)
        {
            OpenModProject();
        }

        /// <summary>
        /// Copies the skin PNG into the mod folder unless it already lives there, because copying a
        /// file onto itself would fail. It then writes the area definitions as XML text in UTF-16.
        /// Errors are shown in a message box and not rethrown.
        /// </summary>
        private void WriteSkin(string modPath)
        {
            try
            {
                string textureFilePath = System.IO.Path.Combine(modPath, SKIN_FILENAMES[0]);

                if (string.Compare(textureFilePath, SkinTexturePath) != 0)
                    System.IO.File.Copy(SkinTexturePath, textureFilePath, true);

                if (IsCustomSkinDefinition)
                {                    
                    string xmlFilePath = System.IO.Path.Combine(modPath, SKIN_FILENAMES[1]);
                    string xmlContent = "<Areas>";

                    foreach (string key in CurrentSkinData.Material.Areas.Keys)
                    {
                        MaterialAreaDefinition def = CurrentSkinData.Material.Areas[key];
                        // Each area becomes one line such as <Area Key="Head" X="0" Y="0" W="64"
                        // H="64" PX="32" PY="32" />. Pivot.Value is read, so an area without a
                        // pivot throws into the catch.
                        xmlContent += Environment.NewLine + "  <Area Key=\"" + key + "\" ";
                        xmlContent += "X=\"" + def.Rectangle.X + "\" ";
                        xmlContent += "Y=\"" + def.Rectangle.Y + "\" ";
                        xmlContent += "W=\"" + def.Rectangle.Width + "\" ";
                        xmlContent += "H=\"" + def.Rectangle.Height + "\" ";
                        xmlContent += "PX=\"" + def.Pivot.Value.X + "\" ";
                        xmlContent += "PY=\"" + def.Pivot.Value.Y + "\" ";
                        xmlContent += "/>";
                    }

                    xmlContent += Environment.NewLine + "</Areas>";

                    File.WriteAllText(xmlFilePath, xmlContent, Encoding.Unicode);
                }
            }
            catch (Exception ex)
            {
                string message = "Error while trying to save skin: \n\n" + ex.Message;
                MessageBox.Show(message, "Skin Saving Error");
            }
        }

        /// <summary>
        /// Always writes the hairstyle XML. The texture is copied only when a custom hair PNG
        /// exists and is not already the target file.
        /// </summary>
        private void WriteHairStyle(string modPath)
        {
            try
            {
                string xmlFilePath = System.IO.Path.Combine(modPath, HAIRSTYLE_FILENAMES[1]);
                CurrentHairStyleData.Save(xmlFilePath);

                if (!String.IsNullOrEmpty(HairsTexturePath) && File.Exists(HairsTexturePath))
                {
                    string textureFilePath = System.IO.Path.Combine(modPath, HAIRSTYLE_FILENAMES[0]);

                    if (String.Compare(textureFilePath, HairsTexturePath) != 0)
                        System.IO.File.Copy(HairsTexturePath, textureFilePath, true);
                }
            }
            catch (Exception ex)
            {
                string message = "Error while trying to save hair style: \n\n" + ex.Message;
                MessageBox.Show(message, "Hair Style Saving Error");
            }
        }

        /// <summary>
        /// Writes one "Name = R,G,B" line per palette entry, then a "Desc = " line and the
        /// direction color last. The file is saved in UTF-16. The description is trimmed and cut to
        /// 80 characters, matching the text box limit.
        /// </summary>
        private void WriteColorScheme(string modPath)
        {
            try
            {
                string palFilePath = System.IO.Path.Combine(modPath, COLOR_PALETTE_FILENAME);

                string fileContent = GetColorElementText("ObstacleColorUp", CurrentColorPaletteData.ObstacleColors[0]);
                fileContent += Environment.NewLine + GetColorElementText("ObstacleColorDown",
                    CurrentColorPaletteData.ObstacleColors[1]);
                fileContent += Environment.NewLine + GetColorElementText("ObstacleColorLeft",
                    CurrentColorPaletteData.ObstacleColors[2]);
                fileContent += Environment.NewLine + GetColorElementText("ObstacleColorRight",
                    CurrentColorPaletteData.ObstacleColors[3]);
                fileContent += Environment.NewLine + GetColorElementText("IntensityColorLow",
                    CurrentColorPaletteData.IntensityColors[0]);
                fileContent += Environment.NewLine + GetColorElementText("IntensityColorNormal",
                    CurrentColorPaletteData.IntensityColors[1]);
                fileContent += Environment.NewLine + GetColorElementText("IntensityColorHigh",
                    CurrentColorPaletteData.IntensityColors[2]);
                fileContent += Environment.NewLine + GetColorElementText("IntensityColorVeryHigh",
                    CurrentColorPaletteData.IntensityColors[3]);
                fileContent += Environment.NewLine + GetColorElementText("GroundColor",
                    CurrentColorPaletteData.GroundColor);
                fileContent += Environment.NewLine + GetColorElementText("OutlineColor",
                    CurrentColorPaletteData.OutlineColor);
                fileContent += Environment.NewLine + GetColorElementText("ObstacleActivatedColor",
                    CurrentColorPaletteData.ObstacleActivedColor);
                fileContent += Environment.NewLine + GetColorElementText("ObstacleFailedColor",
                    CurrentColorPaletteData.ObstacleFailedColor);
                fileContent += Environment.NewLine + GetColorElementText("ObstacleGraceColor",
                    CurrentColorPaletteData.ObstacleGraceColor);
                fileContent += Environment.NewLine + GetColorElementText("InterfaceBackgroundColor",
                    CurrentColorPaletteData.InterfaceBackgroundColor);
                fileContent += Environment.NewLine + GetColorElementText("InterfaceTextColor",
                    CurrentColorPaletteData.InterfaceTextColor);
                fileContent += Environment.NewLine + GetColorElementText("InterfaceSecondaryTextColor",
                    CurrentColorPaletteData.InterfaceSpecialTextColor);
                fileContent += Environment.NewLine + GetColorElementText("InterfaceMenuBackgroundColor",
                    CurrentColorPaletteData.InterfaceMenuBackgroundColor);
                fileContent += Environment.NewLine + GetColorElementText("HUDColor", CurrentColorPaletteData.HUDColor);

                string desc = CurrentColorPaletteData.Description.Trim();

                if (desc.Length > 80)
                    desc = desc.Substring(0, 80);

                fileContent += Environment.NewLine + "Desc = " + desc;
                fileContent += Environment.NewLine + GetColorElementText("ObstacleDirectionColor",
                    CurrentColorPaletteData.ObstacleDirectionColor);

                File.WriteAllText(palFilePath, fileContent, Encoding.Unicode);
            }
            catch (Exception ex)
            {
                string message = "Error while trying to save color scheme: \n\n" + ex.Message;
                MessageBox.Show(message, "Color Scheme Saving Error");
            }
        }


        /// <summary>
        /// Writes only the RGB channels and drops alpha. Color(105,192,255) named ObstacleColorUp
        /// gives "ObstacleColorUp = 105,192,255".
        /// </summary>
        private string GetColorElementText(string name, Color color)
        {
            return name + " = " + color.R + "," + color.G + "," + color.B;
        }

        /// <summary>
        /// LastFolder is updated before the load, so the next dialog opens in that folder even when
        /// loading fails. Errors from LoadHairsTexture, including a rejected size, are shown
        /// instead of thrown.
        /// </summary>
        private void SelectCustomTexture()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "HairStyle Texture (*.png)|*.png|All files (*.*)|*.*";
            ofd.InitialDirectory = LastFolder;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    LastFolder = Path.GetDirectoryName(ofd.FileName);
                    LoadHairsTexture(ofd.FileName, CurrentHairStyleData);
                    ReloadHairStyle();
                }
                catch (Exception ex)
                {
                    string message = "Error while trying to open file \"" + ofd.FileName + "\":\n\n" + ex.Message;
                    MessageBox.Show(message, "Opening Error");
                }
            }
        }

        void toolStripButtonSelectTexture_Click(object sender, EventArgs e)
        {
            SelectCustomTexture();
        }

        /// <summary>
        /// Reads the file, rejects and disposes a texture outside the size rules by throwing, and
        /// premultiplies alpha. It then installs the texture on the given hairstyle. It also
        /// records the path, enables reload and marks the hairstyle as custom, so callers must
        /// catch the exception.
        /// </summary>
        private void LoadHairsTexture(string filePath, HairStyleData hairStyleData, Material currentMaterial = null)
        {
            string name = Path.GetFileNameWithoutExtension(filePath).ToLowerInvariant();
            name = char.ToUpperInvariant(name[0]) + (name.Substring(1));

            Texture2D texture;
            using (FileStream fs = File.OpenRead(filePath))
            {
                texture = Texture2D.FromStream(DrawingManager.GraphicsDevice, fs);
            }

            if (!IsValidPowerOf2Texture(texture))
            {
                texture.Dispose();
                throw new Exception("Invalid texture size (" + texture.Width + "x" + texture.Height + "). The texture size " + ((CHECK_FOR_POWER_OF_2) ? "needs to be a power of 2 and " : "") + "cannot be larger than " + MAX_TEXTURE_SIZE + " pixels.");
            }

            DrawingManager.PreMultiplyAlphas(texture);

            hairStyleData.Texture = texture;
            HairsTexturePath = filePath;

            toolStripButtonHairReloadTexture.Enabled = true;
            HasCustomHairStyle = true;
        }

        /// <summary>
        /// Reads the same path again so changes made to the PNG in another program appear. Failures
        /// are reported in a message box.
        /// </summary>
        private void ReloadHairTexture()
        {
            try
            {
                LoadHairsTexture(HairsTexturePath, CurrentHairStyleData);
                ReloadHairStyle();
            }
            catch (Exception ex)
            {
                string message = "Error while trying to open file \"" + HairsTexturePath + "\":\n\n" + ex.Message;
                MessageBox.Show(message, "Opening Error");
            }
        }

        void toolStripButtonHairReloadTexture_Click(object sender, EventArgs e)
        {
            ReloadHairTexture();
        }

        void toolStripButtonHairOpacityToggle_Click(object sender, EventArgs e)
        {
            hairStyleEditorViewControl.ToggleTranslucency();
        }

        /// <summary>
        /// Each preview button starts its animation and then leaves lock editing for the animated
        /// preview.
        /// </summary>
        void toolStripButtonHairPreviewRunning_Click(object sender, EventArgs e)
        {
            PlayAnim(Anim.Running);
            SetHairStyleEditorMode(false);
        }

        void toolStripButtonHairPreviewJogging_Click(object sender, EventArgs e)
        {
            PlayAnim(Anim.Jogging);
            SetHairStyleEditorMode(false);
        }

        void toolStripButtonHairPreviewWalking_Click(object sender, EventArgs e)
        {
            PlayAnim(Anim.Walking);
            SetHairStyleEditorMode(false);
        }

        void toolStripButtonHairPreviewFlying_Click(object sender, EventArgs e)
        {
            PlayAnim(Anim.Dashing);
            SetHairStyleEditorMode(false);
        }

        /// <summary>
        /// The split button's text is parsed as an Anim name, ignoring case. The drop-down handler
        /// below also stores the picked name as that text so the button repeats it.
        /// </summary>
        void toolStripSplitButtonHairStyleAnimList_ButtonClick(object sender, EventArgs e)
        {
            SetHairStyleEditorMode(false);
            string animName = toolStripSplitButtonHairStyleAnimList.Text;
            Anim anim = (Anim) Enum.Parse(typeof (Anim), animName, true);

            PlayAnim(anim);
        }

        void toolStripSplitButtonHairStyleAnimList_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            SetHairStyleEditorMode(false);

            string animName = e.ClickedItem.Text;
            Anim anim = (Anim) Enum.Parse(typeof (Anim), animName, true);

            PlayAnim(anim);
            toolStripSplitButtonHairStyleAnimList.Text = animName;
        }

        /// <summary> Loads a new skin. </summary>
        public void LoadNewSkin()
        {
            // Resets the skin to a "Default" material over the default texture, with every area
            // copied from the template material. The new material is added to the global material
            // list. The tree and character are then refreshed, and the skin is marked as not
            // custom.
            SkinTexturePath = null;
            toolStripButtonSkinReloadTexture.Enabled = false;
            UpdateTitle();

            // Copy the Melody material
            Material oldMelodyMaterial = DefaultMelodySkinMaterial;
            Material newMelodyMaterial = new Material("Default", oldMelodyMaterial.Texture, AssetScope.System);
            newMelodyMaterial.Areas.Clear();


            foreach (string key in DefaultMelodySkinMaterial.Areas.Keys)
            {
                newMelodyMaterial.Areas.Add(key, DefaultMelodySkinMaterial.Areas[key]);
            }

            SceneManager.GlobalDataHolder.Materials.Add(newMelodyMaterial);

            CustomSkinData newSkinData = new CustomSkinData("Default", newMelodyMaterial, 0);
            CurrentSkinData = newSkinData;

            ReloadSkinTreeView();
            ReApplySkinMaterial(newMelodyMaterial);
            HasCustomSkin = false;
        }

        /// <summary> Reload skin tree view. </summary>
        public void ReloadSkinTreeView()
        {
            treeViewSkinParts.Nodes[0].Nodes.Clear();

            foreach (string key in CurrentSkinData.Material.Areas.Keys)
            {
                TreeNode node = new TreeNode(key);
                node.Tag = key;
                treeViewSkinParts.Nodes[0].Nodes.Add(node);
            }

            treeViewSkinParts.ExpandAll();
        }

        /// <summary> Reapplies the sprite skin material. </summary>
        /// 
        /// <param name="material"> The material. </param>
        public void ReApplySkinMaterial(Material material)
        {
            hairStyleEditorViewControl.SetupHeadSprite();

            foreach (SceneItem item in MelodyEntity.SceneItemBank.Values)
            {
                if (item is Sprite)
                {
                    Sprite spr = item as Sprite;
                    string key = spr.MaterialArea;

                    if (!string.IsNullOrEmpty(key))
                    {
                        spr.Material = material;
                        spr.ApplyMaterialArea(spr.MaterialArea);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the area picker on the skin texture with the area's rectangle and its pivot, using
        /// zero when there is none. On OK the edited definition is stored back under the same key.
        /// Only character sprites using that key reapply it, and the head sprite is rebuilt.
        /// </summary>
        private void SelectSkinRectArea(string part)
        {
            Rectangle rect = CurrentSkinData.Material.Areas[part].Rectangle;
            Vector2? pivot = CurrentSkinData.Material.Areas[part].Pivot;

            if (!pivot.HasValue)
                pivot = Vector2.Zero;

            SpriteAreaSelectionTool form = new SpriteAreaSelectionTool(CurrentSkinData.Material.Texture, rect, pivot);

            if (form.ShowDialog() == DialogResult.OK)
            {
                MaterialAreaDefinition def = CurrentSkinData.Material.Areas[part];
                def.Rectangle = form.Rectangle;
                // The picker must return a pivot point when it closes with OK, since Value is
                // read.
                def.Pivot = new Vector2(form.PivotPoint.Value.X, form.PivotPoint.Value.Y);
                CurrentSkinData.Material.Areas[part] = def;

                // Auto-update Melody skin if area key exists
                foreach (SceneItem item in MelodyEntity.SceneItemBank.Values)
                {
                    if (item is Sprite)
                    {
                        Sprite spr = item as Sprite;

                        if (spr.MaterialArea == part)
                        {
                            spr.ApplyMaterialArea(spr.MaterialArea);
                        }
                    }
                }

                hairStyleEditorViewControl.SetupHeadSprite();
            }
        }

        void treeViewSkinParts_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode clickedNode = e.Node;

            if (clickedNode.Tag != null && clickedNode.Tag is string)
            {
                string part = (string) clickedNode.Tag;
                SelectSkinRectArea(part);
            }
        }

        void toolStripButtonSkinSelectRect_Click(object sender, EventArgs e)
        {
            if (treeViewSkinParts.SelectedNode != null && treeViewSkinParts.SelectedNode.Tag is string)
            {
                SelectSkinRectArea((string) treeViewSkinParts.SelectedNode.Tag);
            }
        }

        void toolStripButtonSkinSelectTexture_Click(object sender, EventArgs e)
        {
            SelectCustomSkinTexture();
        }

        /// <summary>
        /// Area nodes carry their key as a string Tag, and the root carries none, so only area
        /// nodes enable the area button.
        /// </summary>
        void treeViewSkinParts_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode selectedNode = e.Node;

            if (selectedNode.Tag != null && selectedNode.Tag is string)
            {
                toolStripButtonSkinSelectRect.Enabled = true;
            }
            else
            {
                toolStripButtonSkinSelectRect.Enabled = false;
            }
        }

        /// <summary>
        /// Passes no material, so LoadSkinTexture creates a new one. Errors are shown instead of
        /// thrown.
        /// </summary>
        private void SelectCustomSkinTexture()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Character Skin Texture (*.png)|*.png|All files (*.*)|*.*";
            ofd.InitialDirectory = LastFolder;

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    LastFolder = Path.GetDirectoryName(ofd.FileName);
                    LoadSkinTexture(ofd.FileName, CurrentSkinData, null);
                }
                catch (Exception ex)
                {
                    string message = "Error while trying to open file \"" + ofd.FileName + "\":\n\n" + ex.Message;
                    MessageBox.Show(message, "Opening Error");
                }
            }
        }

        /// <summary>
        /// Validates and premultiplies the texture like LoadHairsTexture. With no material it
        /// builds a new one whose areas are copied from the default template, so area edits made on
        /// the old material are not carried over. With a material it only swaps the texture and
        /// keeps that material's areas. Either way the material is applied and the skin is marked
        /// custom.
        /// </summary>
        private void LoadSkinTexture(string filePath, CustomSkinData skinData, Material currentMaterial)
        {
            string materialname = Path.GetFileNameWithoutExtension(filePath).ToLowerInvariant();
            materialname = char.ToUpperInvariant(materialname[0]) + (materialname.Substring(1));

            Texture2D texture;
            using (FileStream fs = File.OpenRead(filePath))
            {
                texture = Texture2D.FromStream(DrawingManager.GraphicsDevice, fs);
            }

            if (!IsValidPowerOf2Texture(texture))
            {
                texture.Dispose();
                throw new Exception("Invalid texture size (" + texture.Width + "x" + texture.Height + "). The texture size " + ((CHECK_FOR_POWER_OF_2) ? "needs to be a power of 2 and " : "") + "cannot be larger than " + MAX_TEXTURE_SIZE + " pixels.");
            }

            DrawingManager.PreMultiplyAlphas(texture);

            Material mtl = currentMaterial;

            if (currentMaterial == null)
            {
                mtl = new Material(materialname + MATERIAL_SUFFIX, texture, AssetScope.System);
                mtl.Areas.Clear();

                foreach (string key in DefaultMelodySkinMaterial.Areas.Keys)
                {
                    mtl.Areas.Add(key, DefaultMelodySkinMaterial.Areas[key]);
                }

                SceneManager.GlobalDataHolder.Materials.Add(mtl);
            }
            else
            {
                mtl.Texture = texture;
            }

            skinData.Material = mtl;
            ReApplySkinMaterial(mtl);

            SkinTexturePath = filePath;
            toolStripButtonSkinReloadTexture.Enabled = true;
            HasCustomSkin = true;
        }

        /// <summary>
        /// Reuses the current material, so edited areas survive a texture reload. Exceptions from
        /// LoadSkinTexture reach the caller.
        /// </summary>
        private void ReloadSkinTexture()
        {
            LoadSkinTexture(SkinTexturePath, CurrentSkinData, CurrentSkinData.Material);
        }

        void toolStripButtonSkinReloadTexture_Click(object sender, EventArgs e)
        {
            ReloadSkinTexture();
        }

        /// <summary>
        /// The skin tab's preset buttons only play the animation; unlike the hair tab they do not
        /// change the editor mode.
        /// </summary>
        void toolStripButtonSkinPlayAnimRunning_Click(object sender, EventArgs e)
        {
            PlayAnim(Anim.Running);
        }

        void toolStripButtonSkinPlayAnimJogging_Click(object sender, EventArgs e)
        {
            PlayAnim(Anim.Jogging);
        }

        void toolStripButtonSkinPlayAnimWalking_Click(object sender, EventArgs e)
        {
            PlayAnim(Anim.Walking);
        }

        void toolStripButtonSkinPlayAnimFlying_Click(object sender, EventArgs e)
        {
            PlayAnim(Anim.Dashing);
        }

        void toolStripSplitButtonSkinPlayAnimList_ButtonClick(object sender, EventArgs e)
        {
            string animName = toolStripSplitButtonSkinPlayAnimList.Text;
            Anim anim = (Anim) Enum.Parse(typeof (Anim), animName, true);

            PlayAnim(anim);
        }

        void toolStripSplitButtonSkinPlayAnimList_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            string animName = e.ClickedItem.Text;
            Anim anim = (Anim) Enum.Parse(typeof (Anim), animName, true);

            PlayAnim(anim);
            toolStripSplitButtonSkinPlayAnimList.Text = animName;
        }

        /// <summary>
        /// Starts a fresh default palette with id 0 and a placeholder description, applies it to
        /// the scenes and marks the scheme as not custom.
        /// </summary>
        public void LoadNewColorScheme()
        {
            UpdateTitle();


            CustomColorPaletteData newData = new CustomColorPaletteData("Default", 0);
            newData.Description = "New color theme";

            CurrentColorPaletteData = newData;
            ApplyColorScheme();
            HasCustomColorScheme = false;
        }

        /// <summary>
        /// Tints every sprite and text item in the entity's item bank with one color; other item
        /// types are left alone.
        /// </summary>
        private void ColorizeEntity(CompositeEntity entity, Color color)
        {
            foreach (SceneItem item in entity.SceneItemBank.Values)
            {
                if (item is Sprite)
                    ((Sprite) item).Tint = color;
                else if (item is TextItem)
                    ((TextItem) item).Tint = color;
            }
        }

        // Applies the color and background scheme of the center decoration and obstacles
        public void ApplyColorScheme()
        {
            // The background takes the intensity color at CurrentIntensity. For example intensity
            // 2 uses IntensityColors[2] for the sky and the three layers.
            SetBackgroundColor(CurrentIntensity, CurrentColorPaletteData.IntensityColors[CurrentIntensity]);

            for (int i = 0; i < 4; i++)
            {
                Color c = CurrentColorPaletteData.ObstacleColors[i];

                // The hair follows the orb whose index equals CurrentHairColor and is tinted with
                // the same color as that orb.
                if (i == CurrentHairColor)
                {
                    HairColor = c;
                    Melody.SetCharacterColor(c);
                    hairStyleEditorViewControl.SetHairColor(c);
                }

                ((Sprite) (ObstaclesOrbs[i].SceneItemBank["Orb"])).Tint = c;
                ((Sprite) (ObstaclesOrbs[i].SceneItemBank["Approach"])).Tint = c;
                ((Sprite) (ObstaclesOrbs[i].SceneItemBank["Outline"])).Tint = CurrentColorPaletteData.OutlineColor;
                ((Sprite) (ObstaclesOrbs[i].SceneItemBank["OrbActivated"])).Tint = c;
            }

            Color d = CurrentColorPaletteData.ObstacleDirectionColor;

            // Value 4 makes the hair follow the direction color instead of an orb color.
            if (CurrentHairColor == 4)
            {
                HairColor = d;
                Melody.SetCharacterColor(d);
                hairStyleEditorViewControl.SetHairColor(d);
            }

            ((Sprite) (ObstacleArrow.SceneItemBank["Arrow"])).Tint = d;
            ((Sprite) (ObstacleArrow.SceneItemBank["Pillar"])).Tint = d;

            Color h = CurrentColorPaletteData.HUDColor;
            ColorizeEntity(HUDEntity, h);
            ColorizeEntity(ScoreMultiplierEntity, h);
            ColorizeEntity(HeartsEntity, CurrentColorPaletteData.InterfaceSpecialTextColor);

            // Setting the text raises TextChanged, which writes the trimmed text back into
            // Description.
            textBoxColorDescription.Text = CurrentColorPaletteData.Description;

            SolidGroundSprite.Tint = CurrentColorPaletteData.GroundColor;
            GrassBorderSprite.Tint = CurrentColorPaletteData.GroundColor;
            InterfaceBackgroundSprite.Tint = CurrentColorPaletteData.InterfaceBackgroundColor;
            ((TextItem) (InterfaceSampleTextSelected.SceneItemBank["text"])).Tint =
                CurrentColorPaletteData.InterfaceTextColor;
            ((TextItem) (InterfaceSampleTextRegular.SceneItemBank["text"])).Tint =
                CurrentColorPaletteData.InterfaceTextColor;
            ((TextItem) (InterfaceSampleTextRegular2.SceneItemBank["text"])).Tint =
                CurrentColorPaletteData.InterfaceTextColor;
            ((TextItem) (InterfaceSampleTextSpecial.SceneItemBank["text"])).Tint =
                CurrentColorPaletteData.InterfaceSpecialTextColor;

            UpdateColorSchemeToolStrip();
        }

        /// <summary>
        /// Disables the intensity and hair-color buttons that match the current selection, so each
        /// row has exactly one disabled button.
        /// </summary>
        public void UpdateColorSchemeToolStrip()
        {
            toolStripButtonIntensityLow.Enabled = (CurrentIntensity != 0);
            toolStripButtonIntensityNormal.Enabled = (CurrentIntensity != 1);
            toolStripButtonIntensityHigh.Enabled = (CurrentIntensity != 2);
            toolStripButtonIntensityVeryHigh.Enabled = (CurrentIntensity != 3);

            toolStripButtonHairColorUp.Enabled = (CurrentHairColor != 0);
            toolStripButtonHairColorDown.Enabled = (CurrentHairColor != 1);
            toolStripButtonHairColorLeft.Enabled = (CurrentHairColor != 2);
            toolStripButtonHairColorRight.Enabled = (CurrentHairColor != 3);
            toolStripButtonHairColorDirection.Enabled = (CurrentHairColor != 4);
        }

        /// <summary>
        /// Writes the color into the palette by list index. Indices 0..3 go to ObstacleColors, and
        /// 5..8 go to IntensityColors[index-5], so 7 writes IntensityColors[2]. Index 4 and
        /// everything from 9 up are set through the public field named exactly like the list item,
        /// such as "ObstacleDirectionColor". The change is then applied and the sliders refreshed.
        /// </summary>
        private void ApplyNewColor(int index, string name, Color newColor)
        {
            if (index < 4)
            {
                CurrentColorPaletteData.ObstacleColors[index] = newColor;
            }
            else if (index > 4 && index < 9)
            {
                CurrentColorPaletteData.IntensityColors[index - 5] = newColor;
            }
            else
            {
                FieldInfo info = CurrentColorPaletteData.GetType().GetField(name);
                info.SetValue(CurrentColorPaletteData, newColor);
            }

            ApplyColorScheme();
            RefreshColorBoxProperties();
            HasCustomColorScheme = true;
        }

        /// <summary>
        /// Uses System.Drawing's HSL view of the color. Hue comes in degrees and is scaled to 0..1
        /// for the picker, while saturation and brightness are already 0..1. The brightness becomes
        /// the lightness used by later picks.
        /// </summary>
        private void SetLumControlColor(Color color)
        {
            LumControlColor = color;
            System.Drawing.Color c = System.Drawing.Color.FromArgb(color.R, color.G, color.B);
            ControlLum = c.GetBrightness();
            colorPickerRect.SetHue(c.GetHue()/360.0);
            colorPickerRect.SetSat(c.GetSaturation());
            colorPickerRect.Invalidate();
        }

        /// <summary>
        /// Does nothing without a selection. Otherwise it copies the selected color into the
        /// preview box, the RGB bars and their labels. Reading the color through GetColorFromID
        /// also updates CurrentHairColor or CurrentIntensity.
        /// </summary>
        private void RefreshColorBoxProperties()
        {
            if (listBoxColorElements.SelectedIndex < 0 || listBoxColorElements.SelectedItem == null)
                return;

            int index = listBoxColorElements.SelectedIndex;
            string name = listBoxColorElements.SelectedItem.ToString();
            Color curColor = GetColorFromID(index, name);

            // Write current color box values
            textBoxColorPreview.BackColor = System.Drawing.Color.FromArgb(curColor.R, curColor.G, curColor.B);
            trackBarColorRed.Value = curColor.R;
            trackBarColorGreen.Value = curColor.G;
            trackBarColorBlue.Value = curColor.B;

            // Brightness is (max+min)/2 of the channels. For (105,192,255) that is
            // (1+0.412)/2=0.706, which times 240 rounds to 169.
            trackBarLum.Value = (int) Math.Round(textBoxColorPreview.BackColor.GetBrightness()*240f);
            labelColorRedValue.Text = curColor.R.ToString();
            labelColorGreenValue.Text = curColor.G.ToString();
            labelColorBlueValue.Text = curColor.B.ToString();
            labelLumValue.Text = trackBarLum.Value.ToString();
        }

        /// <summary>
        /// Starts the dialog on the current RGB. On OK it keeps the old alpha and replaces only R,
        /// G and B before applying.
        /// </summary>
        private void OpenColorPicker(int index, string name, Color color)
        {
            ColorDialog form = new ColorDialog();
            form.AllowFullOpen = true;
            form.AnyColor = true;
            form.SolidColorOnly = false;
            form.FullOpen = true;

            form.Color = System.Drawing.Color.FromArgb(color.R, color.G, color.B);

            if (form.ShowDialog() == DialogResult.OK)
            {
                Color newColor = color;
                newColor.R = form.Color.R;
                newColor.G = form.Color.G;
                newColor.B = form.Color.B;
                SetLumControlColor(newColor);
                ApplyNewColor(index, name, newColor);
            }
        }

        /// <summary>
        /// Reads the palette color for a list entry with the same index mapping as ApplyNewColor.
        /// As a side effect, indices 0..3 also select that hair color and refresh the toolbar, and
        /// 5..8 select that intensity.
        /// </summary>
        private Color GetColorFromID(int index, string itemName)
        {
            Color reqcolor;

            if (index < 4)
            {
                CurrentHairColor = index;
                UpdateColorSchemeToolStrip();
                reqcolor = CurrentColorPaletteData.ObstacleColors[index];
            }
            else if (index > 4 && index < 9)
            {
                CurrentIntensity = index - 5;
                reqcolor = CurrentColorPaletteData.IntensityColors[index - 5];
            }
            else
            {
                FieldInfo info = CurrentColorPaletteData.GetType().GetField(itemName);
                reqcolor = (Color) info.GetValue(CurrentColorPaletteData);
            }

            return reqcolor;
        }

        /// <summary>
        /// Converts hue, saturation and lightness, each in 0..1, to RGB. v is the largest channel
        /// and m the smallest. The hue's sextant decides which channel rises or falls between them.
        /// For h=0, s=1, l=0.5: v=1, m=0, sextant 0, giving pure red.
        /// </summary>
        public Color HSL2RGB(double h, double sl, double l)
        {
            double v;
            double r, g, b;

            r = l; // default to gray
            g = l;
            b = l;

            h *= 6;

            // Lightness up to 0.5 scales v up by the saturation; above 0.5 v moves toward 1
            // instead.
            v = (l <= 0.5) ? (l*(1.0 + sl)) : (l + sl - l*sl);

            if (v > 0)
            {
                double m = l + l - v;
                double sv = (v - m)/v;
                // A hue of exactly 1.0 gives sextant 6, which matches no case, so the result stays
                // the default gray.
                int sextant = (int) h;
                double fract = h - sextant;
                double vsf = v*sv*fract;
                double mid1 = m + vsf;
                double mid2 = v - vsf;

                switch (sextant)
                {
                    case 0:
                        r = v;
                        g = mid1;
                        b = m;
                        break;
                    case 1:
                        r = mid2;
                        g = v;
                        b = m;
                        break;
                    case 2:
                        r = m;
                        g = v;
                        b = mid1;
                        break;
                    case 3:
                        r = m;
                        g = mid2;
                        b = v;
                        break;
                    case 4:
                        r = mid1;
                        g = m;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = m;
                        b = mid2;
                        break;
                }
            }

            return new Color((float) r, (float) g, (float) b);
        }

        /// <summary>
        /// Reacts to a new list selection. Entries 0..4 choose the hair color. Entries 5..8 choose
        /// an intensity and play its animation: walking for low, jogging for normal, running for
        /// high, dashing for very high. Entries 14..17 switch the view to interface mode. Then the
        /// label, HSL base, sliders and scenes are refreshed.
        /// </summary>
        void listBoxColorElements_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = listBoxColorElements.SelectedIndex;

            if (index < 0)
                return;

            string listItem = listBoxColorElements.Items[index].ToString().Trim();

            if (listItem == "Description")
                return;

            Color reqColor;

            switch (index)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                    CurrentHairColor = index;
                    break;
                case 5:
                    CurrentIntensity = 0;
                    PlayAnim(Anim.Walking);
                    break;
                case 6:
                    CurrentIntensity = 1;
                    PlayAnim(Anim.Jogging);
                    break;
                case 7:
                    CurrentIntensity = 2;
                    PlayAnim(Anim.Running);
                    break;
                case 8:
                    CurrentIntensity = 3;
                    PlayAnim(Anim.Dashing);
                    break;
            }

            // These four indices are the Interface* entries of the list.
            if (index == 14 || index == 15 || index == 16 || index == 17)
            {
                colorSchemeEditorViewControl.IsInterfaceMode = true;
            }
            else
            {
                colorSchemeEditorViewControl.IsInterfaceMode = false;
            }

            reqColor = GetColorFromID(index, listItem);

            labelColorElement.Text = listItem;
            SetLumControlColor(reqColor);
            RefreshColorBoxProperties();
            ApplyColorScheme();
            UpdateColorSchemeToolStrip();
        }

        /// <summary>
        /// Opens the system color dialog for the selected entry, starting from its current palette
        /// color.
        /// </summary>
        void listBoxColorElements_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int index = listBoxColorElements.SelectedIndex;

            if (index < 0)
                return;

            string listItem = listBoxColorElements.Items[index].ToString().Trim();

            Color reqColor = GetColorFromID(index, listItem);

            OpenColorPicker(index, listItem, reqColor);
        }

        /// <summary>
        /// Each toolbar button just selects a list index, so all the work happens in the list's
        /// selection handler.
        /// </summary>
        void toolStripButtonIntensityLow_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 5;
        }

        void toolStripButtonIntensityNormal_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 6;
        }

        void toolStripButtonIntensityHigh_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 7;
        }

        void toolStripButtonIntensityVeryHigh_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 8;
        }

        void toolStripButtonHairColorUp_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 0;
        }

        void toolStripButtonHairColorDown_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 1;
        }

        void toolStripButtonHairColorLeft_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 2;
        }

        void toolStripButtonHairColorRight_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 3;
        }

        void toolStripButtonHairColorDirection_Click(object sender, EventArgs e)
        {
            listBoxColorElements.SelectedIndex = 4;
        }

        /// <summary>
        /// Builds the color from the three 0..255 bars. It sets it as the HSL base and writes it
        /// into the selected entry, which must exist because its text is read.
        /// </summary>
        private void ApplyRGBTrackerColor()
        {
            Color newColor = new Color(trackBarColorRed.Value, trackBarColorGreen.Value, trackBarColorBlue.Value);
            SetLumControlColor(newColor);
            ApplyNewColor(listBoxColorElements.SelectedIndex, listBoxColorElements.SelectedItem.ToString().Trim(),
                newColor);
        }

        /// <summary>
        /// Keeps the palette description in step with the box, trimmed. Setting the box text from
        /// ApplyColorScheme also lands here.
        /// </summary>
        private void textBoxColorDescription_TextChanged(object sender, EventArgs e)
        {
            CurrentColorPaletteData.Description = textBoxColorDescription.Text.Trim();
        }

        void trackBarColor_Scroll(object sender, EventArgs e)
        {
            ApplyRGBTrackerColor();
        }

        /// <summary>
        /// Keeps the hue and saturation of LumControlColor and takes the lightness from the bar, so
        /// 120 gives 0.5. LumControlColor is not changed, so each drag starts again from the same
        /// base hue and saturation.
        /// </summary>
        private void trackBarLum_Scroll(object sender, EventArgs e)
        {
            ControlLum = trackBarLum.Value/240.0;

            Color theColor = LumControlColor;
            System.Drawing.Color c = System.Drawing.Color.FromArgb(theColor.R, theColor.G, theColor.B);
            float h = c.GetHue()/360.0f;
            float s = c.GetSaturation();
            float l = trackBarLum.Value/240.0f;

            theColor = HSL2RGB(h, s, l);

            ApplyNewColor(listBoxColorElements.SelectedIndex, listBoxColorElements.SelectedItem.ToString().Trim(),
                theColor);
        }

     
        /// <summary>
        /// Maps x to hue and y to saturation, with the top row at full saturation, and uses
        /// ControlLum for lightness. With ControlLum 0.5, (120,60) gives h=0.5 and s=0.75, so
        /// v=0.875 and m=0.125: a cyan of (0.125,0.875,0.875). The result becomes the new HSL base
        /// before it is applied.
        /// </summary>
        public void OnColorControlPicked(int x, int y)
        {
            float h = x/240.0f;
            float s = 1.0f - (float) y/240.0f;
            float l = trackBarLum.Value/240.0f;

            Color selectedColor = HSL2RGB(h, s, ControlLum);
            LumControlColor = selectedColor;
            ApplyNewColor(listBoxColorElements.SelectedIndex, listBoxColorElements.SelectedItem.ToString().Trim(),
                selectedColor);
        }

        /// <summary>
        /// Any speed other than 1 counts as slow motion and is reset to normal. Otherwise the
        /// character animates at 0.2, five times slower.
        /// </summary>
        private void toolStripButtonSlowMo_Click(object sender, EventArgs e)
        {
            if (Melody.OwnerEntity.AnimationSpeed != 1.0f)
            {
                Melody.OwnerEntity.AnimationSpeed = 1.0f;
                toolStripButtonSlowMo.Text = "Slow-Motion: [Off]";
            }
            else
            {
                Melody.OwnerEntity.AnimationSpeed = 0.200f;
                toolStripButtonSlowMo.Text = "Slow-Motion: [On]";
            }
        }

        private void toolStripButtonExportCode_Click(object sender, EventArgs e) { }

        /// <summary>
        /// Formats RGB as a constructor call, e.g. "new Color(105, 192, 255)"; alpha is left out.
        /// </summary>
        private string Color2CodeExport(Color c)
        {
            return "new Color(" + c.R + ", " + c.G + ", " + c.B + ")";
        }

        /// <summary>
        /// Uses the invariant culture so the decimal point is always ".", e.g. 0.75 becomes
        /// "0.75f".
        /// </summary>
        private string Float2CodeExport(float f)
        {
            return f.ToString(CultureInfo.InvariantCulture) + "f";
        }

        private string Vector2ToCodeExport(Vector2 vector)
        {
            // Components use their default string form, e.g. "new Vector2(19, 33)".
            return "new Vector2(" + vector.X + ", " + vector.Y + ")";
        }

        private string RectangleToCodeExport(Rectangle r)
        {
            // Formats a rectangle as "new Rectangle(11, 94, 53, 160)".
            return "new Rectangle(" + r.X + ", " + r.Y + ", " + r.Width + ", " + r.Height + ")";
        }

        private void toolStripButtonScreenshot_Click(object sender, EventArgs e) { }
    }
}
