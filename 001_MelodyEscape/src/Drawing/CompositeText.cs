/*
 * Finds a named composite entity in a scene and keeps it alongside its child text item, stored
 * under the bank key "text".
 */
using System;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing
{
    public class CompositeText
    {
        public CompositeEntity CompositeEntity;
        public TextItem TextItem;

        public CompositeText(MelodyEngine.IceScene scene, String entityName)
        {
            CompositeEntity = scene.GetSceneItem<CompositeEntity>(entityName);
            TextItem = CompositeEntity.SceneItemBank["text"] as TextItem;
        }
    }
}
