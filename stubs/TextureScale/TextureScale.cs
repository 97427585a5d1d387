// Stand-in for the TextureScale script (Unify wiki): resizes a Texture2D's pixels with bilinear filtering.
using UnityEngine;

public static class TextureScale
{
	public static void Bilinear(Texture2D _texture, int _newWidth, int _newHeight)
	{
		Color[] source = _texture.GetPixels();
		int width = _texture.width;
		int height = _texture.height;
		Color[] result = new Color[_newWidth * _newHeight];
		float ratioX = _newWidth > 1 ? (width - 1f) / (_newWidth - 1f) : 0f;
		float ratioY = _newHeight > 1 ? (height - 1f) / (_newHeight - 1f) : 0f;
		for (int y = 0; y < _newHeight; y++)
		{
			float sourceY = y * ratioY;
			int y0 = (int)sourceY;
			int y1 = Mathf.Min(y0 + 1, height - 1);
			for (int x = 0; x < _newWidth; x++)
			{
				float sourceX = x * ratioX;
				int x0 = (int)sourceX;
				int x1 = Mathf.Min(x0 + 1, width - 1);
				Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], sourceX - x0);
				Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], sourceX - x0);
				result[y * _newWidth + x] = Color.Lerp(bottom, top, sourceY - y0);
			}
		}
		_texture.Resize(_newWidth, _newHeight);
		_texture.SetPixels(result);
		_texture.Apply();
	}
}
