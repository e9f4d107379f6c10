using Sony.Vegas;

/// <summary>
/// Vegas runs the add-in by creating this class and calling FromVegas.
/// </summary>
public class EntryPoint
{
	public void FromVegas(Vegas vegas)
	{
		new VegasQuake.VegasQuake(vegas, Script.File);
	}
}
