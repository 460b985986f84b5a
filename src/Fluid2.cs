using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Fluid solver
/// </summary>
public class Fluid2
{
	public int width, height;
	private float timeStep;
	private float[] density, densityPrev, velocityX, velocityXPrev, velocityY, velocityYPrev;
	public int iterations, stride, cellCount;
	private float[] velocityXFrom, velocityYFrom, densityFrom, velocityXTo, velocityYTo, densityTo;
	private float[] velocityXCurrent, velocityYCurrent, densityCurrent;
	private int[] obstacles, boundaryFlags;
	private IList<IList<int>> boundaryCells;
	private int updateStep, updateStepCount;
	private Fluid2Simulator simulator;
	
	public Fluid2 (int gridWidth, int gridHeight)
	{
		updateStepCount = Fluids2Option.instance.updateSteps;
		iterations = Fluids2Option.instance.iterations;
		updateStep = 0;
		timeStep = 0.1f;
		
		// Only step counts 1, 2 and 3 get functors; any other count leaves null entries and Update
		// would throw on them.
		updateFunctors = new UpdateFunctor[updateStepCount];
		
		if (updateStepCount == 1)
		{
			updateFunctors[0] = Update_1_1;
		}
		else if (updateStepCount == 2)
		{
			updateFunctors[0] = Update_1_2;
			updateFunctors[1] = Update_2_2;
		}
		else if (updateStepCount == 3)
		{
			updateFunctors[0] = Update_1_3;
			updateFunctors[1] = Update_2_3;
			updateFunctors[2] = Update_3_3;
		}
		
		width = gridWidth;
		height = gridHeight;
		
		// Stride includes the two border columns; a 4x3 grid gives stride 6 and cellCount 6*5 =
		// 30.
		stride = width + 2;
		cellCount = (width + 2) * (height + 2);
		
		simulator = new Fluid2Simulator(width, height, stride, iterations);
		Reset();
	}
	
	public void Pause(){
	}
	
	public void Resume(){
	}
	
	public void SetDensity(int x, int y, float value) {
		density[x + 1 + (y + 1) * stride] = value;
	}

	public void AddDensity(int x, int y, float amount) {
		density[x + 1 + (y + 1) * stride] += amount;
	}	
	
	public float GetDensity(int x, int y) {
		if (updateStepCount == 1)
		{
			return (density[x + 1 + (y + 1) * stride]);
		}
		return (densityCurrent[x + 1 + (y + 1) * stride]);
	}
	
	/// <summary>
	/// Emboss kernel over the 3x3 neighbours of the live density field; zero-weight terms are kept
	/// to show the full kernel. Reads neighbours at -1 and +1, so x and y must lie in 0..width-1
	/// and 0..height-1.
	/// </summary>
	public float GetDensityEmboss (int x, int y)
	{
		int index = (x + 1) + (y + 1) * stride;

		float emboss = (((((((((0f * density[index - 1 - stride]) + (1f * density[index - stride]))
			+ (1f * density[index + 1 - stride])) + (- 1f * density[index - 1]))
			+ (0f * density[index])) + (1f * density[index + 1])) + (-1f * density[index - 1 + stride]))
			- (1f * density[index + stride])) + (0f * density[index + 1 + stride]));

		
		return emboss;
	}

	public void SetVelocity(float x, float y, float velX, float velY) {
		// x and y are normalized 0..1; x = 1 maps to cellX = width, which lands in the right
		// border column.
		int cellX = (int)(x * width);
		int cellY = (int)(y * height);
		
		velocityX[cellX + 1 + (cellY + 1) * stride] = velX;
		velocityY[cellX + 1 + (cellY + 1) * stride] = velY;
	}	
	
	public void AddVelocity (float x, float y, float velX, float velY)
	{
		int cellX = (int)(x * width);
		int cellY = (int)(y * height);
		
		velocityX[cellX + 1 + (cellY + 1) * stride] += velX;
		velocityY[cellX + 1 + (cellY + 1) * stride] += velY;
	}
	
	public void SetVelocity (int x, int y, float velX, float velY)
	{
		velocityX [x + 1 + (y + 1) * stride] = velX;
		velocityY[x + 1 + (y + 1) * stride] = velY;
	}
	
	public void AddVelocity (int x, int y, float velX, float velY)
	{
		velocityX [x + 1 + (y + 1) * stride] += velX;
		velocityY[x + 1 + (y + 1) * stride] += velY;
	}

	public float GetXVelocity (int x, int y)
	{
		return velocityX [x + 1 + (y + 1) * stride];
	}

	public float GetYVelocity(int x, int y) {
		return velocityY[x + 1 + (y + 1) * stride];
	}
	
	/// <summary>
	/// Side walls narrow with height: below lowerBorderRatio the wall is sideBorder cells thick, up
	/// to upperBorderRatio one more, above that two more, on each side.
	/// </summary>
	public bool GetObstacle (int x, int y)
	{
		if (y <= height * Fluids2Option.instance.lowerBorderRatio)
		{
			if (x < Fluids2Option.instance.sideBorder) return true;
			if (x > width - 1 - Fluids2Option.instance.sideBorder) return true;
		}
		else if (y <= height * Fluids2Option.instance.upperBorderRatio)
		{
			if (x < Fluids2Option.instance.sideBorder + 1) return true;
			if (x > width - 1 - Fluids2Option.instance.sideBorder - 1) return true;
		}
		else
		{
			if (x < Fluids2Option.instance.sideBorder + 2) return true;
			if (x > width - 1 - Fluids2Option.instance.sideBorder - 2) return true;
		}
		return obstacles[x + 1 + (y + 1) * stride] > 0;
	}
	
	public void UpdateBoundary ()
	{
		UpdateObstacles ();
	}
	
	public void SetBoundaryStage (int x, int y, bool blocked)
	{
		SetObstacle (x, y, blocked);
	}
	
	public bool GetBoundaryStage (int x, int y)
	{
		return GetObstacle (x, y);
	}
	
	public bool GetBoundaryBase (int x, int y)
	{
		return false;
	}
	
	public bool GetBoundaryAir(int x, int y) {
		return false;
	}
	
	public void SetBoundaryAir(int x, int y, bool blocked) {
	}
	
	/// <summary>
	/// Classifies obstacle cells and builds per-cell boundary data. Values: 1 = set by SetObstacle,
	/// 2 = fully surrounded on four sides, 4 = surrounded on all eight. Positions off the grid
	/// count as 4, so edge cells read as enclosed.
	/// </summary>
	public void UpdateObstacles ()
	{
        IntFromInt2 index = (cx, cy) => ((cx + 1) + ((cy + 1) * stride));

        boundaryCells = new List<IList<int>>();
		for (int x = -1; x < width + 1; x++) 
		{
			for (int y = -1; y < height + 1; y++) 
			{
				IntFromVoid left = () =>
						x - 1 < 0 ? 4 : obstacles[index(x - 1, y)];
				IntFromVoid right = () =>
						x + 1 >= width + 1 ? 4 : obstacles[index(x + 1, y)];
				IntFromVoid down = () =>
						y - 1 < 0 ? 4 : obstacles[index(x, y - 1)];
				IntFromVoid up = () =>
						y + 1 >= height + 1 ? 4 : obstacles[index(x, y + 1)];
				IntFromVoid downLeft = () =>
						x - 1 < 0 || y - 1 < 0 ? 4 : obstacles[index(x - 1, y - 1)];
				IntFromVoid upLeft = () =>
						x - 1 < 0 || y + 1 >= height + 1 ? 4 : obstacles[index(x - 1, y + 1)];
				IntFromVoid downRight = () =>
						x + 1 >= width + 1 || y - 1 < 0 ? 4 : obstacles[index(x + 1, y - 1)];
				IntFromVoid upRight = () =>
						x + 1 >= width + 1 || y + 1 >= height + 1 ? 4 : obstacles[index(x + 1, y + 1)];
				IntFromVoid center = () => obstacles[index(x, y)];

				// The write happens inside the scan, so later cells see the already upgraded
				// values of earlier neighbours; the result depends on the x-outer, y-inner order.
				if (center() > 0 && left() > 0 && 
				    right() > 0 && down() > 0 && up() > 0) {
					if (downLeft() > 0 && downRight() > 0 &&
					    upLeft() > 0 && upRight() > 0) 
					{
						obstacles[index(x, y)] = 4;
					}
					else
					{
						obstacles[index(x, y)] = 2;
					}
				}
				 
				
				// Bit 1 marks the cell as solid; bits 2, 4, 8, 16 mark left, down, right and up
				// neighbours that are open fluid. For example a solid cell with only its left
				// neighbour open gets 1|2 = 3.
				if (center() == 1 || center() >= 4) 
				{
					boundaryFlags[index(x, y)] = 1 
						| (left() <= 0 ? 2 : 0) | (down() <= 0 ? 4 : 0) | (right() <= 0 ? 8 : 0) | (up() <= 0 ? 16 : 0);
				}
				else if (center() > 1 && center() < 4)
				{
					// Interior cells (2 or 3) flag every side whose neighbour is not fully
					// enclosed, not only fluid sides.
					boundaryFlags[index(x, y)] = 1 + (left() < 4 ? 2 : 0) + (down() < 4 ? 4 : 0) + (right() < 4 ? 8 : 0) + (up() < 4 ? 16 : 0);
				}
				
				
				
				if (center() == 1 || center() >= 4)
				{
					// Layout: x, y, count of open sides, then side codes 2 = down, 0 = left, 1 =
					// right, 3 = up. The count is written only when at least one side was added,
					// otherwise stays 0.
					List<int> cell = new List<int>();
					
					cell.Add (x);
					cell.Add (y);
					cell.Add (0);
					if (down() <= 0)  cell.Add (2);
					if (left() <= 0) cell.Add (0);
					if (right() <= 0) cell.Add (1);
					if (up() <= 0) cell.Add (3);
					if (cell.Count > 3) cell[2] = cell.Count - 3;
					boundaryCells.Add(cell);
				}
				else if (center() > 1 && center() < 4)
				{
					List<int> cell = new List<int>();
					cell.Add (x);
					cell.Add (y);
					cell.Add (0);
					if (down() < 4) cell.Add (2);
					if (left() < 4) cell.Add (0);
					if (right() < 4) cell.Add (1);
					if (up() < 4) cell.Add (3);
					if (cell.Count > 3) cell[2] = cell.Count - 3;
					boundaryCells.Add (cell);
				}
			}
		}
	}
	
	/// <summary>
	/// Only ever raises a cell to 1; false never clears it, and values 2 or 4 from UpdateObstacles
	/// are left intact. Call UpdateObstacles afterwards to refresh flags.
	/// </summary>
	public void SetObstacle(int x, int y, bool blocked) {
        IntFromInt2 index = (cx, cy) => ((cx + 1) + ((cy + 1) * stride));

        if (blocked) {
			if (obstacles[index(x, y)] < 1) 
				obstacles[index(x, y)] = 1;
		} 
	}	
	
	public float GetDensity(float x, float y)
	{
		float cellX = (x * width);
		float cellY = (y * height);
		
		// With one step there is no blending, so the live field is read; otherwise the
		// interpolated field is read.
		if (updateStepCount == 1)
		{
			return (Bilerp (density, cellX, cellY));
		}
		else
		{
			return (Bilerp (densityCurrent, cellX, cellY));
		}
	}
	
	public Vector2 GetVelocity(float x, float y)
	{
		float cellX = (x * width);
		float cellY = (y * height);
		
		if (updateStepCount == 1)
		{
			float velX = Bilerp(velocityX, cellX, cellY);
			float velY = Bilerp(velocityY, cellX, cellY);
			return (new Vector2(velX, velY));
		}
		else
		{
			float velX = Bilerp(velocityXCurrent, cellX, cellY);
			float velY = Bilerp(velocityYCurrent, cellX, cellY);
			return (new Vector2(velX, velY));
		}
	}
	
	public Vector2 GetVelocity (int x, int y)
	{
		if (updateStepCount == 1)
		{
			float velX = velocityX[x + 1 + (y + 1) * stride];
			float velY = velocityY[x + 1 + (y + 1) * stride];
			return (new Vector2 (velX, velY));
		}
		else
		{
			float velX = velocityXCurrent[x + 1 + (y + 1) * stride];
			float velY = velocityYCurrent[x + 1 + (y + 1) * stride];
			return (new Vector2 (velX, velY));
		}
	}
	
	/// <summary>
	/// alpha is unused; the blend factor comes from the step counter. With 3 steps, step 1 gives t
	/// = 1/3 between the last two completed states.
	/// </summary>
	public void Interpolate (float alpha)
	{
		if (updateStepCount == 1)
		{
			return;
		}
		
		// fixedDeltaTime cancels, leaving updateStep / updateStepCount; it is 0 when the Time step
		// is zero, giving NaN.
		float t = updateStep * Time.fixedDeltaTime / (updateStepCount * Time.fixedDeltaTime);
		t -= Mathf.Floor (t);

        for (int i = 0; i < cellCount; i++)
		{
			velocityXCurrent[i] = velocityXFrom[i] * (1.0f - t) + velocityXTo[i] * t;
			velocityYCurrent[i] = velocityYFrom[i] * (1.0f - t) + velocityYTo[i] * t;
			densityCurrent[i] = densityFrom[i] * (1.0f - t) + densityTo[i] * t;
		}
	}
	
	/// <summary>
	/// First of three steps: velocity diffusion and projection. The Prev fields are cleared first
	/// so the diffusion source starts at zero.
	/// </summary>
	public void Update_1_3 ()
	{
		ZeroField(velocityXPrev);
		ZeroField(velocityYPrev);
		ZeroField(densityPrev);
		
		Swap(ref velocityX, ref velocityXPrev);
		Swap(ref velocityY, ref velocityYPrev);
		simulator.Diffuse2(velocityX, velocityXPrev, velocityY, velocityYPrev, boundaryFlags);
		simulator.Project(velocityX, velocityY, velocityXPrev, velocityYPrev, boundaryFlags);
	}
	
	/// <summary>
	/// Swapping again makes the projected result the advection source.
	/// </summary>
	public void Update_2_3 ()
	{
		Swap(ref velocityX, ref velocityXPrev);
		Swap(ref velocityY, ref velocityYPrev);
		simulator.Advect(1, velocityX, velocityXPrev, velocityXPrev, velocityYPrev, timeStep, boundaryFlags);
		simulator.Advect(2, velocityY, velocityYPrev, velocityXPrev, velocityYPrev, timeStep, boundaryFlags);
		simulator.Project(velocityX, velocityY, velocityXPrev, velocityYPrev, boundaryFlags);
	}
	
	/// <summary>
	/// Last step: density transport and decay, then PostUpdate records the finished state for
	/// blending.
	/// </summary>
	public void Update_3_3 ()
	{
		simulator.Diffuse (0, densityPrev, density, boundaryFlags);
		simulator.Advect (0, density, densityPrev, velocityX, velocityY, timeStep, boundaryFlags);
		
		MultiplyField(density, (1.0f - Fluids2Option.instance.densityDecay));
		MultiplyField(velocityX, (1.0f - Fluids2Option.instance.velocityDecay));
		MultiplyField(velocityY, (1.0f - Fluids2Option.instance.velocityDecay));
		
		PostUpdate ();
	}
	
	public void Update_1_2 ()
	{
		ZeroField(velocityXPrev);
		ZeroField(velocityYPrev);
		ZeroField(densityPrev);
		
		ProcessVelocity1 (velocityX, velocityY, velocityXPrev, velocityYPrev, timeStep);
	}
	
	public void Update_2_2 ()
	{
		ProcessVelocity2 (velocityX, velocityY, velocityXPrev, velocityYPrev, timeStep);
		ProcessDensity (density, densityPrev, velocityX, velocityY, timeStep);
		ProcessAttenuation ();

		PostUpdate();
		
	}
	
	/// <summary>
	/// Rotates the blend buffers: the previous target becomes the start, and the finished live
	/// fields are copied into the new target. Copies, not swaps, so the live arrays stay owned by
	/// the solver.
	/// </summary>
	public void PostUpdate ()
	{
		float[] swap = densityFrom;
		densityFrom = densityTo;
		densityTo = swap;
		
		swap = velocityXFrom;
		velocityXFrom = velocityXTo;
		velocityXTo = swap;
		
		swap = velocityYFrom;
		velocityYFrom = velocityYTo;
		velocityYTo = swap;

		CopyField(densityTo, density);
		CopyField(velocityXTo, velocityX);
		CopyField(velocityYTo, velocityY);
	}
	
	public void Update_1_1()
	{
		Update_OLD (0.1f);
	}
	
	public void ProcessAttenuation()
	{
		MultiplyField(density, (1.0f - Fluids2Option.instance.densityDecay));
		MultiplyField(velocityX, (1.0f - Fluids2Option.instance.velocityDecay));
		MultiplyField(velocityY, (1.0f - Fluids2Option.instance.velocityDecay));
	}
	
	public void Update_OLD(float deltaTime)
	{
		ZeroField(velocityXPrev);
		ZeroField(velocityYPrev);
		ZeroField(densityPrev);
		
		ProcessVelocity(velocityX, velocityY, velocityXPrev, velocityYPrev, timeStep);
		ProcessDensity (density, densityPrev, velocityX, velocityY, timeStep);
		ProcessAttenuation();
	}
	
	private delegate int IntFromInt2(int x, int y);
	private delegate int IntFromVoid();

	private delegate void UpdateFunctor ();
	private UpdateFunctor[] updateFunctors;
	
	/// <summary>
	/// Runs one slice of the update; a full simulation step completes every updateStepCount calls.
	/// </summary>
	public void Update (float deltaTime)
	{
		updateFunctors[updateStep]();
		updateStep = (updateStep + 1) % updateStepCount;
	}
	
	/// <summary>
	/// Reallocates every field, so any references handed out earlier go stale, and all obstacles
	/// are cleared.
	/// </summary>
	public void Reset ()
	{
		density = new float[cellCount];
		densityPrev = new float[cellCount];
		velocityX = new float[cellCount];
		velocityXPrev = new float[cellCount];
		velocityY = new float[cellCount];
		velocityYPrev = new float[cellCount];

		velocityXFrom = new float[cellCount];
		velocityYFrom = new float[cellCount];
		densityFrom = new float[cellCount];
		velocityXTo = new float[cellCount];
		velocityYTo = new float[cellCount];
		densityTo = new float[cellCount];

		velocityXCurrent = new float[cellCount];
		velocityYCurrent = new float[cellCount];
		densityCurrent = new float[cellCount];
		
		obstacles = new int[cellCount];
		boundaryFlags = new int[cellCount];

		for (int i = 0; i < cellCount; i++)
		{
			densityPrev [i] = velocityXPrev [i] = velocityYPrev[i] = density[i] = velocityX [i] = velocityY[i] = 0.0f;
			velocityXFrom [i] = velocityYFrom [i] = densityFrom[i] = velocityXTo[i] = velocityYTo [i] = densityTo[i] = velocityXCurrent [i] = velocityYCurrent [i] = densityCurrent[i] = 0.0f;
			obstacles [i] = 0;
			boundaryFlags[i] = 0;
		}
	}
	
	public void Pump2(Vector2 position, float strength, float spread)
	{
		// Injects only at the start of a cycle so a pump never lands between split steps of one
		// update.
		if (updateStep != 0) return;
		if (strength <= 0) return;
		
		float cellX = (position.x * width);
		float cellY = (position.y * height);
		
		simulator.Pump((int)cellX, (int)cellY, strength, velocityX, velocityY, density);
	}
	
	private void ProcessDensity(float[] dens, float[] densPrev, float[] velX, float[] velY, float dt)
	{
		simulator.Diffuse (0, densPrev, dens, boundaryFlags);
		simulator.Advect (0, dens, densPrev, velX, velY, dt, boundaryFlags);
	}
	
	/// <summary>
	/// Swaps act on the local parameters only; the caller's fields keep their references, so
	/// results land in whichever array the simulator wrote through.
	/// </summary>
	private void ProcessVelocity(float[] velX, float[] velY, float[] velXPrev, float[] velYPrev, float dt)
	{
		Swap (ref velX, ref velXPrev);
		Swap (ref velY, ref velYPrev);
		simulator.Diffuse2 (velX, velXPrev, velY, velYPrev, boundaryFlags);
		simulator.Project (velX, velY, velXPrev, velYPrev, boundaryFlags);
		Swap (ref velX, ref velXPrev);
		Swap (ref velY, ref velYPrev);
		simulator.Advect (1, velX, velXPrev, velXPrev, velYPrev, dt, boundaryFlags);
		simulator.Advect (2, velY, velYPrev, velXPrev, velYPrev, dt, boundaryFlags);
		simulator.Project (velX, velY, velXPrev, velYPrev, boundaryFlags);
	}
	
	private void ProcessVelocity1(float[] velX, float[] velY, float[] velXPrev, float[] velYPrev, float dt)
	{
		Swap (ref velX, ref velXPrev);
		Swap (ref velY, ref velYPrev);
		simulator.Diffuse2 (velX, velXPrev, velY, velYPrev, boundaryFlags);
		simulator.Project (velX, velY, velXPrev, velYPrev, boundaryFlags);
		Swap (ref velX, ref velXPrev);
		Swap (ref velY, ref velYPrev);
		simulator.Advect (1, velX, velXPrev, velXPrev, velYPrev, dt, boundaryFlags);
		simulator.Advect (2, velY, velYPrev, velXPrev, velYPrev, dt, boundaryFlags);
	}
	
	private void ProcessVelocity2(float[] velX, float[] velY, float[] velXPrev, float[] velYPrev, float dt)
	{
		simulator.Project (velX, velY, velXPrev, velYPrev, boundaryFlags);
	}
	
	private void SetBorderObstacle()
	{
		System.Random random = new System.Random();
		
		// Starts one past the row start and pre-increments again, so each row writes indices
		// y*stride+2 through y*stride+width+1; the last lands in the right border column.
		for (int y = 1; y <= height; y++)
		{
			int index = y * stride;
			++index;
			for (int x = 1; x <= width; x++)
			{
				if (random.NextDouble() > 0.1)
				{
					obstacles[++index] = 1;
				}
				else
				{
					obstacles[++index] = 0;
				}
			}
		}
		
		UpdateObstacles();
	}
	
	private float Bilerp(float[] field, float x, float y)
	{
		// Clamped just below width-1 so x0+1 stays inside the grid; at x = width-1.0005 the sample
		// reads columns width-2 and width-1.
		x = Mathf.Clamp(x, 0.0f, width - 1.0005f);
		y = Mathf.Clamp(y, 0.0f, height - 1.0005f);

		int x0 = (int)x;
		int y0 = (int)y;
		
		float fx = x - x0;
		float fy = y - y0;
		
		int index = x0 + 1 + (y0 + 1) * stride;
		float v00 = field[index];
		float v10 = field[index + 1];
		float v11 = field[index + 1 + stride];
		float v01 = field[index + stride];

		float result = v00 * (1.0f - fx) * (1.0f - fy)
			+ v10 * fx * (1.0f - fy)
				+ v11 * fx * fy
				+ v01 * (1.0f - fx) * fy;
		
		return (result);
	}
	
	private void ZeroField(float[] field)
	{
		Array.Clear(field, 0, field.Length);
	}
	 
	private void MultiplyAddField(float[] target, float[] source, float factor)
	{
		for (int i = 0; i < cellCount; i++)
		{
			target[i] = target[i] + factor * source[i];
		}
	}
	
	private void CopyField(float[] destination, float[] source)
	{
		Array.Copy(source, destination, source.Length);
	}
	
	private static void Swap (ref float[] first, ref float[] second)
	{
		float[] temp = first;
		first = second;
		second = temp;
	}
	
	private void MultiplyField(float[] field, float factor)
	{
		for (int i = 0; i < cellCount; i++)
		{
			field[i] = field[i] * factor;
		}
	}
}
