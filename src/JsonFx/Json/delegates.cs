using System;

namespace JsonFx.Json
{
	/// <summary>
	/// Encapsulates a method that accepts an instance of an arbitrary object and writes its value to a specified <see cref="JsonWriter"/>.
	/// </summary>
	/// 
	/// <typeparam name="T">
	/// The type of the value to write.
	/// </typeparam>
	/// 
	/// <param name="writer">
	/// The <see cref="JsonWriter"/> to write to.
	/// </param>
	/// 
	/// <param name="value">
	/// The object value to write to the writer.
	/// </param>
	/// 
	/// <remarks>
	/// Currently supports <see cref="IJsonSerializable"/> writers  and the 
	/// <see cref="System.Object"/> type.
	/// </remarks>
	public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
