using System;
using Infragistics.Documents.Core;
using Infragistics.Documents.OfficeOpenXml.Core;
using Infragistics.Documents.OfficeOpenXml.Core.PartManagers;
using Infragistics.Documents.OfficeOpenXml.Excel;
using Infragistics.Documents.OfficeOpenXml.Excel.NamespaceDefinitions;
using Infragistics.Documents.OfficeOpenXml.Excel.PartManagers;
using Infragistics.Documents.Excel.Serialization.Excel2007.XLSX.Workbook;

namespace Infragistics.Documents.Excel.Serialization.Excel2007.XLSX.PartManagers
{
	#region ObjectModelRdRichValueWebImagePartManager Class

	/// <summary>
	/// An <see cref="RdRichValueWebImagePartManager">RdRichValueWebImagePartManager</see> for loading and saving a WPF Object Model workbook.
	/// </summary>
	internal sealed class ObjectModelRdRichValueWebImagePartManager : RdRichValueWebImagePartManager
	{
		#region Constructor

		private ObjectModelRdRichValueWebImagePartManager()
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
			// The whole part is held as round-trip data and is not parsed into the workbook; that
			// data becomes the context later handed to Save.
			return WorkItem.FromResult( (object)RoundTripDataPartManager.Load( this.ExcelDocumentManager, this.PartStream, this.ContentType ) );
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

			// With no round-trip data from a load there is nothing to write, so the part is
			// skipped.
			if ( data == null )
				return null;

			return RoundTripDataPartManager.Save( data,
				this.ExcelDocumentManager,
				this.PartStream,
				false );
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
			get { return ObjectModelRdRichValueWebImagePartManager.GetExcelDocumentManager( this ); }
		}

		#endregion // ExcelDocumentManager

		#endregion Properties

		#region Static

		#region Fields

		#region _instance

		/// <summary>
		/// The singleton instance of this class.
		/// </summary>
		public static readonly ObjectModelRdRichValueWebImagePartManager Instance = new ObjectModelRdRichValueWebImagePartManager();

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

	#endregion ObjectModelRdRichValueWebImagePartManager Class
}
