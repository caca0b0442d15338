using System;
using System.Collections.Generic;
using JalveLia.Math;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// The named constants a knowledge base's fuzzy curves use as points, with the nodes that use
    /// them, so those re-evaluate when a constant's value is set.
    /// </summary>
    public class DConstantList
    {
        private readonly Dictionary<string, double> fValues = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        private readonly List<DNode> fUsers = new List<DNode>();

        public void AddUser(DNode aUser)
        {
            if (!fUsers.Contains(aUser))
                fUsers.Add(aUser);
        }

        public void RemoveUser(DNode aUser)
        {
            fUsers.Remove(aUser);
        }

        /// <summary>
        /// A new constant has no value (double.MaxValue) until SetValue gives it one.
        /// </summary>
        public void AddConstant(string aName)
        {
            if (!fValues.ContainsKey(aName))
                fValues.Add(aName, double.MaxValue);
        }

        public void SetValue(string aName, double aValue)
        {
            fValues[aName] = aValue;
            foreach (DNode user in fUsers)
                user.Changed(NW_ChangeType.changed_data);
        }

        /// <summary>
        /// Text that is a number stands for itself; an unknown name gives double.MaxValue.
        /// </summary>
        public double Value(string s)
        {
            double x = 0.0;
            if (TLannenoMathUtils.LannenoVal(s, ref x))
                return x;
            return fValues.TryGetValue(s ?? "", out x) ? x : double.MaxValue;
        }
    }
}
