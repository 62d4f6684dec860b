/// <summary>
/// The program keeps some of its own strings (licence texts, formats, field names) hidden and looks
/// them up by number. Their table is not part of the repository and nothing here decodes them: every
/// lookup gives an empty string, so every path that needs a hidden string stays closed.
/// </summary>
internal static class StringDecoder
{
    internal static string GetString(int id) => "";
}
