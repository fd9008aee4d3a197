/// <summary>
/// Supported languages; _COUNT comes last and equals the number of languages.
/// </summary>
public enum E_Language
{
	French,
	Spanish,
	_COUNT
}
