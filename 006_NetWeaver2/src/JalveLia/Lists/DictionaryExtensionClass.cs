/*
 * Extension methods that store a SortedDictionary<string, object> as a UTF-8 JSON file and read it
 * back. SaveToFile serializes the whole dictionary with System.Text.Json and overwrites the file.
 * LoadFromFile reads the file's bytes, deserializes them and replaces the dictionary's contents
 * with the loaded pairs.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.Json;
using System.Text;

namespace JalveLia.Lists
{
    
    public static class DictionaryExtensionClass
    {
        
        public static void LoadFromFile(this SortedDictionary<string, object> dictionary, string fn)
        {
            var fi = new FileInfo(fn);
            using (var fs = fi.OpenRead())
            {
                var bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                fs.Close();
          

                string json = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                
                var loaded = JsonSerializer.Deserialize<SortedDictionary<string, object>>(json);
                // The target is cleared only when it is not null. Values come back as JsonElement,
                // not their original types, because the declared value type is object.
                if (dictionary != null)
                {
                    dictionary.Clear();
                    if (loaded != null)
                        foreach (var pair in loaded)
                            dictionary[pair.Key] = pair.Value;
                }
            }
        }

        public static void SaveToFile(this SortedDictionary<string, object> dictionary, string fn)
        {
            var fi = new FileInfo(fn);
            using (var fs = fi.Create())
            {
                var json = JsonSerializer.Serialize(dictionary);

                fs.Write(System.Text.Encoding.UTF8.GetBytes(json));
                fs.Flush();
                
            }
        }
    }
}
