// Stand-in for UnityEngine.U2D.SpriteAtlas: there is no atlas art, so each named sprite is a blank placeholder.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public Sprite GetSprite(string name)
        {
            if (!sprites.TryGetValue(name, out Sprite sprite))
            {
                sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = name;
                sprites[name] = sprite;
            }
            return sprite;
        }
    }
}
