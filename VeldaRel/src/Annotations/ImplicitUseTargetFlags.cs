using System;

namespace VeldaRel.Annotations {
  /// <summary>
  /// Each value is a separate bit, so kinds combine with OR.
  /// </summary>
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default is 1|2|4 = 7; the 8 bit stays out.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    /// <summary>Only entity marked with attribute considered used.</summary>
    Access = 1,
    /// <summary>Only entity marked with attribute considered used and it is implicitly assigned in code.</summary>
    Assign = 2,
    /// <summary>Indicates implicit instantiation of a type with fixed constructor signature. That means any unused constructor parameters won't be reported as such.</summary>
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary>Indicates implicit instantiation of a type.</summary>
    InstantiatedNoFixedConstructorSignature = 8,
  }

  /// <summary>
  /// Specify what is considered to be used implicitly.
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Equals Itself (1), so members count only when Members is added.
    /// </summary>
    Default = Itself,
    Itself = 1,
    /// <summary>Members of entity marked with attribute are considered used.</summary>
    Members = 2,
    /// <summary> Entity marked with attribute and all its members considered used. </summary>
    WithMembers = Itself | Members
  }
}
