/*
 * Shrinks or converts RTF text. The optimizing path drops font table entries the text never
 * references, strips theme and color scheme groups, and re-encodes embedded Windows metafiles as
 * PNG or JPEG, while the other public path turns embedded PNG and JPEG pictures into Windows
 * metafiles. Pictures are found by regex, and their size is read from the enclosing \pict header.
 * Their hex data is decoded, redrawn through System.Drawing and GDI+, and spliced back as new hex.
 * On an exception both public methods return the last fully processed text. A static debug path
 * shared by all calls makes the conversions write their inputs, outputs and measurements to a
 * folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

// ReSharper disable InconsistentNaming
namespace Valsalor.Library.Extensions.Core
{
	public static class RichTextFormat
	{
		#region p/invoke

		/// <summary>
		/// GDI+ call that turns an enhanced metafile handle into Windows metafile bytes; with a
		/// null buffer it only returns the size needed, which ImageToWmf uses to allocate before
		/// calling again.
		/// </summary>
		[DllImport( "gdiplus.dll" )]
		private static extern uint GdipEmfToWmfBits( nint hEmf, uint bufferSize, byte[]? buffer, int mappingMode, EmfToWmfBitsFlags flags );

		/// <summary>
		/// Frees the enhanced metafile handle that ImageToWmf takes from its Metafile object.
		/// </summary>
		[DllImport( "gdi32.dll" )]
		private static extern bool DeleteEnhMetaFile( nint hEmf );

		/// <summary>
		/// Options for GdipEmfToWmfBits; only the default value is passed here.
		/// </summary>
		[Flags]
		private enum EmfToWmfBitsFlags
		{
			EmfToWmfBitsFlagsDefault  = 0x00000000,
			EmfToWmfBitsFlagsEmbedEmf = 0x00000001,
			EmfToWmfBitsFlagsIncludePlaceable = 0x00000002,
			EmfToWmfBitsFlagsNoXOrClip= 0x00000004
		}

		private const int MM_ISOTROPIC  = 7;
		private const int MM_ANISOTROPIC = 8;

		#endregion

		/// <summary>
		/// Names the format to produce; ConvertImages searches for pictures of the other kind, so
		/// PngOrJpeg means existing metafiles get converted.
		/// </summary>
		private enum TargetImageFormat
		{
			Metafile = 0,
			PngOrJpeg = 1
		}

		#region Regex

		/// <summary>
		/// Matches the whole {\fonttbl ...} group and captures its run of {\f...;} entries as
		/// "fonts"; Singleline lets entries span line breaks.
		/// </summary>
		private static readonly Regex findFontTableRegex = new( @"{\\fonttbl(?<fonts>(\s*{\\f.*?;}\s*)+)}", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
		private static readonly Regex findFontsRegex = new( @"(?<font>{\\f.*?;})", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
		/// <summary>
		/// Picks out every \f control word of one font entry, such as \f2 and \fswiss in
		/// {\f2\fswiss Arial;}; each is then searched for in the text.
		/// </summary>
		private static readonly Regex findFontsNamesRegex = new( @"\\f\w+", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
		/// <summary>
		/// Matches {\*\themedata ...} and {\*\colorschememapping ...} groups, ending the non-greedy
		/// match at the first closing brace after the keyword.
		/// </summary>
		private static readonly Regex unwantedSectionsRegex = new( @"{\\\*\\(themedata|colorschememapping)\s.+?}", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
		/// <summary>
		/// For a \wmetafileN picture, "type" is the control word, "rest" the control words up to
		/// the following whitespace, and "data" the hex run with its line breaks; ConvertImage
		/// splices around these three groups.
		/// </summary>
		private static readonly Regex findWMetafileRegex = new( @"(?<type>\\wmetafile\d+)(?<rest>[\\\w]*\s+)(?<data>[\w\r\n]+)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
		/// <summary>
		/// Same group layout as findWMetafileRegex, for \pngblip and \jpegblip pictures.
		/// </summary>
		private static readonly Regex findPngOrJpegRegex = new( @"(?<type>\\(pngblip|jpegblip))(?<rest>[\\\w]*\s+)(?<data>[\w\r\n]+)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
		/// <summary>
		/// Tested against 6-character windows, so \pict must be followed by a non-word character,
		/// which rules out longer words starting with pict.
		/// </summary>
		private static readonly Regex pictHeaderRegex = new( @"\\pict[^\w]", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
		/// <summary>
		/// Reads numeric picture properties, e.g. \picw200 gives prop "picw" and val 200.
		/// </summary>
		private static readonly Regex pictPropertiesRegex = new( @"\\(?<prop>pic[a-z]+)(?<val>\d+)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase );
		private static readonly Regex fixedLengthSubstringRegex = new( @".{1,120}", RegexOptions.Compiled | RegexOptions.Singleline );

		#endregion

		/// <summary>
		/// Each step's result replaces rtf in order, so if a later step throws, the text from the
		/// finished steps is returned.
		/// </summary>
		public static string Optimize( string rtf )
		{
			try
			{
				rtf = RemoveUnusedFonts( rtf );
				rtf = RemoveUnwantedSections( rtf );
				rtf = ConvertImages( rtf, TargetImageFormat.PngOrJpeg );

				return rtf;
			}
			catch ( Exception )
			{
				return rtf;
			}
		}
		/// <summary>
		/// ConvertImages only hands back a string once every picture is done, so any exception
		/// returns the input unchanged.
		/// </summary>
		public static string ConvertPngAndJpegToMetafiles( string rtf )
		{
			try
			{
				return ConvertImages( rtf, TargetImageFormat.Metafile );
			}
			catch ( Exception )
			{
				return rtf;
			}
		}

		#region Private Methods

		/// <summary>
		/// Rebuilds the font table with only the entries used after the table or named by \deff,
		/// copying the text before and after the table as is. Without a font table the input is
		/// returned; if no entry is used, an empty table is written.
		/// </summary>
		private static string RemoveUnusedFonts( string rtf )
		{
			var fontTableMatch = findFontTableRegex.Match( rtf );

			if ( !fontTableMatch.Success )
			{
				return rtf;
			}

			string fontTableText = fontTableMatch.Groups[ "fonts" ].Value;
			// Only text after the table, plus the default font named in the header, is searched,
			// so the table's own entries never count as uses.
			string rtfContent = rtf.Substring( fontTableMatch.Index + fontTableMatch.Length );
			// The \deffN number from the header is added to the searched text, so the default font
			// is kept even if never named; the trailing space lets the non-word check below match.
			var defaultFontMatch = Regex.Match( rtf.Substring( 0, fontTableMatch.Index ), @"\\deff(\d+)" );

			if ( defaultFontMatch.Success )
			{
				rtfContent += "\\f" + defaultFontMatch.Groups[ 1 ].Value + " ";
			}

			var fontsDef = findFontsRegex.Matches( fontTableText )
			                             .OfType<Match>()
			                             .Select( x => x.Value )
			                             .ToList();
			var keepFonts = new List<string>();

			foreach ( string fontDef in fontsDef )
			{
				// An entry is kept if any of its \f words appears followed by a non-word
				// character, ignoring case, so a text using only \f10 does not keep \f1.
				var fontIsUsed = findFontsNamesRegex.Matches( fontDef )
				                              .OfType<Match>()
				                              .Select( x => x.Value )
				                              .ToList()
				                              .Select( x => Regex.Escape( x ) + @"[^\w]" )
				                              .Select( x => new Regex( x, RegexOptions.Singleline | RegexOptions.IgnoreCase ) )
				                              .Any( r => r.IsMatch( rtfContent ) );

				if ( fontIsUsed )
				{
					keepFonts.Add( fontDef );
				}
			}

			var sb = new StringBuilder( rtf.Length );

			sb.Append( rtf.Substring( 0, fontTableMatch.Index ) );
			sb.AppendLine( "{\\fonttbl" );

			foreach ( string fontDef in keepFonts )
			{
				sb.AppendLine( fontDef );
			}
			sb.AppendLine( "}" );
			sb.Append( rtf.Substring( fontTableMatch.Index + fontTableMatch.Length ) );
			return sb.ToString();
		}
		private static string RemoveUnwantedSections( string rtf )
		{
			return unwantedSectionsRegex.Replace( rtf, "" );
		}

		/// <summary>
		/// Handles one match at a time: finds the enclosing \pict header, reads the pixel size and,
		/// if both sides are known, replaces the picture in rtf before searching the updated text
		/// again. Pictures without a header or size stay unchanged.
		/// </summary>
		private static string ConvertImages( string rtf, TargetImageFormat targetImageFormat )
		{
			int searchStartIndex = 0;

			Regex regex = targetImageFormat switch
			              {
				              TargetImageFormat.Metafile => findPngOrJpegRegex,
				              TargetImageFormat.PngOrJpeg => findWMetafileRegex,
				              _ => throw new ArgumentOutOfRangeException( nameof(targetImageFormat), targetImageFormat, null )
			              };

			for ( var pictureMatch = regex.Match( rtf, searchStartIndex )
			    ; pictureMatch.Success
			    ; pictureMatch = regex.Match( rtf, searchStartIndex ) )
			{
				int pictStartIndex = -1;
				int pictEndIndex = pictureMatch.Groups[ "data" ].Index - 1;
				// The next search starts just before this picture's hex data, so it moves past
				// this picture's control word.
				searchStartIndex = pictEndIndex;

				#region Find pict properties

				// Scans backward one character at a time, testing 6-character windows, for the
				// nearest \pict that opens this picture's group.
				for ( int i = pictureMatch.Index; i > 0; i-- )
				{
					string section = rtf.Substring( i, 6 );

					if ( !pictHeaderRegex.IsMatch( section ) )
					{
						continue;
					}

					pictStartIndex = i;

					break;
				}

				if ( pictStartIndex == -1 )
				{
					#region Image data not found

					continue;

					#endregion
				}

				// The header runs from \pict up to the hex data, so both \pict properties and blip
				// control words lie in it.
				string pictHeader = rtf.Substring( pictStartIndex, pictEndIndex - pictStartIndex );
				var pictProps = pictPropertiesRegex.Matches( pictHeader )
				                                   .OfType<Match>()
				                                   .Select( x => new { Property = x.Groups[ "prop" ].Value, Value = int.Parse( x.Groups[ "val" ].Value ) } )
				                                   .ToList();

				// If a property occurs more than once, the first occurrence is used.
				int? picw = pictProps.FirstOrDefault( x => x.Property == "picw" )?.Value;
				int? picwgoal = pictProps.FirstOrDefault( x => x.Property == "picwgoal" )?.Value;
				int? pich = pictProps.FirstOrDefault( x => x.Property == "pich" )?.Value;
				int? pichgoal = pictProps.FirstOrDefault( x => x.Property == "pichgoal" )?.Value;

				// A missing width or height is derived from the goal value with integer division
				// by 15, e.g. \picwgoal1500 gives 100 and 1510 gives 100 as well.
				if ( picw == null && picwgoal != null)
				{
					picw = picwgoal / 15;
				}

				if ( pich == null && pichgoal != null)
				{
					pich = pichgoal / 15;
				}
				#endregion

				if ( ( picw == null ) || ( pich == null ) )
				{
					continue;
				}

				rtf = ConvertImage( rtf, pictureMatch, picw.Value, pich.Value, targetImageFormat );
			}
			return rtf;
		}

		/// <summary>
		/// Builds the new text from the text before the old control word, the new control word, the
		/// original "rest" group, the new hex and everything after the old data. A failed
		/// conversion returns rtf unchanged; a hex decode error is not caught here and reaches the
		/// public method's handler.
		/// </summary>
		private static string ConvertImage( string rtf,
		                                    Match pictureMatch,
		                                    int widthPx,
		                                    int heightPx,
		                                    TargetImageFormat targetImageFormat )
		{
			byte[] sourceBytes = HexStringToByteArray( pictureMatch.Groups[ "data" ].Value );

			if ( !TryConvertImage( sourceBytes, widthPx, heightPx, targetImageFormat, out string imageFormat, out byte[] imageData ) )
			{
				return rtf;
			}

			string hexString = ByteArrayToHexString( imageData );
			var rtfBuilder = new StringBuilder( rtf.Length );
			var typeGroup = pictureMatch.Groups[ "type" ];
			var restGroup = pictureMatch.Groups[ "rest" ];
			var dataGroup = pictureMatch.Groups[ "data" ];

			rtfBuilder.Append( rtf.Substring( 0, typeGroup.Index ) );
			rtfBuilder.Append( imageFormat );
			rtfBuilder.Append( rtf.Substring( restGroup.Index, restGroup.Length ) );
			rtfBuilder.Append( hexString );
			rtfBuilder.Append( rtf.Substring( dataGroup.Index + dataGroup.Length ) );

			return rtfBuilder.ToString();
		}

		/// <summary>
		/// Drops line breaks and reads each character pair as one hex byte, e.g. "0A\r\nFF" gives
		/// 0x0A, 0xFF; a trailing unpaired character is ignored and a non-hex pair makes byte.Parse
		/// throw.
		/// </summary>
		private static byte[] HexStringToByteArray( string hexBytes )
		{
			hexBytes = hexBytes.Replace( "\r", "" ).Replace( "\n", "" );

			var bytes = new byte[ hexBytes.Length / 2 ];

			for ( int i = 0; i < bytes.Length; ++i )
			{
				string substring = hexBytes.Substring( i * 2, 2 );

				bytes[ i ] = byte.Parse( substring, System.Globalization.NumberStyles.HexNumber );
			}

			return bytes;
		}
		/// <summary>
		/// BitConverter gives "0A-FF-..."; without dashes the text is broken into lines of up to
		/// 120 characters, e.g. 150 bytes give 300 hex characters on lines of 120, 120 and 60, and
		/// Trim drops the last newline.
		/// </summary>
		private static string ByteArrayToHexString( byte[] bytes )
		{
			string hexBytes = BitConverter.ToString( bytes ).Replace( "-", "" );
			return fixedLengthSubstringRegex.Replace( hexBytes, "$0\n" )
			                                .Trim();
		}

		/// <summary>
		/// Any exception becomes false with an empty format and empty data, which ConvertImage
		/// treats as leaving the picture alone.
		/// </summary>
		private static bool TryConvertImage( byte[] sourceBytes,
		                                     int widthPx,
		                                     int heightPx,
		                                     TargetImageFormat targetImageFormat,
		                                     out string imageFormat,
		                                     out byte[] imageData )
		{
			try
			{
				switch ( targetImageFormat )
				{
					case TargetImageFormat.Metafile:
					{
						ImageToWmf( sourceBytes, widthPx, heightPx, out imageFormat, out imageData );

						break;
					}
					case TargetImageFormat.PngOrJpeg:
					{
						MetafileToImage( sourceBytes, widthPx, heightPx, out imageFormat, out imageData );

						break;
					}
					default:
						throw new ArgumentOutOfRangeException( nameof(targetImageFormat), targetImageFormat, null );
				}

				return true;
			}
			catch ( Exception )
			{
				imageFormat = "";
				imageData = new byte[ 0 ];

				return false;
			}
		}

		#region MetafileToImageTest

		/// <summary>
		/// Renders a metafile from disk twice, forcing PNG and then JPEG, and writes both next to
		/// it with .png and .jpg appended.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public static void MetafileToImageTest( string wmfFilePath, int widthPx, int heightPx )
		{
			byte[] metafileBytes = File.ReadAllBytes( wmfFilePath );

			MetafileToImage( metafileBytes, widthPx, heightPx, out string _, out byte[] png, forcePng:true );
			MetafileToImage( metafileBytes, widthPx, heightPx, out string _, out byte[] jpeg, forceJpeg:true);

			File.WriteAllBytes( wmfFilePath + ".png", png );
			File.WriteAllBytes( wmfFilePath + ".jpg", jpeg );
		}
		#endregion

		/// <summary>
		/// Renders the metafile onto a white widthPx by heightPx bitmap, encodes it as both JPEG
		/// and PNG, and returns one of them with its RTF control word.
		/// </summary>
		private static void MetafileToImage( byte[] metafileBytes,
		                                     int widthPx,
		                                     int heightPx,
		                                     out string imageFormat,
		                                     out byte[] imageData,
		                                     bool forcePng = false,
		                                     bool forceJpeg = false)
		{
			var rect = new RectangleF( 0, 0, widthPx, heightPx );
			var debugInfo = new StringBuilder();

			SaveDebugFile( "MetafileToImage_metafileBytes.wmf", metafileBytes );

			using ( var inputStream = new MemoryStream( metafileBytes ) )
			using ( var metafileIn = new Metafile( inputStream ) )
			using ( var bitmap = new Bitmap( widthPx, heightPx ) )
			using ( var graphics = Graphics.FromImage( bitmap ) )
			{
				//	Bitmap background color
				graphics.Clear( Color.White );

				// Ratio of bitmap size to metafile size. It is applied as a transform only when
				// the two sizes differ.
				float scaleX = (float)bitmap.Width / metafileIn.Width;
				float scaleY = (float)bitmap.Height / metafileIn.Height;

				if ( ( metafileIn.Width != bitmap.Width ) || ( metafileIn.Height != bitmap.Height ) )
				{
					graphics.PageUnit = GraphicsUnit.Pixel;
					graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
					graphics.SmoothingMode = SmoothingMode.HighQuality;
					graphics.ScaleTransform( scaleX, scaleY );
				}

				if ( UseDebug )
				{
					var header = metafileIn.GetMetafileHeader();

					debugInfo.AppendLine( $"MetafileHeader DpiX:  {header.DpiX},   DpiY: {header.DpiY}" );
					debugInfo.AppendLine( $"Metafile       Width: {metafileIn.Width},   Height: {metafileIn.Height}" );
					debugInfo.AppendLine( $"Graphics       DpiX:  {graphics.DpiX},   DpiY: {graphics.DpiY}" );
					debugInfo.AppendLine( $"Bitmap         Width: {bitmap.Width},   Height: {bitmap.Height}" );
					debugInfo.AppendLine( $"ScaleTransform scaleX: {scaleX}, scaleY: {scaleY}" );
				}

				// Drawn at the metafile's own size; with the scale above, e.g. 0.5 for a 200-wide
				// metafile in a 100-wide bitmap, it fills the bitmap.
				graphics.DrawImage( metafileIn, 0, 0, metafileIn.Width, metafileIn.Height );
				graphics.Flush();

				using ( var jpgStream = new MemoryStream() )
				using ( var pngStream = new MemoryStream() )
				{
					var jpegCodec = GetEncoder( ImageFormat.Jpeg );

					if ( jpegCodec != null )
					{
						var qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
						var encoderParameters = new EncoderParameters( 1 );
						// JPEG quality 98 on the 0 to 100 scale; with no JPEG encoder installed
						// the JPEG stream stays empty.
						encoderParameters.Param[0] = new EncoderParameter( qualityEncoder, 98L );

						bitmap.Save( jpgStream, jpegCodec, encoderParameters );
					}

					bitmap.Save( pngStream, ImageFormat.Png );

					if ( debugPath != null )
					{
						SaveDebugFile( "MetafileToImage_result.png", pngStream.ToArray() );
						SaveDebugFile( "MetafileToImage_result.jpg", jpgStream.ToArray() );
					}

					// PNG is kept unless it is at least 1.5 times the JPEG size, e.g. 140 KB
					// against 100 KB gives 1.4 and PNG, 160 KB gives 1.6 and JPEG; an empty JPEG
					// stream gives 1 and PNG.
					double pngSizeRatio = jpgStream.Length > 0
						                      ? Convert.ToDouble( pngStream.Length ) / Convert.ToDouble( jpgStream.Length )
						                      : 1;
					bool usePng = ( pngSizeRatio < 1.5 ) | forcePng;

					// Applied last, so forceJpeg wins when both flags are set.
					if ( forceJpeg )usePng = false;

					if ( UseDebug )
					{
						debugInfo.AppendLine( $"PngLength: {pngStream.Length} Bytes" );
						debugInfo.AppendLine( $"JpgLength: {jpgStream.Length} Bytes" );
						debugInfo.AppendLine( $"pngSizeRatio: {pngSizeRatio}" );
						debugInfo.AppendLine( $"usePng: {usePng}" );
						debugInfo.AppendLine( $"useJpg: {( !usePng )}" );
					}

					if ( usePng )
					{
						imageData = pngStream.ToArray();
						imageFormat = "\\pngblip";
					}
					else
					{
						imageData = jpgStream.ToArray();
						imageFormat = "\\jpegblip";
					}

					if ( UseDebug )
					{
						SaveDebugFile( "MetafileToImage_debugInfo.txt", debugInfo.ToString() );
					}
				}
			}
		}

		/// <summary>
		/// Decodes the PNG or JPEG, records it into a new enhanced metafile drawn at widthPx by
		/// heightPx, and converts that to Windows metafile bytes tagged \wmetafile8, whose 8
		/// matches the anisotropic mapping mode used in the conversion.
		/// </summary>
		private static void ImageToWmf( byte[] imageBytes,
		                                int widthPx,
		                                int heightPx,
		                                out string imageFormat,
		                                out byte[] imageData )
		{
			SaveDebugFile( "ImageToWmf_imageBytes.wmf", imageBytes );

			using ( var inputStream = new MemoryStream( imageBytes ) )
			using ( var bitmap = Image.FromStream( inputStream ) )
			using ( var graphics = Graphics.FromImage( bitmap ) )
			{
				// The bitmap's device context is the reference device for the new metafile and is
				// released right after the metafile is created.
				nint hdc = graphics.GetHdc();

				using ( var metafile = new Metafile( hdc, EmfType.EmfOnly ) )
				{
					graphics.ReleaseHdc( hdc );
					using ( var tempGraphics = Graphics.FromImage( metafile ) )
					{
						tempGraphics.DrawImage( bitmap, 0, 0, widthPx, heightPx );
					}

					// The handle from GetHenhmetafile belongs to the caller, so it is freed with
					// DeleteEnhMetaFile once the bytes are copied.
					nint hEmf = metafile.GetHenhmetafile();
					// The first call, with size zero and a null buffer, only returns the byte
					// count; the second fills a buffer of that size.
					uint requiredBufferSize = GdipEmfToWmfBits( hEmf
					                                          , (uint)0
					                                          , null
					                                          , MM_ANISOTROPIC
					                                          , EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault );
					var wmfBytes = new byte[ requiredBufferSize ];

					GdipEmfToWmfBits( hEmf
					                , requiredBufferSize
					                , wmfBytes
					                , MM_ANISOTROPIC
					                , EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault );
					DeleteEnhMetaFile( hEmf );

					imageData = wmfBytes;
					imageFormat = "\\wmetafile8";

					SaveDebugFile( "ImageToWmf_result.wmf", imageData );
				}
			}
		}

		/// <summary>
		/// Returns the installed encoder whose format GUID matches, or null if none does.
		/// </summary>
		private static ImageCodecInfo? GetEncoder( ImageFormat format )
		{
			return ImageCodecInfo.GetImageEncoders()
			                     .FirstOrDefault( x => x.FormatID == format.Guid );
		}

		#endregion

		#region Debug

		/// <summary>
		/// The path is shared by all calls; any non-empty value turns debug files on, and null or
		/// empty turns them off.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Advanced )]
		public static void SetDebugPath( string path )
		{
			debugPath = path;
		}
		/// <summary>
		/// Writes nothing unless debugging is on, then saves the text as UTF-8.
		/// </summary>
		private static void SaveDebugFile( string fileName, string text )
		{
			if ( !UseDebug )
			{
				return;
			}

			byte[] data = Encoding.UTF8.GetBytes( text );

			SaveDebugFile( fileName, data );
		}
		/// <summary>
		/// Creates the folder if needed and prefixes the file name with the local time to the
		/// second.
		/// </summary>
		private static void SaveDebugFile( string fileName, byte[] data )
		{
			if ( string.IsNullOrEmpty( debugPath ) )
			{
				return;
			}

			if ( !Directory.Exists( debugPath ) )
			{
				Directory.CreateDirectory( debugPath );
			}

			File.WriteAllBytes( Path.Combine( debugPath, $"{DateTime.Now:yyyy-MM-dd__HH-mm-ss}__{fileName}" ), data );
		}

		private static bool UseDebug => !string.IsNullOrEmpty( debugPath );

		private static string? debugPath;

		#endregion
	}
}
