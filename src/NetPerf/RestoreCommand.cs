namespace NetPerf
{
	/// <summary>
	/// Copies the assemblies and symbols that <see cref="InstrumentCommand"/> backed up back to their places.
	/// </summary>
	internal class RestoreCommand : InstrumentCommand
	{
	}
}
