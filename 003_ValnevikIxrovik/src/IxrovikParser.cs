/*
 * Reads a hierarchy XML file into the model and then links its blocks. Deserialization fills only
 * the ID references, so a second pass turns each Descendant and Parent ID into a direct reference
 * to the matching HBlock. LoadFromFile is a static shortcut for the same path.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Valnevik.Ixrovik
{
    public class IxrovikParser
    {
        public IxrovikDocument ParseFile(string filePath)
        {
            // Fails early with a message naming the path.
            if (!File.Exists(filePath))
                throw new FileNotFoundException($"IXROVIK file not found: {filePath}");

            var serializer = new XmlSerializer(typeof(IxrovikDocument));
            using (var reader = new StreamReader(filePath))
            {
                var document = (IxrovikDocument)serializer.Deserialize(reader)!;
                BuildBlockRelationships(document);
                return document;
            }
        }

        private void BuildBlockRelationships(IxrovikDocument document)
        {
            // A document with no blocks section or list is returned unlinked.
            if (document?.Blocks?.BlockList == null) return;

            var blocks = document.Blocks.BlockList;

            foreach (var block in blocks)
            {
                // Clearing first lets a repeat call rebuild the lists instead of duplicating
                // entries.
                block.ChildBlocks.Clear();
                block.ParentBlocks.Clear();

                if (block.Descendants?.DescendantList != null)
                {
                    foreach (var descendant in block.Descendants.DescendantList)
                    {
                        // Each reference is a linear search; with duplicate IDs the first block in
                        // list order wins, and an ID with no block is skipped.
                        var childBlock = blocks.FirstOrDefault(b => b.BlockID == descendant.ChildHBIndex);
                        if (childBlock != null)
                        {
                            block.ChildBlocks.Add(childBlock);
                        }
                    }
                }

                if (block.Parents?.ParentList != null)
                {
                    foreach (var parent in block.Parents.ParentList)
                    {
                        var parentBlock = blocks.FirstOrDefault(b => b.BlockID == parent.ParentHBIndex);
                        if (parentBlock != null)
                        {
                            block.ParentBlocks.Add(parentBlock);
                        }
                    }
                }
            }
        }

        public static IxrovikDocument LoadFromFile(string filePath)
        {
            var parser = new IxrovikParser();
            return parser.ParseFile(filePath);
        }
    }
}
