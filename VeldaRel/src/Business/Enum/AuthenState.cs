/*
 * Authentication states 0 to 3; Unauthenticated is 0, the default.
 */
using System;
namespace VeldaRel.Business.Enum
{
    public enum AuthenState
    {
        Unauthenticated,
        Authenticating,
        Authenticated,
        Failed
    }
}
