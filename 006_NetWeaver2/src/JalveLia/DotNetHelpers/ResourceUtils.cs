/*
 * Lists the entries of the resource set whose base name is an assembly name followed by ".g",
 * returning them as a key-to-value dictionary, and answers whether a key is present. Every
 * overload funnels into GetResourcePaths(Assembly, string). Overloads without an Assembly use the
 * assembly that contains this class, and ResourceExists builds the full dictionary on each call
 * before looking up one key.
 */
using System.Diagnostics;
using System.Reflection;
using System.Resources;

namespace JalveLia.DotNetHelpers
{
    public static class ResourceUtils
    {
        public static Dictionary<string, object> GetResourcePaths(Assembly asm, string assemblyName)
        {
            var result = new Dictionary<string, object>();
            var rm = new ResourceManager(assemblyName + ".g", asm);
            try
            {
                {
                    // Uses the current thread culture, creating the set if needed and falling back
                    // to parent cultures; a null set leaves the dictionary empty.
                    var resourceSet = rm.GetResourceSet(Thread.CurrentThread.CurrentCulture, true, true);
                    var enumerator = resourceSet?.GetEnumerator();

                    if (enumerator != null) 
                        while (enumerator.MoveNext())
                            result.Add(enumerator.Key.ToString()!, enumerator.Value!);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing resource or a repeated key from Add, is only
                // written to debug output, so callers get an empty or partly filled dictionary
                // instead of an exception.
                Debug.WriteLine(ex.Message);
            }
            finally
            {
                rm.ReleaseAllResources();
            }

            return result;
        }
        public static Dictionary<string, object> GetResourcePaths()
        {
            return GetResourcePaths(Assembly.GetExecutingAssembly());
        }
        public static Dictionary<string, object> GetResourcePaths(Assembly asm)
        {
            var result = GetResourcePaths(asm, asm.GetName().Name!);
            return result;
        }
        public static bool ResourceExists(Assembly asm, string assemblyName, string resourcePath)
        {
            // Lookup is by exact resource key, using the dictionary's default case-sensitive
            // comparison.
            var result = GetResourcePaths(asm, assemblyName).ContainsKey(resourcePath);
            return result;
        }
        public static bool ResourceExists(string resourcePath)
        {
            return ResourceExists(Assembly.GetExecutingAssembly(), resourcePath);
        }
        public static bool ResourceExists(Assembly asm, string resourcePath)
        {
            return GetResourcePaths(asm).ContainsKey(resourcePath);
        }
    }
}
