using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MHairStyleStudio.GraphicsDeviceControls;

namespace MHairStyleStudio
{
    /// <summary>
    /// Modal tool that shows a texture and lets the user pick an area of it, in texture pixels,
    /// by dragging the corner anchors, nudging the selected anchor with the arrow keys (Shift for
    /// 10 px) or typing the values in the grid. With a pivot, a click away from the anchors places
    /// the pivot, relative to the area's top-left corner. OK keeps the result in Rectangle and
    /// PivotPoint.
    /// </summary>
    public class SpriteAreaSelectionTool : Form
    {
        private SpriteAreaSelectionControl areaControl;
        private PropertyGrid propertyGrid;
        private Panel panelSide;
        private Button buttonOK;
        private Button buttonCancel;

        private Rectangle rectangle;

        /// <summary>
        /// Setting it also moves the anchors of the view.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return rectangle; }
            set
            {
                rectangle = value;
                areaControl.UpdateVisibleRectangle(value);
            }
        }

        /// <summary>
        /// Null when the area has no pivot; the view then draws none and clicks do not set one.
        /// </summary>
        public Vector2? PivotPoint { get; set; }

        public SpriteAreaSelectionTool(Texture2D texture, Rectangle rectangle, Vector2? pivotPoint = null)
        {
            InitializeComponent();

            areaControl.ParentTool = this;
            areaControl.Texture = texture;
            Rectangle = rectangle;
            PivotPoint = pivotPoint;

            propertyGrid.SelectedObject = pivotPoint.HasValue ? new PivotAreaProperties(this) : new AreaProperties(this);
        }

        public void RefreshPropertyGrid()
        {
            propertyGrid.Refresh();
        }

        private void InitializeComponent()
        {
            this.areaControl = new SpriteAreaSelectionControl();
            this.panelSide = new Panel();
            this.propertyGrid = new PropertyGrid();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.panelSide.SuspendLayout();
            this.SuspendLayout();
            // 
            // areaControl
            // 
            this.areaControl.Dock = DockStyle.Fill;
            this.areaControl.Name = "areaControl";
            this.areaControl.TabIndex = 0;
            this.areaControl.MouseDown += new MouseEventHandler(this.areaControl_MouseDown);
            this.areaControl.MouseMove += new MouseEventHandler(this.areaControl_MouseMove);
            // 
            // panelSide
            // 
            this.panelSide.Controls.Add(this.propertyGrid);
            this.panelSide.Controls.Add(this.buttonOK);
            this.panelSide.Controls.Add(this.buttonCancel);
            this.panelSide.Dock = DockStyle.Right;
            this.panelSide.Name = "panelSide";
            this.panelSide.Size = new System.Drawing.Size(240, 720);
            // 
            // propertyGrid
            // 
            this.propertyGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.propertyGrid.Location = new System.Drawing.Point(6, 6);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(228, 668);
            this.propertyGrid.TabIndex = 1;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(78, 684);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 25);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(159, 684);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SpriteAreaSelectionTool
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(1264, 720);
            this.Controls.Add(this.areaControl);
            this.Controls.Add(this.panelSide);
            this.MinimizeBox = false;
            this.Name = "SpriteAreaSelectionTool";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Sprite Area Selection";
            this.panelSide.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Mouse positions are handed to the view in texture pixels.
        /// </summary>
        private Vector2 GetTexturePosition(MouseEventArgs e)
        {
            return new Vector2(e.X, e.Y) - areaControl.TopLeft;
        }

        private void areaControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                areaControl.OnMouseDown(GetTexturePosition(e));
        }

        private void areaControl_MouseMove(object sender, MouseEventArgs e)
        {
            areaControl.OnMouseMove(GetTexturePosition(e), e.Button == MouseButtons.Left);
        }

        /// <summary>
        /// Arrow keys are dialog keys, so they are caught here to reach the view.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;

            if (areaControl.Focused && (key == Keys.Up || key == Keys.Down || key == Keys.Left || key == Keys.Right))
            {
                areaControl.OnKeyDown(key, (keyData & Keys.Shift) == Keys.Shift);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// What the grid shows and edits: the area in texture pixels.
        /// </summary>
        private class AreaProperties
        {
            protected SpriteAreaSelectionTool tool;

            public AreaProperties(SpriteAreaSelectionTool tool)
            {
                this.tool = tool;
            }

            [Category("Area")]
            public int X
            {
                get { return tool.Rectangle.X; }
                set { tool.Rectangle = new Rectangle(value, tool.Rectangle.Y, tool.Rectangle.Width, tool.Rectangle.Height); }
            }

            [Category("Area")]
            public int Y
            {
                get { return tool.Rectangle.Y; }
                set { tool.Rectangle = new Rectangle(tool.Rectangle.X, value, tool.Rectangle.Width, tool.Rectangle.Height); }
            }

            [Category("Area")]
            public int Width
            {
                get { return tool.Rectangle.Width; }
                set { tool.Rectangle = new Rectangle(tool.Rectangle.X, tool.Rectangle.Y, value, tool.Rectangle.Height); }
            }

            [Category("Area")]
            public int Height
            {
                get { return tool.Rectangle.Height; }
                set { tool.Rectangle = new Rectangle(tool.Rectangle.X, tool.Rectangle.Y, tool.Rectangle.Width, value); }
            }
        }

        private class PivotAreaProperties : AreaProperties
        {
            public PivotAreaProperties(SpriteAreaSelectionTool tool) : base(tool)
            {
            }

            [Category("Pivot")]
            [Description("Relative to the top-left corner of the area")]
            public float PivotX
            {
                get { return tool.PivotPoint.Value.X; }
                set { tool.PivotPoint = new Vector2(value, tool.PivotPoint.Value.Y); }
            }

            [Category("Pivot")]
            [Description("Relative to the top-left corner of the area")]
            public float PivotY
            {
                get { return tool.PivotPoint.Value.Y; }
                set { tool.PivotPoint = new Vector2(tool.PivotPoint.Value.X, value); }
            }
        }
    }
}
