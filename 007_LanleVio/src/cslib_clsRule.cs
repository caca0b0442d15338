/*
 * Declares a rule that carries only its rule type, and a rule clause that holds an HBlockID, a
 * Mustbe flag, a condition index and a value.
 */
namespace LanleVio
{
     internal class  clsRule
     {
         // ReSharper disable once UnusedAutoPropertyAccessor.Local
         public RuleTypes RuleType { get; set; }

         public clsRule()
         {
         }
     }

     internal class clsRuleClause
     {
        // Constructors
        public clsRuleClause()
        {
            HBlockID = gCONST.NOT_SET_YET;
            Mustbe = false;
            ConditionIndex = gCONST.NOT_SET_YET;
            Value = gCONST.DEFAULT_DBL;
        }

        /// <summary>
        /// Unlike the default constructor, this one sets nothing, so the properties stay 0, false
        /// and 0.0 instead of the not-set markers.
        /// </summary>
        public clsRuleClause(System.Xml.XmlNode xmlValueFunction)
        {
        }

        public int HBlockID
        {
            get;
            set;
        }

        public bool Mustbe
        {
            get;
            set;
        }
        public int ConditionIndex
        {
            get;
            set;
        }
        public double Value   
        {
            get;
            set;
        }
    }
}
