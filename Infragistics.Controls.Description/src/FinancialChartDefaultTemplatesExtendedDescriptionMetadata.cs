namespace Infragistics.Controls.Description
{
    /// <summary>
    /// Class that holds metadata properties for Infragistics.Controls.Charts.FinancialChartDefaultTemplates component.
    /// </summary>
    /// <remarks>
    /// DON'T RENAME THE PUBLIC MEMBERS OF THE CLASS.
    /// There is a typemodule based on this class that uses naming conventions and this public members and public members' names.  
    /// </remarks>
    //dontobfuscate as it is used by client metadata
    [System.Runtime.CompilerServices.DontObfuscate]
    public class FinancialChartDefaultTemplatesExtendedDescriptionMetadata 
    {
        /// <summary>
        /// The method is invoked by the Descriptions framework when generating the server-side descriptions.
        /// The given description context is where the descriptions code can register.  
        /// </summary>
        public static void Register(TypeDescriptionContext context)
        {
            // no properties
        }

    }
}
