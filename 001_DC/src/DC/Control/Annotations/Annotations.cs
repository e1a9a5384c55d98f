using System;
namespace DC.Control.Annotations
{
  /// <summary>
  /// Values that these annotation enums expose as public names are matched by name and value, so
  /// existing values must not be renumbered.
  /// </summary>
  public enum AssertionConditionType
  {
    IS_TRUE = 0, IS_FALSE = 1, IS_NULL = 2, IS_NOT_NULL = 3
  }

  [Flags]
  public enum ImplicitUseKindFlags
  {
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    /// <summary>Only entity marked with attribute considered used</summary>
    Access = 1,
    /// <summary>Indicates implicit assignment to a member</summary>
    Assign = 2,
    /// <summary>
    /// Indicates implicit instantiation of a type with fixed constructor signature.
    /// That means any unused constructor parameters won't be reported as such.
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary>Indicates implicit instantiation of a type</summary>
    InstantiatedNoFixedConstructorSignature = 8,
  }

  /// <summary>
  /// Specify what is considered used implicitly
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = Itself,
    Itself = 1,
    /// <summary>Members of entity marked with attribute are considered used</summary>
    Members = 2,
    /// <summary>Entity marked with attribute and all its members considered used</summary>
    WithMembers = Itself | Members
  }

  [Flags]
  public enum CollectionAccessType : int
  {
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    /// <summary>
    /// Includes the ModifyExistingContent bit, so its value is 6 rather than 4.
    /// </summary>
    UpdatedContent = ModifyExistingContent | 4 // Any modification, including both changing existing items and adding new items. Note that this is not just a sum of previous flags.
  }
}
