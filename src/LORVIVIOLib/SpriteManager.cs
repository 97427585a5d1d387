/*
 * GetSprite looks a name up first among the level sprites and then among the kept sprites. An
 * unknown name gets a new 64-pixel sprite that is stored from then on. LoadLevelSprites drops the
 * current level sprites, reads the level data text and makes one sprite per line, named after its
 * third semicolon-separated field. Instance finds the manager in the scene on first use and caches
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVIVIOLib
{
	// Serves the sprites by name as blank placeholder images, each made once and kept; the planets'
	// preview images (one per planet, named after its level) live only between LoadLevelSprites and
	// DestroyLevelSprites.
	public class SpriteManager : MonoBehaviour
	{
		#region constants
		private const int SPRITE_SIZE = 64;
		private const int LEVEL_NAME_COLUMN = 2;
		#endregion

		#region members
		public string LevelDataPath = "Data/PlanetData";

		private static SpriteManager m_instance;
		private readonly Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();
		private readonly Dictionary<string, Sprite> m_levelSprites = new Dictionary<string, Sprite>();
		#endregion

		#region properties
		public static SpriteManager Instance
		{
			// Unity treats a destroyed object as false here, so a destroyed cached instance is
			// looked up again.
			get { return m_instance ? m_instance : (m_instance = FindObjectOfType<SpriteManager>()); }
		}
		#endregion

		#region public methods
		public Sprite GetSprite(string _name)
		{
			Sprite sprite;
			if (m_levelSprites.TryGetValue(_name, out sprite) || m_sprites.TryGetValue(_name, out sprite))
			{
				return sprite;
			}

			sprite = CreateSprite(_name);
			m_sprites.Add(_name, sprite);
			return sprite;
		}

		public void LoadLevelSprites()
		{
			DestroyLevelSprites();

			foreach (string line in Resources.Load<TextAsset>(LevelDataPath).text.Split('\n'))
			{
				// Tabs are removed before the split, and lines with fewer than three fields, such
				// as an empty last line, are skipped.
				string[] fields = line.Replace("\t", string.Empty).Split(';');
				if (fields.Length <= LEVEL_NAME_COLUMN)
				{
					continue;
				}

				string levelName = fields[LEVEL_NAME_COLUMN].Trim();
				m_levelSprites[levelName] = CreateSprite(levelName);
			}
		}

		public void DestroyLevelSprites()
		{
			foreach (Sprite sprite in m_levelSprites.Values)
			{
				// The texture is destroyed separately, because destroying a sprite does not free
				// its texture.
				Destroy(sprite.texture);
				Destroy(sprite);
			}
			m_levelSprites.Clear();
		}
		#endregion

		private static Sprite CreateSprite(string _name)
		{
			Sprite sprite = Sprite.Create(new Texture2D(SPRITE_SIZE, SPRITE_SIZE), new Rect(0, 0, SPRITE_SIZE, SPRITE_SIZE), new Vector2(0.5f, 0.5f));
			sprite.name = _name;
			return sprite;
		}
	}
}
