/*
 * Copies an object by trying three ways in turn: ICloneable, the VALSALOR CloneObject helper and
 * an XmlSerializer round trip. It stops at the first way that returns a non-null result. Each
 * attempt catches its own exceptions, so a failure just moves on to the next way, and TryClone
 * reports false if all of them fail.
 */
using System.IO;
using System.Xml.Serialization;

namespace JFPropertyEditor.Wpf;

internal static class ObjectCloning
{
    internal static bool TryClone(this object source, out object? clone)
    {
        // The null-forgiving operator only silences the nullable warning; callers can still pass
        // null through the extension call.
        if (source == null!)
        {
            clone = null;
            return false;
        }

        if (TryCloneByICloneable(source, out clone))
        {
            return true;
        }

        if (TryCloneByJfToolsCloneObject(source, out clone))
        {
            return true;
        }

        if (TryCloneByXmlSerializer(source, out clone))
        {
            return true;
        }

        return false;
    }

    private static bool TryCloneByICloneable(object source, out object? clone)
    {
        clone = null;
        try
        {
            if (source is ICloneable cloneableSourceObject)
            {
                clone = cloneableSourceObject.Clone();
            }

            // A Clone() that returns null counts as failure, so the next way is tried.
            return clone != null;
        }
        catch (Exception)
        {
            //no logging required
            return false;
        }
    }

    private static bool TryCloneByJfToolsCloneObject(object source, out object? clone)
    {
        clone = null;
        try
        {
            clone = VALSALOR.Tools.JF_Tools.CloneObject(source);

            return clone != null;
        }
        catch (Exception)
        {
            //no logging required
            return false;
        }
    }

    private static bool TryCloneByXmlSerializer(object source, out object? clone)
    {
        clone = null;
        try
        {
            // The XmlSerializer constructor and Serialize throw for types they can't handle, such
            // as types without a public parameterless constructor; the catch turns that into
            // false.
            var serializer = new XmlSerializer(source.GetType());
            using (MemoryStream memStream = new())
            {
                serializer.Serialize(memStream, source);
                // Serialize leaves the position at the end of the stream, so it must be rewound
                // for Deserialize to read the XML back.
                memStream.Seek(0, SeekOrigin.Begin);

                clone = serializer.Deserialize(memStream);
                return clone != null;
            }
        }
        catch (Exception)
        {
            //no logging required
            return false;
        }
    }
}
