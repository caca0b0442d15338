namespace NetWeaver2.Engine
{
    /*! \enum TNW_ChildTypes
        \brief Code representing a special WhatIF_Child Type.
        */
    public enum NW_ChildTypes
    {
        /// <summary>
        /// Member order fixes the integer values.
        /// </summary>
        child_type_default,
        child_type_boolean_only,
        child_type_coordinate_pair
    };
}
