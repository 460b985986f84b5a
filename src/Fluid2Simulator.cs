/// <summary>
/// Stable-fluids solver on a grid with a one-cell border (index x + 1 + (y + 1) * stride), used by
/// Fluid2. Solid cells carry the flags Fluid2.UpdateObstacles writes: bit 1 solid, bits 2, 4, 8, 16
/// an open neighbour on the left, below, right and above.
/// </summary>
public class Fluid2Simulator
{
	private const float Viscosity = 0.0005f;
	private const float Diffusion = 0.0001f;
	private const float TimeStep = 0.1f;
	private const float PumpSpread = 1.0f;

	private readonly int width, height, stride, iterations;

	public Fluid2Simulator(int width, int height, int stride, int iterations)
	{
		this.width = width;
		this.height = height;
		this.stride = stride;
		this.iterations = iterations;
	}

	int Index(int i, int j)
	{
		return i + j * stride;
	}

	/// <summary>
	/// Moves the field d0 along the velocity (u, v) into d, tracing each cell back by dt.
	/// </summary>
	public void Advect(int b, float[] d, float[] d0, float[] u, float[] v, float dt, int[] flags)
	{
		float dtx = dt * width;
		float dty = dt * height;
		for (int j = 1; j <= height; j++)
		{
			for (int i = 1; i <= width; i++)
			{
				int k = Index(i, j);
				if ((flags[k] & 1) != 0) continue;

				float x = i - dtx * u[k];
				float y = j - dty * v[k];
				if (x < 0.5f) x = 0.5f;
				if (x > width + 0.5f) x = width + 0.5f;
				if (y < 0.5f) y = 0.5f;
				if (y > height + 0.5f) y = height + 0.5f;
				int i0 = (int)x, j0 = (int)y;
				float s1 = x - i0, s0 = 1 - s1, t1 = y - j0, t0 = 1 - t1;
				d[k] = s0 * (t0 * d0[Index(i0, j0)] + t1 * d0[Index(i0, j0 + 1)])
					+ s1 * (t0 * d0[Index(i0 + 1, j0)] + t1 * d0[Index(i0 + 1, j0 + 1)]);
			}
		}
		SetBoundary(b, d, flags);
	}

	/// <summary>
	/// Spreads the field x0 into x (density: b = 0).
	/// </summary>
	public void Diffuse(int b, float[] x, float[] x0, int[] flags)
	{
		float a = TimeStep * Diffusion * width * height;
		LinearSolve(b, x, x0, a, 1 + 4 * a, flags);
	}

	/// <summary>
	/// Spreads both velocity components (u0 into u, v0 into v) by the viscosity.
	/// </summary>
	public void Diffuse2(float[] u, float[] u0, float[] v, float[] v0, int[] flags)
	{
		float a = TimeStep * Viscosity * width * height;
		LinearSolve(1, u, u0, a, 1 + 4 * a, flags);
		LinearSolve(2, v, v0, a, 1 + 4 * a, flags);
	}

	/// <summary>
	/// Makes the velocity free of divergence; p and div are work fields.
	/// </summary>
	public void Project(float[] u, float[] v, float[] p, float[] div, int[] flags)
	{
		float hx = 1.0f / width, hy = 1.0f / height;
		for (int j = 1; j <= height; j++)
		{
			for (int i = 1; i <= width; i++)
			{
				int k = Index(i, j);
				div[k] = -0.5f * (hx * (u[k + 1] - u[k - 1]) + hy * (v[k + stride] - v[k - stride]));
				p[k] = 0;
			}
		}
		SetBoundary(0, div, flags);
		SetBoundary(0, p, flags);
		LinearSolve(0, p, div, 1, 4, flags);

		for (int j = 1; j <= height; j++)
		{
			for (int i = 1; i <= width; i++)
			{
				int k = Index(i, j);
				if ((flags[k] & 1) != 0) continue;
				u[k] -= 0.5f * (p[k + 1] - p[k - 1]) / hx;
				v[k] -= 0.5f * (p[k + stride] - p[k - stride]) / hy;
			}
		}
		SetBoundary(1, u, flags);
		SetBoundary(2, v, flags);
	}

	/// <summary>
	/// Pushes water upward at the cell (x, y) and its neighbours, with density to show it.
	/// </summary>
	public void Pump(int x, int y, float strength, float[] u, float[] v, float[] d)
	{
		for (int j = y - 1; j <= y + 1; j++)
		{
			for (int i = x - 1; i <= x + 1; i++)
			{
				if (i < 0 || i >= width || j < 0 || j >= height) continue;
				int k = Index(i + 1, j + 1);
				float weight = (i == x && j == y) ? 1.0f : PumpSpread * 0.5f;
				v[k] += strength * weight;
				u[k] += strength * weight * 0.25f * (i - x);
				d[k] += strength * weight;
			}
		}
	}

	private void LinearSolve(int b, float[] x, float[] x0, float a, float c, int[] flags)
	{
		float inverse = 1.0f / c;
		for (int n = 0; n < iterations; n++)
		{
			for (int j = 1; j <= height; j++)
			{
				for (int i = 1; i <= width; i++)
				{
					int k = Index(i, j);
					if ((flags[k] & 1) != 0) continue;
					x[k] = (x0[k] + a * (x[k - 1] + x[k + 1] + x[k - stride] + x[k + stride])) * inverse;
				}
			}
			SetBoundary(b, x, flags);
		}
	}

	/// <summary>
	/// Walls: the outer border and solid cells take the mean of their open neighbours, with the
	/// velocity component across a wall reversed (b = 1 across left/right, b = 2 across down/up).
	/// </summary>
	private void SetBoundary(int b, float[] x, int[] flags)
	{
		for (int i = 1; i <= width; i++)
		{
			x[Index(i, 0)] = b == 2 ? -x[Index(i, 1)] : x[Index(i, 1)];
			x[Index(i, height + 1)] = b == 2 ? -x[Index(i, height)] : x[Index(i, height)];
		}
		for (int j = 1; j <= height; j++)
		{
			x[Index(0, j)] = b == 1 ? -x[Index(1, j)] : x[Index(1, j)];
			x[Index(width + 1, j)] = b == 1 ? -x[Index(width, j)] : x[Index(width, j)];
		}
		x[Index(0, 0)] = 0.5f * (x[Index(1, 0)] + x[Index(0, 1)]);
		x[Index(0, height + 1)] = 0.5f * (x[Index(1, height + 1)] + x[Index(0, height)]);
		x[Index(width + 1, 0)] = 0.5f * (x[Index(width, 0)] + x[Index(width + 1, 1)]);
		x[Index(width + 1, height + 1)] = 0.5f * (x[Index(width, height + 1)] + x[Index(width + 1, height)]);

		for (int j = 1; j <= height; j++)
		{
			for (int i = 1; i <= width; i++)
			{
				int k = Index(i, j);
				int f = flags[k];
				if ((f & 1) == 0) continue;

				float sum = 0;
				int count = 0;
				if ((f & 2) != 0) { sum += b == 1 ? -x[k - 1] : x[k - 1]; count++; }
				if ((f & 8) != 0) { sum += b == 1 ? -x[k + 1] : x[k + 1]; count++; }
				if ((f & 4) != 0) { sum += b == 2 ? -x[k - stride] : x[k - stride]; count++; }
				if ((f & 16) != 0) { sum += b == 2 ? -x[k + stride] : x[k + stride]; count++; }
				x[k] = count > 0 ? sum / count : 0;
			}
		}
	}
}
