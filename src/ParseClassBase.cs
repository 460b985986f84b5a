/// <summary>
/// Base of the wrappers that read a Parse record through readable properties.
/// </summary>
public class ParseClassBase
{
	protected Parse.ParseObject parseObj;

	public ParseClassBase( Parse.ParseObject parseObject )
	{
		parseObj = parseObject;
	}
}
