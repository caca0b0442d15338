/*
 * Describes the XML layout of a hierarchy file so XmlSerializer can map elements onto objects: a
 * root holds a summary, a list of levels with their vertical ranges and rectangles, and a list of
 * blocks. Each block names its children and parents by HBlockID value inside Descendant and Parent
 * entries. The parser then resolves those numbers into the XmlIgnore ChildBlocks and ParentBlocks
 * lists. The stored count fields are read as written, and the parser never compares them with the
 * list lengths.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valnevik.Ixrovik
{
    /// <summary>
    /// The root element must be named VALNEVIK or Deserialize throws; any of the three sections may
    /// be missing from the XML, leaving its property null.
    /// </summary>
    [XmlRoot("VALNEVIK")]
    public class IxrovikDocument
    {
        [XmlElement("StoreHModel")]
        public StoreHModel? HierarchyModel { get; set; }
        
        [XmlElement("HLevels")]
        public HLevels? Levels { get; set; }
        
        [XmlElement("HBlocks")]
        public HBlocks? Blocks { get; set; }
    }

    public class StoreHModel
    {
        [XmlElement("Name")]
        public string Name { get; set; }
        
        [XmlElement("LevelCount")]
        public int LevelCount { get; set; }
        
        [XmlElement("HBlockCount")]
        public int BlockCount { get; set; }
    }

    public class HLevels
    {
        [XmlElement("HLevelsCount")]
        public int Count { get; set; }
        
        /// <summary>
        /// XmlElement on a list means the StoreHLevel elements sit directly inside HLevels,
        /// repeated, with no extra wrapper element.
        /// </summary>
        [XmlElement("StoreHLevel")]
        public List<StoreHLevel> LevelList { get; set; }
    }

    public class StoreHLevel
    {
        [XmlElement("HLevelsCounter")]
        public int Counter { get; set; }
        
        [XmlElement("Name")]
        public string Name { get; set; }
        
        [XmlElement("BlockCount")]
        public int BlockCount { get; set; }
        
        [XmlElement("MinVerticalPos")]
        public int MinVerticalPos { get; set; }
        
        [XmlElement("MaxVerticalPos")]
        public int MaxVerticalPos { get; set; }
        
        [XmlElement("valnevikRECT")]
        public ValnevikRect Rectangle { get; set; }
    }

    public class ValnevikRect
    {
        [XmlElement("left")]
        public int Left { get; set; }
        
        [XmlElement("top")]
        public int Top { get; set; }
        
        [XmlElement("right")]
        public int Right { get; set; }
        
        [XmlElement("bottom")]
        public int Bottom { get; set; }
    }

    public class HBlocks
    {
        [XmlElement("HBlockCount")]
        public int Count { get; set; }
        
        /// <summary>
        /// Same flat layout as the level list: each HBlock element appears directly under HBlocks.
        /// </summary>
        [XmlElement("HBlock")]
        public List<HBlock> BlockList { get; set; }
    }

    public class HBlock
    {
        [XmlElement("Name")]
        public string Name { get; set; }
        
        [XmlElement("HBlockID")]
        public int BlockID { get; set; }
        
        [XmlElement("Note")]
        public string Note { get; set; }
        
        [XmlElement("Cell")]
        public Cell Cell { get; set; }
        
        [XmlElement("ChildCount")]
        public int ChildCount { get; set; }
        
        [XmlElement("Descendants")]
        public Descendants Descendants { get; set; }
        
        [XmlElement("ParentCount")]
        public int ParentCount { get; set; }
        
        [XmlElement("Parents")]
        public Parents Parents { get; set; }
        
        /// <summary>
        /// -99 remains when the AltIndex element is absent, because XmlSerializer assigns only the
        /// properties whose elements it finds.
        /// </summary>
        [XmlElement("AltIndex")]
        public int AltIndex { get; set; } = -99;
        
        [XmlElement("phantomB")]
        public int PhantomB { get; set; }

        /// <summary>
        /// Not read from XML; the parser fills it from Descendants with block objects rather than
        /// IDs, so walking to a child needs no lookup.
        /// </summary>
        [XmlIgnore]
        public List<HBlock> ChildBlocks { get; set; } = new();

        /// <summary>
        /// Filled from this block's own Parents entries, independently of other blocks' child
        /// lists, so the two directions can disagree if the file does.
        /// </summary>
        [XmlIgnore]
        public List<HBlock> ParentBlocks { get; set; } = new();

        /// <summary>
        /// Excluded from serialization and not set by the parser, so it starts at 0.
        /// </summary>
        [XmlIgnore]
        public double RenderX { get; set; }

        [XmlIgnore]
        public double RenderY { get; set; }
    }

    public class Cell
    {
        [XmlElement("Level")]
        public int Level { get; set; }
        
        [XmlElement("VerticalPos")]
        public int VerticalPos { get; set; }
    }

    public class Descendants
    {
        [XmlElement("Descendant")]
        public List<Descendant> DescendantList { get; set; }
    }

    public class Descendant
    {
        [XmlElement("ChildCounter")]
        public int ChildCounter { get; set; }
        
        /// <summary>
        /// Matched against HBlock.BlockID, not a list position: a value of 7 links to the block
        /// whose HBlockID is 7, wherever it sits in the list.
        /// </summary>
        [XmlElement("ChildHBIndex")]
        public int ChildHBIndex { get; set; }
        
        [XmlElement("RawWeights")]
        public double RawWeights { get; set; }
        
        [XmlElement("PVector")]
        public double PVector { get; set; }
    }

    public class Parents
    {
        [XmlElement("Parent")]
        public List<Parent> ParentList { get; set; }
    }

    public class Parent
    {
        [XmlElement("ParentCounter")]
        public int ParentCounter { get; set; }
        
        /// <summary>
        /// Resolved the same way as ChildHBIndex, by HBlockID value rather than by index.
        /// </summary>
        [XmlElement("ParentHBIndex")]
        public int ParentHBIndex { get; set; }
    }
}
