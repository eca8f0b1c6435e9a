/// <summary>
/// Holds a single read-only TagId set by the constructor.
/// </summary>
internal sealed class Metadata
{
	public readonly TagId Model;

	public Metadata(TagId model)
	{
		Model = model;
	}
}
