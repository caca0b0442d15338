namespace NetWeaver2.Engine {
    /// <summary>
    /// A placeholder node that creates a new argument when plugged into a new parent
    /// and never records changes about itself
    /// Used in the Choose node dialog
    /// </summary>
    class DTempArgNode : DArgNode {
        /// <summary>
        /// No argument is passed to the base constructor. CompareToVar is overridden to do nothing
        /// so this placeholder never records changes about itself.
        /// </summary>
        public DTempArgNode()
            : base(null) {
            ;
        }

        public override void CompareToVar(double varValue) {
            ;
        }

        public override void CompareToVar(DChoiceItem varValueItem) {
            ;
        }
    }
}
