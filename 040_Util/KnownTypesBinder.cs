/*
 * BinaryFormatter asks BindToType for each type that it meets in a stream. The binder resolves the
 * name and returns the type only if IsKnown accepts it. A rejected type ends the whole read with a
 * SerializationException.
 */
using System;
using System.Runtime.Serialization;

namespace WELTETIX.Misc.Util
{
    /// <summary>
    /// Binds the types of a BinaryFormatter stream that the suite wrote: its own types and, of the framework, only
    /// values, strings and the collections that hold them. Any other framework type in the stream fails the read.
    /// </summary>
    public class KnownTypesBinder : SerializationBinder
    {
        /// <summary>
        /// Entries are compared with the FullName of an open generic definition, hence List`1
        /// without its arguments.
        /// </summary>
        static readonly string[] s_FrameworkTypes = {
            "System.Object", "System.String", "System.Guid", "System.DateTime", "System.TimeSpan", "System.Decimal", "System.Version",
            "System.Drawing.Size", "System.Drawing.Point", "System.Drawing.Rectangle",
            "System.Collections.ArrayList", "System.Collections.Hashtable",
            "System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2", "System.Collections.Generic.KeyValuePair`2",
            "System.Collections.Generic.GenericEqualityComparer`1", "System.Collections.Generic.ObjectEqualityComparer`1",
            "System.Collections.Generic.EnumEqualityComparer`1" };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // throwOnError is true, so a name that does not resolve also fails the read.
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            if (!IsKnown(type))
                throw new SerializationException("Type not allowed in stored data: " + type.FullName);
            return type;
        }

        static bool IsKnown(Type type)
        {
            if (type.IsArray)
                return IsKnown(type.GetElementType());
            // Example: Dictionary`2[System.String, Suite.Item] passes, because String is listed,
            // Item is the suite's own type and Dictionary`2 is listed. List`1[System.IO.FileInfo]
            // fails, because FileInfo comes from mscorlib and is not listed.
            if (type.IsGenericType)
            {
                if (!Array.TrueForAll(type.GetGenericArguments(), IsKnown))
                    return false;
                type = type.GetGenericTypeDefinition();
            }
            string assembly = type.Assembly.GetName().Name;
            // This matches by assembly name, so System.Private.CoreLib also counts as framework.
            // Types from non-framework assemblies are allowed whole.
            bool framework = assembly == "mscorlib" || assembly == "WindowsBase" || assembly.StartsWith("System") || assembly.StartsWith("Microsoft") || assembly.StartsWith("Presentation");
            return !framework || type.IsPrimitive || type.IsEnum || Array.IndexOf(s_FrameworkTypes, type.FullName) >= 0;
        }
    }
}
