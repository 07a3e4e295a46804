using JsonFx.Json;


/// <summary>
/// Represents a method that handles the resolving of a content callback
/// </summary>
/// <param name="result">
/// The original result of the parsing
/// </param>
/// <param name="args">
/// The arguments used by the callback
/// </param>
/// <returns>
/// The replacement value or the original result
/// </returns>
public delegate object CallbackFunction(object result, params object[] args);
