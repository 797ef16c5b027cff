/*
 * Holds one site's settings: database connection details, Oracle paths, import filters and limits,
 * and native file-system roots, mostly as plain get/set properties. Three string properties are
 * paired with an enum. DataSourceType and TCArchitecture parse their text into the enum.
 * DBProvider maps its text to an enum when set and maps the enum back to a provider name when
 * read. Read-only properties build display text and flags from the stored values, such as whether
 * a date filter differs from the JF_ToolsFile reset sentinel or whether a native root path is
 * given. The constructor sets starting enum values and then calls ResetToDefaultData, which
 * callers can also use to clear an instance for reuse.
 */
using VALSALOR.Tools;
using Microsoft.VisualBasic.CompilerServices;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace PLMPerformanceAnalytics.Model.Configuration
{
    /// <summary>
    /// Settings holder with a public parameterless constructor and read/write properties; the
    /// nested DataSourceType_Enum gives its XML names through XmlEnum attributes.
    /// </summary>
    public class SiteDef_cls
    {
        private string _Id;

        /// <summary>
        /// Parsed form of DataSourceType; it becomes NotSet when the text given to that setter
        /// cannot be parsed.
        /// </summary>
        private DataSourceType_Enum _DataSourceType_AsEnum;

        /// <summary>
        /// Raw text last stored by the DataSourceType setter, or the default it chose for an empty
        /// value; it is kept even when parsing fails, so it can disagree with
        /// _DataSourceType_AsEnum.
        /// </summary>
        private string DataSourceType_lp;

        private string _SiteID;

        private string _pName;

        private string _pSite_ID;

        private bool _SiteDefFound_bol;

        private bool _SiteAktive_bol;

        private string _OracleHome;

        private string _OracleBin;

        private string _OracleTblNameInfodbaReplace;

        private string _Tns_Admin;

        private string _DBNetworkAlias;

        private string _UserName;

        private string _Password;

        private string _ImportItemSearchNames;

        private string _ImportGroupSearchNames;

        private string _ImportProjectSearchNames;

        private DateTime _ImportIrLastModDateBegin;

        private DateTime _ImportIrLastModDateEnd;

        private DateTime _ImportIrLastReleaseDateBegin;

        /// <summary>
        /// The only nullable date here, so its IsSet check uses Nullable.Equals instead of
        /// DateTime.Compare.
        /// </summary>
        private DateTime? _ImportDsLastModDateBegin;

        private DateTime _DataSyncStartDateTime;

        private int _ImportAssembMaxComp;

        private int _ImportAssembMaxLev;

        private int _ImportAssembMaxTimeSec;

        private int _ImportMsgAfterNImports;

        private string _NativeRoot_DP;

        private string _NativeBackupRoot_DP;

        private string _NativeFileMaskInclude;

        private string _NativeFileMaskExclude;

        private string _NativeMaskAp;

        private bool _NativeBOM_DoWriteFile;

        private string _NativeMetaDataRoot_DP;

        private bool _NativeBOM_DoReadFromCache;

        private string _NativeNXLoadOptions_DPNE;

        private bool _ImportReadNew;

        private bool _ImportDataCleanup;

        private int _ImportLevelType;

        private bool _ImportPrjData;

        private bool _ImportItemDataAll;

        private string _ImportObjectNewProcStateMask;

        private string _ImportObjectUpdProcStateMask;

        private string _JobMgrActivInfo;

        /// <summary>
        /// Provider name behind DBProvider; the getter overwrites it from _DBProvider_enum for the
        /// Oracle and SQL Server cases.
        /// </summary>
        private string DBProvider_lp;

        private DBProvider_enum _DBProvider_enum;

        /// <summary>
        /// Raw text from the TCArchitecture setter; it stays null until that setter runs, since
        /// neither the constructor nor ResetToDefaultData assigns it.
        /// </summary>
        private string TCArchitecture_lp;

        private TCArchitecture_enum _TCArchitecture_enum;

        private bool _ImportFs_Properties;

        private bool _ImportFs_HashCode;

        private bool _ImportMultiSiteData;

        private string _DbServerName;

        private string _DbInstanceName;

        private string _DBConnectionString;

        private int _ImportDBReconnetRetrysMax;

        private int _ImportDBReconnetWaitTime_mSec;

        private int _DbConnectionTimeOut;

        private int _DbCommandTimeout;

        private bool _System_CPUUtilization_activ;

        private string _System_CPUUtilization;

        public string Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                this._Id = value;
            }
        }

        /// <summary>
        /// Set either directly or as a side effect of DataSourceType; writing it here does not
        /// update the DataSourceType text.
        /// </summary>
        public DataSourceType_Enum DataSourceType_AsEnum
        {
            get
            {
                return this._DataSourceType_AsEnum;
            }
            set
            {
                this._DataSourceType_AsEnum = value;
            }
        }

        /// <summary>
        /// Storing the text also sets DataSourceType_AsEnum. An empty or null value is replaced by
        /// a default that depends on NativeRoot_DP (VB CompareString treats null as an empty
        /// string), so NativeRoot_DP must be assigned before this property for the file-system
        /// default to apply.
        /// </summary>
        public string DataSourceType
        {
            get
            {
                return this.DataSourceType_lp;
            }
            set
            {
                try
                {
                    if (Operators.CompareString(value, "", false) != 0)
                    {
                        this.DataSourceType_lp = value;
                    }
                    else if (this.NativeFileSysUsing_bol)
                    {
                        // No type was given but a native root path is present, so the file-system
                        // source is chosen; with NativeRoot_DP empty the TC default below is used
                        // instead.
                        this.DataSourceType_lp = Conversions.ToString(DataSourceType_Enum.NativFileSys);
                    }
                    else
                    {
                        this.DataSourceType_lp = Conversions.ToString(DataSourceType_Enum.TC);
                    }
                    // Enum.Parse without ignoreCase is case-sensitive and accepts member names or
                    // numeric text: "TC" gives TC, while "tc" or "Oracle" throws and ends in the
                    // catch below.
                    this.DataSourceType_AsEnum = (DataSourceType_Enum)Conversions.ToInteger(Enum.Parse(typeof(DataSourceType_Enum), this.DataSourceType_lp));
                }
                catch (Exception ex)
                {
                    // The exception is recorded in the VB runtime error state and cleared again,
                    // so a bad value never reaches the caller: the enum falls back to NotSet while
                    // DataSourceType still returns the unparsed text.
                    ProjectData.SetProjectError(ex);
                    this.DataSourceType_AsEnum = DataSourceType_Enum.NotSet;
                    ProjectData.ClearProjectError();
                }
            }
        }

        public string SiteID
        {
            get
            {
                return this._SiteID;
            }
            set
            {
                this._SiteID = value;
            }
        }

        public string pName
        {
            get
            {
                return this._pName;
            }
            set
            {
                this._pName = value;
            }
        }

        public string pSite_ID
        {
            get
            {
                return this._pSite_ID;
            }
            set
            {
                this._pSite_ID = value;
            }
        }

        public bool SiteDefFound_bol
        {
            get
            {
                return this._SiteDefFound_bol;
            }
            set
            {
                this._SiteDefFound_bol = value;
            }
        }

        public bool SiteAktive_bol
        {
            get
            {
                return this._SiteAktive_bol;
            }
            set
            {
                this._SiteAktive_bol = value;
            }
        }

        public string OracleHome
        {
            get
            {
                return this._OracleHome;
            }
            set
            {
                this._OracleHome = value;
            }
        }

        public string OracleBin
        {
            get
            {
                return this._OracleBin;
            }
            set
            {
                this._OracleBin = value;
            }
        }

        public string OracleTblNameInfodbaReplace
        {
            get
            {
                return this._OracleTblNameInfodbaReplace;
            }
            set
            {
                this._OracleTblNameInfodbaReplace = value;
            }
        }

        public string Tns_Admin
        {
            get
            {
                return this._Tns_Admin;
            }
            set
            {
                this._Tns_Admin = value;
            }
        }

        /// <summary>
        /// Returns Tns_Admin unchanged and has no setter of its own.
        /// </summary>
        public string TnsNames_Ora_DPNE
        {
            get
            {
                return this.Tns_Admin;
            }
        }

        public string DBNetworkAlias
        {
            get
            {
                return this._DBNetworkAlias;
            }
            set
            {
                this._DBNetworkAlias = value;
            }
        }

        public string UserName
        {
            get
            {
                return this._UserName;
            }
            set
            {
                this._UserName = value;
            }
        }

        public string Password
        {
            get
            {
                return this._Password;
            }
            set
            {
                this._Password = value;
            }
        }

        public string ImportItemSearchNames
        {
            get
            {
                return this._ImportItemSearchNames;
            }
            set
            {
                this._ImportItemSearchNames = value;
            }
        }

        public string ImportGroupSearchNames
        {
            get
            {
                return this._ImportGroupSearchNames;
            }
            set
            {
                this._ImportGroupSearchNames = value;
            }
        }

        public string ImportProjectSearchNames
        {
            get
            {
                return this._ImportProjectSearchNames;
            }
            set
            {
                this._ImportProjectSearchNames = value;
            }
        }

        public DateTime ImportIrLastModDateBegin
        {
            get
            {
                return this._ImportIrLastModDateBegin;
            }
            set
            {
                this._ImportIrLastModDateBegin = value;
            }
        }

        /// <summary>
        /// True when ImportIrLastModDateBegin differs from the JF_ToolsFile.JF_DateReset sentinel
        /// that marks an unset date; ImportInfoShort uses this to choose between a start date and
        /// "from:begin".
        /// </summary>
        public bool ImportIrLastModDateBeginIsSet
        {
            get
            {
                bool result;
                if (DateTime.Compare(this.ImportIrLastModDateBegin, JF_ToolsFile.JF_DateReset) == 0)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                return result;
            }
        }

        public DateTime ImportIrLastModDateEnd
        {
            get
            {
                return this._ImportIrLastModDateEnd;
            }
            set
            {
                this._ImportIrLastModDateEnd = value;
            }
        }

        /// <summary>
        /// Same sentinel test for the end date; an unset end appears as "-&gt;to:newest" in
        /// ImportInfoShort.
        /// </summary>
        public bool ImportIrLastModDateEndIsSet
        {
            get
            {
                bool result;
                if (DateTime.Compare(this.ImportIrLastModDateEnd, JF_ToolsFile.JF_DateReset) == 0)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                return result;
            }
        }

        public DateTime ImportIrLastReleaseDateBegin
        {
            get
            {
                return this._ImportIrLastReleaseDateBegin;
            }
            set
            {
                this._ImportIrLastReleaseDateBegin = value;
            }
        }

        /// <summary>
        /// Same sentinel test, applied to the release-date start.
        /// </summary>
        public bool ImportIrLastReleaseDateBeginIsSet
        {
            get
            {
                bool result;
                if (DateTime.Compare(this.ImportIrLastReleaseDateBegin, JF_ToolsFile.JF_DateReset) == 0)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                return result;
            }
        }

        public DateTime? ImportDsLastModDateBegin
        {
            get
            {
                return this._ImportDsLastModDateBegin;
            }
            set
            {
                this._ImportDsLastModDateBegin = value;
            }
        }

        /// <summary>
        /// Nullable.Equals is true only when both values are null or both hold equal dates; the
        /// sentinel is a plain DateTime (it is passed to DateTime.Compare above), so a null start
        /// counts as set here.
        /// </summary>
        public bool ImportDsLastModDateBeginIsSet
        {
            get
            {
                bool result;
                if (Nullable.Equals<DateTime>(this.ImportDsLastModDateBegin, JF_ToolsFile.JF_DateReset))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Builds a one-line summary of the import date window, prefixed by SiteID. With SiteID
        /// "S1" and neither IR date set, the result is "[S1][from:begin-&gt;to:newest]". With both
        /// IR dates set, it is "[S1][IR's from:&lt;begin&gt;-&gt;to:&lt;end&gt;]", with the dates
        /// formatted by JF_ToolsFile in the dateTime3333 form.
        /// </summary>
        public string ImportInfoShort
        {
            get
            {
                string Result = "";
                if (this.ImportIrLastModDateBeginIsSet)
                {
                    Result += string.Format("IR's from:{0}", JF_ToolsFile.DateTimeFormat(ImportIrLastModDateBegin, JF_ToolsFile.DateTimeFormat2_enum.dateTime3333, false));
                    // The DS start is reported only inside the IR branch, so a DS start that is
                    // set while the IR start is unset does not appear.
                    if (this.ImportDsLastModDateBeginIsSet)
                    {
                        Result += string.Format(" +DS's from:{0}", JF_ToolsFile.DateTimeFormat(ImportDsLastModDateBegin, JF_ToolsFile.DateTimeFormat2_enum.dateTime3333, false));
                    }
                }
                else
                {
                    Result += "from:begin";
                }
                if (this.ImportIrLastModDateEndIsSet)
                {
                    Result += string.Format("->to:{0}", JF_ToolsFile.DateTimeFormat(ImportIrLastModDateEnd, JF_ToolsFile.DateTimeFormat2_enum.dateTime3333, false));
                }
                else
                {
                    Result += "->to:newest";
                }
                // Trim strips surrounding whitespace from the assembled text before it is wrapped
                // in brackets after the SiteID.
                return string.Format("[{0}][{1}]", SiteID, Result.Trim());
            }
        }

        public DateTime DataSyncStartDateTime
        {
            get
            {
                return this._DataSyncStartDateTime;
            }
            set
            {
                this._DataSyncStartDateTime = value;
            }
        }

        public int ImportAssembMaxComp
        {
            get
            {
                return this._ImportAssembMaxComp;
            }
            set
            {
                this._ImportAssembMaxComp = value;
            }
        }

        public int ImportAssembMaxLev
        {
            get
            {
                return this._ImportAssembMaxLev;
            }
            set
            {
                this._ImportAssembMaxLev = value;
            }
        }

        public int ImportAssembMaxTimeSec
        {
            get
            {
                return this._ImportAssembMaxTimeSec;
            }
            set
            {
                this._ImportAssembMaxTimeSec = value;
            }
        }

        public int ImportMsgAfterNImports
        {
            get
            {
                return this._ImportMsgAfterNImports;
            }
            set
            {
                this._ImportMsgAfterNImports = value;
            }
        }

        /// <summary>
        /// True when NativeRoot_DP holds any text; null and empty both give false, because VB
        /// CompareString treats null as an empty string. The DataSourceType setter reads this when
        /// it is given an empty value.
        /// </summary>
        public bool NativeFileSysUsing_bol
        {
            get
            {
                return Operators.CompareString(this.NativeRoot_DP, "", false) != 0;
            }
        }

        public string NativeRoot_DP
        {
            get
            {
                return this._NativeRoot_DP;
            }
            set
            {
                this._NativeRoot_DP = value;
            }
        }

        public string NativeBackupRoot_DP
        {
            get
            {
                return this._NativeBackupRoot_DP;
            }
            set
            {
                this._NativeBackupRoot_DP = value;
            }
        }

        /// <summary>
        /// Same test for NativeBackupRoot_DP. That field is not set by the constructor or by
        /// ResetToDefaultData, so this stays false until a path is assigned.
        /// </summary>
        public bool BackupRootDefined_Bol
        {
            get
            {
                return Operators.CompareString(this.NativeBackupRoot_DP, "", false) != 0;
            }
        }

        public string NativeFileMaskInclude
        {
            get
            {
                return this._NativeFileMaskInclude;
            }
            set
            {
                this._NativeFileMaskInclude = value;
            }
        }

        public string NativeFileMaskExclude
        {
            get
            {
                return this._NativeFileMaskExclude;
            }
            set
            {
                this._NativeFileMaskExclude = value;
            }
        }

        public string NativeMaskAp
        {
            get
            {
                return this._NativeMaskAp;
            }
            set
            {
                this._NativeMaskAp = value;
            }
        }

        public bool NativeBOM_DoWriteFile
        {
            get
            {
                return this._NativeBOM_DoWriteFile;
            }
            set
            {
                this._NativeBOM_DoWriteFile = value;
            }
        }

        public string NativeMetaDataRoot_DP
        {
            get
            {
                return this._NativeMetaDataRoot_DP;
            }
            set
            {
                this._NativeMetaDataRoot_DP = value;
            }
        }

        public bool NativeBOM_DoReadFromCache
        {
            get
            {
                return this._NativeBOM_DoReadFromCache;
            }
            set
            {
                this._NativeBOM_DoReadFromCache = value;
            }
        }

        public string NativeNXLoadOptions_DPNE
        {
            get
            {
                return this._NativeNXLoadOptions_DPNE;
            }
            set
            {
                this._NativeNXLoadOptions_DPNE = value;
            }
        }

        public bool ImportReadNew
        {
            get
            {
                return this._ImportReadNew;
            }
            set
            {
                this._ImportReadNew = value;
            }
        }

        public bool ImportDataCleanup
        {
            get
            {
                return this._ImportDataCleanup;
            }
            set
            {
                this._ImportDataCleanup = value;
            }
        }

        public int ImportLevelType
        {
            get
            {
                return this._ImportLevelType;
            }
            set
            {
                this._ImportLevelType = value;
            }
        }

        public bool ImportPrjData
        {
            get
            {
                return this._ImportPrjData;
            }
            set
            {
                this._ImportPrjData = value;
            }
        }

        public bool ImportItemDataAll
        {
            get
            {
                return this._ImportItemDataAll;
            }
            set
            {
                this._ImportItemDataAll = value;
            }
        }

        public string ImportObjectNewProcStateMask
        {
            get
            {
                return this._ImportObjectNewProcStateMask;
            }
            set
            {
                this._ImportObjectNewProcStateMask = value;
            }
        }

        public string ImportObjectUpdProcStateMask
        {
            get
            {
                return this._ImportObjectUpdProcStateMask;
            }
            set
            {
                this._ImportObjectUpdProcStateMask = value;
            }
        }

        public string JobMgrActivInfo
        {
            get
            {
                return this._JobMgrActivInfo;
            }
            set
            {
                this._JobMgrActivInfo = value;
            }
        }

        /// <summary>
        /// Keeps the provider name and DBProvider_enum in step in both directions.
        /// </summary>
        public string DBProvider
        {
            get
            {
                // Reading maps OracleClient and SqlClient back to their full provider names, so a
                // change made directly through DBProvider_enum shows up here. For FileSys,
                // OtherDBProvider and NotSetUntilNow, the last stored text is returned as is.
                switch (this.DBProvider_enum)
                {
                    case DBProvider_enum.OracleClient:
                        this.DBProvider_lp = "System.Data.OracleClient";
                        break;
                    case DBProvider_enum.SqlClient:
                        this.DBProvider_lp = "System.Data.SqlClient";
                        break;
                }
                return this.DBProvider_lp;
            }
            set
            {
                // Empty or null input defaults to the Oracle provider name, so after
                // ResetToDefaultData the enum reads OracleClient rather than NotSetUntilNow.
                if (Operators.CompareString(value, "", false) == 0)
                {
                    this.DBProvider_lp = "System.Data.OracleClient";
                }
                else
                {
                    this.DBProvider_lp = value;
                }
                // Ordinal, case-sensitive substring tests, in this order, decide the enum.
                // "System.Data.SqlClient" gives SqlClient, "MyFileSysSource" gives FileSys and
                // "System.Data.Odbc" gives OtherDBProvider. Text containing both the Oracle and
                // the Sql name matches the first test.
                if (this.DBProvider_lp.Contains("OracleClient"))
                {
                    this.DBProvider_enum = DBProvider_enum.OracleClient;
                }
                else if (this.DBProvider_lp.Contains("SqlClient"))
                {
                    this.DBProvider_enum = DBProvider_enum.SqlClient;
                }
                else if (this.DBProvider_lp.Contains("FileSys"))
                {
                    this.DBProvider_enum = DBProvider_enum.FileSys;
                }
                else if (Operators.CompareString(this.DBProvider_lp, "", false) == 0)
                {
                    this.DBProvider_enum = DBProvider_enum.NotSetUntilNow;
                }
                else
                {
                    this.DBProvider_enum = DBProvider_enum.OtherDBProvider;
                }
            }
        }

        /// <summary>
        /// Writing this changes what DBProvider returns for OracleClient and SqlClient; for the
        /// other values, DBProvider keeps returning the last stored text.
        /// </summary>
        public DBProvider_enum DBProvider_enum
        {
            get
            {
                return this._DBProvider_enum;
            }
            set
            {
                this._DBProvider_enum = value;
            }
        }

        public string TCArchitecture
        {
            get
            {
                return this.TCArchitecture_lp;
            }
            set
            {
                try
                {
                    // An empty or null value becomes the member name of
                    // TCArchitecture_enum.NotSet, which then parses back to NotSet.
                    if (Operators.CompareString(value, "", false) == 0)
                    {
                        this.TCArchitecture_lp = TCArchitecture_enum.NotSet.ToString();
                    }
                    else
                    {
                        this.TCArchitecture_lp = value;
                    }
                    // Case-sensitive parse of the stored text. An unknown name throws and is
                    // handled below, leaving the original text in TCArchitecture while the enum
                    // becomes NotSet.
                    this.TCArchitecture_enum = (TCArchitecture_enum)Conversions.ToInteger(Enum.Parse(typeof(TCArchitecture_enum), this.TCArchitecture_lp));
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    this.TCArchitecture_enum = TCArchitecture_enum.NotSet;
                    ProjectData.ClearProjectError();
                }
            }
        }

        /// <summary>
        /// Starts as TCUA from the constructor, so until TCArchitecture is assigned, this enum
        /// reads TCUA while the TCArchitecture text reads null.
        /// </summary>
        public TCArchitecture_enum TCArchitecture_enum
        {
            get
            {
                return this._TCArchitecture_enum;
            }
            set
            {
                this._TCArchitecture_enum = value;
            }
        }

        public bool ImportFs_Properties
        {
            get
            {
                return this._ImportFs_Properties;
            }
            set
            {
                this._ImportFs_Properties = value;
            }
        }

        public bool ImportFs_HashCode
        {
            get
            {
                return this._ImportFs_HashCode;
            }
            set
            {
                this._ImportFs_HashCode = value;
            }
        }

        public bool ImportMultiSiteData
        {
            get
            {
                return this._ImportMultiSiteData;
            }
            set
            {
                this._ImportMultiSiteData = value;
            }
        }

        public string DbServerName
        {
            get
            {
                return this._DbServerName;
            }
            set
            {
                this._DbServerName = value;
            }
        }

        public string DbInstanceName
        {
            get
            {
                return this._DbInstanceName;
            }
            set
            {
                this._DbInstanceName = value;
            }
        }

        public string DBConnectionString
        {
            get
            {
                return this._DBConnectionString;
            }
            set
            {
                this._DBConnectionString = value;
            }
        }

        /// <summary>
        /// Text for showing which connection is used. A non-blank connection string is returned
        /// with the value after each case-insensitive "password=" masked up to the next semicolon
        /// or the end, so "User Id=u;Password=abc;Data Source=d" becomes "User
        /// Id=u;Password=**********;Data Source=d". Otherwise the server and instance names are
        /// shown.
        /// </summary>
        public string DBConnectionInfo
        {
            get
            {
                string Result = "";
                if (!string.IsNullOrWhiteSpace(this.DBConnectionString))
                {
                    // ExplicitCapture keeps only the named groups, and Singleline lets the lazy
                    // match run across line breaks; the suffix group puts the semicolon, or
                    // nothing at the end of the text, back after the mask.
                    Result = Regex.Replace(this.DBConnectionString, "(?<token>password)=.*?(?<suffix>;|$)", "${token}=**********${suffix}", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
                }
                else
                {
                    Result = string.Format("DbServerName:{0} DbInstanceName:{1}", this.DbServerName, this.DbInstanceName);
                }
                return Result;
            }
        }

        public int ImportDBReconnetRetrysMax
        {
            get
            {
                return this._ImportDBReconnetRetrysMax;
            }
            set
            {
                this._ImportDBReconnetRetrysMax = value;
            }
        }

        public int ImportDBReconnetWaitTime_mSec
        {
            get
            {
                return this._ImportDBReconnetWaitTime_mSec;
            }
            set
            {
                this._ImportDBReconnetWaitTime_mSec = value;
            }
        }

        public int DbConnectionTimeOut
        {
            get
            {
                return this._DbConnectionTimeOut;
            }
            set
            {
                this._DbConnectionTimeOut = value;
            }
        }

        public int DbCommandTimeout
        {
            get
            {
                return this._DbCommandTimeout;
            }
            set
            {
                this._DbCommandTimeout = value;
            }
        }

        public bool System_CPUUtilization_activ
        {
            get
            {
                return this._System_CPUUtilization_activ;
            }
            set
            {
                this._System_CPUUtilization_activ = value;
            }
        }

        public string System_CPUUtilization
        {
            get
            {
                return this._System_CPUUtilization;
            }
            set
            {
                this._System_CPUUtilization = value;
            }
        }

        /// <summary>
        /// Example: SiteID "S1" and pName "North" give "S1 [North]".
        /// </summary>
        public string SiteInfoWith_SiteId_and_pName
        {
            get
            {
                return string.Format("{0} [{1}]", this.SiteID, this.pName);
            }
        }

        /// <summary>
        /// Appends ImportIrLastModDateBegin through string.Format, so the date uses the current
        /// culture's default format, not the JF_ToolsFile formatting used by ImportInfoShort.
        /// </summary>
        public string SiteInfoWith_SiteId_and_pName_and_IrLupDate
        {
            get
            {
                return string.Format("{0} [Imp.Ir.Last.Up.Date.Start:{1}]", this.SiteInfoWith_SiteId_and_pName, this.ImportIrLastModDateBegin);
            }
        }

        /// <summary>
        /// Sets starting enum values before ResetToDefaultData runs. That reset assigns an empty
        /// DBProvider, which turns DBProvider_enum into OracleClient, so the NotSetUntilNow set
        /// here does not survive construction. TCUA and the NotSet data source do survive, because
        /// the reset does not touch them.
        /// </summary>
        public SiteDef_cls()
        {
            this.DataSourceType_AsEnum = DataSourceType_Enum.NotSet;
            this.DBProvider_enum = DBProvider_enum.NotSetUntilNow;
            this.TCArchitecture_enum = TCArchitecture_enum.TCUA;
            this.ImportDBReconnetRetrysMax = 0;
            this.ImportDBReconnetWaitTime_mSec = 0;
            this.System_CPUUtilization_activ = false;
            this.System_CPUUtilization = "";
            this.ResetToDefaultData();
        }

        /// <summary>
        /// Restores connection, import and native-path settings to empty strings, false or zero,
        /// except for a command timeout of 120, a connection timeout of 60 and
        /// NativeBOM_DoReadFromCache set to true. It leaves the date filters, search names,
        /// NativeBackupRoot_DP, NativeMetaDataRoot_DP, DbServerName, DbInstanceName,
        /// ImportLevelType, ImportAssembMaxTimeSec, ImportMsgAfterNImports, DataSourceType and
        /// TCArchitecture unchanged, so a reused instance keeps those values.
        /// </summary>
        public void ResetToDefaultData()
        {
            this.Id = "";
            this.pSite_ID = "";
            this.SiteAktive_bol = false;
            this.SiteID = "";
            this.pName = "";
            this.OracleHome = "";
            this.OracleBin = "";
            this.OracleTblNameInfodbaReplace = "";
            this.Tns_Admin = "";
            this.DBNetworkAlias = "";
            this.UserName = "";
            this.Password = "";
            // This goes through the DBProvider setter, so it also sets DBProvider_enum to
            // OracleClient.
            this.DBProvider = "";
            this.DBConnectionString = "";
            this.DbCommandTimeout = 120;
            this.DbConnectionTimeOut = 60;
            this.ImportDBReconnetRetrysMax = 0;
            this.ImportDBReconnetWaitTime_mSec = 0;
            this.ImportReadNew = false;
            this.ImportDataCleanup = false;
            this.ImportObjectNewProcStateMask = "";
            this.ImportObjectUpdProcStateMask = "";
            this.ImportAssembMaxComp = 0;
            this.ImportAssembMaxLev = 0;
            this.JobMgrActivInfo = "";
            this.NativeFileMaskExclude = "";
            this.NativeFileMaskInclude = "";
            this.NativeMaskAp = "";
            // Clearing the root means a later empty DataSourceType assignment falls back to TC
            // unless a root path is set again first.
            this.NativeRoot_DP = "";
            this.NativeNXLoadOptions_DPNE = "";
            this.NativeBOM_DoWriteFile = false;
            this.NativeBOM_DoReadFromCache = true;
            this.SiteDefFound_bol = false;
            this.ImportPrjData = false;
            this.ImportItemDataAll = false;
            this.ImportMultiSiteData = false;
            this.ImportFs_Properties = false;
            this.ImportFs_HashCode = false;
            this.System_CPUUtilization_activ = false;
            this.System_CPUUtilization = "";
        }

        /// <summary>
        /// Returns the SiteID, pName and IR start-date text, for example "S1 [North]
        /// [Imp.Ir.Last.Up.Date.Start:&lt;date&gt;]".
        /// </summary>
        public override string ToString()
        {
            return this.SiteInfoWith_SiteId_and_pName_and_IrLupDate;
        }

        /// <summary>
        /// Source kinds that the DataSourceType setter parses by member name; NotSet is also the
        /// fallback when parsing fails. Each XmlEnum name equals its member name, so renaming a
        /// member changes both the XML form and the text DataSourceType accepts.
        /// </summary>
        public enum DataSourceType_Enum
        {
            [XmlEnum("NotSet")]
            NotSet,

            [XmlEnum("TC")]
            TC,

            [XmlEnum("NativFileSys")]
            NativFileSys,

            [XmlEnum("SAP")]
            SAP,

            [XmlEnum("Generic")]
            Generic
        }
    }
}
