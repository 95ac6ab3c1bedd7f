using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing
{
    /// <summary>
    /// Wraps a composite entity that holds a "label_text" item, set once to the given caption,
    /// and a "text" item for the value.
    /// </summary>
    public class CompositeLabelledText
    {
        public CompositeEntity CompositeEntity;

        public TextItem TextItem;
        public TextItem LabelTextItem;

        public CompositeLabelledText(CompositeEntity entity, string label)
        {
            this.CompositeEntity = entity;

            this.TextItem = (TextItem)CompositeEntity.SceneItemBank["text"];
            this.LabelTextItem = (TextItem)CompositeEntity.SceneItemBank["label_text"];

            this.LabelTextItem.Text = label;
        }

        public void SetColor(Color color)
        {
            this.TextItem.Tint = color;
            this.LabelTextItem.Tint = color;
        }
    }
}
