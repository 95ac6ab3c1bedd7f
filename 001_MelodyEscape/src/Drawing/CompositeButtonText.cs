/*
 * Wraps a composite scene entity made of a text item stored under "text" and a sprite stored under
 * "icon". It sets the label, the icon material and the text tint, and records the label's drawn
 * width.
 */
using MelodyEngine;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing
{
    public class CompositeButtonText
    {
        public CompositeEntity CompositeEntity;

        public TextItem TextItem;
        public Sprite ButtonSprite;
        public float Width;

        public CompositeButtonText(IceScene scene, string entityName) : this(scene.GetSceneItem<CompositeEntity>(entityName))
        {
        }

        public CompositeButtonText(CompositeEntity entity)
        {
            this.CompositeEntity = entity;

            this.TextItem = (TextItem)CompositeEntity.SceneItemBank["text"];
            this.ButtonSprite = (Sprite)CompositeEntity.SceneItemBank["icon"];

            Width = 0;
        }

        public void SetLabel(string text)
        {
            this.TextItem.Text = text;
            // Width is the measured string width times the text's horizontal scale, plus 4. It
            // stays 0 until SetLabel runs.
            Width = this.TextItem.Font.Font.MeasureString(this.TextItem.Text).X * this.TextItem.Scale.X + 4;
        }

        public void SetIconMaterial(Material material)
        {
            this.ButtonSprite.Material = material;
        }

        public void SetColor(Color color)
        {
            this.TextItem.Tint = color;
        }

    } 
}
