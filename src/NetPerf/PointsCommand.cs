namespace NetPerf
{
	/// <summary>
	/// Asks for the sequence points of the instrumented assemblies to be instrumented too.
	/// </summary>
	internal class PointsCommand
	{
	}
}
