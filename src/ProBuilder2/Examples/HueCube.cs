using UnityEngine;
using ProBuilder2.Common;

namespace ProBuilder2.Examples
{

	public class HueCube : MonoBehaviour
	{
		pb_Object pb;

		void Start()
		{
			pb = pb_ShapeGenerator.CubeGenerator(Vector3.one);
			int cnt = pb.sharedIndices.Length;
			Color[] cols = new Color[cnt];

			// i/cnt stays below 1, so the hue never reaches 360 and HSVtoRGB sees sectors 0 to 5
			// only. With cnt = 8 the hues step by 45 degrees.
			for(int i = 0; i < cnt; i++)
			{
				// Spread the colors evenly around the hue wheel, one per shared vertex
				cols[i] = HSVtoRGB((float)i/(float)cnt * 360, 1f, 1f);
			}

			Color[] oc = pb.colors;

			for(int i = 0; i < pb.sharedIndices.Length; i++)
			{
				// This is the distinct index, and mimics the vertex position index
				int[] ind = pb.sharedIndices[i].array;

				// Apply the color to all indices that share this vertex
				foreach(int n in ind)
					oc[n] = cols[i];
			}

			// It's important to remember to actually apply the changes to vertex color!
			pb.SetColors(oc);

			// Apply color changes to mesh
			pb.Refresh();
		}	

		/// <summary>
		/// Converts hue h in degrees [0, 360) with s and v in [0, 1]. For example, h = 90 gives
		/// sector 1 with f = 0.5, so with s = v = 1 the result is (0.5, 1, 0).
		/// </summary>
		static Color HSVtoRGB(float h, float s, float v)
		{
			if(s == 0f)
			  return new Color(v,v,v, 1f);

			h /= 60f;			// sector 0 to 5
			float r, g, b;

			int ii = (int)Mathf.Floor(h);
			float f = h - ii;			// fractional part of h
			float p = v * (1-s);
			float q = v * (1 - s * f);
			float t = v * (1 - s * (1 - f));

			switch (ii)
			{
				case 0:
					r = v;
					g = t;
					b = p;
					break;
				case 1:
					r = q;
					g = v;
					b = p;
					break;
				case 2:
					r = p;
					g = v;
					b = t;
					break;
				case 3:
					r = p;
					g = q;
					b = v;
					break;
				case 4:
					r = t;
					g = p;
					b = v;
					break;
				// Sector 5 (300 to 360 degrees). Any sector outside 0 to 4 also ends up here.
				default:
					r = v;
					g = p;
					b = q;
					break;
			}

			return new Color(r,g,b,1f);
		}
	}
}
