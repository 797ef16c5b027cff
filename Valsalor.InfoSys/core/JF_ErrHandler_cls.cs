using System;
using System.Collections.Generic;

namespace VALSALOR.Tools
{
    /// <summary>
    /// Turns exceptions into the text the InfoSys and the message boxes show.
    /// </summary>
    public static class JF_ErrHandler_cls
    {
        /// <summary>Which parts of an exception the text holds.</summary>
        [Flags]
        public enum Appl_ErrMsg_Enum
        {
            None = 0,
            ErrType = 1,
            ErrMessage = 2,
            ErrSource = 4,
            ErrStackTrace = 8,
            ErrInnerExceptions = 16,
            AllTypes = ErrType | ErrMessage | ErrSource | ErrStackTrace | ErrInnerExceptions,
        }

        /// <summary>
        /// One line per part: "Appl.Msg.:" with applMsg (when given), then the exception's type, message, source and
        /// stack trace as errMsgType selects; with ErrInnerExceptions the inner exceptions follow in the same form.
        /// </summary>
        public static string MyAppl_ExToStr( Appl_ErrMsg_Enum errMsgType, Exception ex, string applMsg )
        {
            var lines = new List<string>();
            if ( !string.IsNullOrEmpty( applMsg ) )
            {
                lines.Add( "Appl.Msg.: " + applMsg );
            }

            var depth = 0;
            for ( var current = ex; current is not null; current = current.InnerException )
            {
                if ( depth > 0 )
                {
                    if ( !errMsgType.HasFlag( Appl_ErrMsg_Enum.ErrInnerExceptions ) )
                    {
                        break;
                    }
                    lines.Add( $"Inner Exception ({depth}):" );
                }

                if ( errMsgType.HasFlag( Appl_ErrMsg_Enum.ErrType ) )
                {
                    lines.Add( "Err.Type.: " + current.GetType().FullName );
                }
                if ( errMsgType.HasFlag( Appl_ErrMsg_Enum.ErrMessage ) )
                {
                    lines.Add( "Err.Msg..: " + current.Message );
                }
                if ( errMsgType.HasFlag( Appl_ErrMsg_Enum.ErrSource ) && current.Source is not null )
                {
                    lines.Add( "Err.Src..: " + current.Source );
                }
                if ( errMsgType.HasFlag( Appl_ErrMsg_Enum.ErrStackTrace ) && current.StackTrace is not null )
                {
                    lines.Add( "Err.Stack:" );
                    lines.Add( current.StackTrace );
                }
                depth++;
            }

            return string.Join( Environment.NewLine, lines );
        }
    }
}
