/*
 * Builds object trees from XML by reflection. CreateObject takes an element, or a file's root
 * element, and either makes or reuses the target object. It then sets properties from attributes
 * and recurses into child elements. FindType maps element names to exported types through a
 * lock-guarded static cache that all instances share. PluginManager loads the assemblies matching
 * FilePattern and collects the exported types assignable to a given type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace WELTETIX.BaseControls.XmlResource
{
   // Builds objects from XML: an element names a type (or a property of its parent), attributes set properties,
   // child elements of a list property are added to it, other child elements fill or replace the property's object.
   public class XmlResourceManager
   {
      public object CreateObject(string fileName, object instance)
      {
         XmlDocument doc = new XmlDocument();
         doc.Load(fileName);
         return CreateObject(doc.DocumentElement, instance);
      }

      /// <summary>
      /// When instance is given, the element's own name is never used to find a type, and the
      /// object is filled in place. Otherwise the name goes through FindType, and the type needs a
      /// public parameterless constructor. Every attribute must match a property, or an
      /// XmlException is thrown.
      /// </summary>
      public object CreateObject(XmlElement e, object instance)
      {
         object obj = instance;
         if (obj == null)
         {
            Type t = FindType(e.LocalName);
            if (t == null)
               throw new XmlException("Unknown type: " + e.LocalName);
            obj = Activator.CreateInstance(t);
         }
         foreach (XmlAttribute a in e.Attributes)
         {
            if (!m_Helper.SetProperty(obj, a.LocalName, a.Value))
               throw new XmlException(string.Format("{0} has no property {1}", obj.GetType().Name, a.LocalName));
         }
         foreach (XmlNode n in e.ChildNodes)
         {
            XmlElement c = n as XmlElement;
            if (c == null)
               continue;
            PropertyInfo p = obj.GetType().GetProperty(c.LocalName, BindingFlags.Public | BindingFlags.Instance);
            if (p == null)
            {
               // A child that names no property becomes a new item of the object itself, but only
               // when that object is a list. The item's type comes from the child's own element
               // name.
               if (!(obj is IList))
                  throw new XmlException(string.Format("{0} has no property {1}", obj.GetType().Name, c.LocalName));
               ((IList)obj).Add(CreateObject(c, null));
               continue;
            }
            object current = p.GetValue(obj, null);
            // A list property keeps its existing items. Each element under the child is created
            // from its own type name and appended, so the child element only wraps the items.
            // Arrays skip this branch because they cannot grow.
            if (current is IList && !(current is Array))
            {
               foreach (XmlNode item in c.ChildNodes)
                  if (item is XmlElement)
                     ((IList)current).Add(CreateObject((XmlElement)item, null));
            }
            else if (c.FirstChild is XmlText)
               m_Helper.SetProperty(obj, c.LocalName, c.InnerText);
            else if (current != null && !p.PropertyType.IsValueType)
               CreateObject(c, current);
            else
               p.SetValue(obj, CreateObject(c, Activator.CreateInstance(p.PropertyType)), null);
         }
         return obj;
      }

      // A type by its full or short name; the product's own assemblies before the framework's.
      public static Type FindType(string name)
      {
         Type found;
         // Only hits are cached, so an unknown name rescans every assembly on each call.
         lock (s_Types)
         {
            if (s_Types.TryGetValue(name, out found))
               return found;
            // Non-GAC assemblies are scanned first, so a product type wins a short-name clash with
            // a framework type. Within one pass, the first match in load order wins.
            foreach (bool gac in new bool[] { false, true })
               foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
               {
                  if (asm.GlobalAssemblyCache != gac || asm.IsDynamic)
                     continue;
                  Type[] types;
                  try { types = asm.GetExportedTypes(); }
                  catch { continue; }
                  foreach (Type t in types)
                     if (t.FullName == name || t.Name == name)
                     {
                        s_Types[name] = t;
                        return t;
                     }
               }
         }
         return null;
      }

      private PropertyHelper m_Helper = new PropertyHelper();
      private static Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
   }

   // Files the resource readers open; plain files here.
   public class ArchiveManager
   {
      public static ArchiveManager GlobalInstance { get { return s_Global; } }

      public bool FileExists(string path)
      {
         return File.Exists(path);
      }

      private static ArchiveManager s_Global = new ArchiveManager();
   }

   public enum PluginTrustLevel { FullTrust }

   public enum PluginCriteria { ImplementsInterface }

   // Finds types in the plugin assemblies (FilePattern under FullTrustPath) and creates them.
   public static class PluginManager
   {
      public static string FullTrustPath;
      public static string FilePattern = "*.dll";

      public static Type[] LoadPluginTypes(PluginTrustLevel level, PluginCriteria criteria, Type type)
      {
         List<Type> list = new List<Type>();
         // A null FullTrustPath searches the current directory. An assembly that fails to load or
         // to list its types is skipped.
         foreach (string file in Directory.GetFiles(FullTrustPath ?? ".", FilePattern))
         {
            Type[] types;
            try { types = Assembly.LoadFrom(file).GetExportedTypes(); }
            catch { continue; }
            foreach (Type t in types)
               if (t != type && type.IsAssignableFrom(t))
                  list.Add(t);
         }
         return list.ToArray();
      }

      public static object CreateInstance(Type type, object[] args)
      {
         return Activator.CreateInstance(type, args);
      }
   }
}
