/// <summary>
/// Settings of the grid fluid (Fluid2): solver iterations, how many frames one step is split
/// over, decay per step and the shape of the tank's side walls.
/// </summary>
public class Fluids2Option
{
	public static Fluids2Option instance = new Fluids2Option();

	public int iterations = 4;
	public int updateSteps = 1;
	public float velocityDecay = 0.02f;
	public float densityDecay = 0.05f;
	public int sideBorder = 1;
	public float lowerBorderRatio = 0.3f;
	public float upperBorderRatio = 0.7f;
}
