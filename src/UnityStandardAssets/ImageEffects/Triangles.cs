/*
 * Builds and caches the meshes used to displace the screen in blocks, with one triangle per block
 * of a totalWidth by totalHeight grid. GetMeshes returns the cached static array while every mesh
 * still exists and the block count is unchanged. Otherwise it splits the triangles into chunks of
 * at most maxTris and has GetMesh build each chunk. Cleanup destroys the cached meshes.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	// We use a mesh with triangles to disport each 'block' of pixels.
	// For performance a single mesh with all the triangles is used.
	// We also use two custom UVs: one for regular UV'ing, the other holds
	// the position of each block.
	internal class Triangles
	{
		/// <summary>
		/// Shared by every instance: null until GetMeshes first runs, and null again after Cleanup.
		/// </summary>
		private static Mesh[]	meshes;
		/// <summary>
		/// The block count (width times height) that the cached meshes were built for.
		/// </summary>
		private static int	currentTris;

		// we need multiple meshes when we need more than ~21666 triangles
		// as this is what fits into a 16 bit index buffer.

		public Triangles()
		{
		}

		/// <summary>
		/// False if any mesh in the array was destroyed, so a partly destroyed set gets rebuilt.
		/// </summary>
		static bool HasMeshes ()
		{
			if (meshes == null)
				return false;

			for (int i = 0; i < meshes.Length; i++)
			{
				if (null == meshes[i])
					return false;
			}

			return true;
		}

		private static void Cleanup ()
		{
			if (meshes == null)
				return;

			for (int i = 0; i < meshes.Length; i++)
			{
				if (null != meshes[i])
				{
					Object.DestroyImmediate (meshes[i]);
					meshes[i] = null;
				}
			}

			meshes = null;
		}

		private static Mesh[] GetMeshes (int totalWidth, int totalHeight)
		{
			if (HasMeshes() && currentTris == totalWidth * totalHeight)
				return meshes;

			Cleanup ();

			const int maxTris = 21666;
			int i = 0;
			int totalTris = currentTris = totalWidth * totalHeight;

			// For example, 100 by 300 gives 30000 triangles, which needs ceil(30000 / 21666) = 2
			// meshes.
			int meshCount = Mathf.CeilToInt(totalTris * 1.0f / (maxTris * 1.0f));

			meshes = new Mesh[meshCount];

			for (i = 0; i < totalTris; i += maxTris)
			{
				// In that example, the first chunk holds 21666 triangles and the second holds the
				// remaining 8334.
				int trisLeft = Mathf.FloorToInt(Mathf.Clamp(totalTris - i, 0, maxTris));

				meshes[i / maxTris] = GetMesh(trisLeft, i, totalWidth, totalHeight);
			}

			return meshes;
		}

		private static Mesh GetMesh(int triCount, int triOffset, int totalWidth, int totalHeight)
		{
			Mesh mesh = new Mesh();
			mesh.hideFlags = HideFlags.DontSave;

			var vertices = new Vector3[triCount*3];
			var uvs = new Vector2[triCount*3];
			var uv2s = new Vector2[triCount*3];
			int[] indices = new int[triCount*3];

			for (int i = 0; i < triCount; i++)
			{
				int i3 = i * 3;
				int offsetPlusIndex = triOffset + i;

				// The block index gives the column (index % width) and the row (index / width),
				// each scaled to 0..1; with width 4, index 6 gives x = 0.5 and row 1.
				float x = (Mathf.Floor(offsetPlusIndex % totalWidth)) / totalWidth;
				float y = (Mathf.Floor(offsetPlusIndex / totalWidth)) / totalHeight;

				// All three corners share one clip-space position from -1 to 1; only the first UV
				// set tells the corners apart, and the second UV set stores the block position.
				Vector3 v = new Vector3((x)*2.0f-1.0f, (y)*2.0f-1.0f, 1.0f);
				vertices[i3+0] = v;
				vertices[i3+1] = v;
				vertices[i3+2] = v;

				uvs[i3+0] = new Vector2(0.0f, 0.0f);
				uvs[i3+1] = new Vector2(1.0f, 0.0f);
				uvs[i3+2] = new Vector2(0.0f, 1.0f);

				uv2s[i3+0] = new Vector2(x, y);
				uv2s[i3+1] = new Vector2(x, y);
				uv2s[i3+2] = new Vector2(x, y);

				indices[i3+0] = i3+0;
				indices[i3+1] = i3+1;
				indices[i3+2] = i3+2;
			}

			mesh.vertices = vertices;
			mesh.triangles = indices;
			mesh.uv = uvs;
			mesh.uv2 = uv2s;

			return mesh;
		}
	}
}
