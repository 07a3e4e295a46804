using System;
using System.IO;
using System.Text;

namespace JsonFx.Json
{
	/// <summary>
	/// Interface for IDataWriter providers.
	/// </summary>
	public interface IDataWriterProvider
	{
		/// <summary>
		/// Gets the default <see cref="IDataWriter"/>.
		/// </summary>
		IDataWriter DefaultDataWriter { get; }


		/// <summary>
		/// Creates a new <see cref="IDataWriter"/> by extension.
		/// </summary>
		IDataWriter Find(string extension);

		/// <summary>
		/// Creates a new <see cref="IDataWriter"/> by Accept and Content-Type headers.
		/// </summary>
		/// <param name="acceptHeader">
		/// Accept header containing Content-Types.
		/// </param>
		/// <param name="contentTypeHeader">
		/// Content-Type header as default content-type when wildcard is present.
		/// </param>
		IDataWriter Find(string acceptHeader, string contentTypeHeader);
	}

	/// <summary>
	/// Interface for IDataReader providers.
	/// </summary>
	public interface IDataReaderProvider
	{
		/// <summary>
		/// Creates a new <see cref="IDataReader"/> by content type.
		/// </summary>
		IDataReader Find(string contentTypeHeader);
	}

	/// <summary>
	/// Defines object which can serialize themselves to JSON.
	/// </summary>
	public interface IJsonSerializable
	{
		/// <summary>
		/// Parses a JSON string into a .NET type.
		/// </summary>
		void ReadJson(JsonReader reader);

		/// <summary>
		/// Serializes a .NET type to a JSON string.
		/// </summary>
		void WriteJson(JsonWriter writer);
	}

	/// <summary>
	/// Defines an interface for writing data.
	/// </summary>
	public interface IDataWriter
	{
		/// <summary>
		/// Content-Type of the data written.
		/// </summary>
		/// <example>
		/// "application/json"
		/// </example>
		string ContentType { get; }

		/// <summary>
		/// Gets the preferred encoding for the output.
		/// </summary>
		System.Text.Encoding ContentEncoding { get; }

		/// <summary>
		/// Extension for a file containing the data written.
		/// </summary>
		/// <example>
		/// "json"
		/// </example>
		string FileExtension { get; }

		/// <summary>
		/// Writes data to output in this writer's content type.
		/// </summary>
		void Serialize(System.IO.TextWriter output, object data);
	}

	/// <summary>
	/// Defines an interface for reading data.
	/// </summary>
	public interface IDataReader
	{
		/// <summary>
		/// Content-Type of the data read.
		/// </summary>
		/// <example>
		/// "application/json"
		/// </example>
		string ContentType { get; }

		/// <summary>
		/// Reads input and binds it to the given Type.
		/// </summary>
		object Deserialize(System.IO.TextReader input, Type data);
	}
}
