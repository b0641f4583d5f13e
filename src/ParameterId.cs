/*
 * Wraps a parameter name string as a comparable identifier, with shared instances for an invalid
 * marker and two joint parameters, plus a regular-expression check for reserved characters.
 */
using System;

namespace live2d.Euclid
{
    class ParameterId : IComparable
    {
        /// <summary>
        /// Character class matching any single /, :, |, ?, double quote, &lt;, &gt;, * or
        /// backslash.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex constraints = new System.Text.RegularExpressions.Regex("[/:|?\"<>*\\\\]");

        public static readonly ParameterId Invalid = new ParameterId("<PM_INVALID>", true);
        public static readonly ParameterId ParamJointX = new ParameterId("PARAM_JOINT_X");
        public static readonly ParameterId ParamJointY = new ParameterId("PARAM_JOINT_Y");

        private string m_idName;

        private ParameterId(string idName, bool enableSystemChar)
        {
            m_idName = idName;
        }

        public ParameterId(string idName)
            : this(idName, false)
        {
        }

        public static bool hasConstraintChar(string str)
        {
            return constraints.IsMatch(str);
        }

        public string getString()
        {
            return m_idName;
        }

        /// <summary>
        /// Orders by name using string.CompareTo, which is culture-sensitive; a null or
        /// non-ParameterId argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            ParameterId i = obj as ParameterId;
            if (i == null)
            {
                throw new ArgumentException("Object is not a ParameterId");
            }
            return m_idName.CompareTo(i.m_idName);
        }
    }
}
