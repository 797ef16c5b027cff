/*
 * Supplies a single shared calculation chain part manager for the object model workbook, built
 * through a private constructor, whose SaveCore override returns null instead of a work item.
 */
using System;
using Infragistics.Documents.Core;
using Infragistics.Documents.OfficeOpenXml.Core;
using Infragistics.Documents.OfficeOpenXml.Core.PartManagers;
using Infragistics.Documents.OfficeOpenXml.Excel;
using Infragistics.Documents.OfficeOpenXml.Excel.PartManagers;

namespace Infragistics.Documents.Excel.Serialization.Excel2007.XLSX.PartManagers
{
	
	#region ObjectModelCalcChainPartManager Class

	/// <summary>
	/// An <see cref="CalcChainPartManager">CalcChainPartManager</see> for loading and saving a WPF Object Model workbook.
	/// </summary>
	internal sealed class ObjectModelCalcChainPartManager : CalcChainPartManager
	{
		private ObjectModelCalcChainPartManager()
		{ }

		/// <summary>
		/// Returns null without writing anything to the part stream; this class does not override
		/// loading.
		/// </summary>
		protected override WorkItem SaveCore( object context )
		{
			return null;
		}

		public static readonly ObjectModelCalcChainPartManager Instance = new ObjectModelCalcChainPartManager();
	}

	#endregion ObjectModelCalcChainPartManager Class
}
