/*
 * Loads the workbook metadata part by registering XML element callbacks that fill the load
 * manager's metadata types, cell metadata and value metadata. The callbacks also copy the raw part
 * bytes into round-trip data for saving. Load reads the whole stream into an array, restores or
 * replaces the stream so the base XML loading can read it again, and yields the round-trip data
 * once that loading finishes. The callbacks share state through the part manager's ContextStack:
 * the cellMetadata and valueMetadata callbacks push a collection, bk adds a numbered item to the
 * list on the stack and pushes it, and rc attaches records to that item. Metadata types must be
 * read before rc elements, since rc resolves its type by a 1-based index into the types list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Infragistics.Documents.Core;
using Infragistics.Documents.OfficeOpenXml.Core;
using Infragistics.Documents.OfficeOpenXml.Core.PartManagers;
using Infragistics.Documents.OfficeOpenXml.Excel;
using Infragistics.Documents.OfficeOpenXml.Excel.NamespaceDefinitions;
using Infragistics.Documents.OfficeOpenXml.Excel.PartManagers;
using Infragistics.Documents.Excel.Serialization.Excel2007.XLSX.Workbook;

namespace Infragistics.Documents.Excel.Serialization.Excel2007.XLSX.PartManagers
{
	
	#region ObjectModelMetadataPartManager Class

	/// <summary>
	/// An <see cref="MetadataPartManager">MetadataPartManager</see> for loading and saving a WPF Object Model workbook.
	/// </summary>
	internal sealed class ObjectModelMetadataPartManager : MetadataPartManager
	{
		#region Constructor

		private ObjectModelMetadataPartManager()
		{
			// Each callback is keyed by the element's full namespace-qualified name and is invoked
			// by the base XML loading for every matching element.
			this.RegisterOnElementLoadedCallback( "http://purl.oclc.org/ooxml/spreadsheetml/main/bk", LoadBKElement, true );
			this.RegisterOnElementLoadedCallback( "http://purl.oclc.org/ooxml/spreadsheetml/main/cellMetadata", LoadCellMetadataElement, true );
			this.RegisterOnElementLoadedCallback( "http://purl.oclc.org/ooxml/spreadsheetml/main/metadata", LoadMetadataElement, true );
			this.RegisterOnElementLoadedCallback( "http://purl.oclc.org/ooxml/spreadsheetml/main/metadataType", LoadMetadataTypeElement, true );
			this.RegisterOnElementLoadedCallback( "http://purl.oclc.org/ooxml/spreadsheetml/main/metadataTypes", LoadMetadataTypesElement, true );
			this.RegisterOnElementLoadedCallback( "http://purl.oclc.org/ooxml/spreadsheetml/main/rc", LoadRCElement, true );
			this.RegisterOnElementLoadedCallback( "http://purl.oclc.org/ooxml/spreadsheetml/main/valueMetadata", LoadValueMetadataElement, true );
		}

		#endregion Constructor

		#region Methods

		#region Load

		/// <summary>
		/// Called when the part referenced by this part manager needs to be loaded.
		/// </summary>
		/// <returns>A WorkItem of this package part manager containing "context" information that ends up passed to Save when the part gets saved.</returns>
		public override WorkItem<object> Load()
		{
			// Save the position of the stream
			bool canSeek = this.PartStream.CanSeek;
			// The position is only meaningful when the stream can seek; the 0 is never used
			// otherwise.
			long positionStart = canSeek ? this.PartStream.Position : 0;

			// We need to parse out the portions of the document we don't understand and preserve those.
			byte[] partData = Utilities.StreamToArray( this.PartStream );
			// StreamToArray consumes the stream, and base.Load below must read it again from the
			// start, so a seekable stream is rewound and any other stream is replaced by a
			// MemoryStream over the copied bytes.
			if ( canSeek )
				this.PartStream.Position = positionStart;
			else
				this.PartStream = new MemoryStream( partData );

			// The round-trip data is built from the byte copy rather than the stream, so the
			// position restored above is left for base.Load.
			RoundTripControlData roundTripData = RoundTripDataPartManager.Load( this.ExcelDocumentManager, partData, this.ContentType );

			// The registered element callbacks run inside base.Load; the round-trip data is
			// returned only after that work completes, and it later reaches Save as its context.
			return base.Load().Then(
				delegate
				{ 
					return WorkItem.FromResult( (object)roundTripData );
				} );
		}

		#endregion Load

		#region Save

		/// <summary>
		/// Causes this package part manager to save itself to its associated stream.
		/// </summary>
		/// <param name="context">A "context" that part managers can use.  In the case of this part manager, if context is a <see cref="RoundTripControlData"/> object, then it will 
		/// be saved to this part by this part manager</param>
		/// <returns>A WorkItem for the save operation, or null if there is nothing to save.</returns>
		public override WorkItem Save( object context )
		{
			RoundTripControlData data = context as RoundTripControlData;

			// Any other context, including null, writes nothing and returns no work item.
			if ( data == null )
				return null;

			// Unlike the other part managers in this document, this call also passes
			// SpreadsheetMLMain.Instance.
			return RoundTripDataPartManager.Save( data,
				this.ExcelDocumentManager,
				this.PartStream,
				false,
				SpreadsheetMLMain.Instance );
		}

		#endregion Save

		#endregion Methods

		#region Properties

		#region ExcelDocumentManager

		/// <summary>
		/// Gets the ObjectModelExcelDocumentManager that owns this part manager.
		/// </summary>
		public ObjectModelExcelDocumentManager ExcelDocumentManager
		{
			get { return ObjectModelMetadataPartManager.GetExcelDocumentManager( this ); }
		}

		#endregion // ExcelDocumentManager

		#endregion Properties

		#region Static

		#region Fields

		#region _instance

		/// <summary>
		/// The singleton instance of this class.
		/// </summary>
		public static readonly ObjectModelMetadataPartManager Instance = new ObjectModelMetadataPartManager();

		#endregion // _instance

		#endregion Fields

		#region Methods

		#region GetExcelDocumentManager

		private static ObjectModelExcelDocumentManager GetExcelDocumentManager( PartManagerBase partManager )
		{
			// The cast throws InvalidCastException if the owning document manager is not an
			// ObjectModelExcelDocumentManager.
			return (ObjectModelExcelDocumentManager)partManager.DocumentManager;
		}

		#endregion GetExcelDocumentManager

		#region LoadBKElement

		private static void LoadBKElement( XmlPartManagerBase partManager )
		{
			List<WorkbookMetadataItem> items = partManager.ContextStack.Get<List<WorkbookMetadataItem>>();
			
			// When the context stack yields no list, the bk element is ignored and nothing is
			// pushed, so any rc elements inside it are dropped as well.
			if ( items != null )
			{
				// Items are numbered from 1 by position: with two items already in the list, the
				// new item gets 3.
				WorkbookMetadataItem item = new WorkbookMetadataItem( items.Count + 1 );

				items.Add( item );
				// Pushing the item lets the rc elements nested in this bk attach their records to
				// it.
				partManager.ContextStack.Push( item );
			}
		}

		#endregion LoadBKElement

		#region LoadCellMetadataElement

		private static void LoadCellMetadataElement( XmlPartManagerBase partManager )
		{
			uint? count;
			// The count is read but not used; the list grows only as bk elements arrive.
			SpreadsheetMLMain.ReadCellMetadataElement( partManager, out count );

			ObjectModelExcelDocumentManager manager = ObjectModelMetadataPartManager.GetExcelDocumentManager( partManager );
			// Nested bk elements add their items to this cell metadata collection.
			partManager.ContextStack.Push( manager.LoadManager.CellMetadata );
		}

		#endregion LoadCellMetadataElement

		#region LoadMetadataElement

		private static void LoadMetadataElement( XmlPartManagerBase partManager )
		{
			// Nothing to do
		}

		#endregion LoadMetadataElement

		#region LoadMetadataTypeElement

		private static void LoadMetadataTypeElement( XmlPartManagerBase partManager )
		{
			bool adjust;
			bool assign;
			bool cellMeta;
			bool clearAll;
			bool clearComments;
			bool clearContents;
			bool clearFormats;
			bool coerce;
			bool copy;
			bool delete;
			bool edit;
			bool ghostCol;
			bool ghostRow;
			bool merge;
			uint? minSupportedVersion;
			string name;
			bool pasteAll;
			bool pasteBorders;
			bool pasteColWidths;
			bool pasteComments;
			bool pasteDataValidation;
			bool pasteFormats;
			bool pasteFormulas;
			bool pasteNumberFormats;
			bool pasteValues;
			bool rowColShift;
			bool splitAll;
			bool splitFirst;

			SpreadsheetMLMain.ReadMetadataTypeElement( partManager,
				out adjust,
				out assign,
				out cellMeta,
				out clearAll,
				out clearComments,
				out clearContents,
				out clearFormats,
				out coerce,
				out copy,
				out delete,
				out edit,
				out ghostCol,
				out ghostRow,
				out merge,
				out minSupportedVersion,
				out name,
				out pasteAll,
				out pasteBorders,
				out pasteColWidths,
				out pasteComments,
				out pasteDataValidation,
				out pasteFormats,
				out pasteFormulas,
				out pasteNumberFormats,
				out pasteValues,
				out rowColShift,
				out splitAll,
				out splitFirst );

			WorkbookMetadataType item = new WorkbookMetadataType( adjust, assign, cellMeta, clearAll, clearComments, clearContents, clearFormats, coerce, copy, delete, edit, ghostCol, ghostRow, merge,
				minSupportedVersion, name,
				pasteAll, pasteBorders, pasteColWidths, pasteComments, pasteDataValidation, pasteFormats, pasteFormulas, pasteNumberFormats, pasteValues, rowColShift, splitAll, splitFirst );


			ObjectModelExcelDocumentManager manager = ObjectModelMetadataPartManager.GetExcelDocumentManager( partManager );
			// Types are appended in document order, and this order fixes the 1-based index that rc
			// elements use.
			manager.LoadManager.MetadataTypes.Add( item );
		}

		#endregion LoadMetadataTypeElement

		#region LoadMetadataTypesElement

		private static void LoadMetadataTypesElement( XmlPartManagerBase partManager )
		{
			uint? count;
			// The count is read and discarded; each metadataType element is added separately.
			SpreadsheetMLMain.ReadMetadataTypesElement( partManager, out count );
		}

		#endregion LoadMetadataTypesElement

		#region LoadRCElement

		private static void LoadRCElement( XmlPartManagerBase partManager )
		{
			uint t;
			uint v;
			SpreadsheetMLMain.ReadRCElement( partManager, out t, out v );

			WorkbookMetadataItem item = partManager.ContextStack.Get<WorkbookMetadataItem>();

			// An rc element with no item on the context stack is read and then dropped.
			if ( item != null )
			{
				ObjectModelExcelDocumentManager manager = ObjectModelMetadataPartManager.GetExcelDocumentManager( partManager );
				List<WorkbookMetadataType> types = manager.LoadManager.MetadataTypes;
				// t is 1-based: t = 1 selects types[0], while t = 0 or any t greater than the
				// count gives a null type instead of an exception, and the record is still added.
				WorkbookMetadataType type = t > 0 && t <= (uint)types.Count ? types[ (int)t - 1 ] : null;
				WorkbookMetadataRecord record = new WorkbookMetadataRecord( type, v );
				item.Records.Add( record );
			}
		}

		#endregion LoadRCElement

		#region LoadValueMetadataElement

		private static void LoadValueMetadataElement( XmlPartManagerBase partManager )
		{
			uint? count;
			SpreadsheetMLMain.ReadValueMetadataElement( partManager, out count );
			ObjectModelExcelDocumentManager manager = ObjectModelMetadataPartManager.GetExcelDocumentManager( partManager );
			// Nested bk elements add their items to this value metadata collection.
			partManager.ContextStack.Push( manager.LoadManager.ValueMetadata );
		}

		#endregion LoadValueMetadataElement

		#endregion Methods

		#endregion Static
	}

	#endregion ObjectModelMetadataPartManager Class
}
