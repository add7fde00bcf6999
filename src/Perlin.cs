/// <summary>
/// 3D gradient noise on a unit lattice with a fixed permutation; 0 at every lattice point and
/// within about -1..1 elsewhere.
/// </summary>
public static class Perlin
{
    private static readonly int[] _perm = CreatePermutation();

    public static double Noise(double x, double y, double z)
    {
        double fx = System.Math.Floor(x);
        double fy = System.Math.Floor(y);
        double fz = System.Math.Floor(z);

        int xi = (int)fx & 255;
        int yi = (int)fy & 255;
        int zi = (int)fz & 255;

        x -= fx;
        y -= fy;
        z -= fz;

        double u = Fade(x);
        double v = Fade(y);
        double w = Fade(z);

        int a = _perm[xi] + yi;
        int aa = _perm[a] + zi;
        int ab = _perm[a + 1] + zi;
        int b = _perm[xi + 1] + yi;
        int ba = _perm[b] + zi;
        int bb = _perm[b + 1] + zi;

        return Lerp(w,
            Lerp(v,
                Lerp(u, Grad(_perm[aa], x, y, z), Grad(_perm[ba], x - 1, y, z)),
                Lerp(u, Grad(_perm[ab], x, y - 1, z), Grad(_perm[bb], x - 1, y - 1, z))),
            Lerp(v,
                Lerp(u, Grad(_perm[aa + 1], x, y, z - 1), Grad(_perm[ba + 1], x - 1, y, z - 1)),
                Lerp(u, Grad(_perm[ab + 1], x, y - 1, z - 1), Grad(_perm[bb + 1], x - 1, y - 1, z - 1))));
    }

    /// <summary>
    /// A shuffle of 0..255 from a fixed seed, written twice so indices up to 511 need no wrap.
    /// </summary>
    private static int[] CreatePermutation()
    {
        int[] p = new int[512];
        for (int i = 0; i < 256; i++)
        {
            p[i] = i;
        }

        System.Random random = new System.Random(0);
        for (int i = 255; i > 0; i--)
        {
            int j = random.Next(i + 1);
            int t = p[i];
            p[i] = p[j];
            p[j] = t;
        }

        for (int i = 0; i < 256; i++)
        {
            p[256 + i] = p[i];
        }

        return p;
    }

    private static double Fade(double t)
    {
        return t * t * t * (t * (t * 6 - 15) + 10);
    }

    private static double Lerp(double t, double a, double b)
    {
        return a + t * (b - a);
    }

    /// <summary>
    /// Dot product of the offset with one of 12 edge-midpoint gradients of a cube (4 repeated
    /// to fill 16), picked by the hash's low 4 bits.
    /// </summary>
    private static double Grad(int hash, double x, double y, double z)
    {
        int h = hash & 15;
        double u = h < 8 ? x : y;
        double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
        return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
    }
}
