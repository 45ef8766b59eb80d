/*
 * Resizes a Texture2D in place. It reads all the pixels, samples each new pixel from the four
 * nearest old ones, then resizes the texture, writes the new pixels and uploads them.
 */
using UnityEngine;

/// <summary>
/// Resizes textures in place.
/// </summary>
public static class TextureScale
{
	/// <summary>
	/// Bilinear resample of the pixels to the new size.
	/// </summary>
	public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
	{
		int width = texture.width;
		int height = texture.height;
		Color[] source = texture.GetPixels();
		Color[] result = new Color[newWidth * newHeight];

		// Lines up the first and last pixels of both sizes; e.g. width 4 to 7 gives 3 / 6 = 0.5,
		// so new column 3 samples old column 1.5. A one-pixel result samples only the first column
		// or row.
		float ratioX = newWidth > 1 ? (width - 1) / (float)(newWidth - 1) : 0f;
		float ratioY = newHeight > 1 ? (height - 1) / (float)(newHeight - 1) : 0f;

		for (int y = 0; y < newHeight; y++)
		{
			float sourceY = y * ratioY;
			int y0 = Mathf.FloorToInt(sourceY);
			// Clamping stops the last row and column from reading past the edge.
			int y1 = Mathf.Min(y0 + 1, height - 1);
			float ty = sourceY - y0;

			for (int x = 0; x < newWidth; x++)
			{
				float sourceX = x * ratioX;
				int x0 = Mathf.FloorToInt(sourceX);
				int x1 = Mathf.Min(x0 + 1, width - 1);
				float tx = sourceX - x0;

				Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], tx);
				Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], tx);
				result[y * newWidth + x] = Color.Lerp(bottom, top, ty);
			}
		}

		// Resize leaves the old pixels unusable, which is why they were copied out first.
		texture.Resize(newWidth, newHeight);
		texture.SetPixels(result);
		texture.Apply();
	}
}
