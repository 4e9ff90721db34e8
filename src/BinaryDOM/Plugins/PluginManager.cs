/*
 * Finds and instantiates plugin classes from .NET assemblies named by schema namespaces.
 * LoadConverter asks for an IStreamConverter and LoadFunction for an IExternalFunction. A missing
 * namespace, an unresolvable path or a failed load yields null instead of an exception.
 */
using System;
using System.IO;
using System.Reflection;

using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM.Plugins
{
    static class PluginManager
    {
        private static Object LoadPlugin(BinSchemaNamespace space, string name, Type itype)
        {
            // Only .NET namespaces with a non-empty location are loaded. A rooted location is used
            // as is, a relative one is resolved in the plugins location through FileManager, and
            // nothing is loaded when FileManager is not valid.
            if (space.Type == NameSpaceType.NAMESPACE_DOTNET && space.Location.Length > 0)
            {
                string file;

                if (Path.IsPathRooted(space.Location))
                    file = space.Location;
                else
                    if (FileManager.Valid)
                {
                    file = FileManager.GetFileName(FileLocation.LOC_PLUGINS, space.Location);
                }
                else
                    return null;
                

                try
                {
                    Assembly a = Assembly.LoadFile(file);
                    // Creates, through its parameterless constructor, the first exported class
                    // that implements itype and matches name, or any such class when name is null
                    // or empty; exceptions are swallowed.
                    foreach (Type t in a.GetExportedTypes())
                    {
                        if (t.IsClass)
                        {
                            if (name == null || name.Length == 0 || name == t.Name)
                            {
                                if (Array.Exists(t.GetInterfaces(), i => i == itype))
                                {
                                    return Activator.CreateInstance(t);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        private static Object LoadPlugin(string nspace, string name, BinSchema sch, Type itype)
        {
            BinSchemaNamespace nspaceEl = sch.FindNamespace(nspace);
            if (nspaceEl == null)
                return null;

            return LoadPlugin(nspaceEl, name, itype);
        }

        public static IStreamConverter LoadConverter(BinSchemaNamespace space, string name)
        {
            // The cast cannot fail, since LoadPlugin returns only null or an instance of a class
            // that implements the requested interface.
            return (IStreamConverter)LoadPlugin(space, name, typeof(IStreamConverter));
        }

        public static IExternalFunction LoadFunction(string nspace, string name, BinSchema sch)
        {
            return (IExternalFunction)LoadPlugin(nspace, name, sch, typeof(IExternalFunction));
        }
    }


}
