using System;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    [Flags]
    [System.Serializable]
    enum TypeFlags : int
    {
        /// <summary>
        /// The values are single bits meant to be OR-ed together. TYPE_NONE means no flags.
        /// </summary>
        TYPE_NONE = 0x0000,
        TYPE_HAVENT_IMPLICITS = 0x0001,
        TYPE_SELF_DEPENDENT = 0x0002,
        TYPE_ROOT = 0x0004,
        TYPE_PRIVATE = 0x0008,
        TYPE_OPTIMIZED = 0x0010
    }

    [Flags]
    [System.Serializable]
    enum ItemFlags : int
    {
        /// <summary>
        /// Single-bit flags. There is no zero member, so an empty combination has no name.
        /// </summary>
        ITM_MEMBER_GLOBAL = 0x0001,
        ITM_MEMBER_LOCAL = 0x0002,
        ITM_MEMBER_LAST = 0x0004,
        ITM_IMPLICIT = 0x0008,
        ITM_OPTIONAL = 0x0010,
        ITM_ALLOWEMPTY = 0x0020
    }
}
