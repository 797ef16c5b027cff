using System;
using Infragistics.Documents.Core;
using Infragistics.Documents.OfficeOpenXml.Core;
using Infragistics.Documents.OfficeOpenXml.Core.PartManagers;
using Infragistics.Documents.OfficeOpenXml.Excel;
using Infragistics.Documents.OfficeOpenXml.Excel.PartManagers;
using Infragistics.Documents.Excel.Serialization.Excel2007.XLSX.Workbook;

namespace Infragistics.Documents.Excel.Serialization.Excel2007.XLSX.PartManagers
{
	#region ObjectModelActiveXBinaryPartManager Class

	/// <summary>
	/// An <see cref="ActiveXBinaryPartManager">ActiveXBinaryPartManager</see> for loading and saving a WPF Object Model workbook.
	/// </summary>
	internal sealed class ObjectModelActiveXBinaryPartManager : ActiveXBinaryPartManager
	{
		#region Constructor

		private ObjectModelActiveXBinaryPartManager()
		{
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
			// The binary part is read from its current position to the end and kept byte for byte,
			// with no parsing, so it can be written back unchanged.
			return WorkItem.FromResult( (object)new BinaryData( Utilities.StreamToArray( this.PartStream ) ) );
		}

		#endregion Load

		#region Save

		/// <summary>
		/// Causes this package part manager to save itself to its associated stream.
		/// </summary>
		/// <param name="context">A "context" that part managers can use.  In the case of this part manager, if context is a <see cref="BinaryData"/> object, then its 
		/// buffer will be written to this part by this part manager</param>
		/// <returns>A null reference (Nothing in VB) but may not be in the future.</returns>
		public override WorkItem Save( object context )
		{
			BinaryData binData = context as BinaryData;
			// Without buffered bytes from a load the part is left empty.
			if ( null == binData )
				return null;

			// The whole buffer is written from the stream's current position, so the saved part
			// holds exactly the bytes that were loaded.
			this.PartStream.Write( binData.Buffer, 0, binData.Buffer.Length );

			// The write above is synchronous, so there is no pending work to return.
			return null;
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
			get { return ObjectModelActiveXBinaryPartManager.GetExcelDocumentManager( this ); }
		}

		#endregion // ExcelDocumentManager

		#endregion Properties

		#region Static

		#region Fields

		#region _instance

		/// <summary>
		/// The singleton instance of this class.
		/// </summary>
		public static readonly ObjectModelActiveXBinaryPartManager Instance = new ObjectModelActiveXBinaryPartManager();

		#endregion _instance

		#endregion Fields

		#region Methods

		#region GetExcelDocumentManager

		private static ObjectModelExcelDocumentManager GetExcelDocumentManager( PartManagerBase partManager )
		{
			return (ObjectModelExcelDocumentManager)partManager.DocumentManager;
		}

		#endregion GetExcelDocumentManager

		#endregion Methods

		#endregion Static
	}

	#endregion ObjectModelActiveXBinaryPartManager Class
}
