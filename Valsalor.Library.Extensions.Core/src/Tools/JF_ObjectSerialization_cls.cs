using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace VALSALOR.Tools;

/// <summary>
/// Writes and reads objects as XML with the XmlSerializer.
/// </summary>
public class JF_ObjectSerialization_cls
{
	/// <summary>
	/// Writes the object as UTF-8 XML. The stream stays open and, when it can seek, is set back
	/// to its start so the caller can read what was written.
	/// </summary>
	public void WriteToXML_Stream( object obj, Stream stream )
	{
		WriteToXML_Stream( obj, stream, new UTF8Encoding( false ) );
	}

	public void WriteToXML_Stream( object obj, Stream stream, Encoding encoding )
	{
		var settings = new XmlWriterSettings { Encoding = encoding, Indent = true, CloseOutput = false };

		using ( XmlWriter writer = XmlWriter.Create( stream, settings ) )
			new XmlSerializer( obj.GetType() ).Serialize( writer, obj );

		if ( stream.CanSeek )
			stream.Position = 0;
	}

	public T ReadFromXMLString<T>( string xml )
	{
		using var reader = new StringReader( xml );

		return (T)new XmlSerializer( typeof( T ) ).Deserialize( reader )!;
	}
}
